/*
 * Renders a little-planet view. Each output pixel is turned into polar coordinates around the view
 * center. The angle picks an input column, and the radius, through a stereographic mapping, picks
 * an input row, so the input is read as an equirectangular panorama. Rendering runs row by row on
 * a BackgroundWorker with progress and cancellation, or synchronously when Render is called
 * directly. SetMatrix loads zoom, roll and pan into the fields Render reads.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework;

namespace Globify.Utils
{
    public class StereographicProjector
    {
        private const double TwoPi = 2 * Math.PI;

        readonly BackgroundWorker _worker = new BackgroundWorker();
        public WriteableBitmap InputBitmap { get; set; }
        public WriteableBitmap OutputBitmap { get; set; }
        private double _scale, _roll, _offsetX, _offsetY;
        private bool _flip;
        public bool Flip { get { return _flip; } set { _flip = value; } }
        private bool _bilinearFiltering;
        public bool BilinearFiltering { get { return _bilinearFiltering; } set { _bilinearFiltering = value; } }
        /// <summary>
        /// Write-only. Each assignment adds another handler to the worker event rather than
        /// replacing earlier ones.
        /// </summary>
        public ProgressChangedEventHandler ProgressChanged { set { _worker.ProgressChanged += value; } }
        public RunWorkerCompletedEventHandler RunWorkerCompleted { set { _worker.RunWorkerCompleted += value; } }

        public StereographicProjector(WriteableBitmap inputBitmap, int outputWidth, int outputHeight, bool bilinearFiltering)
        {
            InputBitmap = inputBitmap;
            SetOutputSize(outputWidth, outputHeight);
            _roll = 0;
            _offsetX = 0;
            _offsetY = 0;
            _scale = 1;
            _flip = false;
            _bilinearFiltering = bilinearFiltering;
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            // Render doubles as the DoWork handler, so its sender is the worker and args carries
            // the cancel flag.
            _worker.DoWork += Render;
        }

        /// <summary>
        /// Aligns the watermark's last row and column with the image's bottom-right corner and
        /// blends it over the existing pixels in place.
        /// </summary>
        public static void AddWatermark(Uri wmUri, WriteableBitmap bmp)
        {
            var wmResource = Application.GetResourceStream(wmUri).Stream;
            var wmImage = new BitmapImage();
            wmImage.SetSource(wmResource);
            wmResource.Close();

            var wmBitmap = new WriteableBitmap(wmImage);

            var wmWidth = wmBitmap.PixelWidth;
            var wmHeight = wmBitmap.PixelHeight;

            var imgWidth = bmp.PixelWidth;
            var imgHeight = bmp.PixelHeight;

            var imgPixels = bmp.Pixels;
            var wmPixels = wmBitmap.Pixels;

            for (var wy = 0; wy < wmHeight; wy++)
            {
                for (var wx = 0; wx < wmWidth; wx++)
                {
                    var imgX = imgWidth - wmWidth + wx;
                    var imgY = imgHeight - wmHeight + wy;

                    var wmIndex = CoordToIndex(wx, wy, wmWidth);
                    var imgIndex = CoordToIndex(imgX, imgY, imgWidth);
                    imgPixels[imgIndex] = GetBlendedPixel(imgPixels[imgIndex], wmPixels[wmIndex]);
                }
            }
        }

        private static int CoordToIndex(int x, int y, int width)
        {
            return y * width + x;
        }

        private static int GetBlendedPixel(int bgPixel, int fgPixel)
        {
            // Over blend on packed ARGB ints. A foreground alpha of 255 replaces the background, 0
            // keeps it, and 51 gives 20 percent foreground. The result is always fully opaque.
            var fgAlpha = ((fgPixel >> 24) & 0xff) / 255.0;
            var bgAlpha = 1 - fgAlpha;

            var resR = (int)Math.Round(((bgPixel >> 16) & 0xff) * bgAlpha + ((fgPixel >> 16) & 0xff) * fgAlpha);
            var resG = (int)Math.Round(((bgPixel >> 8) & 0xff) * bgAlpha + ((fgPixel >> 8) & 0xff) * fgAlpha);
            var resB = (int)Math.Round(((bgPixel) & 0xff) * bgAlpha + ((fgPixel) & 0xff) * fgAlpha);

            return unchecked((int)0xff000000) | (resR << 16) | (resG << 8) | resB;
        }

        private static int GetBilinearFilteredPixelColor(int[] pixels, double xd, double yd, int width, int height)
        {
            var p1X = (int)xd;
            var p1Y = (int)yd;

            // Neighbours are clamped to the last column and row, so along those edges the sample
            // repeats the edge pixel instead of reading past the array.
            var p2X = Math.Min(p1X + 1, width - 1);
            var p2Y = Math.Min(p1Y + 1, height - 1);

            // Fractional offsets. At xd 10.25, the left pixel weighs 0.75 and the right 0.25.
            var a = xd - p1X;
            var b = yd - p1Y;
            var ai = 1 - a;
            var bi = 1 - b;


            var p1 = pixels[CoordToIndex(p1X, p1Y, width)];
            var p2 = pixels[CoordToIndex(p2X, p1Y, width)];
            var p3 = pixels[CoordToIndex(p1X, p2Y, width)];
            var p4 = pixels[CoordToIndex(p2X, p2Y, width)];

            var resR = (int)Math.Round((((p1 >> 16) & 0xff) * ai + ((p2 >> 16) & 0xff) * a) * bi + (((p3 >> 16) & 0xff) * ai + ((p4 >> 16) & 0xff) * a) * b);
            var resG = (int)Math.Round((((p1 >> 8) & 0xff) * ai + ((p2 >> 8) & 0xff) * a) * bi + (((p3 >> 8) & 0xff) * ai + ((p4 >> 8) & 0xff) * a) * b);
            var resB = (int)Math.Round((((p1 >> 0) & 0xff) * ai + ((p2 >> 0) & 0xff) * a) * bi + (((p3 >> 0) & 0xff) * ai + ((p4 >> 0) & 0xff) * a) * b);

            return unchecked((int)0xff000000) | (resR << 16) | (resG << 8) | resB;
        }

        public void SetOutputSize(int width, int height)
        {
            OutputBitmap = new WriteableBitmap(width, height);
        }

        public void StartRendering()
        {
            if (!_worker.IsBusy)
                _worker.RunWorkerAsync();
        }

        public void Interrupt()
        {
            if (_worker.WorkerSupportsCancellation)
                _worker.CancelAsync();
        }

        public void Render(object sender = null, DoWorkEventArgs args = null)
        {
            // When Render is called directly, sender is null, so neither progress nor cancellation
            // is checked.
            var worker = sender as BackgroundWorker;

            var inPixels = InputBitmap.Pixels;
            var outPixels = OutputBitmap.Pixels;

            var outWidth = OutputBitmap.PixelWidth;
            var outHeight = OutputBitmap.PixelHeight;
            // Dividing by the shorter side makes that side span -1 to 1, with the longer side
            // extended in proportion.
            var minOutDim = Math.Min(outWidth, outHeight);

            var inWidth = InputBitmap.PixelWidth;
            var inHeight = InputBitmap.PixelHeight;



            for (var j = 0; j < outHeight; ++j)
            {
                if (worker != null && worker.CancellationPending)
                {
                    args.Cancel = true;
                    break;
                }

                for (var i = 0; i < outWidth; ++i)
                {
                    // Maps the pixel to view coordinates, with zoom dividing the result and the
                    // offset subtracted in zoomed units. For a 960 by 640 output at scale 1 with
                    // no offset, i 480 gives x 0 and i 0 gives x -1.5.
                    var x = (2.0 * i - outWidth) / minOutDim / _scale - _offsetX / _scale;
                    var y = (2.0 * j - outHeight) / minOutDim / _scale - _offsetY / _scale;
                    var rf = Math.Sqrt(x * x + y * y);
                    // The angle around the center minus the roll is wrapped into 0 to 2π, so xd
                    // stays within the input width.
                    var thetaf = (Math.Atan2(y, x) - _roll) % TwoPi;
                    if (thetaf < 0)
                        thetaf += TwoPi;
                    // Radius to polar angle: rf 1 gives π/2 (the middle input row), and a larger
                    // radius moves toward row 0. Flip negates the angle before wrapping, turning φ
                    // into π − φ, so rf 2 maps to about 2.21 instead of 0.93.
                    var phif = ((_flip ? -1 : 1) * (2 * Math.Atan(1 / rf))) % Math.PI;
                    if (phif < 0)
                        phif += Math.PI;
                    var xd = thetaf * inWidth / TwoPi;
                    var yd = phif * inHeight / Math.PI;

                    var index = CoordToIndex(i, j, outWidth);
                    outPixels[index] = _bilinearFiltering
                        ? GetBilinearFilteredPixelColor(inPixels, xd, yd, inWidth, inHeight)
                        : inPixels[CoordToIndex((int)xd, (int)yd, inWidth)];
                }

                // Integer percentage after each row. With 640 rows, row index 319 reports 50.
                if (worker != null)
                    worker.ReportProgress(100 * (j + 1) / outHeight);
            }
        }

        public void SetMatrix(Matrix m)
        {
            Vector3 scale, translation;
            Quaternion quaternion;
            m.Decompose(out scale, out quaternion, out translation);
            // Rotation angle from the quaternion, signed by its Z component, so only roll about
            // the view axis is kept. Only the X scale is used as the zoom.
            _roll = 2 * Math.Acos(quaternion.W) * Math.Sign(quaternion.Z);
            _offsetX = translation.X;
            _offsetY = translation.Y;
            _scale = scale.X;
        }

        public void AssignToImage(Image img)
        {
            img.Source = OutputBitmap;
        }
    }
}
