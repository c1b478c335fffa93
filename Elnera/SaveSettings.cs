/*
 * Stores one PersistedSetting as JSON in userlogins.txt, inside a BookFolder under the platform
 * root path, and reads it back. Saving copies only the name and value and overwrites any earlier
 * file. Reading returns a fresh empty setting when the file is absent or anything fails, so a
 * missing file and a failure look the same to callers.
 */
using System;
using Newtonsoft.Json;
using PCLStorage;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Elnera
{
    public class SaveSettings
    {
        /// <summary>
        /// Returns the write, so callers can await it and catch its errors.
        /// </summary>
        public async Task SaveUserLogins(PersistedSetting settings)
        {
            try
            {
                // Only name and value are carried over, so the file holds both ids at their
                // default of zero.
                var copy = new PersistedSetting();
                // A setting with a null name writes nothing and completes without error.
                if (settings.name != null)
                {
                    copy.name = settings.name;
                    copy.value = settings.value;
                    var rootPath = DependencyService.Get<ISaveAndLoad>().GetRootPath();
                    // Result blocks on the folder lookup; the later steps are awaited.
                    var rootfolder = FileSystem.Current.GetFolderFromPathAsync(rootPath).Result;
                    var folder = await rootfolder.CreateFolderAsync("BookFolder", CreationCollisionOption.OpenIfExists);
                    // ReplaceExisting means each save overwrites the previous file.
                    var file = await folder.CreateFileAsync("userlogins.txt", CreationCollisionOption.ReplaceExisting);
                    var content = JsonConvert.SerializeObject(copy);
                    await file.WriteAllTextAsync(content);
                }
               
            }
            catch (Exception)
            {

                throw;
            }
        }

        public  async Task<PersistedSetting> GetUserLogings()
        {
            var setting = new PersistedSetting();
            try
            {
                var rootPath = DependencyService.Get<ISaveAndLoad>().GetRootPath();
                var rootfolder = FileSystem.Current.GetFolderFromPathAsync(rootPath).Result;
                var folder = await rootfolder.CreateFolderAsync("BookFolder", CreationCollisionOption.OpenIfExists);
                var existsResult = await folder.CheckExistsAsync("userlogins.txt");
                // Any other existence result, such as a folder with that name, keeps the empty
                // setting made above.
                switch (existsResult)
                {
                    case ExistenceCheckResult.FileExists:
                        {
                            var file = await folder.GetFileAsync("userlogins.txt");
                            var content = file.ReadAllTextAsync().Result;
                            setting = JsonConvert.DeserializeObject<PersistedSetting>(content);
                            break;
                        }
                    case ExistenceCheckResult.NotFound:
                        {
                            setting = new PersistedSetting();
                            break;
                        }
                }
                
            }
            catch (Exception)
            {
                setting = new PersistedSetting();
            }
            return setting;
        }
    }
}
