// Stand-in for the KVM extender hardware, used over loopback: the two firmware update protocols (the local
// one of UVX, MC, SC and FlexLine, and the legacy one of MVX/MX), written from the manager's updaters
// (KVM.Protocol Update/KvmLocalUpdater, KvmApp2FactWorker, KvmUpdater).
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using KVM.Utilities;

namespace KVM.Stubs
{
	public sealed partial class KvmDevice
	{
		/// <summary>INFORM_REQUEST sub of the local update: [u32 header type][u32 parameter][data].</summary>
		private const ushort LocalUpdateSub = 0x0F, DiscoverSub = 0x01;

		// Header types of the local update (UpdateHDRType).
		private const uint BeginReq = 1, BeginResp = 2, DataReq = 3, DataResp = 4, EraseReq = 5, EraseResp = 6,
			RebootReq = 7, RebootResp = 8, VersionReq = 9, VersionResp = 10, ChecksumReq = 11, ChecksumResp = 12,
			App2FactReq = 13, App2FactResp = 14, EraseProgress = 15, CopyReq = 16, CopyResp = 17;

		/// <summary>An erase, a checksum and a copy of the local update cover one 64 KiB sector.</summary>
		private const int SectorSize = 0x10000;

		// Legacy update commands (LEGACY_CMD subs) and the update control types.
		private const ushort CopyBitmapData = 0x40, CopySpiBlock = 0x41, VersionTransferred = 0x58, UpdateControl = 0x59;
		private const byte UpdateAck = 7;

		/// <summary>After a reboot the extender sends a Discover every half second for this long.</summary>
		public static readonly TimeSpan SignsOfLifeTime = TimeSpan.FromSeconds(10);

		/// <summary>The pause before each erase progress report of a copy to the factory area.</summary>
		public static readonly TimeSpan ErasePause = TimeSpan.FromMilliseconds(50);

