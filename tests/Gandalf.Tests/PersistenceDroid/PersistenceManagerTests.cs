/*
 * Checks the Android settings store: wildcard lookup over keys, and moving plain settings into the
 * encrypted store. The first test uses a fresh Application. The second uses Application.Context
 * for both managers, so the migration sees the values the plain manager has just written.
 */
using System;
using System.Linq;
using Android.App;
using Persistence.Droid;
using Xunit;

namespace Gandalf.Tests.PersistenceDroid
{
    public class PersistenceManagerTests
    {
        [Fact]
        public void WildCardMatchesAnyPartOfTheKey()
        {
            var manager = new PersistenceManager(new Application());
            manager.SetUserSetting("favorite_1_name", "Home");
            manager.SetUserSetting("favorite_2_name", "Office");
            manager.SetUserSetting("volume", 4);

            // _name matches inside the keys rather than as a prefix, so both favourites are found
            // and volume is not.
            var names = manager.GetUserSettingsForStringWildCard("_name").OrderBy(x => x.Key).ToArray();

            Assert.Equal(new[] { "favorite_1_name", "favorite_2_name" }, names.Select(x => x.Key));
            Assert.Equal(new object[] { "Home", "Office" }, names.Select(x => x.Value));
            // An empty wildcard matches all three keys.
            Assert.Equal(3, manager.GetUserSettingsForStringWildCard("").Length);
        }

        [Fact]
        public void MigrationMovesThePlainSettingsToTheEncryptedStore()
        {
            // The encrypted store belongs to the process's application, so the keys are made unique.
            var key = Guid.NewGuid().ToString("N");
            var plain = new PersistenceManager(Application.Context);
            plain.SetUserSetting(key + "name", "Anna");
            plain.SetUserSetting(key + "count", 3);
            plain.SetUserSetting(key + "on", true);
            plain.SetUserSetting(key + "gain", 1.5);
            var encrypted = new EncryptedPersistenceManager(Application.Context);

            // Each type written above (string, int, bool, double) must read back through its typed
            // getter. The plain store must hold none of these keys afterwards.
            encrypted.MigrateToEncryptedPreferences();

            Assert.Equal("Anna", encrypted.GetUserSettingAsString(key + "name"));
            Assert.Equal(3, encrypted.GetUserSettingAsInt(key + "count"));
            Assert.True(encrypted.GetUserSettingAsBool(key + "on"));
            Assert.Equal(1.5, encrypted.GetUserSettingAsDouble(key + "gain"));
            // Using the unique key as the wildcard checks only this test's entries, since the
            // shared store may hold others.
            Assert.Empty(plain.GetUserSettingsForStringWildCard(key));
        }
    }
}
