/*
 * Caches three named settings (access token, last login media and last user email) in a static
 * dictionary backed by the App.Database store. The first get or set loads all three rows once, and
 * an entry stays null where the database has no row. A set creates the row when it is missing.
 * Only when the value changes does it save every non-null cached setting, plus the access token
 * setting loaded from file if one is present. LoadFromFile and PersistToFile use the userlogins
 * file kept by SaveSettings.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Elnera
{
    public class SharedSettings
    {
        private const string AccessTokenSettingName = "Isloggedin";
        private const string LastLoggedInMediaSettingName = "LastLoggedInUsing";
        private const string LastLoggedInUserEmailSettingName = "LastLoggedInUserEmail";
        private static PersistedSetting accessTokenSetting;
        private static Dictionary<string, PersistedSetting> AllPersistedSettings = new Dictionary<string, PersistedSetting>();
        private static bool loadedFromFile = false;
        private static bool LoadedFromDb = false;

        public static void SetAccessToken(string value)
        {
            SetSetting(value, AccessTokenSettingName);
        }
        public static string GetAccessToken()
        {
            return GetSetting(AccessTokenSettingName);
        }
        public static void SetLastLoggedInMedia(string value)
        {
            SetSetting(value, LastLoggedInMediaSettingName);
        }
        public static string GetLastLoggedInMedia()
        {
            return GetSetting(LastLoggedInMediaSettingName);
        }
        public static void SetLastLoggedInUserEmail(string value)
        {
            SetSetting(value, LastLoggedInUserEmailSettingName);
        }
        public static string GetLastLoggedInUserEmail()
        {
            return GetSetting(LastLoggedInUserEmailSettingName);
        }
        private static void SetSetting(string value,string settingName)
        {
            if (!LoadedFromDb)
            {
                LoadFromDb();
            }

            // The indexer would throw for an unknown name, but only the three names that
            // LoadFromDb adds reach here. A null entry means no row exists yet.
            if (AllPersistedSettings[settingName] == null)
            {
                AllPersistedSettings[settingName] = new PersistedSetting();
                AllPersistedSettings[settingName].name = settingName;
            }
            // Setting the same value twice writes once: the second call finds it equal and skips
            // the save.
            if (AllPersistedSettings[settingName].value != value)
            {
                AllPersistedSettings[settingName].value = value;
                // Saves all cached settings, not just the one that changed.
                PersistToDb();
            }
        }
        private static string GetSetting(string settingName)
        {
            if (!LoadedFromDb)
            {
                LoadFromDb();
            }
            
            if (AllPersistedSettings.TryGetValue(settingName, out PersistedSetting persistedSetting))
            {
                if (persistedSetting != null)
                {
                    return persistedSetting.value;
                }
                return null;
            }
            return null;
        }

        private static void LoadFromFile()
        {
            SaveSettings sv = new SaveSettings();
            // Runs the file read on the thread pool and blocks until its result arrives.
            accessTokenSetting= Task.Run(() => sv.GetUserLogings()).Result;
            loadedFromFile = true;
        }

        private static void PersistToFile()
        {
            var sv = new SaveSettings();
            if (accessTokenSetting!=null)
            {
                sv.SaveUserLogins(accessTokenSetting);
            }
        }

        private static void LoadFromDb()
        {
            var database = App.Database;
            // Add would throw on a repeated name, so this must run only once; the LoadedFromDb
            // flag set below guards it.
            AllPersistedSettings.Add(AccessTokenSettingName, database.GetPersistedSettingByName(AccessTokenSettingName).Result);
            AllPersistedSettings.Add(LastLoggedInMediaSettingName, database.GetPersistedSettingByName(LastLoggedInMediaSettingName).Result);
            AllPersistedSettings.Add(LastLoggedInUserEmailSettingName, database.GetPersistedSettingByName(LastLoggedInUserEmailSettingName).Result);
            LoadedFromDb = true;
        }
        private static void PersistToDb()
        {
            var database = App.Database;
            if (accessTokenSetting !=null)
            {
                // Only LoadFromFile sets this field, so this save is skipped unless the file was
                // read.
                database.SavePersistedSetting(accessTokenSetting);
            }
            foreach (var setting in AllPersistedSettings.Values)
            {
                if (setting!=null)
                {
                    database.SavePersistedSetting(setting);
                }
            }
        }
    }
}
