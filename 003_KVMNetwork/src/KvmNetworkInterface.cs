/*
 * Holds a capture interface's device name, Windows name, IP address text and the live pcap device
 * that opens it.
 */
using PcapDotNet.Core;

namespace KVM.Network
{
  public class KvmNetworkInterface
  {
    #region Properties

    public string Name { get; set; }
    public string WindowsName { get; set; }
    /// <summary>
    /// Empty string when WindowsName is null.
    /// </summary>
    public string DisplayName => WindowsName ?? "";
    public string Address { get; set; } // ip-address
    public LivePacketDevice Device { get; set; }

    #endregion

    #region Public Methods

    public override string ToString()
    {
      return Name + ": " + Address;
    }

    #endregion
  }
}
