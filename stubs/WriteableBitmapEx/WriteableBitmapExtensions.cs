// Stand-in for WriteableBitmapEx's WriteableBitmapExtensions (Resize, Clear) over the Pixels of
// the WriteableBitmap stand-in.
using System;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// In this stub, Clear on the GraphicsDevice draws nothing, unlike XNA, which fills the render
    /// target with the color.
    /// </summary>
    public static class WriteableBitmapExtensions
    {
        public enum Interpolation { NearestNeighbor = 0, Bilinear = 1 }

        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            int a = color.A;
            int argb = (a << 24) | ((color.R * a / 255) << 16) | ((color.G * a / 255) << 8) | (color.B * a / 255);
            for (int i = 0; i < bmp.Pixels.Length; i++) bmp.Pixels[i] = argb;
        }

        /// <summary>A new bitmap of the size asked; bilinear weighs the four nearest source pixels.</summary>
        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            var result = new WriteableBitmap(width, height);
            int sw = bmp.PixelWidth, sh = bmp.PixelHeight;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    double fx = Math.Max(0, Math.Min(sw - 1, (x + 0.5) * sw / width - 0.5));
                    double fy = Math.Max(0, Math.Min(sh - 1, (y + 0.5) * sh / height - 0.5));
                    if (interpolation == Interpolation.NearestNeighbor)
                    {
                        result.Pixels[y * width + x] = bmp.Pixels[(int)Math.Round(fy) * sw + (int)Math.Round(fx)];
                        continue;
                    }
                    int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, sw - 1), y1 = Math.Min(y0 + 1, sh - 1);
                    double dx = fx - x0, dy = fy - y0;
                    int pixel = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        double top = Channel(bmp, x0, y0, shift) * (1 - dx) + Channel(bmp, x1, y0, shift) * dx;
                        double bottom = Channel(bmp, x0, y1, shift) * (1 - dx) + Channel(bmp, x1, y1, shift) * dx;
                        pixel |= (int)Math.Round(top * (1 - dy) + bottom * dy) << shift;
                    }
                    result.Pixels[y * width + x] = pixel;
                }
            return result;
        }

        private static int Channel(WriteableBitmap bmp, int x, int y, int shift)
        {
            return (bmp.Pixels[y * bmp.PixelWidth + x] >> shift) & 0xFF;
        }
    }
}
