using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace JaldeRio.ImageDownload
{
    /// <summary>
    /// Loads an image, scales it down to a maximum width and converts it to the logo formats:
    /// 16 gray levels (Gray4) or black and white (BlackWhite) by threshold, ordered dither
    /// (dispersed or clustered) or error diffusion
    /// </summary>
    public class ZALDEFENImageConvertor
    {
        // 4x4 threshold maps, levels 0..15
        private static readonly int[,] gDispersed = { { 0, 8, 2, 10 }, { 12, 4, 14, 6 }, { 3, 11, 1, 9 }, { 15, 7, 13, 5 } };
        private static readonly int[,] gClustered = { { 12, 5, 6, 13 }, { 4, 0, 1, 7 }, { 11, 3, 2, 8 }, { 15, 10, 9, 14 } };

        /// <summary>The image as loaded</summary>
        public BitmapSource Original { get; private set; }
        /// <summary>The last conversion (Gray4 or BlackWhite)</summary>
        public BitmapSource New { get; private set; }
        public int OrigWidth { get; private set; }
        public int OrigHeight { get; private set; }
        /// <summary>Size after scaling down; 0 when the image was not scaled</summary>
        public int TransformedWidth { get; private set; }
        public int TransformedHeight { get; private set; }
        /// <summary>Bytes of the last conversion's pixels</summary>
        public int NewSize { get; private set; }
        /// <summary>"Monochrome", "Grayscale" or "Color", from the original's pixel format</summary>
        public string OrigColor { get; private set; }

        private BitmapSource mScaled;

        public ZALDEFENImageConvertor(string FilePath, int MaxWidth)
        {
            using (FileStream stream = File.OpenRead(FilePath))
            {
                Original = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            }
            OrigWidth = Original.PixelWidth;
            OrigHeight = Original.PixelHeight;
            PixelFormat format = Original.Format;
            OrigColor = (format == PixelFormats.BlackWhite || format == PixelFormats.Indexed1) ? "Monochrome" :
                        (format == PixelFormats.Gray2 || format == PixelFormats.Gray4 || format == PixelFormats.Gray8 || format == PixelFormats.Gray16) ? "Grayscale" : "Color";

            mScaled = Original;
            if (OrigWidth > MaxWidth)
            {
                double scale = (double)MaxWidth / OrigWidth;
                mScaled = new TransformedBitmap(Original, new ScaleTransform(scale, scale));
                TransformedWidth = mScaled.PixelWidth;
                TransformedHeight = mScaled.PixelHeight;
            }
        }

        /// <summary>
        /// Converts the (scaled) image; Threshold (0..255) is the gray level below which a pixel
        /// turns black in MonochromeThreshold
        /// </summary>
        public BitmapSource GetConvertImage(RegisterColor Conversion, int Threshold)
        {
            FormatConvertedBitmap gray = new FormatConvertedBitmap(mScaled, PixelFormats.Gray8, null, 0);
            int width = gray.PixelWidth, height = gray.PixelHeight;
            byte[] levels = new byte[width * height];
            gray.CopyPixels(levels, width, 0);

            bool isGray = (Conversion == RegisterColor.Grayscale);
            int bitsPerPixel = isGray ? 4 : 1;
            int stride = (width * bitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * height];
            int[] error = new int[width * height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int level = levels[y * width + x];
                    if (isGray)
                    {
                        pixels[y * stride + x / 2] |= (byte)((level >> 4) << ((x % 2 == 0) ? 4 : 0));
                        continue;
                    }

                    bool white;
                    switch (Conversion)
                    {
                        case RegisterColor.MonochromeDispersedOrderedDither:
                            white = level >= (gDispersed[y % 4, x % 4] * 16 + 8);
                            break;
                        case RegisterColor.MonochromeClusteredOrderedDither:
                            white = level >= (gClustered[y % 4, x % 4] * 16 + 8);
                            break;
                        case RegisterColor.MonochromeErrorDiffusion:
                            // Floyd-Steinberg: the rounding error goes on to the right and below
                            int value = level + error[y * width + x];
                            white = value >= 128;
                            int rest = value - (white ? 255 : 0);
                            if (x + 1 < width) error[y * width + x + 1] += rest * 7 / 16;
                            if (y + 1 < height)
                            {
                                if (x > 0) error[(y + 1) * width + x - 1] += rest * 3 / 16;
                                error[(y + 1) * width + x] += rest * 5 / 16;
                                if (x + 1 < width) error[(y + 1) * width + x + 1] += rest / 16;
                            }
                            break;
                        default:
                            white = level >= Threshold;
                            break;
                    }
                    if (white)
                        pixels[y * stride + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            }

            New = BitmapSource.Create(width, height, 96, 96, isGray ? PixelFormats.Gray4 : PixelFormats.BlackWhite, null, pixels, stride);
            NewSize = pixels.Length;
            return New;
        }

        /// <summary>
        /// The last conversion's pixels, rows of whole bytes, high bits first (1 = white)
        /// </summary>
        public byte[] GetConvertImageArray()
        {
            int stride = (New.PixelWidth * New.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * New.PixelHeight];
            New.CopyPixels(pixels, stride, 0);
            return pixels;
        }
    }
}
