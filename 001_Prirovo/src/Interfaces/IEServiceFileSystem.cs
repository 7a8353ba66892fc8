/*
 * Platform file access: shared root folder, reading and deleting files.
 */
using System.IO;

namespace Prirovo.Interfaces
{
    public interface IEServiceFileSystem
    {
        string GetSharedRootFolder();
        Stream GetFileStream(string path);
        void DeleteFile(string path);
    }
}
