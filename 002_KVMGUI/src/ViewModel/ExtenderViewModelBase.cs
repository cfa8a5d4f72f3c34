/*
 * Wraps one BaseKvmExtender for the views: most properties pass straight through to it, while
 * State, PartnerName and the preview bitmap are worked out from it. The constructor subscribes to
 * the extender's property, layout and preview events. A property change re-raises a fixed set of
 * derived properties through Refresh, and preview content becomes a frozen bitmap plus packet
 * counters. The three UIInteraction methods take the manager's current local, remote and share
 * partner selections. They record this view model in the manager and connect or share according to
 * CurrentUIInteractionState.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using KVM.GUI.Enumerations;
using KVM.GUI.Interfaces;
using KVM.GUI.Localization;
using KVM.GUI.Model;
using KVM.GUI.Utils;
using KVM.GUI.ViewModel.TreeView;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.PermissionSystem;
using KVM.Protocol.Preview;
using KVM.Utilities;
using KVM.Utilities.Extensions;
using log4net;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// One extender as the views show it (tile, list row, tree node): its state, partner and
    /// preview, and its part in the connect and share interaction that the UI extender manager
    /// drives through Checked and the three selections.
    /// </summary>
    internal abstract class ExtenderViewModelBase : TreeViewItemViewModel, IExtenderInteraction, IListSelectionObject
    {
        /// <summary>
        /// Written only by Connect, when it refuses a connection because of a firmware conflict.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set once in the constructor; every pass-through property and every command reads this
        /// same extender.
        /// </summary>
        private readonly BaseKvmExtender _extender;
        /// <summary>
        /// Set true on the extender that starts a share in UIInteraction_BeginShare, and on the
        /// partner of a chosen extender through HighlightPartner.
        /// </summary>
        private bool _interactionMode;
        private bool _checkedForUpdate;
        /// <summary>
        /// Null until the first preview arrives, then replaced by a new frozen bitmap on each
        /// preview event.
        /// </summary>
        private ImageSource _previewImageSource;
        /// <summary>
        /// Both counters only grow in the preview handler until ResetPacketCounter sets them back
        /// to zero.
        /// </summary>
        private int _totalPacketCount;
        private int _totalPacketFail;

        protected ExtenderViewModelBase(BaseKvmExtender extender) : base(null)
        {
            _extender = extender;
            _extender.PropertyChanged += Extender_PropertyChanged;
            // The UI extender manager is looked up when a layout request fires, not here, and it
            // receives this view model in place of the extender as sender.
            _extender.UpdateUILayoutRequested += (sender, e) => GetUIExtenderManager().UpdateLayoutRequested(this, e);
            _extender.PreviewImageContentChanged += Extender_PreviewImageContentChanged;
        }

        #region Extender

        public BaseKvmExtender BaseKvmExtender
        {
            get { return _extender; }
        }

        /// <summary>
        /// The same object as BaseKvmExtender, so a selection list row leads back to the extender
        /// itself.
        /// </summary>
        public object BusinessObject
        {
            get { return _extender; }
        }

        public ExtenderId Address
        {
            get { return _extender.ExtenderID; }
        }

        public override string VmName
        {
            get { return DisplayName; }
        }

        public string Name
        {
            get { return _extender.Name; }
            set { _extender.Name = value; }
        }

        public override string DisplayName
        {
            get { return _extender.DisplayName; }
        }

        public string Id
        {
            get { return _extender.Id; }
        }

        public string VersionUI
        {
            get { return _extender.FirmwareVersionFormatted; }
        }

        /// <summary>
        /// A protocol version conflict message replaces the update info whenever the extender has
        /// one.
        /// </summary>
        public string AdditionalInformationUI
        {
            get { return _extender.HasProtocolVersionConflict ? _extender.ProtocolVersionConflictMessage : _extender.UpdateInfoMessage; }
        }

        public ExtenderUIType ExtenderUIType
        {
            get { return _extender.IsMultihead ? ExtenderUIType.Multihead : ExtenderUIType.Single; }
        }

        /// <summary>
        /// A firmware conflict wins over every other state; a remote that views a shared local
        /// is sharing.
        /// </summary>
        public ExtenderState State
        {
            // The checks run in order and the first match wins. An active extender that is both
            // passive multicast and connected gives Sharing. An active one with a VideoPartner but
            // IsConnected false still gives Connected. An inactive one with a firmware conflict
            // gives IncompatibleFWVersion, not Disconnected.
            get
            {
                if (_extender.HasProtocolVersionConflict)
                    return ExtenderState.IncompatibleFWVersion;
                if (!_extender.Active)
                    return ExtenderState.Disconnected;
                if (_extender.IsPassiveMulticast)
                    return ExtenderState.Sharing;
                if (_extender.IsConnected || _extender.VideoPartner != null)
                    return ExtenderState.Connected;
                if (_extender.IsStaticPartnerMode)
                    return ExtenderState.StaticPartner;
                return ExtenderState.Free;
            }
        }

        public string ExtenderStateText
        {
            get { return State.GetLocalizedEnumValueDisplayName(typeof(Strings)); }
        }

        /// <summary>
        /// The view model of the extender this one sends video to or receives it from.
        /// </summary>
        public ExtenderViewModelBase Partner
        {
            get
            {
                // The video partner wins over the USB partner. Its view model is found by
                // ExtenderID among all view models the manager holds, so the result is null when
                // there is no partner or no view model matches.
                IKvmExtender partner = _extender.VideoPartner ?? _extender.UsbPartner;
                return partner == null ? null : GetUIExtenderManager().AllExtenderViewModels.FirstOrDefault(x => x.Address == partner.ExtenderID);
            }
        }

        public string PartnerName
        {
            // With only a USB partner that has no view model, both fallbacks are null and the text
            // becomes "<" + Strings.NotConnected + ">".
            get { return Partner?.DisplayName ?? _extender.VideoPartner?.DisplayName ?? string.Format("<{0}>", Strings.NotConnected); }
        }

        public string CurrentUserName
        {
            get { return _extender.CurrentUser?.Name; }
        }

        public bool HasStaticPartner
        {
            get { return _extender.IsStaticPartnerMode; }
        }

        public bool IsExtenderPart
        {
            get { return false; }
        }

        public bool VIDActive
        {
            get { return _extender.VIDActive; }
        }

        public bool USBActive
        {
            get { return _extender.USBActive; }
        }

        public bool USBUriMode
        {
            get { return _extender.USBUriMode; }
        }

        public bool IsUpdating
        {
            get { return _extender.IsUpdating; }
        }

        public int UpdateStatus
        {
            get { return _extender.UpdateStatus; }
        }

        /// <summary>
        /// The grid shows the extenders the logged-in user may use.
        /// </summary>
        public bool ShowInGridView
        {
            // Without a logged-in user this is false. The allowed list is asked for again on every
            // read, so a raised change reflects the current user's rights.
            get { return PermissionService.CurrentGUIUser?.GetAllAllowedExtenders().Contains(_extender) ?? false; }
        }

        public virtual bool MvcEnabled
        {
            get { return false; }
        }

        #endregion

        #region Refresh

        private void Extender_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null name would make the manager rerun the interaction, which only the view
            // model's own changes do.
            Refresh(e.PropertyName ?? string.Empty);
        }

        /// <summary>
        /// Raises the property and everything worked out from the extender.
        /// </summary>
        public void Refresh(string propName)
        {
            // The given name goes first, then the four derived properties, whichever extender
            // property changed, because each of them may depend on it.
            RaisePropertyChanged(propName);
            RaisePropertyChanged(nameof(State));
            RaisePropertyChanged(nameof(ExtenderStateText));
            RaisePropertyChanged(nameof(PartnerName));
            RaisePropertyChanged(nameof(DisplayName));
        }

        public void RefreshPartner(string propName)
        {
            // Lets a change on this extender update the texts its partner shows; it does nothing
            // when there is no partner.
            Partner?.Refresh(propName);
        }

        #endregion

        #region Update

        public bool CheckedForUpdate
        {
            get { return _checkedForUpdate; }
            set { Set(ref _checkedForUpdate, value); }
        }

        /// <summary>
        /// Only these two are raised, because both read the extender directly and keep no copy
        /// here.
        /// </summary>
        public void OnUpdateProcessStarted()
        {
            RaisePropertyChanged(nameof(IsUpdating));
            RaisePropertyChanged(nameof(UpdateStatus));
        }

        #endregion

        #region Preview

        public virtual bool ShowPreview
        {
            // Remotes never show a preview, nor does any extender while grid preview is off in the
            // global settings; subclasses may override.
            get { return !_extender.IsRemote && GlobalSettings.Current.EnableGridPreview; }
        }

        public ImageSource PreviewImageSource
        {
            get { return _previewImageSource; }
        }

        /// <summary>
        /// Preview pixel packets received since the last reset.
        /// </summary>
        public int TotalPacketCount
        {
            get { return _totalPacketCount; }
        }

        /// <summary>
        /// Previews that did not come complete since the last reset.
        /// </summary>
        public int TotalPacketFail
        {
            get { return _totalPacketFail; }
        }

        public void ResetPacketCounter()
        {
            _totalPacketCount = 0;
            _totalPacketFail = 0;
            RaisePropertyChanged(nameof(TotalPacketCount));
            RaisePropertyChanged(nameof(TotalPacketFail));
        }

        /// <summary>
        /// Turns the preview buffer (3 bytes R, G, B per pixel) into a frozen bitmap, which any
        /// thread may hand to the view.
        /// </summary>
        private void Extender_PreviewImageContentChanged(object sender, PreviewImageContentChangedEventArgs e)
        {
            KvmPreviewImage image = e.NewImageContent;
            // TotalPackets of each image is added, so the count covers every preview since the
            // last reset.
            _totalPacketCount += image.TotalPackets;
            // An incomplete image is still shown; it only adds one to the fail counter.
            if (!image.IsImageComplete)
            {
                _totalPacketFail++;
            }
            // The stride is width times 3 bytes, e.g. width 160 gives 480 bytes per row, so the
            // buffer must hold 480 × height bytes.
            BitmapSource bitmap = BitmapSource.Create(image.BitmapWidth, image.BitmapHeight, 96, 96, PixelFormats.Rgb24, null,
                image.GetImageBuffer(), image.BitmapWidth * 3);
            bitmap.Freeze();
            _previewImageSource = bitmap;
            RaisePropertyChanged(nameof(PreviewImageSource));
            RaisePropertyChanged(nameof(TotalPacketCount));
            RaisePropertyChanged(nameof(TotalPacketFail));
        }

        #endregion

        #region Interaction

        public bool InteractionMode
        {
            get { return _interactionMode; }
            set { Set(ref _interactionMode, value); }
        }

        /// <summary>
        /// Whether this extender is chosen for the interaction; a multiview remote is also chosen
        /// through one of its parts.
        /// </summary>
        protected virtual bool IsChosen
        {
            // Base rule is the plain Checked flag; subclasses widen it as the summary says.
            get { return Checked; }
        }

        /// <summary>
        /// Only one local and one remote are chosen at a time: choosing one unchooses the one
        /// chosen before on the same side (the remote whose local is being shared stays).
        /// </summary>
        public void UIInteraction_AllowOnlyOne(LocalExtenderViewModel local, RemoteExtenderViewModel remote, RemoteExtenderViewModel sharePartner)
        {
            // An extender that is not chosen never unchooses another one.
            if (!IsChosen)
                return;
            // Only the manager's selection on this extender's own side is compared. For example,
            // with local A selected, checking local B gives before = A, which is neither B nor the
            // share partner (a remote), so A is unchosen.
            ExtenderViewModelBase before = _extender.IsRemote ? (ExtenderViewModelBase)remote : local;
            if (before != null && before != this && before != sharePartner)
            {
                before.Unchoose();
            }
        }

        /// <summary>
        /// IDLE: a chosen local and a chosen remote are connected. REMOTE_SHARE: the chosen remote
        /// joins the local the share partner shows. LOCAL_SHARE: the chosen remote joins the
        /// chosen local. After a connect or share everything is unchosen.
        /// </summary>
        public void UIInteraction_StateMachine(LocalExtenderViewModel local, RemoteExtenderViewModel remote, RemoteExtenderViewModel sharePartner)
        {
            IUIExtenderManager manager = GetUIExtenderManager();
            bool isRemote = _extender.IsRemote;
            if (!IsChosen)
            {
                // When this extender is unchosen, the manager's selection is cleared only if it
                // still points here.
                if (isRemote && manager.SelectedRemoteExtenderModel == this)
                {
                    manager.SelectedRemoteExtenderModel = null;
                    HighlightPartner(false);
                }
                else if (!isRemote && manager.SelectedLocalExtenderModel == this && manager.CurrentUIInteractionState != UIInteractionState.LOCAL_SHARE)
                {
                    manager.SelectedLocalExtenderModel = null;
                    HighlightPartner(false);
                }
                return;
            }

            // Whenever this extender is chosen, its partner is highlighted in every state, even
            // where the switch below does nothing.
            HighlightPartner(true);
            switch (manager.CurrentUIInteractionState)
            {
                // Trace: check local L, so SelectedLocal = L while the remote is null and nothing
                // happens. Then check remote R, so both are set, Connect(L, R) runs, and
                // UncheckAll runs whether Connect succeeded or refused.
                case UIInteractionState.IDLE:
                    if (isRemote)
                        manager.SelectedRemoteExtenderModel = (RemoteExtenderViewModel)this;
                    else
                        manager.SelectedLocalExtenderModel = (LocalExtenderViewModel)this;
                    if (manager.SelectedLocalExtenderModel != null && manager.SelectedRemoteExtenderModel != null)
                    {
                        Connect(manager.SelectedLocalExtenderModel.BaseKvmExtender, manager.SelectedRemoteExtenderModel.BaseKvmExtender);
                        manager.UncheckAll();
                    }
                    break;
                case UIInteractionState.REMOTE_SHARE:
                    // The share partner set by UIInteraction_BeginShare shares to this remote.
                    // Choosing the share partner itself, or any local, does nothing here.
                    if (isRemote && this != manager.SelectedActiveSharePartnerExtenderModel)
                    {
                        manager.SelectedActiveSharePartnerExtenderModel.BaseKvmExtender.Share(_extender);
                        manager.UncheckAll();
                    }
                    break;
                case UIInteractionState.LOCAL_SHARE:
                    // Only a remote completes a local share; choosing another local in this state
                    // only highlights its partner.
                    if (isRemote)
                    {
                        manager.SelectedLocalExtenderModel.BaseKvmExtender.Share(_extender);
                        manager.UncheckAll();
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts a share: the next remote chosen joins this local, or the local this remote
        /// shows.
        /// </summary>
        public void UIInteraction_BeginShare()
        {
            IUIExtenderManager manager = GetUIExtenderManager();
            // A remote starts REMOTE_SHARE as the share partner, and a local starts LOCAL_SHARE as
            // the selected local. The next chosen remote then finishes the share in
            // UIInteraction_StateMachine.
            if (_extender.IsRemote)
            {
                manager.SelectedActiveSharePartnerExtenderModel = (RemoteExtenderViewModel)this;
                manager.CurrentUIInteractionState = UIInteractionState.REMOTE_SHARE;
            }
            else
            {
                manager.SelectedLocalExtenderModel = (LocalExtenderViewModel)this;
                manager.CurrentUIInteractionState = UIInteractionState.LOCAL_SHARE;
            }
            InteractionMode = true;
        }

        private void HighlightPartner(bool on)
        {
            ExtenderViewModelBase partner = Partner;
            if (partner != null)
                partner.InteractionMode = on;
        }

        /// <summary>
        /// Subclasses override this so that a chosen part of a multiview remote is unchosen too.
        /// </summary>
        protected virtual void Unchoose()
        {
            Checked = false;
        }

        /// <summary>
        /// Connects, or says why the two cannot be connected.
        /// </summary>
        private static void Connect(BaseKvmExtender local, BaseKvmExtender remote)
        {
            // The firmware check comes first, so an incompatible pair is logged and reported
            // before switching rights are asked. The local must be the first argument, because
            // DoConnect is called on it with the remote.
            if (local.HasProtocolVersionConflict || remote.HasProtocolVersionConflict)
            {
                _logger.Info("Connect of " + remote.Name + " to " + local.Name + ": incompatible firmware");
                NavigationService.ShowMessageBox(Strings.CantConnectIncompatible);
            }
            else if (!local.IsSwitchingAllowed(remote))
            {
                NavigationService.ShowMessageBox(Strings.CantConnect);
            }
            else
            {
                local.DoConnect(remote);
            }
        }

        /// <summary>
        /// Lets the user pick the partner from all extenders; the action runs for each one picked.
        /// </summary>
        private static void ShowSelectExtenderWindow(string title, string headerInfoText, System.Action<ExtenderViewModelBase> selectAction)
        {
            // The window closes as soon as a choice is made.
            NavigationService.ShowSelectExtenderListWindow(title, new SelectExtenderListViewModel
            {
                HeaderInfoText = headerInfoText,
                AutoCloseWindowOnSelect = true,
                SelectAction = selectAction
            });
        }

        public virtual AlneVanCommand DisconnectCommand
        {
            // A new command on every read, enabled only while the extender is active.
            get { return new AlneVanCommand("network", () => _extender.Disconnect(true), () => _extender.Active); }
        }

        public List<InteractionCommandEntry> InteractionCommands
        {
            // The list and its commands are built anew on every read. ConnectTo, ShareWith, Share
            // and Disconnect are enabled only while the extender is active; Info and OpenSettings
            // have no condition.
            get
            {
                return new List<InteractionCommandEntry>
                {
                    new InteractionCommandEntry { Key = "ConnectTo", DisplayName = Strings.TreeConnectTo, Command = new AlneVanCommand("network",
                        () => ShowSelectExtenderWindow(Strings.ExtenderConnectToWindowTitle, Strings.ExtenderConnectToWindowDescriptionText,
                            partner => Connect(_extender.IsRemote ? partner.BaseKvmExtender : _extender, _extender.IsRemote ? _extender : partner.BaseKvmExtender)),
                        () => _extender.Active) },
                    new InteractionCommandEntry { Key = "ShareWith", DisplayName = Strings.TreeShareWith, Command = new AlneVanCommand("network",
                        () => ShowSelectExtenderWindow(Strings.ExtenderShareWithWindowTitle, Strings.ExtenderShareWithWindowDescriptionText,
                            partner => _extender.Share(partner.BaseKvmExtender)),
                        () => _extender.Active) },
                    new InteractionCommandEntry { Key = "Share", DisplayName = Strings.Share, Command = new AlneVanCommand("network",
                        () => GetUIExtenderManager().BeginShare(this), () => _extender.Active) },
                    new InteractionCommandEntry { Key = "Disconnect", DisplayName = Strings.Disconnect, Command = DisconnectCommand },
                    new InteractionCommandEntry { Key = "Info", DisplayName = Strings.ExtenderInformation, Command = new AlneVanCommand("info",
                        () => NavigationService.ShowExtenderInfo(this)) },
                    new InteractionCommandEntry { Key = "OpenSettings", DisplayName = Strings.OpenSettings, Command = new AlneVanCommand("info",
                        () => NavigationService.OpenWindow(Application.Current.MainWindow, new ExtenderSettingsInfoViewModel(_extender), false, true)) }
                };
            }
        }

        /// <summary>
        /// The columns of an extender in a selection list.
        /// </summary>
        public static IList<DataGridTextColumn> GetListColumns()
        {
            // Name and state bind to this view model, the type goes through BaseKvmExtender, and
            // only the state column takes star width, so it fills the space left over.
            return new List<DataGridTextColumn>
            {
                new DataGridTextColumn { Header = Strings.MultiSelectExtenderName, IsReadOnly = true, Binding = new Binding(nameof(DisplayName)) },
                new DataGridTextColumn { Header = Strings.MultiSelectExtenderType, IsReadOnly = true, Binding = new Binding("BaseKvmExtender.ExtenderObjectTypeString") },
                new DataGridTextColumn { Header = Strings.InfoStatus, IsReadOnly = true, Binding = new Binding(nameof(ExtenderStateText)), Width = new DataGridLength(100, DataGridLengthUnitType.Star) }
            };
        }

        #endregion
    }
}
