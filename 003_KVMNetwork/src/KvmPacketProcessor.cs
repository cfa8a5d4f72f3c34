/*
 * Drains the shared packet queue on a background worker and hands each packet to every registered
 * processor whose CanHandle accepts the packet's type. The receiver fills the queue, and marking
 * the queue complete for adding is what ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using log4net;

namespace KVM.Network
{
  /// <summary>
  /// The PacketProcessor class to which processors can be added
  /// to handle the UVX/MVX packets enqueued by the KvmPacketReceiver.
  /// Runs as a BackgroundWorker.
  /// </summary>
  [DesignerCategory("Code")]
  internal class KvmPacketProcessor : BackgroundWorker
  {
    #region Constants and Fields

    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly BlockingCollection<KvmPacket> _packetQueue;

    private readonly List<IKvmPacketProcessor> _processors;

    #endregion

    #region Constructors and Destructors

    public KvmPacketProcessor(BlockingCollection<KvmPacket> queue) : base()
    {
      _processors = new List<IKvmPacketProcessor>();
      _packetQueue = queue;
      WorkerSupportsCancellation = true;
    }

    #endregion

    #region Methods

    protected override void OnDoWork(DoWorkEventArgs e)
    {
      base.OnDoWork(e);
      // Ends on cancellation or once adding is complete, even if packets are still queued.
      while (!CancellationPending && !_packetQueue.IsAddingCompleted)
        try
        {
          // Blocks until a packet arrives; throws InvalidOperationException when the queue is
          // completed and empty, which the catch below logs as a stop.
          var pack = _packetQueue.Take();
          foreach (var proc in _processors.Where(x => x.CanHandle(pack.Type)))
            proc.Process(pack);
        }
        catch (InvalidOperationException ex)
        {
          if (_packetQueue.IsCompleted)
            _logger.Info("Packetprocessor stopped (because of 'queuecompleted')");
          else
            _logger.Warn("Exception occured!", ex);
        }
      // Reports cancellation to RunWorkerCompleted through Cancelled.
      e.Cancel = CancellationPending;
      _logger.Info("PacketProcessor finished...");
    }

    #endregion

    #region Methods

    internal void AddProcessor(IKvmPacketProcessor processor)
    {
      // A processor added twice is kept once.
      if (!_processors.Contains(processor))
        _processors.Add(processor);
    }

    #endregion
  }
}
