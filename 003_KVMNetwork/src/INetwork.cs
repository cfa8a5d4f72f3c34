/*
 * Declares a network endpoint generic in its destination type: it registers packet processors,
 * starts and stops receiving on a named interface, sends transmittable packets and raises
 * address-change and flooded-packet events.
 */
using KVM.Utilities;
using System;
using System.ComponentModel;

namespace KVM.Network
{
  public interface INetwork<in TDestination>
  {
    #region Public Properties

    void RegisterProcessor(IKvmPacketProcessor processor);

    bool StartReceiving(string networkInterfaceName, RunWorkerCompletedEventHandler packetReceiverWorkerCompletedEventHandler, bool enablePromiscousMode);

    void StopReceiving();

    bool IsActive { get; }
    #endregion

    #region Public Methods

    void Send(TDestination dest, ITransmittable packet);

    #endregion

    #region Public Events
    
    event Action NetworkAddressChanged;

    event Action<ulong> FloodedPacketReceived;
    #endregion
  }
}
