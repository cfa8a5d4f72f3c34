using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.PermissionSystem;

namespace KVM.Protocol.Classes.Extender
{
    /// <summary>
    /// The requests of the extender's on-screen menu: the device, user and share lists it pages
    /// through, what is selected from them (connect, share, apply a scenario, chat partner),
    /// favourites and chat messages. Lists go back as SetRequest commands, one page at a time; a
    /// selection names page and index of the list this extender was sent last.
    /// </summary>
    public abstract partial class BaseKvmExtender
    {
        #region Menu lists

        /// <summary>
        /// Entries on one page of a menu list.
        /// </summary>
        protected const int C_MENU_LIST_PAGE_SIZE = 10;

        /// <summary>
        /// Length of a name in the user list, as in the login reply.
        /// </summary>
        protected const int C_MENU_USER_NAME_LENGTH = 16;

        /// <summary>
        /// Seconds a chat message or its transmit result stays on the extender's screen.
        /// </summary>
        protected const uint C_MENU_MESSAGE_DISPLAY_TIMEOUT = 10;

        /// <summary>
        /// Favourite modes of the favourite requests: an extender or a scenario in the slot.
        /// </summary>
        protected const byte C_FAVOURITE_MODE_EXTENDER = 0;
        protected const byte C_FAVOURITE_MODE_SCENARIO = 1;

        private List<Tuple<ExtenderId, string>> _menuDeviceList = new List<Tuple<ExtenderId, string>>();
        private List<Tuple<ExtenderId, string>> _menuShareList = new List<Tuple<ExtenderId, string>>();
        private List<User> _menuUserList = new List<User>();

        /// <summary>
        /// The extenders of the other side that the logged-in user may use (any, when nobody is
        /// logged in), active and matching the filter, by name; then the user's scenarios.
        /// </summary>
        private List<Tuple<ExtenderId, string>> CreateDeviceList(string filterText)
        {
            List<Tuple<ExtenderId, string>> list = MenuExtenders(filterText)
                .Where(ext => ext.IsRemote != IsRemote)
                .Select(CreateDeviceListEntry).ToList();
            list.AddRange(MenuScenarios(filterText));
            return list;
        }

        private IEnumerable<IKvmExtender> MenuExtenders(string filterText)
        {
            IEnumerable<IKvmExtender> allowed = CurrentUser != null
                ? CurrentUser.GetAllAllowedExtenders()
                : KvmProtocol.ExtenderManager.AssociatedExtenders.ToList();
            return allowed.Where(ext => ext != null && ext != this && ext.Active && ScenarioManager.ApplyTextFilter(filterText, ext.Name ?? string.Empty))
                .OrderBy(ext => ext.Name).ThenBy(ext => ext.ExtenderID.Value);
        }

        private IEnumerable<Tuple<ExtenderId, string>> MenuScenarios(string filterText)
        {
            ScenarioManager scenarios = KvmExtenderManager.ScenarioManager;
            return scenarios.GetAllScenarios(CurrentUser?.Id ?? -1)
                .Where(s => scenarios.ApplyScenarioListTextFilter(filterText, s))
                .Select(scenarios.CreateScenarioListEntry);
        }

        /// <summary>
        /// One page of a list (the last one when the page asked for is past it); pageMax is the
        /// number of the last page, counting from 0.
        /// </summary>
        private static T[] MenuPage<T>(IList<T> list, ref uint page, out uint pageMax)
        {
            pageMax = list.Count == 0 ? 0 : (uint)((list.Count - 1) / C_MENU_LIST_PAGE_SIZE);
            page = Math.Min(page, pageMax);
            return list.Skip((int)page * C_MENU_LIST_PAGE_SIZE).Take(C_MENU_LIST_PAGE_SIZE).ToArray();
        }

        private static T MenuEntry<T>(IList<T> list, uint page, uint index) where T : class
        {
            long position = (long)page * C_MENU_LIST_PAGE_SIZE + index;
            return index < C_MENU_LIST_PAGE_SIZE && position < list.Count ? list[(int)position] : null;
        }

        /// <summary>
        /// Connects this extender to the extender of a list entry (the switch must be allowed),
        /// or applies the scenario the entry names.
        /// </summary>
        private void SelectMenuEntry(Tuple<ExtenderId, string> entry, AccessModes accessMode)
        {
            if (entry == null)
            {
                return;
            }
            BaseKvmExtender partner = KvmProtocol.ExtenderManager.GetAssociatedExtender(entry.Item1);
            if (partner != null)
            {
                DoConnect(partner, accessMode);
            }
            else
            {
                KvmExtenderManager.ScenarioManager.ApplyScenario(entry.Item1.Value.ToString());
            }
        }

