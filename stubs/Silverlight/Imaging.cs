// Stand-in for System.Windows.Media.Imaging: bitmaps as premultiplied ARGB ints, decoded with
// StbImageSharp and saved as JPEG with StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8, BackgroundCreation = 16 }

    public class BitmapSource : ImageSource
    {
        internal int[] Data = new int[0];

        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        public void SetSource(Stream streamSource)
        {
            int width, height;
            Data = ImageCodec.Decode(streamSource, out width, out height);
            PixelWidth = width;
            PixelHeight = height;
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }

        /// <summary>An image of the app's package is decoded at once; an unknown one stays empty, as a failed image does.</summary>
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
            // Silverlight fetches an absolute Uri, loads in the background when DelayCreation or
            // BackgroundCreation is set, and raises ImageOpened or ImageFailed. This stub never
            // fetches an absolute Uri, ignores CreateOptions, decodes the package image on the
            // spot and raises no event.
            var info = uriSource.IsAbsoluteUri ? null : Application.GetResourceStream(uriSource);
            if (info != null)
                using (info.Stream)
                    SetSource(info.Stream);
        }

        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Data = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight)
        {
            Array.Copy(source.Data, Data, Data.Length);
        }

        public int[] Pixels { get { return Data; } }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            ImageCodec.EncodeJpeg(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, targetStream, targetWidth, targetHeight, quality);
        }
    }

    /// <summary>Decoding to and encoding from ARGB ints (alpha in the high byte).</summary>
    internal static class ImageCodec
    {
        internal static int[] Decode(Stream stream, out int width, out int height)
        {
            ImageResult image = ImageResult.FromStream(stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            width = image.Width;
            height = image.Height;
            var pixels = new int[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                int a = image.Data[i * 4 + 3];
                int r = image.Data[i * 4] * a / 255, g = image.Data[i * 4 + 1] * a / 255, b = image.Data[i * 4 + 2] * a / 255;
                pixels[i] = (a << 24) | (r << 16) | (g << 8) | b;
            }
            return pixels;
        }

        /// <summary>Scales the pixels to the size asked (nearest pixel) and writes them as a JPEG.</summary>
        internal static void EncodeJpeg(int[] argb, int width, int height, Stream target, int targetWidth, int targetHeight, int quality)
        {
            var rgb = new byte[targetWidth * targetHeight * 3];
            for (int y = 0; y < targetHeight; y++)
                for (int x = 0; x < targetWidth; x++)
                {
                    int pixel = argb[(y * height / targetHeight) * width + x * width / targetWidth];
                    int i = (y * targetWidth + x) * 3;
                    rgb[i] = (byte)(pixel >> 16);
                    rgb[i + 1] = (byte)(pixel >> 8);
                    rgb[i + 2] = (byte)pixel;
                }
            new ImageWriter().WriteJpg(rgb, targetWidth, targetHeight, StbImageWriteSharp.ColorComponents.RedGreenBlue, target, quality);
        }
    }
}
