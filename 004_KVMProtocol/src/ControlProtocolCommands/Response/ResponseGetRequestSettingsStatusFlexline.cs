/*
 * Parses a FlexLine settings-status reply into the ISettingsStatus properties. After the shared
 * header come a name of NameLength bytes and then a fixed run of 32-bit words. Each boolean is
 * true only when its word equals exactly 1. The order of reads in Deserialize is the wire layout,
 * and it differs from the order in which the properties are declared, so new fields must be placed
 * by their wire position.
 */
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
	internal class ResponseGetRequestSettingsStatusFlexLine : ResponseBaseCommand, ISettingsStatus
	{
		/// <summary>
		/// Byte length of the name field at the start of the payload.
		/// </summary>
		private const int NameLength = 16;

		/// <summary>
		/// Both video parameter objects are created here because Deserialize writes into their
		/// fields instead of replacing them; without them it would fail on null.
		/// </summary>
		public ResponseGetRequestSettingsStatusFlexLine()
		{
			VideoParameters = new VideoParameters();
			VideoParameters1 = new VideoParameters();
		}

		public override ushort SubCommand => (ushort)ResponseSubCommandType.SettingsStatus;
		public string MyName { get; set; }
		public uint FpgaTemperature { get; set; }

		public VideoParameters VideoParameters { get; set; }
		public VideoParameters VideoParameters1 { get; set; }

		public bool Link0CanSend { get; set; }
		public bool Link1CanSend { get; set; }

		public bool Power0Up { get; set; }
		public bool Power1Up { get; set; }

		public bool UsbSaveFeature { get; set; }
		public uint UsbFallbackMode { get; set; }

		public bool UsbCompatibility { get; set; }
		public bool UsbLinuxLegacyMode { get; set; }
		public bool ShareAnyKey { get; set; }

		public uint AudioGainRemLoc { get; set; }
		public uint AudioGainLocRem { get; set; }

		public uint PowerSaveMode { get; set; }
		public bool HideStatusScreen { get; set; }
		public bool MenuLocked { get; set; }
		public uint MenuLockedTime { get; set; }
		public uint MenuLockedPassword { get; set; }
		public uint BroadbandReduction { get; set; }
		public bool LockEdid { get; set; }

		public uint StaticPartner { get; set; }
		public uint UpdateEdidMode { get; set; }
		public uint UpdateEdidMode1 { get; set; }

		public uint ReceivedVideo { get; set; }
		public bool IsHighviewActive { get; set; }
		public bool IsHighlightTransparent { get; set; }
		public bool HighlightOnViewchange { get; set; }
		public bool HighlightOnMouseMove { get; set; }

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			var byteStream = new ByteStream(base.Deserialize(byt));

			MyName = byteStream.ReadString(NameLength);
			FpgaTemperature = byteStream.ReadUInt32();

			// Two resolutions follow the temperature, each as horizontal then vertical active
			// size: the first for VideoParameters and the second for VideoParameters1.
			VideoParameters.HActive = byteStream.ReadUInt32();
			VideoParameters.VActive = byteStream.ReadUInt32();

			VideoParameters1.HActive = byteStream.ReadUInt32();
			VideoParameters1.VActive = byteStream.ReadUInt32();

			// Comparing with 1 rather than testing for non-zero means any other value, such as 2,
			// yields false.
			Link0CanSend = byteStream.ReadUInt32() == 1;
			Link1CanSend = byteStream.ReadUInt32() == 1;

			Power0Up = byteStream.ReadUInt32() == 1;
			Power1Up = byteStream.ReadUInt32() == 1;

			UsbSaveFeature = byteStream.ReadUInt32() == 1;
			UsbFallbackMode = byteStream.ReadUInt32();

			UsbCompatibility = byteStream.ReadUInt32() == 1;
			UsbLinuxLegacyMode = byteStream.ReadUInt32() == 1;
			ShareAnyKey = byteStream.ReadUInt32() == 1;

			AudioGainRemLoc = byteStream.ReadUInt32();
			AudioGainLocRem = byteStream.ReadUInt32();
			PowerSaveMode = byteStream.ReadUInt32();
			HideStatusScreen = byteStream.ReadUInt32() == 1;
			MenuLocked = byteStream.ReadUInt32() == 1;
			MenuLockedTime = byteStream.ReadUInt32();
			MenuLockedPassword = byteStream.ReadUInt32();
			BroadbandReduction = byteStream.ReadUInt32();
			LockEdid = byteStream.ReadUInt32() == 1;
			// On the wire, StaticPartner is followed by the four highlight flags. Only after those
			// come the two EDID update modes and the received-video word.
			StaticPartner = byteStream.ReadUInt32();
			IsHighviewActive = byteStream.ReadUInt32() == 1;
			IsHighlightTransparent = byteStream.ReadUInt32() == 1;
			HighlightOnViewchange = byteStream.ReadUInt32() == 1;
			HighlightOnMouseMove = byteStream.ReadUInt32() == 1;
			UpdateEdidMode = byteStream.ReadUInt32();
			UpdateEdidMode1 = byteStream.ReadUInt32();
			ReceivedVideo = byteStream.ReadUInt32();

			// Returns null, so any bytes after ReceivedVideo are not passed back.
			return null;
		}
	}
}