        /// <summary>
        /// The local of an entry of the device list, sending into its multicast groups (a
        /// scalable remote shows it in a window); null for a scenario, a remote or no entry.
        /// </summary>
        internal BaseKvmExtender MenuWindowSource(uint page, uint index)
        {
            if (_menuDeviceList.Count == 0)
            {
                _menuDeviceList = CreateDeviceList(null);
            }
            Tuple<ExtenderId, string> entry = MenuEntry(_menuDeviceList, page, index);
            BaseKvmExtender local = entry == null ? null : KvmProtocol.ExtenderManager.GetAssociatedExtender(entry.Item1);
            if (local == null || local.IsRemote)
            {
                return null;
            }
            local.EnsureMulticastGroupsExist();
            return local;
        }

        #endregion

        #region Device list, select and favourites

        internal virtual void Handle_InformRequest_GetDeviceList(InformRequestGetDeviceListCommand cmd, IPAddress srcIp)
        {
            _menuDeviceList = CreateDeviceList(cmd.FilterText);
            uint page = cmd.PageNo;
            string[] names = MenuPage(_menuDeviceList, ref page, out uint pageMax).Select(entry => entry.Item2).ToArray();
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestDeviceListCommand(page, pageMax, (uint)names.Length, names, DeviceListMaximumLengthOfNameField * 2), UDPPort.CPU);
        }

        /// <summary>
        /// An entry of the device list was chosen: connect to it (or apply its scenario). Without
        /// a list sent before, the list is made as it would be sent now.
        /// </summary>
        internal virtual void Handle_InformRequest_DeviceSelect(InformRequestDeviceSelectCommand cmd, IPAddress srcIp)
        {
            if (_menuDeviceList.Count == 0)
            {
                _menuDeviceList = CreateDeviceList(null);
            }
            SelectMenuEntry(MenuEntry(_menuDeviceList, cmd.PageNo, cmd.DeviceIndex), AccessModes.FULL_ACCESS);
        }

        /// <summary>
        /// The user chose one of the favourite slots (1..8): connect to its extender with the
        /// access mode given, or apply its scenario.
        /// </summary>
        internal virtual void Handle_InformRequest_FavouriteSelect(InformRequestFavouriteSelectCommand cmd, IPAddress srcIp)
        {
            if (CurrentUser == null)
            {
                return;
            }
            if (cmd.FavMode == C_FAVOURITE_MODE_SCENARIO)
            {
                ScenarioFavourite favourite = CurrentUser.FavouriteScenarios.FirstOrDefault(f => f.Index == cmd.FavNo);
                if (favourite?.Scenario != null)
                {
                    KvmExtenderManager.ScenarioManager.ApplyScenario(favourite.Scenario.Id.ToString());
                }
            }
            else
            {
                ExtenderFavourite favourite = CurrentUser.FavouriteExtenders.FirstOrDefault(f => f.Index == cmd.FavNo);
                if (favourite?.Extender != null)
                {
                    DoConnect(favourite.Extender, (AccessModes)cmd.ConType);
                }
            }
        }

        /// <summary>
        /// The user put an entry of the device list into a favourite slot.
        /// </summary>
        internal virtual void Handle_InformRequest_SetFavourite(InformRequestSetFavouriteCommand cmd, IPAddress srcIp)
        {
            Tuple<ExtenderId, string> entry = MenuEntry(_menuDeviceList, cmd.PageNo, cmd.DevIdx);
            if (CurrentUser == null || entry == null)
            {
                return;
            }
            BaseKvmExtender extender = KvmProtocol.ExtenderManager.GetAssociatedExtender(entry.Item1);
            if (extender != null)
            {
                CurrentUser.AddFavoriteExtender(extender, (int)cmd.FavNo, true);
            }
            else
            {
                Database.Model.Scenario scenario = KvmExtenderManager.ScenarioManager.GetScenarioById(entry.Item1.Value.ToString());
                if (scenario != null)
                {
                    CurrentUser.AddFavoriteScenario(scenario, (int)cmd.FavNo, true);
                }
            }
        }

        #endregion

        #region Users and messages

