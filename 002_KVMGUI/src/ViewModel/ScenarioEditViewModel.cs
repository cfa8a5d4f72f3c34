/*
 * Holds the scenario name edited in a dialog and sets the base Changed flag whenever a different
 * name is assigned.
 */
using System;

namespace KVM.GUI.ViewModel
{
    class ScenarioEditViewModel : ChangeTrackingBaseViewModel
    {
        private String _name;

        public override string VmName
        {
            get { return Localization.Strings.EditScenario; }
        }
        
        public ScenarioEditViewModel()
        {
            _name = string.Empty;
        }
        
        public ScenarioEditViewModel(String name)
        {
            _name = name;
        }

        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Assigning an equal name leaves Changed as it is; the constructors set the field
                // directly and never flag a change.
                if (value != _name)
                {
                    Set(ref _name, value);
                    Changed=true;
                }
            }
        }
    }
}
