/*
 * Platform service that writes a resized copy of an image file.
 */
namespace Prirovo.Interfaces
{
    public interface IImageService
    {
        void ResizeImage(string sourceFile, string targetFile, int width, int height);
    }
}
