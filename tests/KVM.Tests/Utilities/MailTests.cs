using System.IO;
using System.Text;
using KVM.Protocol.PermissionSystem;
using KVM.Stubs;
using MimeKit;
using Xunit;

namespace KVM.Tests.Utilities
{
    public class MailTests
    {
        /// <summary>
        /// The GUI's test mail: over STARTTLS to the SMTP stand-in on localhost, whose certificate
        /// the machine trusts (.ci/run).
        /// </summary>
        [Fact]
        public void TestMailArrivesWithItsSubjectAndText()
        {
            using var server = new SmtpServer();

            KVM.Utilities.Mail.SendMail("localhost", server.Port, "manager@example.org", "admin@example.org", "", "KVM Extender Test Mail");

            Assert.True(server.FirstMail.Wait(5000));
            ReceivedMail mail = server.FirstMail.Result;
            Assert.Null(mail.User);
            Assert.Equal("manager@example.org", mail.MailFrom);
            Assert.Equal(new[] { "admin@example.org" }, mail.Recipients);
            MimeMessage message = MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(mail.Data)));
            Assert.Equal("KVM Manager Alert", message.Subject);
            Assert.Equal("KVM Extender Test Mail", message.TextBody.Trim());
        }

        /// <summary>
        /// With a password the test mail logs in as its sender before it sends.
        /// </summary>
        [Fact]
        public void TestMailWithAPasswordLogsInAsTheSender()
        {
            using var server = new SmtpServer();

            KVM.Utilities.Mail.SendMail("localhost", server.Port, "manager@example.org", "admin@example.org", "secret", "KVM Extender Test Mail");

            Assert.True(server.FirstMail.Wait(5000));
            Assert.Equal(("manager@example.org", "secret"), (server.FirstMail.Result.User, server.FirstMail.Result.Password));
        }

        /// <summary>
        /// Without the notify licence 004's mail is not even built: with no recipient set, a
        /// built message would throw before any connection.
        /// </summary>
        [Fact]
        public void SystemMailWithoutLicenceSendsNothing()
        {
            Assert.False(Licensing.NotifyOverSystemEnabled);
            KVM.Protocol.Mail.destinationAddress = null;

            KVM.Protocol.Mail.SendMail("alert");
        }
    }
}
