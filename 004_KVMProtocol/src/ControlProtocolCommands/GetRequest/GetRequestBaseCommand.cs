/*
 * Defines the get-request family. The base fixes CpuCommand to GET_REQUEST and passes incoming
 * bytes through Deserialize untouched. Each subclass overrides SubCommand with its own enum value
 * and builds a small fixed-layout payload in GetBytes. UVXControlProtocolCommand takes such a
 * command and places its CpuCommand and SubCommand in the CMD and SUB fields, with its payload
 * after the header. The 32-bit values are written with the second WriteUInt32 argument set to
 * false, while MAC values use WriteUInt64.
 */
using KVM.Protocol.EnumCollection;
using System;
using System.Collections.Generic;
using KVM.Protocol.Commands;

namespace KVM.Protocol.ControlProtocolCommands.GetRequest
{
    public abstract class GetRequestBaseCommand : BaseControlProtocolCommand
    {
        #region Overrides of BaseControlProtocolCommand

        public override CpuCommandType CpuCommand => CpuCommandType.GET_REQUEST;

        /// <summary>
        /// Default sub-command; every subclass in this group overrides it.
        /// </summary>
        public override ushort SubCommand => 0x80;


        /// <summary>
        /// Returns the same sequence it was given, so a reply's bytes reach the caller unparsed.
        /// </summary>
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            return byt;   
        }