        internal virtual void Handle_InformRequest_GetUserList(InformRequestGetUserListCommand cmd, IPAddress srcIp)
        {
            _menuUserList = Authority.GetUsers().OrderBy(user => user.Name).ToList();
            uint page = cmd.PageNo;
            string[] names = MenuPage(_menuUserList, ref page, out uint pageMax)
                .Select(user => user.Name.Length > C_MENU_USER_NAME_LENGTH ? user.Name.Substring(0, C_MENU_USER_NAME_LENGTH) : user.Name).ToArray();
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestUserListCommand(page, pageMax, (uint)names.Length, names, C_MENU_USER_NAME_LENGTH), UDPPort.CPU);
        }

        /// <summary>
        /// A user of the user list was chosen as chat partner: messages go to the extender that
        /// user is logged in at (none when the user is not logged in).
        /// </summary>
        internal virtual void Handle_InformRequest_UserSelect(InformRequestUserSelectCommand cmd, IPAddress srcIp)
        {
            User user = MenuEntry(_menuUserList, cmd.PageNo, cmd.UserIndex);
            MessageTarget = user?.GetLoggedInExtenders().FirstOrDefault(ext => ext != this);
        }

        /// <summary>
        /// A chat message typed on the menu: shown on the chat partner's extender under the
        /// sender's name; the sender is told whether it went out.
        /// </summary>
        internal virtual void Handle_InformRequest_SendMessage(InformRequestSendMessageCommand cmd, IPAddress srcIp)
        {
            IKvmExtender target = MessageTarget;
            bool sent = target != null && target.Active && KvmProtocol.Send(target.ExtenderID,
                target.CommandFactory.MakeSetRequestMessageCommand(SetRequestMessageType.CHAT_RECEIVE, (CurrentUser?.Name ?? Name) + ": " + cmd.Message, C_MENU_MESSAGE_DISPLAY_TIMEOUT), UDPPort.CPU);
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestMessageCommand(
                sent ? SetRequestMessageType.TRANSMIT_SUCCESS : SetRequestMessageType.TRANSMIT_FAIL, cmd.Message ?? string.Empty, C_MENU_MESSAGE_DISPLAY_TIMEOUT), UDPPort.CPU);
        }

        #endregion

        #region Share list and select

        /// <summary>
        /// Whether an extender belongs in the share list of the mode: remotes connected or not,
        /// passive share receivers, locals connected or not, or any remote or local.
        /// </summary>
        private static bool IsInShareList(IKvmExtender extender, SharelistMode mode)
        {
            if (extender.IsRemote)
            {
                return (mode == SharelistMode.SHARE_LIST_MODE_ALLOWED_CONNECTED_REMOTE && extender.IsConnected)
                    || (mode.HasFlag(SharelistMode.SHARE_LIST_MODE_ALLOWED_NOT_CONNECTED_REMOTE) && !extender.IsConnected)
                    || (mode.HasFlag(SharelistMode.SHARE_LIST_MODE_ALLOWED_PASSIVE_SHARE_REMOTE) && extender.IsPassiveMulticast)
                    || mode.HasFlag(SharelistMode.SHARE_LIST_MODE_ALLOWED_REMOTE);
            }
            return (mode.HasFlag(SharelistMode.SHARE_LIST_MODE_ALLOWED_CONNECTED_LOCAL) && extender.IsConnected)
                || (mode.HasFlag(SharelistMode.SHARE_LIST_MODE_ALLOWED_NOT_CONNECTED_LOCAL) && !extender.IsConnected)
                || mode.HasFlag(SharelistMode.SHARE_LIST_MODE_ALLOWED_LOCAL);
        }

        /// <summary>
        /// The extenders to share with, as the mode asks, each with its access mode; with
        /// SHARE_LIST_MODE_ALLOWED_SCENARIOS the scenarios follow.
        /// </summary>
        internal virtual void Handle_InformRequest_GetShareList(InformRequestGetShareListCommand cmd, IPAddress srcIp)
        {
            List<IKvmExtender> extenders = MenuExtenders(cmd.FilterText).Where(ext => IsInShareList(ext, cmd.Mode)).ToList();
            List<Tuple<ExtenderId, string>> list = extenders.Select(CreateDeviceListEntry).ToList();
            if (cmd.Mode.HasFlag(SharelistMode.SHARE_LIST_MODE_ALLOWED_SCENARIOS))
            {
                list.AddRange(MenuScenarios(cmd.FilterText));
            }
            _menuShareList = list;

            uint page = cmd.PageNo;
            Tuple<ExtenderId, string>[] entries = MenuPage(list, ref page, out uint pageMax);
            string[] names = entries.Select(entry => entry.Item2).ToArray();
            byte[] access = entries.Select(entry => (byte)(extenders.FirstOrDefault(ext => ext.ExtenderID.Value == entry.Item1.Value)?.AccessMode ?? AccessModes.FULL_ACCESS)).ToArray();
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestShareListCommand(page, pageMax, (uint)names.Length, names, DeviceListMaximumLengthOfNameField * 2, access), UDPPort.CPU);
        }

        /// <summary>
        /// An entry of the share list was chosen with an access mode: a remote is shared the local
        /// this extender shows, a local is joined by this remote, a scenario is applied.
        /// </summary>
        internal virtual void Handle_InformRequest_ShareSelect(InformRequestShareSelectCommand cmd, IPAddress srcIp)
        {
            Tuple<ExtenderId, string> entry = MenuEntry(_menuShareList, cmd.PageNo, cmd.DeviceIndex);
            BaseKvmExtender other = entry != null ? KvmProtocol.ExtenderManager.GetAssociatedExtender(entry.Item1) : null;
            if (other == null)
            {
                SelectMenuEntry(entry, AccessModes.FULL_ACCESS);
            }
            else if (other.IsRemote)
            {
                other.AccessMode = (AccessModes)cmd.AccessMode;
                Share(other);
            }
            else if (IsRemote)
            {
                AccessMode = (AccessModes)cmd.AccessMode;
                other.Share(this);
            }
        }

        #endregion
    }
}
