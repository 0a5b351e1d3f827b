// Stand-in for the Silverlight bitmaps and the phone's SaveJpeg: pictures are decoded and encoded
// with ImageSharp, and held as ARGB pixels.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace System.Windows.Media
{
    /// <summary>
    /// What an Image shows.
    /// </summary>
    public class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A picture of PixelWidth x PixelHeight pixels, each an int of ARGB.
    /// </summary>
    public class BitmapSource : ImageSource
    {
        internal int[] Data = [];

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        internal void SetPixels(int width, int height, int[] data)
        {
            PixelWidth = width;
            PixelHeight = height;
            Data = data;
        }

        /// <summary>
        /// Decodes a JPEG, PNG or other picture.
        /// </summary>
        internal void Decode(Stream stream)
        {
            using var image = SixLabors.ImageSharp.Image.Load<Bgra32>(stream);
            var data = new int[image.Width * image.Height];
            image.CopyPixelDataTo(MemoryMarshal.Cast<int, Bgra32>(data.AsSpan()));
            SetPixels(image.Width, image.Height, data);
        }

        /// <summary>
        /// Encodes the picture at the given size.
        /// </summary>
        internal void Encode(Stream stream, IImageEncoder encoder, int width, int height)
        {
            using var image = SixLabors.ImageSharp.Image.LoadPixelData<Bgra32>(MemoryMarshal.Cast<int, Bgra32>(Data.AsSpan()), PixelWidth, PixelHeight);
            if (width != PixelWidth || height != PixelHeight)
                image.Mutate(c => c.Resize(width, height));
            image.Save(stream, encoder);
        }
    }

    public enum BitmapCreateOptions
    {
        None
    }

    /// <summary>
    /// A picture decoded from a stream, or from the application's file that UriSource names.
    /// </summary>
    public class BitmapImage : BitmapSource
    {
        private Uri _uriSource;

        public BitmapCreateOptions CreateOptions { get; set; }

        public Uri UriSource
        {
            get { return _uriSource; }
            set
            {
                _uriSource = value;
                using var stream = Application.GetResourceStream(value).Stream;
                Decode(stream);
            }
        }

        public void SetSource(Stream streamSource) => Decode(streamSource);
    }

    /// <summary>
    /// A picture whose pixels the code reads and writes.
    /// </summary>
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            SetPixels(pixelWidth, pixelHeight, new int[pixelWidth * pixelHeight]);
        }

        /// <summary>
        /// Copies the pixels of the source.
        /// </summary>
        public WriteableBitmap(BitmapSource source)
        {
            SetPixels(source.PixelWidth, source.PixelHeight, (int[])source.Data.Clone());
        }

        public int[] Pixels => Data;
    }

    /// <summary>
    /// The phone's additions to WriteableBitmap.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Writes the bitmap as a JPEG of the given size and quality (0 to 100).
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality) =>
            bitmap.Encode(targetStream, new JpegEncoder { Quality = quality }, targetWidth, targetHeight);
    }
}
