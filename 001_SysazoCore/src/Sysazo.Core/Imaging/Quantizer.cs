using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Sysazo.Core.Imaging
{
    /// <summary>
    /// Reduces an image to an 8 bit indexed image with a palette of its own (for GIF output).
    /// </summary>
    public abstract class Quantizer
    {
        public Bitmap Quantize(Image source)
        {
            int width = source.Width;
            int height = source.Height;
            var bounds = new Rectangle(0, 0, width, height);
            var pixels = new int[width * height];

            // Read the source as 32 bpp ARGB, whatever its own format.
            using (var copy = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(copy))
                {
                    graphics.PageUnit = GraphicsUnit.Pixel;
                    graphics.DrawImage(source, bounds);
                }
                BitmapData data = copy.LockBits(bounds, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), pixels, y * width, width);
                }
                copy.UnlockBits(data);
            }

            foreach (int pixel in pixels)
            {
                InitialQuantizePixel(Color.FromArgb(pixel));
            }

            var output = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            output.Palette = GetPalette(output.Palette);

            BitmapData outputData = output.LockBits(bounds, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            var row = new byte[width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    row[x] = QuantizePixel(Color.FromArgb(pixels[y * width + x]));
                }
                Marshal.Copy(row, 0, IntPtr.Add(outputData.Scan0, y * outputData.Stride), width);
            }
            output.UnlockBits(outputData);

            return output;
        }

        /// <summary>
        /// First pass: sees every pixel.
        /// </summary>
        protected virtual void InitialQuantizePixel(Color pixel)
        {
        }

        /// <summary>
        /// Second pass: returns the palette index for a pixel.
        /// </summary>
        protected abstract byte QuantizePixel(Color pixel);

        /// <summary>
        /// Fills the palette of the output image.
        /// </summary>
        protected abstract ColorPalette GetPalette(ColorPalette palette);
    }
}
