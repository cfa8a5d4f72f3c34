/*
 * Builds a register write: the start address, a length word, then every value in Data as a 32-bit
 * word.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestRegisterCommand : SetRequestBaseCommand
	{
		readonly uint _startAdress;
		readonly uint _readLength;
		readonly uint[] _data;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.Register;

		public SetRequestRegisterCommand(uint StartAdress, uint ReadLength, uint[] Data)
		{
			_startAdress = StartAdress;
			// The length word comes from ReadLength, while the number of values written follows
			// Data.Length.
			_readLength = ReadLength;

			_data = new uint[_readLength];
			_data = Data;
		}

		public override ICollection<byte> GetBytes()
		{
			var bytes = new ByteStream();
			bytes.WriteUInt32(_startAdress);
			bytes.WriteUInt32(_readLength);
			// A null Data makes this loop throw.
			foreach (var d in _data)
			{
				bytes.WriteUInt32(d);
			}
			return bytes.GetBytes();
		}
	}
}
