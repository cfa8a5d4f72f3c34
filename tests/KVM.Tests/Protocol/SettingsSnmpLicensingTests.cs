/*
 * Three independent checks that need no network fixture. GlobalSettings.Load given an XML file of
 * another kind must leave the current settings as they were. ASNParser and SnmpResponseMessage
 * must read the version, community and PDU fields of a hand-built packet. InitLicensing with empty
 * keys must switch every feature off and give the base limits.
 */
using System.IO;
using System.Text;
using KVM.Protocol;
using KVM.Protocol.PermissionSystem;
using KVM.Protocol.SNMP;
using KVM.Protocol.SNMP.Commands;
using Xunit;

namespace KVM.Tests.Protocol
{
    public class SettingsSnmpLicensingTests
    {
        /// <summary>
        /// General settings › Load general settings with a file that is not a settings file.
        /// </summary>
        [Fact]
        public void LoadingAFileThatIsNotASettingsFileKeepsTheSettings()
        {
            string file = Path.Combine(TestEnvironment.Home, "extenders-not-settings.xml");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><ArrayOfSavedExtender><SavedExtender><ID>5</ID></SavedExtender></ArrayOfSavedExtender>");
            // The interface name set inside this block is the value Load must leave in place after
            // rejecting the file.
            using (TestEnvironment.KeepSettings())
            {
                GlobalSettings.Current.NetworkInterfaceName = "eth7";

                GlobalSettings.Load(file);

                Assert.Equal("eth7", GlobalSettings.Current.NetworkInterfaceName);
            }
        }

        [Fact]
        public void SnmpResponseIsParsed()
        {
            // The packet is built around the community string from SnmpBaseCommand, so its length
            // byte is computed rather than fixed.
            byte[] community = Encoding.ASCII.GetBytes(SnmpBaseCommand.c_SNMP_Community);
            var packet = new System.Collections.Generic.List<byte> { 0x30, 0x2B, 0x02, 0x01, 0x01, 0x04, (byte)community.Length };
            packet.AddRange(community);
            packet.AddRange(new byte[] { 0xA2, 0x18, 0x02, 0x01, 0x05, 0x02, 0x01, 0x00, 0x02, 0x01, 0x00,
                0x30, 0x0D, 0x30, 0x0B, 0x06, 0x03, 0x2B, 0x06, 0x01, 0x04, 0x04, (byte)'o', (byte)'k', 0x00, 0x00 });

            var parser = new ASNParser(packet);
            Assert.Equal(1, parser.GetSNMPVersionField().GetValueAsInteger());
            Assert.Equal(SnmpBaseCommand.c_SNMP_Community, parser.GetSNMPCommunityField().GetValueFormatted());

            var response = new SnmpResponseMessage();
            response.InitFromPDUField(parser.GetSNMPPDUField());
            // The PDU must give request id 5, with error status and error index 0.
            Assert.Equal((5, 0, 0), (response.PDURequestID, response.PDUErrorStatus, response.PDUErrorIndex));
        }

        [Fact]
        public void WithoutLicenceKeysEveryFeatureIsOff()
        {
            // As at the program's start: the endpoint count only grows, and the manager may have
            // raised it already in this test run.
            typeof(Licensing).GetProperty(nameof(Licensing.AllowedEndpoints)).SetValue(null, 0U);

            // All seven licence keys are empty.
            Licensing.InitLicensing("", "", "", "", "", "", "");

            Assert.False(Licensing.RedundantSWMEnabled);
            Assert.False(Licensing.NotifyOverSystemEnabled);
            Assert.False(Licensing.HealthStatusEnabled);
            Assert.False(Licensing.APITokenEnabled);
            Assert.False(Licensing.SwitchingManagerEnabled);
            // Without keys, 100 endpoints and a single admin remain as the base limits.
            Assert.Equal(100U, Licensing.AllowedEndpoints);
            Assert.Equal(1U, Licensing.AllowedAdmins);
        }
    }
}
