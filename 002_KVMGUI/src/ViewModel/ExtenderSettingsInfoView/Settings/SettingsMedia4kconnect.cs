
/*
 * Derives from SettingsBase without adding members; its constructor only calls the base one.
 */
namespace KVM.GUI.ViewModel.ExtenderSettingsInfoView.Settings
{
    class SettingsMedia4kconnect : SettingsBase
    {
        public SettingsMedia4kconnect() : base()
        {}
    }
}
