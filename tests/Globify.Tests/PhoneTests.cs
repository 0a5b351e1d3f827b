/*
 * Drives the Globify app the way a user would. Each test either runs Program.Main once with a list
 * of commands and checks the printed text, or launches a PhoneDevice and alternates commands with
 * looks at the current page's named elements. Each test gets its own temporary data folder, passed
 * as --data, where its pictures are written and read. Console output is captured so that message
 * boxes, task results and store calls can be asserted. Dispose closes any launched app, restores
 * the console and the static trial flag, then deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Phone;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using Image = System.Windows.Controls.Image;

namespace Globify.Tests
{
    /// <summary>
    /// The jobs of the app, run through the phone program as a user runs them.
    /// </summary>
    public sealed class PhoneTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so files such as the numbered GLOBIFY_ pictures never
        /// carry over between tests.
        /// </summary>
        private readonly string _data = Directory.CreateTempSubdirectory("globify").FullName;
        /// <summary>
        /// Collects everything written to the console, including the lines MessageBox.Show prints,
        /// for the assertions.
        /// </summary>
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _console = Console.Out;
        /// <summary>
        /// Set only by Launch; tests that go through Start leave it null, which Dispose allows for.
        /// </summary>
        private PhoneDevice _phone;

        public PhoneTests()
        {
            // Console.Out is process-wide, which is one reason the assembly runs its tests one at
            // a time.
            Console.SetOut(_output);
        }

        public void Dispose()
        {
            // Closes the launched app before its data folder is deleted.
            _phone?.BackOut();
            Console.SetOut(_console);
            // The trial flag is static, so a test that sets it to false would otherwise change the
            // next test's launch.
            LicenseInformation.Trial = true;
            Directory.Delete(_data, true);
        }

        /// <summary>
        /// Starts the phone program with the arguments and answers what it printed.
        /// </summary>
        private string Start(params string[] args)
        {
            // Clears earlier output so the returned text holds only this run.
            _output.GetStringBuilder().Clear();
            // The data folder always comes first; a non-zero exit code fails the test here.
            Assert.Equal(0, Program.Main(["--data", _data, .. args]));
            return _output.ToString();
        }

        /// <summary>
        /// Launches the app on a phone whose pages the test looks into between commands.
        /// </summary>
        private PhoneDevice Launch(string token = null)
        {
            // Kept in the field so that Find, Projection and Dispose reach the same phone.
            _phone = new PhoneDevice(_data);
            _phone.Launch(token);
            return _phone;
        }

        /// <summary>
        /// FindName searches the page and every element inside it by Name; the cast fails if the
        /// element has another type.
        /// </summary>
        private T Find<T>(string name) => (T)_phone.Page.FindName(name);

        private WriteableBitmap Projection => (WriteableBitmap)Find<Image>("projectionImage").Source;

        /// <summary>
        /// Writes a 300x200 picture: green 100, red growing to the right, blue growing downwards.
        /// </summary>
        private string Picture(string name)
        {
            // Red runs from 55 at x = 0 to 55 + 299 * 2 / 3 = 254 at x = 299, and blue from 55 to
            // 254 down the rows, so no value overflows a byte and each pixel differs from its
            // neighbours.
            using var image = new Image<Rgb24>(300, 200);
            for (var y = 0; y < 200; y++)
                for (var x = 0; x < 300; x++)
                    image[x, y] = new Rgb24((byte)(55 + x * 2 / 3), 100, (byte)(55 + y));
            var path = Path.Combine(_data, name);
            image.Save(path);
            return path;
        }

        /// <summary>
        /// Launches, picks the PNG picture and globifies it.
        /// </summary>
        private void Globify()
        {
            // The shared start of the tests that need a globified picture on screen.
            Launch().Run("photo", Picture("picture.png"), "tap", "pictures", "tap", "globifyBtn");
        }

        [Fact]
        public void LaunchShowsTheMainPageWithTheBuyButtonAndTheDefaults()
        {
            Launch();

            Assert.Contains("page: MainPage", _output.ToString());
            // IsTrial is true because Dispose sets LicenseInformation.Trial back to true after
            // every test.
            Assert.True(_phone.App.IsTrial);
            Assert.Equal(Visibility.Visible, Find<Button>("buyBtn").Visibility);
            Assert.False(Find<Button>("globifyBtn").IsEnabled);
            var settings = _phone.App.AppSettings;
            Assert.Equal((PreviewQuality.Medium, AspectRatio.ThreeTwo, OutputSize.Medium), (settings.PreviewQuality, settings.AspectRatio, settings.OutputSize));
        }

        [Fact]
        public void PickingAPhotoShowsItAndCancellingChangesNothing()
        {
            // No photo has been supplied yet, so the chooser reports cancelled and the page keeps
            // its empty state.
            Launch().Run("tap", "pictures");
            Assert.Contains("PhotoChooserTask: cancelled", _output.ToString());
            Assert.False(Find<Button>("globifyBtn").IsEnabled);
            Assert.Null(Find<Image>("globifyImg").Source);

            // With a photo supplied first, the same tap now loads it and enables the globify
            // button.
            _phone.Run("photo", Picture("picture.png"), "tap", "pictures");
            Assert.True(Find<Button>("globifyBtn").IsEnabled);
            Assert.Equal(300, ((BitmapSource)Find<Image>("globifyImg").Source).PixelWidth);
        }

        [Fact]
        public void TakingAPhotoShowsIt()
        {
            Launch().Run("photo", Picture("camera.jpg"), "tap", "camera");

            Assert.Contains("CameraCaptureTask: ", _output.ToString());
            Assert.True(Find<Button>("globifyBtn").IsEnabled);
            Assert.Equal(200, ((BitmapSource)Find<Image>("globifyImg").Source).PixelHeight);
        }

        [Fact]
        public void ATokenLaunchOpensThePictureOfTheLibrary()
        {
            // A token launch looks for the named file in the Pictures folder of the data folder.
            Directory.CreateDirectory(Path.Combine(_data, "Pictures"));
            File.Move(Picture("viewed.jpg"), Path.Combine(_data, "Pictures", "viewed.jpg"));

            Launch("viewed.jpg");

            Assert.True(Find<Button>("globifyBtn").IsEnabled);
            Assert.Equal(300, ((BitmapSource)Find<Image>("globifyImg").Source).PixelWidth);
        }

        [Fact]
        public void GlobifyShowsTheLowPreviewThenTheHighOne()
        {
            Launch().Run("photo", Picture("picture.png"), "tap", "pictures");
            // Execute with 0 followed by Pump separates the tap from the work it leaves; between
            // the two, the projection holds the low preview.
            _phone.Execute(["tap", "globifyBtn"], 0);
            // The low preview is a quarter of the high one on each side: 60x90 against 240x360.
            Assert.Equal((60, 90), (Projection.PixelWidth, Projection.PixelHeight));

            _phone.Pump();
            var file = Path.Combine(_data, "planet.png");
            _phone.Run("show", "projectionImage", file);

            using var shown = SixLabors.ImageSharp.Image.Load<Rgba32>(file);
            Assert.Equal((240, 360), (shown.Width, shown.Height));
            // The centre samples the picture's top-left pixel; every pixel is of the picture.
            Assert.Equal(new Rgba32(55, 100, 55, 255), shown[120, 180]);
            // Pixel k is read at column k % 240 and row k / 240. Green 100 and full alpha
            // everywhere mean no output pixel falls outside the picture.
            Assert.True(Enumerable.Range(0, 240 * 360).All(k => shown[k % 240, k / 240] is { G: 100, A: 255 }));
        }

        [Fact]
        public void MovingZoomingAndTurningChangeThePlanet()
        {
            Globify();
            var before = (int[])Projection.Pixels.Clone();

            // Two frames of one finger; while the finger stays down, the projection keeps the low
            // 60-pixel width.
            _phone.Run("touch", "projectionImage", "100,100", "touch", "projectionImage", "200,150");
            Assert.Equal(60, Projection.PixelWidth);
            // Lifting the finger brings back the 240-pixel preview, and the moved view gives other
            // pixels.
            _phone.Run("lift");
            Assert.Equal(240, Projection.PixelWidth);
            Assert.NotEqual(before, Projection.Pixels);

            var moved = (int[])Projection.Pixels.Clone();
            // Two fingers that move apart and shift make a zoom and turn, which again changes the
            // pixels.
            _phone.Run("touch", "projectionImage", "100,100", "300,300", "touch", "projectionImage", "50,100", "400,300", "lift");
            Assert.NotEqual(moved, Projection.Pixels);

            // The page left with the back key no longer listens to touches.
            var page = _phone.Page;
            _phone.Run("back");
            // Reads the event's delegate by reflection; it is null when nothing listens, hence the
            // empty fallback below.
            var listeners = (Delegate)typeof(Touch).GetField("FrameReported", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.DoesNotContain(listeners?.GetInvocationList() ?? [], h => h.Target == page);
        }

        [Fact]
        public void TurningThePhoneRefitsThePreview()
        {
            Globify();

            _phone.Run("rotate", "LandscapeLeft");

            Assert.Equal(PageOrientation.LandscapeLeft, _phone.Page.Orientation);
            // In landscape the preview's sides swap from 240x360 to 360x240.
            Assert.Equal((360, 240), (Projection.PixelWidth, Projection.PixelHeight));
        }

        [Fact]
        public void SavingInTheTrialOpensTheStore()
        {
            // The whole sequence runs in one call to Program.Main, so only the printed text can be
            // checked.
            var output = Start("photo", Picture("picture.png"), "tap", "pictures", "tap", "globifyBtn", "tap", "save");

            Assert.Contains("message box [License, OKCancel]: This feature is not supported in the trial version.", output);
            // MessageBox.Show always answers OK, which here opens the store and skips the save.
            Assert.Contains("answer: OK\nstore: the app's page", output);
            Assert.DoesNotContain("picture saved", output);
        }

        [Fact]
        public void SavingInTheFullVersionWritesNumberedWatermarkedJpegs()
        {
            LicenseInformation.Trial = false;
            var pictures = Directory.CreateDirectory(Path.Combine(_data, "Pictures")).FullName;
            // An existing file numbered 99 doesn't shift the numbering: the first save is still
            // GLOBIFY_0001.
            File.WriteAllText(Path.Combine(pictures, "GLOBIFY_99.jpg"), "");
            Globify();

            // Stopped before pending work runs, so the saving screen and the disabled app bar
            // buttons can be seen mid-save.
            _phone.Execute(["tap", "save"], 0);
            var buttons = _phone.Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>();
            Assert.Equal(Visibility.Visible, Find<Grid>("savingScreen").Visibility);
            Assert.All(buttons, b => Assert.False(b.IsEnabled));

            _phone.Pump();
            Assert.Equal(Visibility.Collapsed, Find<Grid>("savingScreen").Visibility);
            Assert.All(buttons, b => Assert.True(b.IsEnabled));
            using (var saved = SixLabors.ImageSharp.Image.Load<Rgb24>(Path.Combine(pictures, "GLOBIFY_0001.jpg")))
            {
                // Medium output in portrait is 1280x1920.
                Assert.Equal((1280, 1920), (saved.Width, saved.Height));
                // Green 100 under white at alpha 128 is 178.
                Assert.InRange(saved[1270, 1910].G, 170, 186);
                // Forty rows higher the pixel is outside the watermark and keeps the picture's
                // green of 100; both ranges allow for JPEG loss.
                Assert.InRange(saved[1270, 1870].G, 92, 108);
            }

            _phone.Run("tap", "save");
            Assert.True(File.Exists(Path.Combine(pictures, "GLOBIFY_0002.jpg")));

            // Leaving the page while saving cancels the save and hides the saving screen.
            _phone.Execute(["tap", "save"], 0);
            // Leaving before pending work runs, then coming back, must cancel the save, so no
            // third file is written.
            _phone.Run("leave", "return");
            Assert.Equal(Visibility.Collapsed, Find<Grid>("savingScreen").Visibility);
            Assert.All(buttons, b => Assert.True(b.IsEnabled));
            Assert.False(File.Exists(Path.Combine(pictures, "GLOBIFY_0003.jpg")));
        }

        [Fact]
        public void SettingsTakeEffectOnLeavingAndAreStoredOnClosing()
        {
            // Picks aspect ratio index 3 and leaves the settings page in one run of the program;
            // the next launch must find the choice stored.
            Start("tap", "settings", "pick", "aspectRatioPicker", "3", "back");

            Launch().Run("tap", "settings");
            Assert.Equal((1, 3, 1), (Find<ListPicker>("previewQualityPicker").SelectedIndex, Find<ListPicker>("aspectRatioPicker").SelectedIndex, Find<ListPicker>("outputSizePicker").SelectedIndex));
            _phone.Run("back", "photo", Picture("picture.png"), "tap", "pictures", "tap", "globifyBtn");
            // Index 3 is 16:9, and 400 / 225 = 16 / 9 in portrait.
            Assert.Equal((225, 400), (Projection.PixelWidth, Projection.PixelHeight));

            _phone.Run("tap", "settings", "pick", "aspectRatioPicker", "0", "back");
            // Index 0 gives a square preview, which takes effect as soon as the settings page is
            // left.
            Assert.Equal((240, 240), (Projection.PixelWidth, Projection.PixelHeight));
        }

        [Fact]
        public void EachHelpSampleGlobifies()
        {
            Launch().Run("tap", "help", "tap", "button1");
            // Index 180 * 240 + 120 is row 180, column 120: the centre of a 240x360 projection.
            Assert.Equal(unchecked((int)0xff87ceeb), Projection.Pixels[180 * 240 + 120]);

            _phone.Run("back", "tap", "button2");
            Assert.Equal(unchecked((int)0xff228b22), Projection.Pixels[180 * 240 + 120]);
        }

        [Fact]
        public void AboutShowsTheVersionAndWritesToSupport()
        {
            Launch().Run("tap", "about", "tap", "contactHL");

            Assert.Equal("1.0.0", Find<TextBlock>("versionTB").Text);
            // The contact link prints the mail it would send instead of opening a mail app.
            Assert.Contains("e-mail: to globify@example.com, subject \"Support: Globify\"", _output.ToString());
        }

        [Fact]
        public void RateAndBuyOpenTheStore()
        {
            var output = Start("tap", "rate", "tap", "buyBtn");

            // The two store lines appear in the order of the taps: rate first, then buy.
            Assert.Contains("store: the app's review page\nstore: the app's page", output);
        }

        [Fact]
        public void ReturningReadsTheLicenceAgainAndKeepsTheSettings()
        {
            Launch().Run("tap", "settings", "pick", "aspectRatioPicker", "2", "back", "leave");
            // The licence changes while the app is away, so returning must read it again.
            LicenseInformation.Trial = false;

            _phone.Run("return");

            Assert.Equal(Visibility.Collapsed, Find<Button>("buyBtn").Visibility);
            Assert.Equal(AspectRatio.FourThree, _phone.App.AppSettings.AspectRatio);

            // Returning to an app that the phone ended meanwhile loads the settings again, and
            // closing stores them.
            _phone.Run("leave", "tombstone", "tap", "settings", "pick", "aspectRatioPicker", "3", "back");
            _phone.BackOut();
            Assert.Equal(AspectRatio.SixteenNine, Launch().App.AppSettings.AspectRatio);
        }
    }
}