        #endregion
    }


    internal class GetRequestDestinationCommand : GetRequestBaseCommand
    {
        private readonly uint _destinationChannels;

        public GetRequestDestinationCommand(uint channels)
        {
            _destinationChannels = channels;
        }

        public override ushort SubCommand => (ushort)GetRequestSubCommandType.Destination;

        /// <summary>
        /// Payload is one 4-byte word holding the channel value, giving a wrapping UVX size of 5 +
        /// 1 = 6.
        /// </summary>
        public override ICollection<byte> GetBytes()
        {
            var stream = new Utilities.ByteStream();
            stream.WriteUInt32(_destinationChannels, false);
            return stream.GetBytes();
        }
    }

    internal class GetRequestMGSSetupCommand : GetRequestBaseCommand
    {
        
        private uint _index;

        public GetRequestMGSSetupCommand(uint index)
        {
            _index = index;
        }

        public override ushort SubCommand => (ushort)GetRequestSubCommandType.MgsSetup;

        /// <summary>
        /// Payload is the 4-byte index alone.
        /// </summary>
        public override ICollection<byte> GetBytes()
        {
            var stream = new Utilities.ByteStream();
            stream.WriteUInt32(_index, false);
            return stream.GetBytes();
        }
    }

    internal class GetRequestMVCSetupCommand : GetRequestBaseCommand
    {
        private readonly byte _id;

        public GetRequestMVCSetupCommand(byte id)
        {
            _id = id;
        }

        public override ushort SubCommand => (ushort)GetRequestSubCommandType.MvcSetup;

        public override ICollection<byte> GetBytes()
        {
            var stream = new Utilities.ByteStream();
            // The byte ID is widened to a 32-bit word, so the payload is 4 bytes with the ID in
            // the value's low byte.
            stream.WriteUInt32(_id, false);
            return stream.GetBytes();
        }
    }

    internal class GetRequestPreviewCommand : GetRequestBaseCommand
    {
        private readonly uint _requestNo;
        private readonly uint _rowcount;
        private readonly uint _ypos;

        /// <summary>
        /// totalWidth and totalHeight are 16-bit and together fill one 32-bit slot; each of the
        /// other four values takes a full word.
        /// </summary>
        public GetRequestPreviewCommand(uint RequestNo, uint RowCount, uint YPos, ushort totalWidth, ushort totalHeight, uint interpacketGap)
        {
            _requestNo = RequestNo;
            _rowcount = RowCount;
            _ypos = YPos;
            _totalwidth = totalWidth; 
            _totalheight = totalHeight;
            _interpacketGap = interpacketGap;
        }

        public override ushort SubCommand => (ushort)GetRequestSubCommandType.Preview;


        private readonly ushort _totalwidth, _totalheight;
        private readonly uint _interpacketGap;

        public override ICollection<byte> GetBytes()
        {
            //0	uint32 request-Nr.
            //4	uint32 Row-Count
            //8	uint32 y-position
            //12	uint16 total-width
            //14	uint16 total-height
            //16	uint32 inter-packet-gap [micro-sec.]
            var stream = new Utilities.ByteStream();
            // The payload totals 20 bytes, five words, so the wrapping UVX packet's size field is
            // 5 + 5 = 10.
            stream.WriteUInt32(_requestNo, false);
            stream.WriteUInt32(_rowcount, false);
            stream.WriteUInt32(_ypos, false);
            stream.WriteUInt16(_totalwidth);
            stream.WriteUInt16(_totalheight);
            stream.WriteUInt32(_interpacketGap, false);
            return stream.GetBytes();
        }
    }

    internal class GetRequestRegisterCommand : GetRequestBaseCommand
    {
        private readonly uint _startAdress;
        private readonly uint _readLength;

        public GetRequestRegisterCommand(uint StartAdress, uint ReadLength)
        {
            _startAdress = StartAdress;
            _readLength = ReadLength;
        }

        public override ushort SubCommand => (ushort)GetRequestSubCommandType.Register;


        /// <summary>
        /// Payload is the start address followed by the read length, 8 bytes in all.
        /// </summary>
        public override ICollection<byte> GetBytes()
        {
            var stream = new Utilities.ByteStream();
            stream.WriteUInt32(_startAdress, false);
            stream.WriteUInt32(_readLength, false);
            return stream.GetBytes();
        }
    }

    internal class GetRequestSettingCommand : GetRequestBaseCommand
    {
        private string _key;

        public override ushort SubCommand => (ushort)GetRequestSubCommandType.Setting;

        public GetRequestSettingCommand(string key)
        {
            _key = key;
        }

        public override ICollection<byte> GetBytes()
        {
            Utilities.ByteStream stream = new Utilities.ByteStream();
            // The key occupies a 32-byte field, giving a wrapping UVX size of 5 + 8 = 13.
            stream.WriteString(_key, 32);
            return stream.GetBytes();
        }
    }

    internal class GetRequestSettingsStatusCommand : GetRequestBaseCommand
    {
        private readonly UInt64 _pcmac;

        public GetRequestSettingsStatusCommand(UInt64 PCMac)
        {
            _pcmac = PCMac;
        }

        public override ushort SubCommand => (ushort)GetRequestSubCommandType.SettingStatus;

        public override ICollection<byte> GetBytes()
        {
            var stream = new Utilities.ByteStream();
            // Payload is only the 8-byte PC MAC; GetRequestStatusCommand builds the same bytes
            // under a different sub-command.
            stream.WriteUInt64(_pcmac);
            return stream.GetBytes();
        }
    }
    internal class GetRequestStatusCommand : GetRequestBaseCommand
    {
        private readonly UInt64 _pcmac;

        public GetRequestStatusCommand(UInt64 PCMac)
        {
            _pcmac = PCMac;
        }

        public override ushort SubCommand => (ushort)GetRequestSubCommandType.Status;

        public override ICollection<byte> GetBytes()
        {
            var stream = new Utilities.ByteStream();
            stream.WriteUInt64(_pcmac);
            return stream.GetBytes();
        }

    }

    internal class GetRequestVsfSetupCommand : GetRequestBaseCommand
    {
        private UInt32 index;

        public GetRequestVsfSetupCommand(uint index)
        {
            this.index = index;
        }

		public override ushort SubCommand => (ushort)GetRequestSubCommandType.VsfSetup;

        public override ICollection<byte> GetBytes()
        {
			var stream = new Utilities.ByteStream();
			// Payload is the 4-byte index alone.
			stream.WriteUInt32(index, false);
			return stream.GetBytes();
        }
    }
}
