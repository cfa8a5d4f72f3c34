/*
 * Holds the title, prompt message and typed text of an input prompt; its VmName follows whatever
 * Title currently holds.
 */
namespace KVM.GUI.ViewModel
{
	internal class InputBoxViewModel : KvmViewModelBase
	{
		private string _title;
		private string _message;
		/// <summary>
		/// Stays null until InputText is assigned, because the constructor sets only the message
		/// and title.
		/// </summary>
		private string _inputtext;

		public override string VmName { get { return this.Title; } }

		public string Title
		{
			get
			{
				return this._title;
			}

			set
			{
				this.Set(ref this._title, value, false, "Title");
			}
		}

		public string Message
		{
			get
			{
				return this._message;
			}

			set
			{
				this.Set(ref this._message, value, false, "Message");
			}
		}

		public string InputText
		{
			get
			{
				return this._inputtext;
			}

			set
			{
				this.Set(ref this._inputtext, value, false, "InputText");
			}
		}

		public InputBoxViewModel(string message, string title)
		{
			this.Message = message;
			this.Title = title;
		}
	}
}
