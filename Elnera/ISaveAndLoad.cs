namespace Elnera
{
    /// <summary>
    /// The device's file jobs, implemented by the platform head and reached through DependencyService.
    /// </summary>
    public interface ISaveAndLoad
    {
        string GetRootPath();
        string GetAppFolderPath();
        bool IsDownloaded(string fileName);
        bool DownLoadFile(string fileName, string url, string isbn);
        void DeleteAllEpubs();
        void DeleteEncryptedEBook(string title);
        void SaveDecryptedFile(string fileName, byte[] bytes);
        byte[] GetEPUBFileByte(string title);
        string GetDeviceID();
    }
}
