/*
 * Derives from SettingsBase without adding members; its constructor only calls the base one.
 */
namespace KVM.GUI.ViewModel.ExtenderSettingsInfoView.Settings
{
    class SettingsFlexline : SettingsBase
    {
        public SettingsFlexline() : base()
        {}
    }
}
