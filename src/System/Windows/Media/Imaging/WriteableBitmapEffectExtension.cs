/*
 * Extension methods that filter WriteableBitmap pixels held as packed 32-bit ARGB ints (alpha in
 * the top byte). Each filter reads the source Pixels and builds a new bitmap of the same size.
 * Black-and-white and sepia are Tint followed by a slight contrast boost.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapEffectExtension
    {
        public static WriteableBitmap ToWriteableBitmap(this int[] input, int width, int height)
        {
            WriteableBitmap result = new WriteableBitmap(width, height);
            // The count is in bytes, 4 per int pixel. The input must therefore hold no more than
            // width*height values, or the copy throws.
            Buffer.BlockCopy(input, 0, result.Pixels, 0, (input.Length * 4));
            return result;
        }

        public static WriteableBitmap ToBlackAndWhite(this WriteableBitmap bmp)
        {
            // Tinting with white keeps only the weighted luminance, giving gray, and the 0.15
            // contrast then stretches it.
            return bmp.Tint(Colors.White).Contrast(0, 0.15f);
        }

        public static WriteableBitmap ToSepia(this WriteableBitmap bmp)
        {
            return bmp.Tint(Color.FromArgb(255, 230, 179, 77)).Contrast(0, 0.05f);
        }

        public static WriteableBitmap Contrast(this WriteableBitmap bmp, float brightnessFactor = 0f, float contrastFactor = 0f)
        {
            int[] pixels = bmp.Pixels;
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            int[] result = new int[pixels.Length];

            // brightnessFactor scales 0..1 to 0..255 added to each channel; contrastFactor c gives
            // a gain of (1+c)^2.
            int brightness = (int)(brightnessFactor * 255f);
            float factor = (1 + contrastFactor) / (1);
            factor *= factor;

            // The gain is stored as fixed point with 15 fractional bits. For c = 0.15, the gain is
            // 1.3225, so ifactor = 43335; for c = 0 it is 32768, which leaves channels unchanged.
            int ifactor = (int)(factor * 32768f);

            for (int i = 0; i < pixels.Length; i++)
            {
                int col = pixels[i];

                byte a = (byte)(col >> 24);
                byte r = (byte)(col >> 16);
                byte g = (byte)(col >> 8);
                byte b = (byte)(col);

                if (brightness != 0)
                {
                    int bfR = r + brightness;
                    int bfG = g + brightness;
                    int bfB = b + brightness;

                    r = (bfR > 255) ? (byte)255 : (bfR < 0) ? (byte)0 : (byte)bfR;
                    g = (bfG > 255) ? (byte)255 : (bfG < 0) ? (byte)0 : (byte)bfG;
                    b = (bfB > 255) ? (byte)255 : (bfB < 0) ? (byte)0 : (byte)bfB;
                }


                if (ifactor != 0)
                {
                    int facR = r - 128;
                    int facG = g - 128;
                    int facB = b - 128;

                    // Each channel is scaled about mid-gray 128. Example with ifactor 43335: r =
                    // 200 gives 72 * 43335 >> 15 = 95, plus 128 = 223.
                    facR = (facR * ifactor) >> 15;
                    facG = (facG * ifactor) >> 15;
                    facB = (facB * ifactor) >> 15;

                    facR += 128;
                    facG += 128;
                    facB += 128;

                    facR = (facR > 255) ? (byte)255 : (facR < 0) ? (byte)0 : (byte)facR;
                    facG = (facG > 255) ? (byte)255 : (facG < 0) ? (byte)0 : (byte)facG;
                    facB = (facB > 255) ? (byte)255 : (facB < 0) ? (byte)0 : (byte)facB;

                    r = (byte)facR;
                    g = (byte)facG;
                    b = (byte)facB;
                }

                // Alpha is copied through unchanged; only the colour channels are altered.
                result[i] = (int)a << 24 | (int)r << 16 | (int)g << 8 | b;
            }

            return result.ToWriteableBitmap(width, height);
        }

        public static WriteableBitmap Tint(this WriteableBitmap bmp, Color color)
        {
            int[] pixels = bmp.Pixels;
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            int[] result = new int[pixels.Length];

            byte recA = color.A;
            byte recR = color.R;
            byte recG = color.G;
            byte recB = color.B;

            for (int i = 0; i < pixels.Length; i++)
            {
                int col = pixels[i];

                byte a = (byte)(col >> 24);
                byte r = (byte)(col >> 16);
                byte g = (byte)(col >> 8);
                byte b = (byte)(col);

                // The three weights sum to 32768, so after >> 15 the luminance stays in 0..255.
                // Green counts most and blue least.
                int lum = (((r * 6966) + (g * 23436) + (b * 2366)) >> 15);

                // Scaling by the tint colour uses >> 8, that is dividing by 256. So full values
                // shrink slightly: 255 * 255 >> 8 = 254, and opaque pixels end up with alpha 254.
                a = (byte)((a * recA) >> 8);
                r = (byte)((lum * recR) >> 8);
                g = (byte)((lum * recG) >> 8);
                b = (byte)((lum * recB) >> 8);

                result[i] = (int)a << 24 | (int)r << 16 | (int)g << 8 | b;
            }

            return result.ToWriteableBitmap(width, height);
        }

    }

}
