/*
 * An empty class, holding no state, with only a parameterless constructor.
 */
using System.Xml.Serialization;

namespace KVM.GUI.ViewModel.ExtenderSettingsInfoView.Settings
{
    class SettingsBase
    {
        public SettingsBase()
        {

        }
    }
}
