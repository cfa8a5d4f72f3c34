/*
 * Parses the response to a VSF setup request into a new ScalableMonitor, reading 28 words in a
 * fixed order: position, layer and size, then address and port pairs for video, digital audio,
 * audio and USB, then status, original size, ID, and the Mh host fields. Unlike the other
 * responses here, it returns the bytes left after the last field, so a caller can keep parsing the
 * trailing data.
 */
using KVM.Protocol.Classes.Features;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
    /// <summary>
    /// Response received for the Get Vsf Setup command.
    /// Provide the settings for the Video Scaling and Frame setup
    /// </summary>
    /// <seealso cref="KVM.Protocol.ControlProtocolCommands.Response.ResponseBaseCommand"/>
    public class ResponseGetRequestVsfSetup : ResponseBaseCommand
    {
        #region Constructor
        /// <summary>
        /// ScalableMonitor stays null until Deserialize runs.
        /// </summary>
        public ResponseGetRequestVsfSetup() { }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the settings for the scalable monitor
        /// <br/>
        /// Note: Specific Vsf setup subcommands
        /// </summary>
        public ScalableMonitor ScalableMonitor { get; set; }

        /// <summary>
        /// Subcommands of the Vsf Setup
        /// </summary>
        public override ushort SubCommand => (ushort)ResponseSubCommandType.GetResponseVsfSetup;
        #endregion

        #region Public Methods
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));

            // Each call builds a fresh object, so values from an earlier parse never mix with new
            // ones.
            ScalableMonitor = new ScalableMonitor();
            ScalableMonitor.Index = bytStream.ReadUInt32();
            // Convert.ToBoolean treats any non-zero word as true, which differs from the exact-1
            // test used by the settings-status responses.
            ScalableMonitor.ShowRedFrame = Convert.ToBoolean(bytStream.ReadUInt32());
            // Each 16-bit property reads a full 32-bit word and keeps the low 16 bits, so
            // 0x00010050 gives 80.
            ScalableMonitor.X = (ushort)bytStream.ReadUInt32();
            ScalableMonitor.Y = (ushort)bytStream.ReadUInt32();
            ScalableMonitor.Layer = (ushort)bytStream.ReadUInt32();
            ScalableMonitor.OffsetX = (ushort)bytStream.ReadUInt32();
            ScalableMonitor.OffsetY = (ushort)bytStream.ReadUInt32();
            ScalableMonitor.Width = (ushort)bytStream.ReadUInt32();
            ScalableMonitor.Height = (ushort)bytStream.ReadUInt32();
            // The address fields use the reversed reader, while the ports next to them use
            // ReadUInt32, so the two byte orders must not be swapped.
            ScalableMonitor.VideoIp = bytStream.ReadUInt32Reversed();
            ScalableMonitor.VideoPort = (ushort)bytStream.ReadUInt32();
            ScalableMonitor.DigitalAudioIp = bytStream.ReadUInt32Reversed();
            ScalableMonitor.DigitalAudioPort = (ushort)bytStream.ReadUInt32();
            ScalableMonitor.AudioIp = bytStream.ReadUInt32Reversed();
            ScalableMonitor.AudioPort = (ushort)bytStream.ReadUInt32();
            ScalableMonitor.UsbDestIp = bytStream.ReadUInt32Reversed();
            ScalableMonitor.UsbDestPort = (ushort)bytStream.ReadUInt32();
            ScalableMonitor.Status = bytStream.ReadUInt32();
            ScalableMonitor.OrigW = bytStream.ReadUInt32();
            ScalableMonitor.OrigH = bytStream.ReadUInt32();
            ScalableMonitor.ID = bytStream.ReadUInt32();
            ScalableMonitor.MhElementNr = bytStream.ReadUInt32();
            ScalableMonitor.MhMaxElements = bytStream.ReadUInt32();
            ScalableMonitor.MhLayout = bytStream.ReadUInt32();
            ScalableMonitor.MhUsbHost = bytStream.ReadUInt32();
            ScalableMonitor.MhHostW = bytStream.ReadUInt32();
            ScalableMonitor.MhHostH = bytStream.ReadUInt32();
            ScalableMonitor.MhHostId = bytStream.ReadUInt32();

            // Returns whatever follows MhHostId rather than null, leaving any extra payload for
            // the caller.
            return bytStream.RemainingBytes();
        }
        #endregion
    }
}
