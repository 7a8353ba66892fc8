/*
 * The Android IImageService, registered with the Forms DependencyService. It decodes an image with
 * SkiaSharp, scales it to fit a box and saves the result as a JPEG at quality 90.
 */
using System;
using System.IO;
using Prirovo.Droid.Interfaces;
using Prirovo.Interfaces;
using SkiaSharp;
using Xamarin.Forms;

[assembly: Dependency(typeof(ImageService))]
namespace Prirovo.Droid.Interfaces
{
    public class ImageService : IImageService
    {
        /// <summary>
        /// Writes a JPEG of the image scaled to fit in width x height, keeping its aspect.
        /// </summary>
        public void ResizeImage(string sourceFile, string targetFile, int width, int height)
        {
            using (var source = SKBitmap.Decode(sourceFile))
            {
                // The smaller ratio wins so that both sides fit: 4000x3000 into 800x800 gives
                // min(0.2, 0.267) = 0.2, so 800x600. A source smaller than the box is enlarged.
                var scale = Math.Min((float)width / source.Width, (float)height / source.Height);
                var info = new SKImageInfo((int)(source.Width * scale), (int)(source.Height * scale));
                using (var resized = source.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                {
                    // Creates the target's folder first, since File.Create throws when it is
                    // missing.
                    Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                    using (var target = File.Create(targetFile))
                        resized.Encode(target, SKEncodedImageFormat.Jpeg, 90);
                }
            }
        }
    }
}
