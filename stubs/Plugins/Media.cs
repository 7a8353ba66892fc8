// Stand-in of Xam.Plugin.Media: the camera takes each shot as a new JPEG file made from a
// small placeholder picture.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static CrossMedia Current { get; } = new CrossMedia();

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        /// <summary>
        /// No camera opens and no shot can be cancelled in this stub, so it never gives null,
        /// unlike the plugin, which gives null on cancel.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var folder = Path.Combine(Path.GetTempPath(), "Pictures", options.Directory ?? "");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Path.GetFileNameWithoutExtension(options.Name) + "_" + Guid.NewGuid().ToString("N") + Path.GetExtension(options.Name));
            using (var placeholder = typeof(CrossMedia).Assembly.GetManifestResourceStream("placeholder.jpg"))
            using (var file = File.Create(path))
                placeholder.CopyTo(file);
            return Task.FromResult(new MediaFile(path));
        }
    }
}
