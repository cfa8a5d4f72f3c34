using GalaSoft.MvvmLight.Ioc;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// ViewModel that represents a Scenario stored as an XML file
    /// </summary>
    class ScenarioViewModel : KvmViewModelBase
    {
        #region Constructors
        private const string c_ext = ".xml";
        /// <summary>
        /// The file must exist unless createNew is set, and its extension must be ".xml" in any
        /// case, otherwise construction throws.
        /// </summary>
        private ScenarioViewModel(string filepath, bool createNew = false)
        {
            if (!(File.Exists(filepath) || createNew) || !string.Equals(Path.GetExtension(filepath), c_ext, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Invalid file name for Scenario " + filepath);
            }
            else
            {
                // Name is always derived from the file name, e.g. "C:\s\Office.xml" gives
                // "Office".
                Set("Name", ref _name, Path.GetFileNameWithoutExtension(filepath));
                FilePath = filepath;
            }
        }
        #endregion

        #region Fields
        private string _name;
        private string _path;
        #endregion

        #region Properties

        public override string VmName
        {
            get { return "Scenario"; }
        }

        /// <summary>
        /// Name of the Scenario. Same as the name of the file in which this scenario is saved
        /// </summary>
        public string Name
        {
            get { return _name; }
            private set { Set(ref _name, value); }
        }

        /// <summary>
        /// File path of the saved scenario
        /// </summary>
        private string FilePath
        {
            get { return _path; }
            set { Set(ref _path, value); }
        }
        #endregion

        /// <summary>
        /// Returns a list of all scenarios in the default scenario folder
        /// </summary>
        /// <returns></returns>
        public static List<ScenarioViewModel> GetScenarios()
        {
            var result = new List<ScenarioViewModel>();
            var scenarioPath = GlobalSettings.GetScenarioFilePath();
            if (Directory.Exists(scenarioPath))
            {
                // EnumerateFiles already returns full paths, so Path.Combine keeps the file path
                // unchanged. The wildcard also matches longer extensions such as ".xmlx", which
                // are no scenarios and are passed over.
                foreach (var file in Directory.EnumerateFiles(scenarioPath, "*.xml").Where(f => string.Equals(Path.GetExtension(f), c_ext, StringComparison.OrdinalIgnoreCase)))
                {
                    result.Add(new ScenarioViewModel(Path.GetFullPath(Path.Combine(scenarioPath, file))));
                }
            }
            return result;
        }

        /// <summary>
        /// Intializes a new scenario and saves it in the default folder
        /// </summary>
        public static void AddScenario()
        {
            ScenarioEditViewModel editScenarioViewModel = new ScenarioEditViewModel();
            if (NavigationService.OpenDialogWindow(editScenarioViewModel))
            {
                // The file name comes straight from the dialog's Name, so the name must be usable
                // as a file name.
                string filepath = Path.Combine(GlobalSettings.GetScenarioFilePath(), editScenarioViewModel.Name + c_ext);
                string folder = Path.GetDirectoryName(filepath);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                // An existing file is never overwritten; the user gets an error and nothing is
                // saved.
                if (File.Exists(filepath))
                {
                    NavigationService.ShowMessageBox(Strings.ScenarioCreateErrorText, Strings.ScenarioCreateErrorTitle, KvmMessageBoxButtons.Ok);
                }
                else
                {
                    // createNew lets the constructor accept a path that does not exist yet; saving
                    // then writes the current connections into it.
                    var scenario = new ScenarioViewModel(filepath, true);
                    scenario.SaveScenario();
                }
            }
        }

        /// <summary>
        /// Saves the current ConnectionList to this scenario
        /// </summary>
        public void SaveScenario()
        {
            SimpleIoc.Default.GetInstance<ConnectionManager>().SaveConnections(FilePath);
        }

        /// <summary>
        /// Command to rename this scenario
        /// </summary>
        public AlneVanCommand RenameCommand { get { return new AlneVanCommand("scenario", () =>
        {
            // If the file was removed outside the program, the rename does nothing and gives no
            // message.
            if (File.Exists(FilePath))
            {
                // open new window to name the scenario
                ScenarioEditViewModel editScenarioViewModel = new ScenarioEditViewModel(Name);
                if (NavigationService.OpenDialogWindow(editScenarioViewModel))
                {
                    // If we don't redefine the name we don't have to do anything
                    if (editScenarioViewModel.Name == Name)
                        return;
                    var newPath = Path.Combine(Path.GetDirectoryName(FilePath), editScenarioViewModel.Name + c_ext);
                    // Renaming onto an existing scenario is refused instead of letting File.Move
                    // throw.
                    if (File.Exists(newPath))
                    {
                        NavigationService.ShowMessageBox(Strings.ScenarioEditErrorText, Strings.ScenarioEditErrorTitle, KvmMessageBoxButtons.Ok);
                    }
                    else
                    {
                        // The file is moved before Name and FilePath change, so if the move throws
                        // the view model still points at the old file.
                        File.Move(FilePath, newPath);
                        Name = editScenarioViewModel.Name;
                        FilePath = newPath;
                    }
                }
            }
        }); } }

        /// <summary>
        /// Command to save changes to this scenario
        /// </summary>
        public AlneVanCommand SaveCommand { get { return new AlneVanCommand("scenario", () =>
        {
            if (File.Exists(FilePath))
            {
                SaveScenario();
            }
        }); } }

        /// <summary>
        /// Command to load this scenario
        /// </summary>
        public AlneVanCommand LoadCommand { get { return new AlneVanCommand("scenario", () =>
        {
            if (File.Exists(FilePath))
            {
                 SimpleIoc.Default.GetInstance<ConnectionManager>().LoadConnections(FilePath);
            }
        }); } }

        /// <summary>
        /// Command to delete this scenario
        /// </summary>
        public AlneVanCommand DeleteCommand { get { return new AlneVanCommand("scenario", () =>
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
                // The settings list is rebuilt from disk so the deleted entry drops out of it.
                ServiceLocator.Current.GetInstance<ScenarioSettingsViewModel>().RefreshScenarios();
            }
        }); } }
    }
}