		/// <summary>Answers the update requests; false for every other request.</summary>
		private bool AnswerUpdate(PlayedExtender extender, ushort cmd, ushort sub, byte[] payload, IPEndPoint from, ushort packetId)
		{
			if (cmd == InformRequest && sub == LocalUpdateSub)
			{
				AnswerLocalUpdate(extender, payload, from, packetId);
				return true;
			}
			if (cmd == LegacyCmd && (sub == CopyBitmapData || sub == CopySpiBlock || sub == VersionTransferred || sub == UpdateControl))
			{
				AnswerLegacyUpdate(extender, sub, payload, from, packetId);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The local update: every reply is an INFORM_REQUEST sub 0x0F with the request's packet id,
		/// [u32 response type][u32 parameter][data].
		/// </summary>
		private void AnswerLocalUpdate(PlayedExtender extender, byte[] payload, IPEndPoint from, ushort packetId)
		{
			var input = new ByteStream(payload);
			uint type = input.ReadUInt32();
			uint parameter = input.ReadUInt32();
			byte[] flash = extender.Flash;
			Action<uint, uint, byte[]> reply = (respType, respParameter, data) =>
			{
				var output = new ByteStream();
				output.WriteUInt32(respType);
				output.WriteUInt32(respParameter);
				if (data != null)
					output.WriteBytes(data);
				Send(extender, from, packetId, LocalUpdateSub, output, InformRequest);
			};
			switch (type)
			{
				case BeginReq:
					reply(BeginResp, 0, null);
					break;
				case EraseReq:
					Array.Fill(flash, (byte)0xFF, (int)parameter, SectorSize);
					reply(EraseResp, parameter, null);
					break;
				case DataReq:
					// The block lands at the offset given; the echoed offset tells the manager to go on.
					byte[] block = payload.Skip(8).ToArray();
					Array.Copy(block, 0, flash, parameter, block.Length);
					reply(DataResp, parameter, null);
					break;
				case ChecksumReq:
					reply(ChecksumResp, parameter, MD5.HashData(new ReadOnlySpan<byte>(flash, (int)parameter, SectorSize)));
					break;
				case RebootReq:
					reply(RebootResp, 0, null);
					RebootAndComeBack(extender, from);
					break;
				case VersionReq:
					reply(VersionResp, extender.FirmwareVersion, null);
					break;
				case CopyReq:
					// The FlexLine copies the images it got into place and starts them.
					reply(CopyResp, 0, null);
					RebootAndComeBack(extender, from);
					break;
				case App2FactReq:
					// The erase of the factory area takes a while: its progress reports come apart.
					for (uint percent = 25; percent <= 100; percent += 25)
					{
						Thread.Sleep(ErasePause);
						reply(EraseProgress, percent, null);
					}
					extender.CopyAppToFactory();
					reply(App2FactResp, 0, null);
					break;
			}
		}

		/// <summary>
		/// The legacy (MVX) update: UPDATE_CONTROL is acknowledged, each 256-byte bitmap block is written
		/// at its address and its checksum echoed, VERSION_TRANSFERRED is kept, and COPY_SPI_BLOCK copies
		/// flash (and reboots into the transferred version when asked). Replies are LEGACY_CMD with the
		/// legacy code as sub.
		/// </summary>
		private void AnswerLegacyUpdate(PlayedExtender extender, ushort sub, byte[] payload, IPEndPoint from, ushort packetId)
		{
			var input = new ByteStream(payload);
			var output = new ByteStream();
			byte[] flash = extender.Flash;
			switch (sub)
			{
				case UpdateControl:
					// [u64 pcmac][u32 type]; the manager reads the type from the 4th byte of the reply.
					output.WriteUInt32(UpdateAck);
					break;
				case CopyBitmapData:
					// [u32 dest][u32 checksum][64 words][u32 end mark]
					uint dest = input.ReadUInt32();
					input.ReadUInt32();
					uint sum = 0;
					for (int i = 0; i < 64; i++)
						sum += input.ReadUInt32();
					Array.Copy(payload, 8, flash, dest, 256);
					output.WriteUInt32(dest);
					output.WriteUInt32(sum);
					break;
				case VersionTransferred:
					// [u64 pcmac][u32 version]; no reply.
					input.ReadUInt64();
					extender.TransferredVersion = input.ReadUInt32();
					return;
				case CopySpiBlock:
					// [u64 pcmac][u32 dest][u32 src][u32 blocks of 256 bytes][u32 0][u32 reboot][u32 0]
					input.ReadUInt64();
					uint to = input.ReadUInt32();
					uint source = input.ReadUInt32();
					uint blocks = input.ReadUInt32();
					input.ReadUInt32();
					uint reboot = input.ReadUInt32();
					Array.Copy(flash, source, flash, to, blocks * 256);
					output.WriteUInt32(to);
					output.WriteUInt32(source);
					output.WriteUInt32(blocks);
					Send(extender, from, packetId, sub, output, LegacyCmd);
					if (reboot != 0)
					{
						if (extender.TransferredVersion != 0)
							extender.FirmwareVersion = (ushort)extender.TransferredVersion;
						RebootAndComeBack(extender, from);
					}
					return;
			}
			Send(extender, from, packetId, sub, output, LegacyCmd);
		}

		/// <summary>
		/// Reboots (silent for RebootTime), then shows signs of life: a Discover inform request
		/// ([u64 id][u32 0][u32 address]) every half second for SignsOfLifeTime.
		/// </summary>
		private void RebootAndComeBack(PlayedExtender extender, IPEndPoint manager)
		{
			extender.Reboot(RebootTime);
			Task.Run(() =>
			{
				Thread.Sleep(RebootTime);
				for (var end = DateTime.UtcNow + SignsOfLifeTime; DateTime.UtcNow < end && !_disposed; Thread.Sleep(500))
				{
					if (extender.IsMute)
						continue;
					var discover = new ByteStream();
					discover.WriteUInt64(extender.Id);
					discover.WriteUInt32(0);
					discover.WriteBytes(extender.Address.GetAddressBytes());
					Send(extender, manager, (ushort)Environment.TickCount, DiscoverSub, discover, InformRequest);
				}
			});
		}
	}
}
