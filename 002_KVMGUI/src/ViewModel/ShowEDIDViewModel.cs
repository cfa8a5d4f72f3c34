/*
 * Presents an extender's EDID bytes as hexadecimal text and lets the user save the raw bytes to a
 * file. The title embeds the extender name, which also seeds the suggested file name.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using KVM.GUI.Utils;

namespace KVM.GUI.ViewModel
{
	internal class ShowEDIDViewModel : KvmViewModelBase
	{
		private string extenderName;

		public string Name { get { return "EDID of Extender '" + this.extenderName + "'"; } }

		public byte[] EDID { get; private set; }

		public ICommand SaveCommand
		{
			get
			{
				// Saving is enabled only when there are bytes; the dialog suggests
				// '<name>_edid.edid' and writes the bytes unchanged only when the user confirms.
				return new AlneVanCommand("Setting", () =>
				{
					var saveFileDialog = new System.Windows.Forms.SaveFileDialog
					{
						AddExtension = true,
						CheckPathExists = true,
						DefaultExt = "edid",
						FileName = this.extenderName + "_edid.edid",
						Filter = "EDID files (*.edid)|*.edid|bin files (*.bin)|*.bin|All files (*.*)|*.*",
						ValidateNames = true
					};
					if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						File.WriteAllBytes(saveFileDialog.FileName, this.EDID);
					}
				},
					() =>
					{
						return this.EDID != null && this.EDID.Any();
					});
			}
		}

		public string EDIDString
		{
			get
			{
				var bld = new System.Text.StringBuilder();
				//grouped by 8 bytes/row
				for (int i = 0; i < this.EDID.Length; i = i + 8)
				{
					// Each row takes up to eight bytes as 0xNN joined by commas; for 10 bytes, the
					// pass at i = 8 takes Math.Min(2, 8) = 2 bytes.
					bld.AppendLine(string.Join(", ", this.EDID.Skip(i).Take(Math.Min(this.EDID.Length - i, 8)).Select(x => string.Format("0x{0:X2}", x))));
				}

				return bld.ToString();
			}

			set
			{
			}
		}

		public override string VmName { get { return "ShowEDIDViewModel"; } }

		public ShowEDIDViewModel(string name, byte[] eDID)
		{
			this.extenderName = name;
			this.EDID = eDID;
		}
	}
}
