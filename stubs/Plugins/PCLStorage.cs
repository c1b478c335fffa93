// Replacement for the PCLStorage package (not served here): the folders and files the app calls, over System.IO.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// Two of the plugin's four collision options exist here, so GenerateUniqueName and
    /// FailIfExists cannot be passed.
    /// </summary>
    public enum CreationCollisionOption { ReplaceExisting, OpenIfExists }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public interface IFileSystem
    {
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFile> GetFileAsync(string name);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
    }

    public interface IFile
    {
        string Path { get; }
    }

    public static class FileSystem
    {
        /// <summary>
        /// Here every method does its I/O synchronously and returns an already completed task, and
        /// none takes the plugin's optional cancellation token.
        /// </summary>
        public static IFileSystem Current { get; } = new LocalFileSystem();

        class LocalFileSystem : IFileSystem
        {
            public Task<IFolder> GetFolderFromPathAsync(string path)
            {
                IFolder folder = Directory.Exists(path) ? new LocalFolder(path) : null;
                return Task.FromResult(folder);
            }
        }

        class LocalFolder : IFolder
        {
            public LocalFolder(string path) { Path = path; }

            public string Path { get; }

            public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
            {
                var path = System.IO.Path.Combine(Path, desiredName);
                if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                Directory.CreateDirectory(path);
                return Task.FromResult<IFolder>(new LocalFolder(path));
            }

            public Task<ExistenceCheckResult> CheckExistsAsync(string name)
            {
                var path = System.IO.Path.Combine(Path, name);
                var result = File.Exists(path) ? ExistenceCheckResult.FileExists
                    : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound;
                return Task.FromResult(result);
            }

            public Task<IFile> GetFileAsync(string name)
            {
                var path = System.IO.Path.Combine(Path, name);
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("File does not exist: " + path);
                }
                return Task.FromResult<IFile>(new LocalFile(path));
            }

            public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
            {
                var path = System.IO.Path.Combine(Path, desiredName);
                if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(path))
                {
                    File.WriteAllBytes(path, new byte[0]);
                }
                return Task.FromResult<IFile>(new LocalFile(path));
            }
        }

        class LocalFile : IFile
        {
            public LocalFile(string path) { Path = path; }

            public string Path { get; }
        }
    }

    public static class FileExtensions
    {
        public static Task<string> ReadAllTextAsync(this IFile file)
        {
            return Task.FromResult(File.ReadAllText(file.Path));
        }

        public static Task WriteAllTextAsync(this IFile file, string contents)
        {
            File.WriteAllText(file.Path, contents);
            return Task.CompletedTask;
        }
    }
}
