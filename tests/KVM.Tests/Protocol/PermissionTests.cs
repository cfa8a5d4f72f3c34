/*
 * Exercises users, groups, roles, rule checks, extender allowances, favourites and the logger
 * against the databases the shared fixture created. User.LoadUsersAndGroups builds new objects, so
 * each test checks values on the reloaded instances rather than on the ones it created, and a
 * reload without a save shows what a setter wrote by itself. Roles go through a file,
 * PermissionChecker decides from a resource's rules and PermissionService.CurrentGUIUser, and
 * favourites need extenders found through the fixture's manager. Each test removes its own users,
 * groups and extenders, because the fixture state is shared by the whole collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Database;
using KVM.Protocol;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.PermissionSystem;
using KVM.Stubs;
using Xunit;
using static KVM.Tests.Protocol.ExtenderTests;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// Users, groups, roles, rights and favourites: kept in the database (roles in userroles.xml)
    /// and read back the way the start reads them.
    /// </summary>
    [Collection("Network")]
    public class PermissionTests
    {
        private const string RolesFile = "userroles.xml";

        private readonly KvmExtenderManager _manager;

        public PermissionTests(KvmStart start)
        {
            _manager = start.Manager;
        }

        /// <summary>
        /// Minimal IResource whose only content is the rule list passed to the constructor, so a
        /// checker sees just those rules.
        /// </summary>
        private class Resource : IResource
        {
            public Resource(params Rule[] rules)
            {
                Rules = rules;
            }

            public IEnumerable<Rule> Rules { get; }
        }

        /// <summary>
        /// Also the admin licence: without a key it allows one admin, the default admin, so a
        /// user added with the admin box is not made an admin.
        /// </summary>
        [Fact]
        public void AUserWithItsPasswordGroupsAdminFlagAndRoleIsLoadedBack()
        {
            // Reload first so the in-memory users match the database, including the default admin
            // with id 1 that the start seeded.
            User.LoadUsersAndGroups();
            Assert.True(User.GetById(1).IsAdmin);
            var role = new UserRole(Guid.NewGuid(), "Operator", 7);
            UserRole.AddUserRole(role);
            var user = new User(0, "anna", "") { Password = "secret" };
            // A name already taken, in any case, makes no user.
            Assert.Throws<ArgumentException>(() => new User(0, "Anna", ""));
            var admin = new User(0, "bert", "") { IsAdmin = true, Role = role };
            Assert.False(admin.IsAdmin);
            // Joining the admins group does not make bert an admin either: after the reload
            // IsAdmin is still false, while both memberships (ids 1 and 2) are kept.
            admin.JoinGroup(Group.GetAdminsGroup());
            admin.JoinGroup(Group.GetUsersGroup());
            User.SaveUsers();

            User.LoadUsersAndGroups();

            User anna = User.GetByName("anna");
            // The reload replaced the objects, so the asserts below read what came back from the
            // database.
            Assert.NotSame(user, anna);
            Assert.True(anna.CheckPW(HashEnDeCoder.EncodeString("secret")));
            // CheckPW is given the encoded hash; a password differing only in case gives another
            // hash and fails.
            Assert.False(anna.CheckPW(HashEnDeCoder.EncodeString("Secret")));
            Assert.False(anna.IsAdmin);
            Assert.Null(anna.Role);
            User bert = User.GetByName("bert");
            Assert.False(bert.IsAdmin);
            Assert.Equal(new[] { 1, 2 }, bert.Groups.Select(g => g.Id).OrderBy(id => id));
            Assert.Same(Group.GetAdminsGroup(), bert.Groups.Single(g => g.Id == 1));
            Assert.Equal(role.ID, bert.Role.ID);

            // A password set later goes to the saved row at once.
            anna.Password = "other";
            // There is no SaveUsers between setting the password and reloading, so the reload
            // proves that the setter itself wrote the new hash.
            User.LoadUsersAndGroups();
            Assert.NotSame(anna, User.GetByName("anna"));
            Assert.True(User.GetByName("anna").CheckPW(HashEnDeCoder.EncodeString("other")));

            // Users that are removed are gone after the next save.
            Authority.RemoveAuthority(User.GetByName("anna"));
            Authority.RemoveAuthority(User.GetByName("bert"));
            // This save is what drops the removed users' rows; the reload then finds neither name.
            User.SaveUsers();
            User.LoadUsersAndGroups();
            Assert.Null(User.GetByName("anna"));
            Assert.Null(User.GetByName("bert"));
        }

        [Fact]
        public void UserRolesAreSavedAndLoadedBack()
        {
            var role = new UserRole(Guid.NewGuid(), "Night shift", 3);
            UserRole.AddUserRole(role);
            // SaveUserRoles and LoadUserRoles report success as a bool, checked here for both
            // directions.
            Assert.True(UserRole.SaveUserRoles(GlobalSettings.BaseFolderPath, RolesFile));

            // The in-memory list is emptied, so the role found afterwards can only have come from
            // the file.
            UserRole.GetAllUserRoles().Clear();
            Assert.True(UserRole.LoadUserRoles(GlobalSettings.BaseFolderPath, RolesFile));

            UserRole back = UserRole.GetAllUserRoles().Single(r => r.ID == role.ID);
            Assert.Equal(("Night shift", 3), (back.Name, back.SecurityLevel));
        }

        [Fact]
        public void RulesLetMembersOfTheirGroupsThrough()
        {
            // A new group and two new users, created with id 0; all three are removed in finally
            // so later tests do not see them.
            var operators = new Group(0, "operators");
            var member = new User(0, "carl", "");
            member.JoinGroup(operators);
            var outsider = new User(0, "dora", "");
            var checker = new PermissionChecker();
            // As asserted below, an Edit rule gives a member execute, edit and see, while a View
            // rule gives only see. A rule with no group admits only when no GUI user is set.
            var edit = new Resource(new Rule(operators, PermissionType.Edit));
            var view = new Resource(new Rule(operators, PermissionType.View));
            var open = new Resource(new Rule(null, PermissionType.Edit));
            try
            {
                PermissionService.CurrentGUIUser = member;
                Assert.True(checker.MayExecute(edit));
                Assert.True(checker.MayEdit(edit));
                Assert.True(checker.MaySee(edit));
                Assert.True(checker.MaySee(view));
                Assert.False(checker.MayExecute(view));
                Assert.False(checker.MayEdit(view));

                // The outsider is in no group named by a rule, so it is refused everything,
                // including the groupless rule of open.
                PermissionService.CurrentGUIUser = outsider;
                Assert.False(checker.MayExecute(edit));
                Assert.False(checker.MaySee(view));
                Assert.False(checker.MayExecute(open));

                // With no current user, group rules refuse while the rule without a group allows.
                PermissionService.CurrentGUIUser = null;
                Assert.False(checker.MayExecute(edit));
                Assert.False(checker.MaySee(view));
                Assert.True(checker.MayExecute(open));
            }
            finally
            {
                // CurrentGUIUser is static and shared by the collection, so it is reset even when
                // an assertion fails.
                PermissionService.CurrentGUIUser = null;
                Authority.RemoveAuthority(member);
                Authority.RemoveAuthority(outsider);
                Authority.RemoveAuthority(operators);
            }
        }

        [Fact]
        public void AllowedExtendersExtenderGroupsAndFavouritesAreLoadedBack()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(40, ExtenderFamily.Mc, false, "Desk"));
            PlayedExtender otherPlayed = device.Add(new PlayedExtender(41, ExtenderFamily.Mc, false, "Wall"));
            device.Start();
            _manager.BroadcastStatusRequest();
            // Ids can only be resolved once the manager has seen both played extenders; until then
            // GetAssociatedExtender gives null.
            Assert.True(WaitFor(() => _manager.GetAssociatedExtender(played.Id) != null && _manager.GetAssociatedExtender(otherPlayed.Id) != null, 5000));
            BaseKvmExtender ext = _manager.GetAssociatedExtender(played.Id), other = _manager.GetAssociatedExtender(otherPlayed.Id);
            // The extender group is registered globally and deleted in finally.
            var extenderGroup = new ExtenderGroup("Control room", null);
            ExtenderGroup.AddExtenderGroup(extenderGroup);
            try
            {
                User.LoadUsersAndGroups();
                var user = new User(0, "emil", "");
                Assert.True(user.AddAllowedExtender(ext));
                Assert.True(user.AddAllowedExtenderGroup(extenderGroup));
                // Adding the same group a second time returns false, so no duplicate is kept.
                Assert.False(user.AddAllowedExtenderGroup(extenderGroup));
                User.SaveUsers();
                // The favourite is added after the save yet survives the reload, so
                // AddFavouriteExtender writes to the database itself.
                Assert.True(user.AddFavouriteExtender(ext, 3));

                User.LoadUsersAndGroups();

                User emil = User.GetByName("emil");
                Assert.NotSame(user, emil);
                // Assert.Same: after the reload the saved allowance and favourite refer to the
                // very extender and group instances the manager and group list already hold.
                Assert.Same(ext, emil.AllowedExtenders.Single());
                Assert.Same(extenderGroup, emil.AllowedExtenderGroups.Single());
                ExtenderFavourite favourite = emil.GetFavouriteExtenders(3).Single();
                Assert.Same(ext, favourite.Extender);

                Assert.True(emil.RemoveFavouriteExtender(ext));
                Assert.True(emil.RemoveAllowedExtenderGroup(extenderGroup));
                User.SaveUsers();
                User.LoadUsersAndGroups();
                // After removal, save and reload, GetFavouriteExtenders called with null and the
                // allowed groups are both empty.
                Assert.Empty(User.GetByName("emil").GetFavouriteExtenders(null));
                Assert.Empty(User.GetByName("emil").AllowedExtenderGroups);

                // Another extender put into the occupied slot takes its place in the database too.
                emil = User.GetByName("emil");
                Assert.True(emil.AddFavouriteExtender(ext, 3));
                Assert.True(emil.AddFavouriteExtender(other, 3));
                User.LoadUsersAndGroups();
                Assert.Same(other, User.GetByName("emil").GetFavouriteExtenders(3).Single().Extender);

                // Removing emil and saving leaves the user table as the test found it.
                Authority.RemoveAuthority(User.GetByName("emil"));
                User.SaveUsers();
            }
            finally
            {
                ExtenderGroup.DeleteExtenderGroup(extenderGroup);
                _manager.Remove(ext);
                _manager.Remove(other);
            }
        }

        [Fact]
        public void DatabaseLoggerWritesItsRow()
        {
            string message = "logged " + Guid.NewGuid();
            // Only id, name and a unique message are given; the message lets the row be found
            // again.
            DatabaseLogger.LogExtender(new Database.Model.Logger.Extender { ExtenderId = 0x020000000041, Name = "Desk", Message = message });

            using var db = new LoggerContext();
            Database.Model.Logger.Extender row = db.Extenders.Single(x => x.Message == message);
            Assert.Equal(0x020000000041UL, row.ExtenderId);
            // The range check against UtcNow holds only if the logger stores the current time as
            // UTC.
            Assert.InRange(row.Timestamp, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }

        [Fact]
        public void AFirstStartSeedsTheGroupsAndTheDefaultAdminAndASecondAddsNothing()
        {
            using (var db = new SwitchingManagerContext())
            {
                // Dropping and recreating the database gives the empty state of a first start;
                // Authority.Restart runs before each InitDefaultUsersAndGroups, as at a program
                // start.
                db.Database.EnsureDeleted();
                db.Database.EnsureCreated();
            }
            Authority.Restart();

            // Seeding runs twice; the asserts below find exactly two groups and one user row, so
            // the second run added nothing.
            User.InitDefaultUsersAndGroups();
            Authority.Restart();
            User.InitDefaultUsersAndGroups();

            using (var db = new SwitchingManagerContext())
            {
                Assert.Equal(new[] { (1UL, "admins"), (2UL, "users") }, db.Groups.AsEnumerable().OrderBy(g => g.Id).Select(g => (g.Id, g.Name)));
                Database.Model.User row = db.Users.Single();
                Assert.Equal((1UL, "admin", "ADMIN", "<DEFAULT_ADMIN_PASSWORD_HASH>"), (row.Id, row.Username, row.Role, row.Password));
            }
            User.LoadUsersAndGroups();
            User admin = User.GetById(1);
            Assert.True(admin.IsAdmin);
            // The default admin belongs to the admins group only.
            Assert.Same(Group.GetAdminsGroup(), admin.Groups.Single());

            // No password logs the default admin in until one is set through the user code.
            admin.Password = "chosen";
            // A reload without a save shows that the setter wrote the chosen password's hash to
            // the row.
            User.LoadUsersAndGroups();
            Assert.NotSame(admin, User.GetById(1));
            Assert.True(User.GetById(1).CheckPW(HashEnDeCoder.EncodeString("chosen")));
        }
    }
}
