/*
 * Backs a custom message box. The chosen button set decides which of four buttons are available,
 * and each button's command records its result and closes the window handed over through
 * SetWindow. The caller reads MessageBoxResult after the window closes.
 */
using System.Windows;
using KVM.GUI.Utils;
using CommonServiceLocator;

namespace KVM.GUI.ViewModel
{
	internal class MessageBoxViewModel : KvmViewModelBase
	{
		/// <summary>
		/// Must be set through SetWindow before any button command runs, since each command closes
		/// this window.
		/// </summary>
		private Window _window;

		public override string VmName { get { return this.Title; } }

		public string Title { get; }

		public KvmMessageBoxButtons Buttons { get; }

		public string Message { get; }

		public KvmMessageBoxResult MessageBoxResult { get; private set; }

		public MessageBoxViewModel(string message, string title, KvmMessageBoxButtons buttons)
		{
			this.Message = message;
			this.Title = title;
			this.Buttons = buttons;

			// Stays None if the window is closed without pressing one of the buttons.
			this.MessageBoxResult = KvmMessageBoxResult.None;
		}

		internal void SetWindow(Window win)
		{
			this._window = win;
		}

		/// <summary>
		/// For example OkCancel enables Ok and Cancel, YesNoCancel enables Yes, No and Cancel,
		/// YesNo enables Yes and No, and Ok enables only Ok.
		/// </summary>
		public bool ButtonOkAvailable { get { return this.Buttons == KvmMessageBoxButtons.Ok || this.Buttons == KvmMessageBoxButtons.OkCancel; } }
		public bool ButtonCancelAvailable { get { return this.Buttons == KvmMessageBoxButtons.OkCancel || this.Buttons == KvmMessageBoxButtons.YesNoCancel; } }
		public bool ButtonYesAvailable { get { return this.Buttons == KvmMessageBoxButtons.YesNo || this.Buttons == KvmMessageBoxButtons.YesNoCancel; } }
		public bool ButtonNoAvailable { get { return this.Buttons == KvmMessageBoxButtons.YesNo || this.Buttons == KvmMessageBoxButtons.YesNoCancel; } }

		/// <summary>
		/// Each read creates a new command; only this one passes an explicit can-execute check,
		/// which always allows execution.
		/// </summary>
		public AlneVanCommand ButtonOkCommand
		{
			get
			{
				return new AlneVanCommand(
					"sidebar",
					() =>
						{
							this.MessageBoxResult = KvmMessageBoxResult.Ok;
							_window.Close();
						},
					() =>
						{
							return true;
						});
			}
		}

		public AlneVanCommand ButtonCancelCommand
		{
			get
			{
				return new AlneVanCommand(
					"sidebar",
					() =>
						{
							this.MessageBoxResult = KvmMessageBoxResult.Cancel;
							this._window.Close();
						});
			}
		}

		public AlneVanCommand ButtonYesCommand
		{
			get
			{
				return new AlneVanCommand(
					"sidebar",
					() =>
						{
							this.MessageBoxResult = KvmMessageBoxResult.Yes;
							this._window.Close();
						});
			}
		}

		public AlneVanCommand ButtonNoCommand
		{
			get
			{
				return new AlneVanCommand(
					"sidebar",
					() =>
						{
							this.MessageBoxResult = KvmMessageBoxResult.No;
							this._window.Close();
						});
			}
		}
	}
}
