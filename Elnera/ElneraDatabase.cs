/*
 * Keeps PersistedSetting rows in a SQLite file whose location depends on the platform. The
 * constructor opens the connection and blocks until the settings table exists. Saving is an
 * upsert. A nonzero server_id is first matched to an existing row to borrow its internal_id; then
 * a nonzero internal_id updates that row, and zero inserts a new one. Most calls block on their
 * tasks with Result.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;

namespace Elnera
{
    public class ElneraDatabase
    {
        private readonly SQLiteAsyncConnection database;

        public static void ClearDatabase()
        {
            // Deletes the whole database file at the path DbPath gives.
            File.Delete(DbPath()); //file location
        }
        public ElneraDatabase()
        {
            database = new SQLiteAsyncConnection(DbPath());
            // Wait blocks here so the table exists before any query on this instance.
            database.CreateTableAsync<PersistedSetting>().Wait();
        }

        private async Task<int> SaveItem<T>(T item) where T : IPersistable, new()
        {
            if (item.server_id != 0)
            {
                var existingItem = GetItemByServerId<T>(item.server_id).Result;
                if (existingItem != null)
                {
                    item.internal_id = existingItem.internal_id;
                }
            }

            if (item.internal_id != 0)
            {
                return database.UpdateAsync(item).Result;
            }
            return database.InsertAsync(item).Result;
        }

        private async Task<T> GetItemByServerId<T>(int server_id) where T : IPersistable, new()
        {
            return await database.Table<T>().FirstOrDefaultAsync(x => x.server_id == server_id);
        }
        public Task<int> SavePersistedSetting(PersistedSetting setting)
        {
            return SaveItem(setting);
        }

        public async Task<PersistedSetting> GetPersistedSettingByName(string name)
        {
            try
            {
                // Returns null both when no row has that name and when the query throws.
                return database.Table<PersistedSetting>().FirstOrDefaultAsync(setting => setting.name.Equals(name)).Result;
            }
            catch (Exception)
            {
                return null;
            }
        }
        static string DbPath()
        {
            string dbName = "MyDatabase.db3";
            string folderPath = string.Empty;
            // Android keeps the file in the documents folder; other platforms use the Library
            // folder beside it.
            if (Device.RuntimePlatform == Device.Android)
            {
                folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            else
            {
                folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "..", "Library");
            }
            return Path.Combine(folderPath, dbName); //Provide path to my db
        }
    }
}
