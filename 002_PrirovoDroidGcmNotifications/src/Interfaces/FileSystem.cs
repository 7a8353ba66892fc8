using System.IO;
using Prirovo.Droid.Interfaces;
using Prirovo.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileSystem))]
namespace Prirovo.Droid.Interfaces
{
    /// <summary>
    /// The shared root is the external storage, where attachments are downloaded.
    /// </summary>
    public class FileSystem : IEServiceFileSystem
    {
        public string GetSharedRootFolder()
        {
            return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        }

        public Stream GetFileStream(string path)
        {
            return File.OpenRead(path);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
