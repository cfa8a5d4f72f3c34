using Database;
using Database.Model;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Serialization;
using log4net;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace KVM.Protocol.PermissionSystem
{
    /// <summary>
    /// Operator account held in the shared authority registry, with group memberships and up to
    /// C_MAX_FAVOURITE_COUNT favourite extenders and scenarios, each in a numbered slot from 1 to
    /// 8.
    /// </summary>
    public class User : Authority
    {
        public const int C_MAX_FAVOURITE_COUNT = 8;

        public static User GetByName(String name)
        {
            // Name lookup ignores case, so "Admin" and "admin" resolve to the same user; the first
            // match wins if names collide.
            return _knownAuthorities.OfType<User>().FirstOrDefault(auth => auth.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }


        public static void UpdateUserCredentials(long id)
        {
            try
            {
                Database.Model.User databaseUser = null;
                using (SwitchingManagerContext dbContext = new SwitchingManagerContext())
                {
                    databaseUser = dbContext.Users.FirstOrDefault(x => x.Id == (ulong)id);
                }
                // The database id is an unsigned 64-bit value, while the in-memory id is an int,
                // so ids above Int32.MaxValue do not match here. If either the database row or the
                // known user is missing, the null access throws and is only logged.
                _knownAuthorities.OfType<User>().FirstOrDefault(auth => auth.Id == (int)id).SetRawPW(databaseUser.Password);
            }
            catch (Exception e)
            {
                _logger.Error("Error in UpdateUserCredentials");
                _logger.Error(e);
            }
        }


        public static User GetById(Int32 id)
        {
            return _knownAuthorities.OfType<User>().FirstOrDefault(auth => auth.Id == id);
        }

        public static User GetByUserRole(Guid userRoleID)
        {
            return _knownAuthorities.OfType<User>().FirstOrDefault(auth => auth.Role != null && auth.Role.ID == userRoleID);
        }
        private readonly static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Member Fields

        private string _password;

        private List<ExtenderFavourite> _favouriteExtenderList = new List<ExtenderFavourite>();

        private List<ScenarioFavourite> _favouriteScenarioList = new List<ScenarioFavourite>();

        private List<Group> _groups = new List<Group>();

        #endregion
        /// <summary>
        /// This constructor does not add the user to _knownAuthorities, so users built here are not
        /// found by GetByName, GetById or GetByUserRole unless the base constructor registers them.
        /// </summary>
        public User(Int32 id = 0, String name = "<not defined>", string Password = "") : base(id, name, false)
        {
            _password = Password;
            IsAdmin = false;
        }

        /// <summary>
        /// The parameterless constructor registers itself in _knownAuthorities, so each
        /// deserialized or default-built instance becomes visible to the static lookups.
        /// </summary>
        public User()
        {
            _knownAuthorities.Add(this);
            IsAdmin = false;
        }

        public UserRole Role { get; set; }

        [XmlIgnore]
        public string RoleString
        {
            get
            {
                return Role?.ToString();
            }
            // The setter discards the value, so the text is never read back into Role; it only
            // lets serializers see a settable property.
            set
            { }
        }

        public void SetRawPW(string PW)
        {
            this._password = PW;
        }

        public bool CheckPW(string hashedPassword)
        {
            // The stored hash is compared without regard to case, so upper- and lower-case hex
            // forms of the same hash both match. A null _password throws here.
            return _password.Equals(hashedPassword, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The stored password hash, which CheckPW compares with.
        /// </summary>
        public string HashPW => _password;

        /// <summary>
        /// Takes the plain-text password and stores its hash (MD5, lower-case hex), also in the
        /// user's database row once the user is saved.
        /// </summary>
        public string Password
        {
            set
            {
                _password = HashEnDeCoder.EncodeString(value);
                using (SwitchingManagerContext dbContext = new SwitchingManagerContext())
                {
                    Database.Model.User databaseUser = dbContext.Users.FirstOrDefault(x => x.Id == (ulong)Id);
                    if (databaseUser != null)
                    {
                        databaseUser.Password = _password;
                        dbContext.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Groups this user is in
        /// </summary>
        /// <value>The groups.</value>
        [XmlIgnore]
        public List<Group> Groups
        {
            get
            {
                return _groups;
            }
        }

        public override List<IKvmExtender> GetAllAllowedExtenders()
        {
            // The result is the user's own extenders plus those of every group, plus every
            // associated extender when IsAdmin is set, with duplicates removed by Distinct.
            var extenders = base.GetAllAllowedExtenders().ToList();
            // Merge extenders of all groups the user is part of into all allowed extenders
            foreach (var group in _groups)
            {
                extenders.AddRange(group.GetAllAllowedExtenders());
            }

            if (IsAdmin)
                extenders.AddRange(KvmProtocol.ExtenderManager.AssociatedExtenders);

            return (extenders).Distinct().ToList();
        }

        private bool _isAdmin;

        /// <summary>
        /// Sets this user to be admin; no user is made an admin past the number of admins the
        /// licence allows (Licensing.AllowedAdmins).
        /// </summary>
        public bool IsAdmin
        {
            get => _isAdmin;
            set
            {
                if (value && !_isAdmin && GetUsers().Count(u => u.IsAdmin) >= Licensing.AllowedAdmins)
                {
                    _logger.Warn("User " + Name + " not made an admin: the licence allows " + Licensing.AllowedAdmins + " admins");
                    return;
                }
                _isAdmin = value;
            }
        }

        /// <summary>
        /// Checks if this user is in the group identified by the passed GroupId
        /// </summary>
        /// <param name="groupId">The unique Identifer of the GroupId to check.</param>
        /// <returns>True if this User is in the specified group, otherwise false</returns>
        public bool IsInGroup(int groupId)
        {
            return _groups.Any((g) => (g.Id == groupId));
        }

        /// <summary>
        /// Gets or sets the favourite extender list.
        /// </summary>
        /// <value>The favourite extender list.</value>
        public List<ExtenderFavourite> FavouriteExtenders
        {
            get { return _favouriteExtenderList; }
            set
            {
                _favouriteExtenderList = value;
            }
        }

        /// <summary>
        /// Gets or sets the favourite scenario list.
        /// </summary>
        /// <value>The favourite scenario list.</value>
        public List<ScenarioFavourite> FavouriteScenarios
        {
            get { return _favouriteScenarioList; }
            set
            {
                _favouriteScenarioList = value;
            }
        }

        /// <summary>
        /// Adds a Group to this User
        /// </summary>
        public void JoinGroup(Group g)
        {
            // Equality uses Group.Equals, so joining the same group twice leaves a single entry.
            if (_groups.FirstOrDefault(x => x.Equals(g)) == null)
                _groups.Add(g);
        }

        /// <summary>
        /// Removes a Group from this User.
        /// </summary>
        /// <param name="g">The Group to remove.</param>
        public void LeaveGroup(Group g)
        {
            if (_groups.FirstOrDefault(x => x.Equals(g)) != null)
                _groups.Remove(g);
        }

        /// <summary>
        /// Replaces the known users and groups with those of the database. Groups must be built
        /// before users, because each user resolves its groups through Authority.GetGroups by id.
        /// A group id that is not found adds null to user.Groups. User roles are to be loaded
        /// before, so that each user finds its role.
        /// </summary>
        public static void LoadUsersAndGroups()
        {
            Restart();
            using (SwitchingManagerContext dbContext = new SwitchingManagerContext())
            {
                var dbUsers = dbContext.Users
                .Include(user => user.FavoriteExtenders)
                .Include(user => user.FavoriteScenarios)
                .Include(user => user.Extenders)
                .Include(user => user.Groups)
                .ThenInclude(group => group.Extenders).ToList();

                var dbGroups = dbContext.Groups.Include(group => group.Extenders);


                // First load the groups and add their Extenders.
                foreach (var dbGroup in dbGroups)
                {
                    Group group = new Group((int)dbGroup.Id, dbGroup.Name, dbGroup.ViewOnly);
                    foreach (var assignedExtender in dbGroup.Extenders)
                    {
                        var ext = KvmProtocol.ExtenderManager.GetAssociatedExtender(assignedExtender.Id);
                        if (ext != null)
                            group.AddAllowedExtender(ext);
                        else
                            _logger.Info("Extender with the id " + assignedExtender.Id + " is missing and cannot be added to the group " + group.Name);
                    }
                }

                // Now the users and add their groups.
                foreach (var dbUser in dbUsers)
                {
                    User user = new User((int)dbUser.Id, dbUser.Username, dbUser.Password);

                    // The role column is compared against the enum name text, such as "ADMIN",
                    // with case-sensitive equality.
                    if (dbUser.Role == Enum.GetName(typeof(RoleType), RoleType.ADMIN))
                    {
                        user.IsAdmin = true;
                    }
                    user.Role = UserRole.GetAllUserRoles().FirstOrDefault(role => role.ID == dbUser.UserRoleId);

                    foreach (var allowedExtender in dbUser.Extenders)
                    {
                        var ext = KvmProtocol.ExtenderManager.GetAssociatedExtender(allowedExtender.Id);
                        if (ext != null)
                            user.AddAllowedExtender(ext);
                        else
                            _logger.Info("Extender with the id " + allowedExtender.Id + " is missing and cannot be allowed to the user " + user.Name);
                    }
                    foreach (var extenderGroupId in dbUser.ExtenderGroupIds)
                    {
                        user.SerializedAllowedExtenderGroups.Add(new SerializationExtenderGroup { ID = extenderGroupId });
                    }

                    foreach (var dbGroup in dbUser.Groups)
                    {
                        Group group = Authority.GetGroups().FirstOrDefault(x => x.Id == (int)dbGroup.Id);
                        user.Groups.Add(group);
                    }

                    foreach (var favoriteExtender in dbUser.FavoriteExtenders)
                    {
                        var tmpExt = KvmProtocol.ExtenderManager.AssociatedExtenders.FirstOrDefault(x => x.ExtenderID.Value == favoriteExtender.ExtenderId);
                        // updateDatabase is false because these entries come from the database,
                        // and writing them back would duplicate rows. A favourite whose extender
                        // is no longer associated is skipped.
                        if (tmpExt != null)
                            user.AddFavoriteExtender(tmpExt, favoriteExtender.Index, false);
                    }

                    foreach (var favoriteScenario in dbUser.FavoriteScenarios)
                    {

                        Scenario tmpScen = KvmExtenderManager.ScenarioManager.GetScenarioById(favoriteScenario.ScenarioId.ToString());
                        // A favourite whose scenario no longer exists is skipped.
                        if (tmpScen != null)
                            user.AddFavoriteScenario(tmpScen, favoriteScenario.Index, false);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the known users and groups to the database: for each user its name, password
        /// hash, admin role, user role, groups, allowed extenders and extender groups; for each
        /// group its name. Rows of users and groups that are no longer known are deleted. The
        /// favourites are written when they change, the extenders of a group stay as they are.
        /// </summary>
        public static void SaveUsers()
        {
            using (SwitchingManagerContext dbContext = new SwitchingManagerContext())
            {
                var groups = GetGroups();
                var users = GetUsers();
                var dbGroups = dbContext.Groups.ToList();
                var dbUsers = dbContext.Users.Include(user => user.Groups).Include(user => user.Extenders).ToList();
                var dbExtenders = dbContext.Extenders.ToList();

                dbContext.Users.RemoveRange(dbUsers.Where(dbUser => !users.Any(user => (ulong)user.Id == dbUser.Id)));
                dbContext.Groups.RemoveRange(dbGroups.Where(dbGroup => !groups.Any(group => (ulong)group.Id == dbGroup.Id)));
                dbGroups.RemoveAll(dbGroup => !groups.Any(group => (ulong)group.Id == dbGroup.Id));

                foreach (var group in groups)
                {
                    var dbGroup = dbGroups.FirstOrDefault(x => x.Id == (ulong)group.Id);
                    if (dbGroup == null)
                    {
                        dbGroup = new Database.Model.Group { Id = (ulong)group.Id };
                        dbContext.Groups.Add(dbGroup);
                        dbGroups.Add(dbGroup);
                    }
                    dbGroup.Name = group.Name;
                    dbGroup.ViewOnly = group.ViewOnly;
                }

                foreach (var user in users)
                {
                    var dbUser = dbUsers.FirstOrDefault(x => x.Id == (ulong)user.Id);
                    if (dbUser == null)
                    {
                        dbUser = new Database.Model.User { Id = (ulong)user.Id };
                        dbContext.Users.Add(dbUser);
                    }
                    dbUser.Username = user.Name;
                    dbUser.Password = user._password;
                    dbUser.Role = Enum.GetName(typeof(RoleType), user.IsAdmin ? RoleType.ADMIN : RoleType.USER);
                    dbUser.UserRoleId = user.Role?.ID;
                    dbUser.ExtenderGroupIds = user.SerializedAllowedExtenderGroups.Select(seg => seg.ID).ToList();

                    dbUser.Groups.Clear();
                    foreach (var dbGroup in dbGroups.Where(x => user.IsInGroup((int)x.Id)))
                    {
                        dbUser.Groups.Add(dbGroup);
                    }

                    dbUser.Extenders.Clear();
                    foreach (var allowedExtender in user.AllowedExtenders)
                    {
                        var dbExtender = dbExtenders.FirstOrDefault(x => x.Id == allowedExtender.ExtenderID.Value);
                        if (dbExtender == null)
                        {
                            dbExtender = new Database.Model.Extender { Id = allowedExtender.ExtenderID.Value };
                            dbContext.Extenders.Add(dbExtender);
                            dbExtenders.Add(dbExtender);
                        }
                        dbUser.Extenders.Add(dbExtender);
                    }
                }
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// On a database without users and groups: the groups admins (1) and users (2) and the
        /// default admin, saved. The start calls it once the database exists.
        /// </summary>
        public static void InitDefaultUsersAndGroups()
        {
            using (SwitchingManagerContext dbContext = new SwitchingManagerContext())
            {
                if (dbContext.Users.Any() || dbContext.Groups.Any())
                    return;
            }
            InitDefaultGroups();
            InitDefaultUsers();
            SaveUsers();
        }

        #region database
        /// <summary>
        /// Modifies the database.
        /// </summary>
        /// <param name="scenarioId">The unique identifier of the scenario.</param>
        /// <param name="index">Index of the favourite slot.</param>
        private void AddFavoriteScenarioToDatabase(UInt64 scenarioId, int index)
        {
            using (var dbContext = new SwitchingManagerContext())
            {
                // The user row is matched by Name, not by Id, so renaming a user in memory without
                // renaming it in the database makes this lookup return null.
                Database.Model.User databaseUser = dbContext.Users.Include(user => user.FavoriteScenarios).FirstOrDefault(u => u.Username.Equals(Name));

                FavoriteScenario newFavoriteScenario = new FavoriteScenario { ScenarioId = scenarioId, Index = index };
                // Favourites link to users in both directions, so the same entry is attached on
                // each side before saving.
                newFavoriteScenario.User.Add(databaseUser);
                databaseUser.FavoriteScenarios.Add(newFavoriteScenario);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Modifies the database.
        /// </summary>
        /// <param name="extenderId">The unique identifier of the extender.</param>
        /// <param name="index">Index of the favourite slot.</param>
        private void AddFavoriteExtenderToDatabase(UInt64 extenderId, int index)
        {
            using (var dbContext = new SwitchingManagerContext())
            {
                Database.Model.User databaseUser = dbContext.Users.Include(user => user.FavoriteExtenders).FirstOrDefault(u => u.Username.Equals(Name));

                FavoriteExtender newFavoriteExtender = new FavoriteExtender { ExtenderId = extenderId, Index = index };
                newFavoriteExtender.User.Add(databaseUser);
                databaseUser.FavoriteExtenders.Add(newFavoriteExtender);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Modifies the database.
        /// </summary>
        /// <param name="scenarioId">The unique identifier of the scenario.</param>
        /// <param name="index">Index of the favourite slot.</param>
        private void RemoveFavoriteScenarioFromDatabase(UInt64 scenarioId, int index)
        {
            using (var dbContext = new SwitchingManagerContext())
            {
                Database.Model.User databaseUser = dbContext.Users.Include(user => user.FavoriteScenarios).FirstOrDefault(u => u.Username.Equals(Name));
                // Only a row that matches both the id and the slot is removed, so the same
                // scenario in another slot is kept.
                FavoriteScenario favoriteScenarItem = databaseUser.FavoriteScenarios.FirstOrDefault(fe => fe.ScenarioId == scenarioId && fe.Index == index);

                if (favoriteScenarItem == null)
                {
                    _logger.Error("Delete from database failed! Cannot find the scenario with the id " + scenarioId + " assigned as favorite for user " + databaseUser.Username + " at the position " + index);
                    return;
                }

                favoriteScenarItem.User.Remove(databaseUser);
                databaseUser.FavoriteScenarios.Remove(favoriteScenarItem);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Modifies the database.
        /// </summary>
        /// <param name="extenderId">The unique identifier of the extender.</param>
        /// <param name="index">Index of the favourite slot.</param>
        private void RemoveFavoriteExtenderFromDatabase(UInt64 extenderId, int index)
        {
            using (var dbContext = new SwitchingManagerContext())
            {
                Database.Model.User databaseUser = dbContext.Users.Include(user => user.FavoriteExtenders).FirstOrDefault(u => u.Username.Equals(Name));
                FavoriteExtender favoriteExtenderItem = databaseUser.FavoriteExtenders.FirstOrDefault(fe => fe.ExtenderId == extenderId && fe.Index == index);

                if (favoriteExtenderItem == null)
                {
                    _logger.Error("Delete from database failed! Cannot find the extender with the id " + extenderId + " assigned as favorite for user " + databaseUser.Username + " at the position " + index);
                    return;
                }

                favoriteExtenderItem.User.Remove(databaseUser);
                databaseUser.FavoriteExtenders.Remove(favoriteExtenderItem);
                dbContext.SaveChanges();
            }
        }
        #endregion


        /// <summary>
        /// Initializes the default users.
        /// </summary>
        private static void InitDefaultUsers()
        {
            CreateDefaultAdminUser();
        }

        public static User CreateDefaultAdminUser()
        {
            // Add default admin:
            User admin = new User(1, "admin", "");
            // The stored value is already a hash; CheckPW compares incoming hashes with it
            // directly.
            admin.SetRawPW("<DEFAULT_ADMIN_PASSWORD_HASH>");
            admin.JoinGroup(Group.GetAdminsGroup());
            admin.IsAdmin = true;

            return admin;
        }


        /// <summary>
        /// Returns the list of favourites for a certain slot or if <paramref name="index"/> is null all registered favourites are returned.
        /// </summary>
        /// <returns>The favourite scenarios.</returns>
        /// <param name="index">The favourite slot number.</param>
        public List<ScenarioFavourite> GetFavouriteScenarios(int? index)
        {
            // A slot outside 1..8, or null, falls through and returns every favourite ordered by
            // slot. The ?? fallbacks never apply because ToList never returns null.
            if (index != null && index <= C_MAX_FAVOURITE_COUNT && index > 0)
                return (_favouriteScenarioList).Where(fav => fav.Index == index.Value).ToList() ?? new List<ScenarioFavourite>();

            return (_favouriteScenarioList).OrderBy(fav => fav.Index).ToList() ?? new List<ScenarioFavourite>();
        }

        /// <summary>
        /// Returns the list of favourites for a certain slot or if <paramref name="index"/> is null all registered favourites are returned.
        /// </summary>
        /// <returns>The favourite extenders.</returns>
        /// <param name="index">The favourite slot number.</param>
        public List<ExtenderFavourite> GetFavouriteExtenders(int? index)
        {
            if (index != null && index <= C_MAX_FAVOURITE_COUNT && index > 0)
                return (_favouriteExtenderList).Where(fav => fav.Index == index.Value).ToList() ?? new List<ExtenderFavourite>();

            return (_favouriteExtenderList).OrderBy(fav => fav.Index).ToList() ?? new List<ExtenderFavourite>();
        }

        public bool AddFavoriteScenario(Scenario scenario, int? index, bool updateDatabase)
        {
            // A user is limited to 8 favourites.
            if (_favouriteScenarioList.Count == C_MAX_FAVOURITE_COUNT && index == null)
                return false;

            if (index != null)
            {
                if (index.Value > 0 && index.Value <= C_MAX_FAVOURITE_COUNT)
                {
                    var updateFor = _favouriteScenarioList.FirstOrDefault(fav => fav.Index == index.Value);
                    if (updateFor == null)
                    {
                        _favouriteScenarioList.Add(new ScenarioFavourite { Index = index.Value, Scenario = scenario });
                        if (updateDatabase)
                        {
                            AddFavoriteScenarioToDatabase(scenario.Id, index.Value);
                        }
                    }
                    else
                    {
                        // Replacing the scenario in an occupied slot also replaces the database
                        // row when updateDatabase is set.
                        if (updateDatabase)
                        {
                            if (updateFor.Scenario != null)
                                RemoveFavoriteScenarioFromDatabase(updateFor.Scenario.Id, index.Value);
                            AddFavoriteScenarioToDatabase(scenario.Id, index.Value);
                        }
                        updateFor.Scenario = scenario;
                    }
                    return true;
                }
            }
            else
            {
                // Check if the favourite is already assigned.
                if (_favouriteScenarioList.Where(ef => ef.Scenario.Id == scenario.Id).Any())
                    return false;

                // Search for a free slot
                for (int i = 1; i <= C_MAX_FAVOURITE_COUNT; i++)
                {
                    if (_favouriteScenarioList.FirstOrDefault(f => f.Index == i) == null)
                    {
                        _favouriteScenarioList.Add(new ScenarioFavourite { Index = i, Scenario = scenario });
                        if (updateDatabase)
                        {
                            AddFavoriteScenarioToDatabase(scenario.Id, i);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        public bool AddFavoriteExtender(BaseKvmExtender baseKvmExtender, int? index, bool updateDatabase)
        {
            // A user is limited to 8 favourites.
            if (_favouriteExtenderList.Count == C_MAX_FAVOURITE_COUNT && index == null)
                return false;

            if (index != null)
            {
                if (index.Value > 0 && index.Value <= C_MAX_FAVOURITE_COUNT)
                {
                    var updateFor = _favouriteExtenderList.FirstOrDefault(fav => fav.Index == index.Value);
                    if (updateFor == null)
                    {
                        _favouriteExtenderList.Add(new ExtenderFavourite { Index = index.Value, Extender = baseKvmExtender });
                        if (updateDatabase)
                        {
                            AddFavoriteExtenderToDatabase(baseKvmExtender.ExtenderID.Value, index.Value);
                        }
                    }
                    else
                    {
                        // Replacing an occupied slot also replaces the database row when
                        // updateDatabase is set.
                        if (updateDatabase)
                        {
                            RemoveFavoriteExtenderFromDatabase(updateFor.Extender.ExtenderID.Value, index.Value);
                            AddFavoriteExtenderToDatabase(baseKvmExtender.ExtenderID.Value, index.Value);
                        }
                        updateFor.Extender = baseKvmExtender;
                    }
                    return true;
                }
            }
            else
            {
                // Check if the favourite is already assigned.
                if (_favouriteExtenderList.Where(ef => ef.Extender.ExtenderID.Value == baseKvmExtender.ExtenderID.Value).Any())
                    return false;

                // Search for a free slot
                for (int i = 1; i <= C_MAX_FAVOURITE_COUNT; i++)
                {
                    if (_favouriteExtenderList.FirstOrDefault(f => f.Index == i) == null)
                    {
                        _favouriteExtenderList.Add(new ExtenderFavourite { Index = i, Extender = baseKvmExtender });
                        if (updateDatabase)
                        {
                            AddFavoriteExtenderToDatabase(baseKvmExtender.ExtenderID.Value, i);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the extender in the favourite slot and writes it to the database.
        /// </summary>
        public bool AddFavouriteExtender(BaseKvmExtender baseKvmExtender, int index)
        {
            return AddFavoriteExtender(baseKvmExtender, index, true);
        }

        /// <summary>
        /// Removes the extender from the favourite slot it holds, also in the database.
        /// </summary>
        public bool RemoveFavouriteExtender(BaseKvmExtender baseKvmExtender)
        {
            var favourite = _favouriteExtenderList.FirstOrDefault(fav => fav.Extender == baseKvmExtender);
            if (favourite == null)
                return false;

            return RemoveFavouriteExtender(baseKvmExtender.ExtenderID.Value, favourite.Index);
        }

        public bool RemoveFavouriteScenario(ScenarioFavourite scenario, int index)
        {
            // With a scenario set, the entry is removed from the list and the row for (scenario
            // id, index) is deleted. Without one, only the in-memory slot is cleared, and false is
            // returned.
            if (scenario.Scenario != null)
            {
                _favouriteScenarioList.Remove(scenario);

                RemoveFavoriteScenarioFromDatabase(scenario.Scenario.Id, index);
                return true;
            }
            var oldScen = _favouriteScenarioList.FirstOrDefault(fav => fav.Index == index);
            _favouriteScenarioList.Remove(oldScen);
            return false;
        }

        public bool RemoveFavouriteExtender(UInt64 extenderId, int index)
        {
            var ExtenderToRemove = _favouriteExtenderList.FirstOrDefault(fav => fav.Extender.ExtenderID.Value == extenderId && fav.Index == index);
            if (ExtenderToRemove != null)
            {
                // This removes the extender in the database that we want to remove from the service. But there can be additional users possessing the same extender under a different index.
                // Even if the favourite is found multiple times in the database only one entry of the database is linked with the current users.
                _favouriteExtenderList.Remove(ExtenderToRemove);

                RemoveFavoriteExtenderFromDatabase(extenderId, index);
                return true;
            }

            return false;
        }

        internal IEnumerable<BaseKvmExtender> GetLoggedInExtenders()
        {
            // Reference comparison is used: extenders count only if their CurrentUser is this
            // exact instance.
            return KvmProtocol.ExtenderManager.AssociatedExtenders.Where(ext => ext.CurrentUser != null && ext.CurrentUser == this);
        }
    }

    /// <summary>
    /// User role defines the user's privilege level.
    /// </summary>
    [Serializable]
    public class UserRole
    {
        public const int C_Default_SecurityLevel = 5;

        public UserRole(Guid id, string name, int level)
        {
            this.ID = id;

            this.Name = name;

            this.SecurityLevel = level;
        }

        /// <summary>
        /// Parameterless constructor is required for xml deserialization.
        /// </summary>
        public UserRole()
        { 
        }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public int SecurityLevel { get; set; }

        public override string ToString()
        {
            return $"{Name} ({SecurityLevel})";
        }

        /// <summary>
        /// Shared registry of roles, keyed by ID. AddUserRole ignores an entry whose ID is already
        /// present.
        /// </summary>
        protected static List<UserRole> s_allUserRoles = new List<UserRole>();

        public static bool AddUserRole(UserRole userRole)
        {
            if (s_allUserRoles.Any(role => role.ID == userRole.ID))
                return false;

            s_allUserRoles.Add(userRole);
            return true;
        }

        public static bool IsAssignedToAnyUser(UserRole selectedUserRole)
        {
            // A role counts as assigned if any known user refers to its ID.
            return User.GetByUserRole(selectedUserRole.ID) != null;
        }

        public static bool DeleteUserRole(UserRole toDelete)
        {
            if (s_allUserRoles.Any(eg => eg.ID == toDelete.ID))
            {
                // Removal uses reference equality, so a different instance with the same ID passes
                // the check but is not removed; true is still returned.
                s_allUserRoles.Remove(toDelete);
                return true;
            }
            return false;
        }

        public static List<UserRole> GetAllUserRoles()
        {
            // The live list is returned, so callers can change it without the ID checks.
            return s_allUserRoles;
        }

        public static void InitDefaultUserRoles()
        {
            AddUserRole(new UserRole(Guid.Parse("00000001-0000-0000-0000-000000000001"), "Employee", C_Default_SecurityLevel));
        }

        public static bool LoadUserRoles(string baseFolderPath, string fileName)
        {
            bool couldLoad = Utilities.FileSystemStorageHelper.Load(GlobalSettings.GetSettingsFilePath(baseFolderPath, fileName), typeof(List<UserRole>), deserializedData =>
            {
                if (deserializedData is List<UserRole> urolesToLoad)
                {
                    // Loaded roles go through AddUserRole, so entries with duplicate IDs, whether
                    // in the file or already in memory, are skipped.
                    urolesToLoad.ForEach(ur => AddUserRole(ur));
                }
            });

            // The default role is added only when loading fails and no roles exist yet; a file
            // that loads but holds an empty list leaves no roles.
            if (!couldLoad && s_allUserRoles.Count == 0)
            {
                InitDefaultUserRoles();
            }

            return couldLoad;
        }

        public static bool SaveUserRoles(string baseFolderPath, string fileName)
        {
            return Utilities.FileSystemStorageHelper.Save(GlobalSettings.GetSettingsFilePath(baseFolderPath, fileName), typeof(List<UserRole>), s_allUserRoles, null);
        }
    }
}
