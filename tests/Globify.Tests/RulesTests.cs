/*
 * Checks the pieces the app's jobs rest on: StereographicProjector's rendering, matrix
 * decomposition and watermarking, the AppSettings size tables, and how TouchData reads touch
 * frames and compares itself. The assembly attribute turns off xUnit's parallel runs for the whole
 * test assembly, so these tests and PhoneTests never overlap on the static state they touch, such
 * as Console.Out, Application.Current and the trial flag.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Globify.Utils;
using Microsoft.Xna.Framework;
using Xunit;
using Point = System.Windows.Point;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Globify.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, through the app's own classes.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Renders a 4x4 picture whose blue is 40 times its row onto a 4x4 output, and answers
        /// the output pixel at (i, j).
        /// </summary>
        private static int Sample(bool bilinear, bool flip, int i, int j)
        {
            var input = new WriteableBitmap(4, 4);
            for (var k = 0; k < 16; k++)
                input.Pixels[k] = unchecked((int)0xff000000) | (k % 4 * 40 << 16) | (k / 4 * 40);
            var projector = new StereographicProjector(input, 4, 4, bilinear) { Flip = flip };
            projector.Render();
            // Output pixels are stored row by row, so (i, j) sits at j * 4 + i.
            return projector.OutputBitmap.Pixels[j * 4 + i];
        }

        [Fact]
        public void RenderSamplesTheInverseStereographicProjection()
        {
            // The centre (r = 0) samples the top row's first pixel.
            Assert.Equal(unchecked((int)0xff000000), Sample(false, false, 2, 2));
            // (3, 2) is r = 0.5 to the right: phi = 2 atan 2, row 2.82 of the first column.
            Assert.Equal(unchecked((int)0xff000000) | 80, Sample(false, false, 3, 2));
            // Nearest sampling cuts row 2.82 to row 2 (blue 80); bilinear sampling blends rows 2
            // and 3, giving 80 + 0.82 * 40, about 113.
            Assert.Equal(unchecked((int)0xff000000) | 113, Sample(true, false, 3, 2));
            // Flipped, phi = pi - 2 atan 2: row 1.18.
            Assert.Equal(unchecked((int)0xff000000) | 40, Sample(false, true, 3, 2));
        }

        [Fact]
        public void SetMatrixTakesRollOffsetAndScale()
        {
            var projector = new StereographicProjector(new WriteableBitmap(4, 4), 4, 4, false);
            // Reads private fields by name, so renaming _roll, _offsetX, _offsetY or _scale breaks
            // this test.
            double Field(string name) => (double)typeof(StereographicProjector).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(projector);

            // Scale, then turn, then move. The checks allow five decimal places because the matrix
            // holds floats.
            projector.SetMatrix(Matrix.CreateScale(2f) * Matrix.CreateRotationZ(-0.5f) * Matrix.CreateTranslation(0.3f, -0.2f, 0));

            Assert.Equal(-0.5, Field("_roll"), 5);
            Assert.Equal(0.3, Field("_offsetX"), 5);
            Assert.Equal(-0.2, Field("_offsetY"), 5);
            Assert.Equal(2, Field("_scale"), 5);
        }

        [Fact]
        public void AppSettingsTablesFollowTheEnums()
        {
            var settings = new AppSettings();
            // The defaults are 3:2 at medium size: 1920x1280, with preview divisors 2 and 8.
            Assert.Equal((1920, 1280, 2, 8), (settings.PixelWidth, settings.PixelHeight, settings.StaticPreviewDivisor, settings.InteractivePreviewDivisor));

            settings.AspectRatio = AspectRatio.SixteenNine;
            settings.OutputSize = OutputSize.Small;
            settings.PreviewQuality = PreviewQuality.Low;
            // The 16:9 ratio holds in the sizes too: 960 / 540 = 16 / 9.
            Assert.Equal((960, 540, 4, 16), (settings.PixelWidth, settings.PixelHeight, settings.StaticPreviewDivisor, settings.InteractivePreviewDivisor));
            Assert.Equal(16.0 / 9, settings.AspectRatioNumber);

            settings.AspectRatio = AspectRatio.OneOne;
            settings.OutputSize = OutputSize.Large;
            settings.PreviewQuality = PreviewQuality.High;
            Assert.Equal((2880, 2880, 1, 8), (settings.PixelWidth, settings.PixelHeight, settings.StaticPreviewDivisor, settings.InteractivePreviewDivisor));
        }

        /// <summary>
        /// The device's element is null, since TouchData is given only positions and ids.
        /// </summary>
        private static TouchPoint Finger(TouchAction action, int id, double x, double y) => new TouchPoint(action, new Point(x, y), new TouchDevice(id, null));

        [Fact]
        public void TouchDataDropsLiftedFingersAndKeepsTwo()
        {
            // With width 480 and both factors 1, the lifted finger 5 is dropped and finger 3 at
            // (480, 0) comes out as (1, -1).
            var one = TouchData.FromTouchPointCollection([Finger(TouchAction.Up, 5, 0, 0), Finger(TouchAction.Move, 3, 480, 0)], 480, 1, 1);
            Assert.True(one.IsOne());
            Assert.Equal((3, new Vector3(1, -1, 0)), (one.Id1, one.Pos1));

            // Of three fingers still down, only the first two are kept, and (240, 240) maps to the
            // origin.
            var two = TouchData.FromTouchPointCollection([Finger(TouchAction.Down, 1, 0, 0), Finger(TouchAction.Move, 2, 240, 240), Finger(TouchAction.Down, 7, 9, 9)], 480, 1, 1);
            Assert.True(two.IsTwo());
            Assert.Equal((1, 2, new Vector3(0, 0, 0)), (two.Id1, two.Id2, two.Pos2));

            Assert.True(TouchData.FromTouchPointCollection([Finger(TouchAction.Up, 1, 0, 0)], 480, 1, 1).IsEmpty());
        }

        [Fact]
        public void TouchDataEqualsByFingersNotPositions()
        {
            var a = new TouchData(1, 2, Vector3.Zero, Vector3.One);
            var moved = new TouchData(1, 2, Vector3.One, Vector3.Zero);
            var other = new TouchData(1, -1, Vector3.Zero, Vector3.One);

            // Fingers 1 and 2 with their positions swapped still count as equal, and their hash
            // codes match.
            Assert.True(a == moved && a.Equals((object)moved) && a.GetHashCode() == moved.GetHashCode());
            Assert.True(a != other && !a.Equals((object)other));
        }

        [Fact]
        public void AddWatermarkBlendsIntoTheBottomRightCorner()
        {
            // Creating the App sets Application.Current, whose assembly folder GetResourceStream
            // uses to find the watermark file.
            new App();
            var bitmap = new WriteableBitmap(200, 50);
            Array.Fill(bitmap.Pixels, unchecked((int)0xff000000));

            StereographicProjector.AddWatermark(new Uri("Images/globify.watermark.png", UriKind.Relative), bitmap);

            // The watermark is 160x40 of white at alpha 128: 255 * 128 / 255 = 128 on black.
            Assert.Equal(unchecked((int)0xff808080), bitmap.Pixels[49 * 200 + 199]);
            // The 160x40 watermark covers columns 40 to 199 and rows 10 to 49, so (40, 10) is its
            // top-left pixel.
            Assert.Equal(unchecked((int)0xff808080), bitmap.Pixels[10 * 200 + 40]);
            // The pixel just above the watermark's area and the one just left of it stay black.
            Assert.Equal(unchecked((int)0xff000000), bitmap.Pixels[9 * 200 + 199]);
            Assert.Equal(unchecked((int)0xff000000), bitmap.Pixels[49 * 200 + 39]);
        }
    }
}
