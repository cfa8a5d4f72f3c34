/*
 * Scans a folder of update images, sorts them into four lists by target device, and runs update
 * commands against the extenders the user has checked. A refresh happens at construction, after a
 * folder is chosen, or through the refresh command. It clears the lists, reads the folder tree on
 * a thread-pool thread in LoadBitmaps and queues each parsed image onto the UI dispatcher. The
 * user picks one image per list through the Selected* properties, and the commands read those
 * picks together with SelectedExtenders, which recomputes the active, checked extenders on each
 * read. Each update command skips extenders whose IsUpdating is set, and StartGeneralUpdate chains
 * the UVX, MC and module commands in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.Update;
using KVM.GUI.Localization;
using KVM.GUI.Utils;

namespace KVM.GUI.ViewModel
{
    using System.Reflection;
    using log4net;

    partial class UpdateManagmentViewModel : KvmViewModelBase
    {
        /// <summary>
        /// Logger named after the declaring type, which is found by reflection at type
        /// initialisation.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Sidebar caption comes from the localized resource strings.
        /// </summary>
        public override string VmName { get { return Strings.SidebarUpdateManagment; } }
        public UpdateManagmentViewModel()
        {
            // The four lists must exist before RefreshUpdates runs below, because its first steps
            // clear them. They are created once here and afterwards only cleared and refilled, so
            // view bindings keep pointing at the same instances.
            MvxUpdates = new ObservableCollection<BaseKvmUpdate>();
            UvxUpdates = new ObservableCollection<BaseKvmUpdate>();
            McUpdates = new ObservableCollection<BaseKvmUpdate>();
            FlexUpdates = new ObservableCollection<BaseKvmUpdate>();
            // Loads images at once if a folder is configured; when UpdateImageFolder is null the
            // command returns without touching the lists.
            RefreshUpdates.Execute(null);
        }

        /// <summary>
        /// Deferred LINQ query: the filter on BaseKvmExtender.Active runs again on every
        /// enumeration, so it reflects the extenders' state at that moment.
        /// </summary>
        public IEnumerable<ExtenderViewModelBase> OnlyActiveExtenders
        {
            get { return GetUIExtenderManager().AllExtenderViewModels.Where(ext => ext.BaseKvmExtender.Active); }
        }

        /// <summary>
        /// switch update image dir
        /// </summary>
        public string UpdateImageFolder
        {
            // Backed by the global settings rather than a field, so the value is shared with any
            // other reader of GlobalSettings.Current.
            get { return GlobalSettings.Current.UpdateImageFolder; }
            set
            {
                GlobalSettings.Current.UpdateImageFolder = value;
                RaisePropertyChanged("UpdateImageFolder");
                // Every assignment, even of the same path, reloads the image lists; the property
                // notification is raised before the reload begins.
                RefreshUpdates.Execute(null);
            }
        }

        /// <summary>
        /// Each read builds a new command instance; the same holds for every command property
        /// below.
        /// </summary>
        public ICommand SpecifyUpdateFolder
        {
            get
            {
                return new AlneVanCommand("update", () =>
                                                       {
                                                           var dlg = new System.Windows.Forms.FolderBrowserDialog();
                                                           dlg.Description = Strings.SelectUpdateImageFolder;
                                                           dlg.ShowNewFolderButton = true;
                                                           // The dialog opens at the current folder only when
                                                           // one is set and still exists on disk; otherwise the
                                                           // dialog uses its own default start path.
                                                           if (!string.IsNullOrEmpty(UpdateImageFolder) && Directory.Exists(UpdateImageFolder))
                                                           {
                                                               dlg.SelectedPath = UpdateImageFolder;
                                                           }
                                                           System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                                                           if (result == System.Windows.Forms.DialogResult.OK)
                                                           {
                                                               // Assigning through the property rather than the
                                                               // settings object is what triggers the reload;
                                                               // cancelling the dialog leaves the folder and the
                                                               // lists unchanged.
                                                               UpdateImageFolder = dlg.SelectedPath;
                                                           }
                                                       });
            }
        }

        /// <summary>
        /// Set true by RefreshUpdates while LoadBitmaps runs and false in its finally block, so it
        /// also returns to false after a failed load.
        /// </summary>
        private bool _loading;
        public bool Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                _loading = value;
                RaisePropertyChanged("Loading");
            }
        }

        /// <summary>
        /// Computed from the settings on each read. No change notification is raised for this or
        /// CollapsedIfRelease here, so the view sees a changed setting only when it reads the
        /// binding again.
        /// </summary>
        public Visibility IsCopyAppToFactroyEnabled
        {
            get
            {
                return GlobalSettings.Current.EnableCopyAppToFactory ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Inverse of the release flag: Visible when ReleaseMode is false, Collapsed when it is
        /// true.
        /// </summary>
        public Visibility CollapsedIfRelease
        {
            get
            {
                return GlobalSettings.Current.ReleaseMode ?
                    Visibility.Collapsed : Visibility.Visible;
            }
        }

        public RelayCommand RefreshUpdates
        {
            get
            {
                // Async lambda: the clearing and the Loading flag run on the caller's thread,
                // while the directory scan is moved to the thread pool by Task.Run.
                return new RelayCommand(async () =>
                {
                    // With no folder configured, nothing is cleared and Loading is never set.
                    if (UpdateImageFolder == null) return;
                    MvxUpdates.Clear();
                    UvxUpdates.Clear();
                    McUpdates.Clear();
                    FlexUpdates.Clear();

                    Loading = true;
                    try
                    {
                        // Exceptions from the scan, such as an I/O error during enumeration, are
                        // caught here and logged; adds already queued to the dispatcher before the
                        // failure still take place.
                        await Task.Run(() => LoadBitmaps());
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Loading update images failed", ex);
                    }
                    finally
                    {
                        Loading = false;
                    }
                });
            }
        }

        private void LoadBitmaps()
        {
            // A missing folder is logged at info level and the load ends with the lists left
            // empty.
            if (!Directory.Exists(UpdateImageFolder))
            {
                _logger.Info("UpdateImageFolder doesn't exist (\"" + UpdateImageFolder + "\")");
                return;
            }

            // The extension test below uses the default, case-sensitive string comparison, so
            // "image.bmp" is kept while "image.BMP" is skipped.
            var types = new[] {".bmp", ".bin"};
            // Walks every subfolder; the enumeration is lazy, so access errors surface inside the
            // foreach rather than here.
            var files = Directory.EnumerateFiles(UpdateImageFolder, "*", SearchOption.AllDirectories);
            foreach (var f in files)
            {
                // Declared inside the loop, so each dispatcher lambda below captures its own
                // instance rather than the one from the last file.
                BaseKvmUpdate upd;
                var extension = Path.GetExtension(f);
                if (string.IsNullOrEmpty(extension) || !types.Contains(extension))
                    continue;
                // Only ".bmp" and ".bin" reach this point, so this test separates the two kinds.
                if (extension.Contains("bin"))
                {
                    // The order of checks decides the type: a .bin that passes the Flex test is
                    // taken as Flex even if it would also pass the UVX test, and any .bin failing
                    // both becomes a KvmMCUpdate with no further check.
                    if (KvmFlexUpdate.IsValidUpdate(f))
                        upd = new KvmFlexUpdate(f);
                    else if (KvmUVXUpdate.IsValidUVXUpdate(f))
                        upd = new KvmUVXUpdate(f);
                    else
                        upd = new KvmMCUpdate(f);
                }
                else
                {
                    // Each .bmp is taken as a KvmUpdate, the module image type that SendUpdate and
                    // SendAndStartUpdate pass on.
                    upd = new KvmUpdate(f);
                }

                // The lists are bound to the view and are changed on the UI thread, so each add is
                // queued through the dispatcher; without a current WPF Application nothing is
                // added at all. BeginInvoke returns at once, so adds may run after this method has
                // returned.
                if (global::System.Windows.Application.Current != null)
                    switch (upd.Target)
                    {
                        case BaseKvmUpdate.UpdateTarget.UVX:
                            Application.Current.Dispatcher.BeginInvoke((Action) (() => UvxUpdates.Add(upd)));
                            break;
                        case BaseKvmUpdate.UpdateTarget.Flex:
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => FlexUpdates.Add(upd)));
                            break;
                        // The module images (KvmUpdate) of every target share one list and one
                        // selection.
                        case BaseKvmUpdate.UpdateTarget.COPPER:
                        case BaseKvmUpdate.UpdateTarget.LWL:
                        case BaseKvmUpdate.UpdateTarget.SVX:
                        case BaseKvmUpdate.UpdateTarget.MVX:
                        case BaseKvmUpdate.UpdateTarget.MX:
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => MvxUpdates.Add(upd)));
                            break;
                        case BaseKvmUpdate.UpdateTarget.MC:
                        case BaseKvmUpdate.UpdateTarget.SC:
                            Application.Current.Dispatcher.BeginInvoke((Action) (() => McUpdates.Add(upd)));
                            break;
                        // Targets not listed above appear in no list and are only logged as a
                        // warning.
                        default:
                            _logger.Warn("Switching Manager currently ignores updates for target device " + upd.Target.ToString());
                            break;
                    }
            }
        }

        /// <summary>
        /// Private setters mean no code outside this class can swap the instances the view is bound
        /// to.
        /// </summary>
        public ObservableCollection<BaseKvmUpdate> MvxUpdates { get; private set; }
        public ObservableCollection<BaseKvmUpdate> UvxUpdates { get; private set; }
        public ObservableCollection<BaseKvmUpdate> McUpdates { get; private set; }
        public ObservableCollection<BaseKvmUpdate> FlexUpdates { get; private set; }


        /// <summary>
        /// Plain backing field with change notification; RefreshUpdates clears the lists but does
        /// not reset this or the other three selections.
        /// </summary>
        private BaseKvmUpdate _selectedMvxUpdate;
        /// <summary>
        /// selected update (bitmap) for MVX modules
        /// </summary>
        public BaseKvmUpdate SelectedMvxUpdate
        {
            get { return _selectedMvxUpdate; }
            set
            {
                // Any BaseKvmUpdate can be assigned; SendUpdate and SendAndStartUpdate pass it on
                // only when it is a KvmUpdate and pass null otherwise.
                _selectedMvxUpdate = value;
                RaisePropertyChanged("SelectedMvxUpdate");
            }
        }

        private BaseKvmUpdate _selectedUvxUpdate;
        /// <summary>
        /// selected Update Image for UVX
        /// </summary>
        public BaseKvmUpdate SelectedUvxUpdate
        {
            get { return _selectedUvxUpdate; }
            set
            {
                // StartUVXUpdate passes this value unchanged to StartLocalUpdate.
                _selectedUvxUpdate = value;
                RaisePropertyChanged("SelectedUvxUpdate");
            }
        }
        private BaseKvmUpdate _selectedMcUpdate;
        /// <summary>
        /// selected Update Image for MC
        /// </summary>
        public BaseKvmUpdate SelectedMcUpdate
        {
            get { return _selectedMcUpdate; }
            set
            {
                // StartMCUpdate passes this value unchanged to StartLocalUpdate.
                _selectedMcUpdate = value;
                RaisePropertyChanged("SelectedMcUpdate");
            }
        }

        private BaseKvmUpdate _selectedFlexUpdate;
        /// <summary>
        /// selected Update Image for Flexline
        /// </summary>
        public BaseKvmUpdate SelectedFlexUpdate
        {
            get { return _selectedFlexUpdate; }
            set
            {
                // Read by the three FlexLine commands, each of which passes it with a different
                // mode.
                _selectedFlexUpdate = value;
                RaisePropertyChanged("SelectedFlexUpdate");
            }
        }

        /// <summary>
        /// Extenders which are selected for updates
        /// </summary>
        public List<ExtenderViewModelBase> SelectedExtenders
        {
            // Builds a fresh list on each read from the active extenders whose CheckedForUpdate is
            // set; the commands raise a change for this name so the view reads it again.
            get { return OnlyActiveExtenders.Where(x => x.CheckedForUpdate).ToList(); }
        }

        /// <summary>
        /// Command to select all extenders for update.
        /// </summary>
        public ICommand SelectAllForUpdate
        {
            get
            {
                // Toggles the group as a whole: if every idle extender is already checked, all are
                // unchecked, otherwise all are checked. Example: three idle extenders with two
                // checked gives select = true, and all three end checked; a second run unchecks
                // all three. With no idle extender, All returns true and nothing changes.
                // Extenders that are updating keep their state.
                return new AlneVanCommand("Update",
                                           () =>
                                               {
                                                   // collect selectable extender
                                                   var selectAbleExtenders = OnlyActiveExtenders.Where(ext => !ext.IsUpdating);
                                                   // get alredySelectedExtender
                                                   bool select = !selectAbleExtenders.All(x => x.CheckedForUpdate);
                                                   // change select state of those
                                                   foreach (var se in selectAbleExtenders)
                                                       se.CheckedForUpdate = select;
                                                   // update the list of selected Extenders
                                                   RaisePropertyChanged("SelectedExtenders");
                                               });
            }
        }

        /// <summary>
        /// send the currently selected Image (can only be an Extender Image, for MVX module, use SendAndStartUpdate)
        /// </summary>
        public ICommand SendUpdate
        {
            get
            {
                // Only transfers the image, with no start step. OnUpdateProcessStarted runs for
                // each extender after SendUpdate with no check of any result, unlike the commands
                // that test the return value of SendAndExecuteUpdate or StartLocalUpdate.
                return new AlneVanCommand("Update",
                                         () =>
                                             {
                                                 // send update to all extenders that are selected but currently not
                                                 // updating
                                                 foreach (var sext in SelectedExtenders.Where(ext => !ext.IsUpdating))
                                                 {
                                                     // Yields null when there is no selection or the
                                                     // selection is not a module image, and that null is
                                                     // passed to SendUpdate.
                                                     var update = SelectedMvxUpdate is KvmUpdate
                                                                      ? (KvmUpdate) SelectedMvxUpdate
                                                                      : null;
                                                     sext.BaseKvmExtender.SendUpdate(update, false);
                                                     sext.OnUpdateProcessStarted();
                                                 }
                                                 // notify the view on the possible changes to the selectedExtender list
                                                 RaisePropertyChanged("SelectedExtenders");
                                             });
            }
        }

        /// <summary>
        /// start the update for all selected extenders
        /// </summary>
        public ICommand StartUpdate
        {
            get
            {
                // Carries no image: ExecuteUpdate acts on whatever was sent to the extender
                // before, such as through SendUpdate.
                return new AlneVanCommand("Update",
                                         () =>
                                             {
                                                 // send the update command to all selected extenders that are
                                                 // not currently updating
                                                 foreach (var ext in SelectedExtenders.Where(ext => !ext.IsUpdating))
                                                 {
                                                     ext.BaseKvmExtender.ExecuteUpdate();
                                                     ext.OnUpdateProcessStarted();
                                                 }
                                                 // notify the view on the possible changes to the selectedExtender list
                                                 RaisePropertyChanged("SelectedExtenders");
                                             });
            }
        }

        /// <summary>
        /// app2fact for all mvx modules in the selected extenders
        /// </summary>
        public ICommand StartCopyAppToFactory
        {
            get
            {
                // Unlike the other commands, this one does not call OnUpdateProcessStarted for the
                // extenders it reaches.
                return new AlneVanCommand("Update",
                                         () =>
                                             {
                                                 // send the copyToFactory command to all selected extenders
                                                 // (the extender will copy all modules by themselves)
                                                 foreach (var ext in SelectedExtenders.Where(ext => !ext.IsUpdating))
                                                 {
                                                     ext.BaseKvmExtender.StartApp2Fact();
                                                 }
                                                 // notify the view on the possible changes to the selectedExtender list
                                                 RaisePropertyChanged("SelectedExtenders");
                                             });
            }
        }

        /// <summary>
        /// switch between FlexLine and EasyLine at the extender.
        /// Be sure the mvx module is compatible with the extender <b>BEFORE</b> sending this command.
        /// </summary>
        public ICommand ToggleFlexEasy
        {
            get
            {
                // Wraps ToggleFlexEasyOnSelectedExtenders in a command of the same kind as the
                // others.
                return new AlneVanCommand("Update", new Action(ToggleFlexEasyOnSelectedExtenders));
            }
        }

        /// <summary>
        /// send and start the selected mvx update for all selected Extenders.
        /// The Update Image must be somewhere on disk.
        /// This command is the combination of the SendUpdate and StartUpdate command.
        /// </summary>
        public ICommand SendAndStartUpdate
        {
            get
            {
                return new AlneVanCommand("Update",
                                         () =>
                                             {
                                                 // send the Update to the mvx module of all selected extenders
                                                 foreach (var ext in SelectedExtenders.Where(ext => !ext.IsUpdating)
                                                     )
                                                 {
                                                     // The as-cast passes null when the selection is not
                                                     // a KvmUpdate; OnUpdateProcessStarted runs only for
                                                     // extenders where SendAndExecuteUpdate returns true.
                                                     if (ext.BaseKvmExtender.SendAndExecuteUpdate((SelectedMvxUpdate as KvmUpdate), false))
                                                         ext.OnUpdateProcessStarted();
                                                 }
                                                 // notify the view on the possible changes to the selectedExtender list
                                                 RaisePropertyChanged("SelectedExtenders");
                                             });
            }
        }


        /// <summary>
        /// start the uvx update
        /// </summary>
        public ICommand StartUVXUpdate
        {
            get
            {
                // StartLocalUpdate receives the UVX selection, and only a true result leads to
                // OnUpdateProcessStarted for that extender.
                return new AlneVanCommand("Update",
                                         () =>
                                             {
                                                 // send the update
                                                 foreach (var ext in SelectedExtenders.Where(ext => !ext.IsUpdating))
                                                     if (ext.BaseKvmExtender.StartLocalUpdate(SelectedUvxUpdate, false))
                                                         ext.OnUpdateProcessStarted();
                                                 // notify the view of changes
                                                 RaisePropertyChanged("SelectedExtenders");
                                             });
            }
        }

        /// <summary>
        /// start the mikrocontroller update
        /// </summary>
        public ICommand StartMCUpdate
        {
            get
            {
                // Same pattern as StartUVXUpdate, with the MC selection.
                return new AlneVanCommand("Update",
                                         () =>
                                             {
                                                 // start the update
                                                 foreach (var ext in SelectedExtenders.Where(ext => !ext.IsUpdating))
                                                     if (ext.BaseKvmExtender.StartLocalUpdate(SelectedMcUpdate, false))
                                                         ext.OnUpdateProcessStarted();
                                                 // notify the view on possible changes in the SelectedExtenders list
                                                 RaisePropertyChanged("SelectedExtenders");
                                             });
            }
        }

        /// <summary>
        /// only send a local flexline update
        /// </summary>
        public ICommand SendFlexLineUpdate
        {
            get
            {
                // The three FlexLine commands differ only in the mode passed to StartUpdate: 0
                // here, 1 in CopyFlexLineUpdate and 2 in SendAndCopyFlexLineUpdate.
                return new AlneVanCommand("Update", () =>
                    {
                        foreach (var ext in SelectedExtenders.Where(ext => !ext.IsUpdating))
                        {
                            // A selected extender that is not a BaseFlexKvmExtender is skipped.
                            // Mode 0 is the send-only variant.
                            var flex = ext.BaseKvmExtender as BaseFlexKvmExtender;
                            if (flex != null && flex.StartUpdate(SelectedFlexUpdate,
                                                                                       0))
                                ext.OnUpdateProcessStarted();
                        }
                        // Raised after the loop even when no selected extender was a FlexLine one.
                        RaisePropertyChanged("SelectedExtenders");
                    });
            }
        }

        /// <summary>
        /// only copy a local flexline update
        /// </summary>
        public ICommand CopyFlexLineUpdate
        {
            get
            {
                return new AlneVanCommand("Update", () =>
                    {
                        foreach (var ext in SelectedExtenders.Where(ext => !ext.IsUpdating))
                        {
                            var flex = ext.BaseKvmExtender as BaseFlexKvmExtender;
                            // Mode 1 is the copy-only variant, with the same skipping of extenders
                            // that are not BaseFlexKvmExtender.
                            if (flex != null && flex.StartUpdate(SelectedFlexUpdate,
                                                                                       1))
                                ext.OnUpdateProcessStarted();
                        }
                        RaisePropertyChanged("SelectedExtenders");
                    });
            }
        }

        /// <summary>
        /// send and copy a local flexline update
        /// </summary>
        public ICommand SendAndCopyFlexLineUpdate
        {
            get
            {
                return new AlneVanCommand("Update", () =>
                    {
                        foreach (var ext in SelectedExtenders.Where(ext => !ext.IsUpdating))
                        {
                            var flex = ext.BaseKvmExtender as BaseFlexKvmExtender;
                            // Mode 2 sends and copies in one command.
                            if (flex != null && flex.StartUpdate(SelectedFlexUpdate,
                                                                                       2))
                                ext.OnUpdateProcessStarted();
                        }
                        RaisePropertyChanged("SelectedExtenders");
                    });
            }
        }


        // ReSharper disable once InconsistentNaming
        /// <summary>
        /// start UVX, Mikro and MVX updates (not copyToFact and not switch FlexLine/EasyLine)
        /// </summary>
        public ICommand StartGeneralUpdate
        {
            get
            {
                // Runs the three commands in this order, and each one rebuilds SelectedExtenders
                // and its own IsUpdating filter when it runs. Whether a later command reaches an
                // extender therefore depends on that extender's IsUpdating value after the earlier
                // commands. The FlexLine, copy-to-factory and FlexLine/EasyLine commands are not
                // part of this chain.
                return new AlneVanCommand("Update", () =>
                    {
                        // Each property read creates a new command, which is executed at once with
                        // no parameter.
                        StartUVXUpdate.Execute(null);
                        StartMCUpdate.Execute(null);
                        SendAndStartUpdate.Execute(null);
                    });
            }
        }
    }
}
