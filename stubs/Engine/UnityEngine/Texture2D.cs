// Stand-in for UnityEngine.Texture2D: an image's width and height, read from its header (PNG, JPEG,
// GIF, BMP, WebP) by MetadataExtractor; no pixels are kept and nothing is drawn.
using System;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Bmp;
using MetadataExtractor.Formats.Gif;
using MetadataExtractor.Formats.Jpeg;
using MetadataExtractor.Formats.Png;
using MetadataExtractor.Formats.WebP;
using Directory = MetadataExtractor.Directory;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the image's size from its encoded bytes; false if they are no image.</summary>
        public bool LoadImage(byte[] data)
        {
            if (!TryReadSize(data, out int imageWidth, out int imageHeight))
                return false;
            width = imageWidth;
            height = imageHeight;
            return true;
        }

        private static bool TryReadSize(byte[] data, out int imageWidth, out int imageHeight)
        {
            imageWidth = imageHeight = 0;
            if (data == null || data.Length == 0)
                return false;
            try
            {
                // Besides PNG and JPEG, this also accepts GIF, BMP and WebP headers, while Unity's
                // LoadImage decodes only PNG and JPG data and fails on the others.
                var directories = ImageMetadataReader.ReadMetadata(new MemoryStream(data, false));
                (Directory directory, int widthTag, int heightTag)[] headers =
                {
                    (directories.OfType<PngDirectory>().FirstOrDefault(), PngDirectory.TagImageWidth, PngDirectory.TagImageHeight),
                    (directories.OfType<JpegDirectory>().FirstOrDefault(), JpegDirectory.TagImageWidth, JpegDirectory.TagImageHeight),
                    (directories.OfType<GifHeaderDirectory>().FirstOrDefault(), GifHeaderDirectory.TagImageWidth, GifHeaderDirectory.TagImageHeight),
                    (directories.OfType<BmpHeaderDirectory>().FirstOrDefault(), BmpHeaderDirectory.TagImageWidth, BmpHeaderDirectory.TagImageHeight),
                    (directories.OfType<WebPDirectory>().FirstOrDefault(), WebPDirectory.TagImageWidth, WebPDirectory.TagImageHeight)
                };
                foreach ((Directory directory, int widthTag, int heightTag) in headers)
                {
                    if (directory != null && directory.TryGetInt32(widthTag, out imageWidth) &&
                        directory.TryGetInt32(heightTag, out imageHeight))
                        return imageWidth > 0 && imageHeight > 0;
                }
                return false;
            }
            catch (Exception e) when (e is ImageProcessingException or IOException)
            {
                return false;
            }
        }
    }
}
