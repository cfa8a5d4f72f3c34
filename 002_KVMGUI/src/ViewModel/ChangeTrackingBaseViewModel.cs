/*
 * Abstract view-model base adding a Changed flag that only code in this assembly can set.
 */
namespace KVM.GUI.ViewModel
{
	internal abstract class ChangeTrackingBaseViewModel : KvmViewModelBase
	{
		private bool _changed;

		public bool Changed
		{
			get
			{
				return this._changed;
			}

			internal set
			{
				this.Set(ref this._changed, value, false, "Changed");
			}
		}
	}
}
