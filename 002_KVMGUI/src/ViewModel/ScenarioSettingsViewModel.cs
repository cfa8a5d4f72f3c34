using GalaSoft.MvvmLight.Ioc;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// ViewModel for management of scenarios
    /// </summary>
    class ScenarioSettingsViewModel : KvmViewModelBase
    {
        #region Constructors
        public ScenarioSettingsViewModel()
        {
            // Reads the scenario folder at construction, so the list reflects the disk as it was
            // when this view model was created.
            RefreshScenarios();
        }
        #endregion

        public override string VmName
        {
            get { return Strings.SidebarScenarios; }
        }

        #region Fields
        private ObservableCollection<ScenarioViewModel> _scenarios;
        #endregion

        #region Properties
        /// <summary>
        /// List of scenarios in the default folder
        /// </summary>
        public ObservableCollection<ScenarioViewModel> Scenarios
        {
            get { return _scenarios; }
            private set { Set(ref _scenarios, value); }
        } 
        #endregion

        /// <summary>
        /// Refreshes the list of scenarios by looking into the default folder
        /// </summary>
        public void RefreshScenarios()
        {
            Scenarios = new ObservableCollection<ScenarioViewModel>(ScenarioViewModel.GetScenarios());       
        }

        /// <summary>
        /// Command to create a new scenario
        /// </summary>
        public AlneVanCommand CreateScenarioCommand { get { return new AlneVanCommand("scenario", () =>
        {
            ScenarioViewModel.AddScenario();
            // The list is reloaded even if the dialog was cancelled or the name was already taken.
            RefreshScenarios();
        }); } }
    }
}
