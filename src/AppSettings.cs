/*
 * Holds the user's preview quality, aspect ratio and output size, turns them into output pixel
 * dimensions and preview divisors by indexing lookup tables with the enum values, and reads or
 * writes the whole object under the "settings" key of the isolated storage application settings.
 */
using System.IO.IsolatedStorage;

namespace Globify
{
    public enum PreviewQuality
    {
        Low, Medium, High
    }

    public enum AspectRatio
    {
        OneOne, ThreeTwo, FourThree, SixteenNine
    }

    public enum OutputSize
    {
        Small, Medium, Large
    }

    public class AppSettings
    {
        /// <summary>
        /// Indexed by PreviewQuality: Low 4, Medium 2, High 1. Each divisor array needs one entry
        /// per enum member, in declaration order.
        /// </summary>
        private readonly int[] _staticDivisors = { 4, 2, 1 };

        public PreviewQuality PreviewQuality { get; set; }
        public AspectRatio AspectRatio { get; set; }

        readonly int[] _interactiveDivisors = { 16, 8, 8 };

        public double AspectRatioNumber
        {
            get
            {
                switch (AspectRatio)
                {
                    case AspectRatio.ThreeTwo:
                        return 3.0 / 2;
                    case AspectRatio.FourThree:
                        return 4.0 / 3;
                    case AspectRatio.SixteenNine:
                        return 16.0 / 9;
                    default:
                        return 1;
                }
            }
        }

        public OutputSize OutputSize { get; set; }

        /// <summary>
        /// Indexed [AspectRatio][OutputSize] to {width, height}. For example, ThreeTwo with Medium
        /// gives 1920 by 1280. Reordering or extending the enums changes which size is picked.
        /// </summary>
        readonly int[][][] _resolutions =
        {
            new [] {
                new[] {960, 960}, new[] {1920, 1920}, new[] {2880, 2880}
            },
            new [] {
                new[] {960, 640}, new[] {1920, 1280}, new[] {2880, 1920}
            },
            new [] {
                new[] {960, 720}, new[] {1920, 1440}, new[] {2880, 2160}
            },
            new [] {
                new[] {960, 540}, new[] {1920, 1080}, new[] {2880, 1620}
            }
        };

        public int PixelWidth { get { return _resolutions[(int)AspectRatio][(int)OutputSize][0]; } }
        public int PixelHeight { get { return _resolutions[(int)AspectRatio][(int)OutputSize][1]; } }

        public int InteractivePreviewDivisor { get { return _interactiveDivisors[(int)PreviewQuality]; } }
        public int StaticPreviewDivisor { get { return _staticDivisors[(int)PreviewQuality]; } }

        public AppSettings()
        {
            PreviewQuality = PreviewQuality.Medium;
            AspectRatio = AspectRatio.ThreeTwo;
            OutputSize = OutputSize.Medium;
        }

        /// <summary>
        /// Falls back to the constructor defaults (Medium quality, ThreeTwo, Medium size) when
        /// nothing is stored under the key.
        /// </summary>
        public static AppSettings Load()
        {
            AppSettings result;
            if (!IsolatedStorageSettings.ApplicationSettings.TryGetValue("settings", out result))
                result = new AppSettings();
            return result;
        }

        public void Save()
        {
            // Writes to the same key that Load reads, storing this instance itself.
            IsolatedStorageSettings.ApplicationSettings["settings"] = this;
        }
    }
}
