// Stand-in for Aspose.Imaging (not served here; a paid licence): Image.Load, RotateFlip and Save, handed on to System.Drawing.Common.
using System.Drawing.Imaging;

// Runs on Linux through libgdiplus, with System.Drawing.EnableUnixSupport set by the program.
#pragma warning disable CA1416

namespace Aspose.Imaging
{
    // Same values as System.Drawing.RotateFlipType.
    public enum RotateFlipType
    {
        Rotate90FlipNone = 1,
        Rotate270FlipNone = 3
    }

    public sealed class Image : IDisposable
    {
        private readonly System.Drawing.Image image;

        private Image(System.Drawing.Image image)
        {
            this.image = image;
        }

        // Read into memory so the file stays free to be replaced.
        public static Image Load(string filePath) => new(System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(filePath))));

        public void RotateFlip(RotateFlipType rotateFlipType) => image.RotateFlip((System.Drawing.RotateFlipType)rotateFlipType);

        // The format follows the file's extension, as the caller names a ".jpg" for a page of any format.
        public void Save(string filePath) => image.Save(filePath, Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => ImageFormat.Jpeg,
            ".png" => ImageFormat.Png,
            ".tif" or ".tiff" => ImageFormat.Tiff,
            ".bmp" => ImageFormat.Bmp,
            ".gif" => ImageFormat.Gif,
            _ => image.RawFormat,
        });

        public void Dispose() => image.Dispose();
    }
}
