using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Globify.Utils;

namespace Globify
{
    /// <summary>
    /// Main Stereographic Render screen.
    /// </summary>
    public partial class StereographicPage : PhoneApplicationPage
    {
        /// <summary>
        /// Saved file names take the form GLOBIFY_0001.jpg; GetValidImageName parses this same
        /// prefix back out of the library, so its regex must change with it.
        /// </summary>
        private const string GlobifyPrefix = "GLOBIFY_";

        private readonly App _app = (App)Application.Current;
        private readonly MarketplaceDetailTask _marketPlaceDetailTask = new MarketplaceDetailTask();

        /// <summary>
        /// The low resolution <see cref="StereographicProjector"/> instance used for interactive rendering.
        /// </summary>
        private StereographicProjector _stereoProjLow;

        /// <summary>
        /// The high resolution <see cref="StereographicProjector"/> instance used when stop interactive rendering.
        /// </summary>
        private StereographicProjector _stereoProjHigh;

        /// <summary>
        /// The render <see cref="StereographicProjector"/> used when saving.
        /// </summary>
        private StereographicProjector _stereoProjRender;

        /// <summary>
        /// Matrix at the start of projection.
        /// </summary>
        private Matrix _startMatrix;

        /// <summary>
        /// Matrix at the current state of the projection.
        /// </summary>
        private Matrix _currentMatrix;

        /// <summary>
        /// TouchData at the start of projection.
        /// </summary>
        private TouchData _startTouchData;

        /// <summary>
        /// TouchData at the current state of the projection.
        /// </summary>
        private TouchData _currentTouchData;

        /// <summary>
        /// Orientation of the page.
        /// </summary>
        private PageOrientation _currentOrientation;

        /// <summary>
        /// Angle differences between orientations.
        /// </summary>
        private static readonly Dictionary<PageOrientation, float> OrientationAngle =
            new Dictionary<PageOrientation, float>
            {
                { PageOrientation.PortraitUp, 0f },
                { PageOrientation.LandscapeLeft, 3f * (float)Math.PI / 2f },
                { PageOrientation.PortraitDown, (float)Math.PI },
                { PageOrientation.LandscapeRight, (float)Math.PI / 2f }
            };


        /// <summary>
        /// Creates an instance of <see cref="StereographicPage"/>.
        /// </summary>
        public StereographicPage()
        {
            InitializeComponent();
            _currentOrientation = Orientation;
            // Starts at 0.75 scale so the first render shows the planet smaller than the frame;
            // _startMatrix must equal _currentMatrix until the first touch sets a new gesture
            // base.
            _startMatrix = _currentMatrix = Matrix.CreateScale(0.75f);
            Touch.FrameReported += OnTouchFrameReported;
        }

        #region (private) methods

        /// <summary>
        /// Executes after the page is loaded and rendered.
        /// Sets up initial output.
        /// </summary>
        /// <param name="sender">The <see cref="StereographicPage"/> sending the event.</param>
        /// <param name="e">A <see cref="RoutedEventArgs"/> object that contains the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateProjectionResolution();
        }

        /// <summary>
        /// Checks current resolution and initializes the required objects.
        /// </summary>
        private void UpdateProjectionResolution()
        {
            AppSettings appSettings = _app.AppSettings;
            
            // Decides whether the screen is in landscape (ratio above 1) so the configured aspect
            // ratio is used as-is or inverted for portrait.
            double aspectRatio = LayoutRoot.ActualWidth / LayoutRoot.ActualHeight;
            double desiredAspectRatio = (aspectRatio > 1)
                                            ? appSettings.AspectRatioNumber
                                            : 1 / appSettings.AspectRatioNumber;

            int desiredWidth, desiredHeight;
            // Fits the largest box of the desired ratio inside the layout: if the target is wider
            // than the screen, width is the limit, otherwise height is. Example: a 480x800 layout
            // with a desired ratio of 0.5 gives 400x800.
            if (desiredAspectRatio > aspectRatio)
            {
                desiredWidth = (int) LayoutRoot.ActualWidth;
                desiredHeight = (int) Math.Round(desiredWidth/desiredAspectRatio);
            }
            else
            {
                desiredHeight = (int) LayoutRoot.ActualHeight;
                desiredWidth = (int) Math.Round(desiredHeight*desiredAspectRatio);
            }

            // Integer division truncates, so a divisor of 2 on 401 pixels gives 200; the preview
            // sizes are never larger than the fitted box.
            int desiredWidthLow = desiredWidth/appSettings.InteractivePreviewDivisor;
            int desiredHeightLow = desiredHeight/appSettings.InteractivePreviewDivisor;

            int desiredWidthHigh = desiredWidth/appSettings.StaticPreviewDivisor;
            int desiredHeightHigh = desiredHeight/appSettings.StaticPreviewDivisor;

            // Both projectors are created together on the first call, so checking only
            // _stereoProjHigh also covers _stereoProjLow; later calls just resize them.
            if (_stereoProjHigh == null)
            {
                _stereoProjLow = new StereographicProjector(_app.InputBitmap, desiredWidthLow, desiredHeightLow, false);
                _stereoProjHigh = new StereographicProjector(_app.InputBitmap, desiredWidthHigh, desiredHeightHigh, true);
                _stereoProjHigh.RunWorkerCompleted = OnHighRunWorkerCompleted;
            }
            else
            {
                _stereoProjLow.SetOutputSize(desiredWidthLow, desiredHeightLow);
                _stereoProjHigh.SetOutputSize(desiredWidthHigh, desiredHeightHigh);
            }

            _stereoProjLow.SetMatrix(_currentMatrix);
            // The low resolution preview renders synchronously and is shown at once, then the high
            // resolution one renders in the background and replaces it in
            // OnHighRunWorkerCompleted.
            _stereoProjLow.Render(null, null);
            _stereoProjLow.AssignToImage(projectionImage);

            _stereoProjHigh.SetMatrix(_currentMatrix);
            _stereoProjHigh.StartRendering();
        }

        /// <summary>
        /// Handles orientation changes when the base page content is rotating.
        /// </summary>
        /// <param name="sender">The PhoneApplicationPage sending the event.</param>
        /// <param name="e">A OrientationChangedEventArgs object that contains the event data.</param>
        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (_stereoProjHigh != null)
            {
                // Stops a background render at the old size before the matrix and output size
                // change.
                _stereoProjHigh.Interrupt();
            }
            PageOrientation previousOrientation = _currentOrientation;
            _currentOrientation = e.Orientation;
            // Rotates the view by the difference between the two orientations so the image stays
            // level on screen. Example: PortraitUp to LandscapeRight adds pi/2.
            float deltaAngle = OrientationAngle[_currentOrientation] - OrientationAngle[previousOrientation];
            _currentMatrix *= Matrix.CreateRotationZ(deltaAngle);
            UpdateProjectionResolution();
        }

        /// <summary>
        /// Moves, scales and rotates the projection following the touch points on the image.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">A <see cref="TouchFrameEventArgs"/> object that contains the event data.</param>
        private void OnTouchFrameReported(object sender, TouchFrameEventArgs e)
        {
            // Ignores frames whose primary touch is not over the preview; Touch.FrameReported
            // fires for the whole application.
            if (projectionImage == null || e.GetPrimaryTouchPoint(null).TouchDevice.DirectlyOver != projectionImage)
            {
                return;
            }

            float width = (float) projectionImage.ActualWidth;
            float height = (float) projectionImage.ActualHeight;
            // Touch positions are normalized by the shorter side, so one unit means the same
            // distance horizontally and vertically whatever the aspect ratio.
            float min = Math.Min(width, height);
            float xscale = width/min;
            float yscale = height/min;

            var previous = _currentTouchData;
            _currentTouchData = TouchData.FromTouchPointCollection(e.GetTouchPoints(projectionImage), min, xscale, yscale);

            // All fingers lifted: the gesture ends and a high resolution render of the final
            // matrix starts.
            if (_currentTouchData.IsEmpty())
            {
                _stereoProjHigh.SetMatrix(_currentMatrix);
                _stereoProjHigh.StartRendering();
                return;
            }

            if (_stereoProjHigh != null)
            {
                _stereoProjHigh.Interrupt();
            }
            
            // A change in the touch set (a finger added or removed) starts a new gesture; the
            // current matrix becomes the base so the view doesn't jump.
            if (_currentTouchData != previous)
            {
                _startMatrix = _currentMatrix;
                _startTouchData = _currentTouchData;
                return;
            }

            if (_currentTouchData.IsTwo())
            {
                Vector3 previousDiff = _startTouchData.Pos2 - _startTouchData.Pos1;
                Vector3 currentDiff = _currentTouchData.Pos2 - _currentTouchData.Pos1;

                // Two-finger gestures scale by the ratio of finger distances and rotate by the
                // change in their angle. Example: fingers moving from 100 to 150 apart give a
                // scale of 1.5.
                float deltaDistance = currentDiff.Length() / previousDiff.Length();
                float deltaAngle = GetAngleBetween(previousDiff, currentDiff);

                // Moves the first finger's start point to the origin, scales and rotates about it,
                // then moves it to the finger's current position, so the content stays under that
                // finger.
                Matrix deltaMatrix = Matrix.CreateTranslation(-_startTouchData.Pos1)
                                     * Matrix.CreateScale(deltaDistance)
                                     * Matrix.CreateRotationZ(deltaAngle)
                                     * Matrix.CreateTranslation(_currentTouchData.Pos1);

                _currentMatrix = _startMatrix*deltaMatrix;
            }
            else
            {
                Vector3 deltaPos = _currentTouchData.Pos1 - _startTouchData.Pos1;

                Matrix deltaMatrix = Matrix.CreateTranslation(deltaPos);
                _currentMatrix = _startMatrix * deltaMatrix;
            }

            _stereoProjLow.SetMatrix(_currentMatrix);
            _stereoProjLow.Render(null, null);
            _stereoProjLow.AssignToImage(projectionImage);
        }

        /// <summary>
        /// Updates the user interface when the high resolution projection completes.
        /// </summary>
        /// <param name="sender">The <see cref="StereographicProjector"/> sending the event.</param>
        /// <param name="e">A <see cref="RunWorkerCompletedEventArgs"/> object that contains the event data.</param>
        private void OnHighRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                return;
            }
            _stereoProjHigh.AssignToImage(projectionImage);
   
        }

        /// <summary>
        /// Calculates the angle between v1 and v2.
        /// </summary>
        /// <param name="v1">The initial vector.</param>
        /// <param name="v2">The target vector.</param>
        /// <returns>The angle between v1 and v2 in radians.</returns>
        private static float GetAngleBetween(Vector3 v1, Vector3 v2)
        {
            // The raw difference of Atan2 values can fall outside -pi..pi; a rotation matrix
            // treats those angles the same as their wrapped values.
            return (float)(Math.Atan2(v2.Y, v2.X) - Math.Atan2(v1.Y, v1.X));
        }

        /// <summary>
        /// Tells system to navigate to settings page.
        /// </summary>
        /// <param name="sender">The icon clicked.</param>
        /// <param name="e">Routed Event Arguments.</param>
        private void OnAppBarSettingsClick(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Saves the picture.
        /// </summary>
        /// <param name="sender">The icon clicked.</param>
        /// <param name="e">Routed Event Arguments.</param>
        private void OnAppBarSaveClick(object sender, EventArgs e)
        {
            // Trial users get a prompt to buy instead of a save; OK opens the store page.
            if (_app.IsTrial)
            {
                const MessageBoxButton buttons = MessageBoxButton.OKCancel;
                const string title = "License";
                const string trialMessage = "This feature is not supported in the trial version.\n"+
                                            "In the full version you can save your globified images at high resolution!\n\n"+
                                            "Do you want to purchase this app?";

                if (MessageBox.Show(trialMessage, title, buttons) == MessageBoxResult.OK)
                {
                    _marketPlaceDetailTask.Show();
                }
            }
            else
            {
                AppSettings appSettings = _app.AppSettings;
                int desiredWidth, desiredHeight;

                // Landscape uses the configured size as stored, portrait swaps width and height so
                // the output matches the on-screen shape.
                if (LayoutRoot.ActualWidth > LayoutRoot.ActualHeight)
                {
                    desiredWidth = appSettings.PixelWidth;
                    desiredHeight = appSettings.PixelHeight;
                }
                else
                {
                    desiredWidth = appSettings.PixelHeight;
                    desiredHeight = appSettings.PixelWidth;
                }

                // A new projector is made for each save so the high resolution render does not
                // disturb the preview projectors.
                _stereoProjRender = new StereographicProjector(_app.InputBitmap,desiredWidth, desiredHeight, true);
                _stereoProjRender.ProgressChanged = OnRenderProgressChanged;
                _stereoProjRender.RunWorkerCompleted = OnRenderRunWorkerCompleted;
                _stereoProjRender.SetMatrix(_currentMatrix);
                // Buttons are disabled while saving, which keeps a second save from starting
                // before this one ends.
                SetProgressScreenVisible(true);
                _stereoProjRender.StartRendering();
            }
        }

        /// <summary>
        /// Gets a valid image name for a given media library so images can be saved to the picture library.
        /// </summary>
        /// <param name="mediaLibrary">The <see cref="MediaLibrary"/> instance to get the valid name to.</param>
        /// <returns>A unique, valid file name for this <see cref="MediaLibrary"/>.</returns>
        private static string GetValidImageName(MediaLibrary mediaLibrary)
        {
            // Only names with the app prefix and at least four digits count; the next number is
            // one above the highest found, or 1 if none match. Example: GLOBIFY_0007.jpg present
            // gives GLOBIFY_0008.jpg.
            var filter = new Regex(@"^GLOBIFY_(?<number>\d{4,}).jpg$", RegexOptions.Singleline);
            int maxNumber = 0;
            foreach (Picture pic in mediaLibrary.SavedPictures)
            {
                Match match = filter.Match(pic.Name);
                if (match.Success)
                {
                    int picnumber = Int32.Parse(match.Groups["number"].Value);
                    if (picnumber > maxNumber)
                    {
                        maxNumber = picnumber;
                    }
                }
            }
            maxNumber++;
            return String.Format("{0}{1:D4}.jpg", GlobifyPrefix, maxNumber);
        }

        /// <summary>
        /// Updates the progress bar when rendering progress changes.
        /// </summary>
        /// <param name="sender">The <see cref="StereographicProjector"/> sending the event.</param>
        /// <param name="e">A <see cref="ProgressChangedEventArgs"/> object that contains the event data.</param>
        private void OnRenderProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Saves the rendered image when rendering completes.
        /// </summary>
        /// <param name="sender">The <see cref="StereographicProjector"/> sending the event.</param>
        /// <param name="e">A <see cref="RunWorkerCompletedEventArgs"/> object that contains the event data.</param>
        private void OnRenderRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled or failed save hides the saving screen again; a failure is told.
            if (e.Cancelled || e.Error != null)
            {
                if (e.Error != null)
                {
                    MessageBox.Show("The image could not be saved.\n" + e.Error.Message, "Save", MessageBoxButton.OK);
                }
                SetProgressScreenVisible(false);
                return;
            }
            var m = new MemoryStream();
            var mediaLibrary = new MediaLibrary();
            WriteableBitmap outputBitmap = _stereoProjRender.OutputBitmap;
            StereographicProjector.AddWatermark(new Uri("Images/globify.watermark.png", UriKind.Relative), outputBitmap);
            // JPEG quality 90 at the full rendered size.
            outputBitmap.SaveJpeg(m, outputBitmap.PixelWidth, outputBitmap.PixelHeight, 0, 90);
            // Rewinds the stream so SavePicture reads from the start.
            m.Position = 0;
            mediaLibrary.SavePicture(GetValidImageName(mediaLibrary), m);
            m.Close();
            _stereoProjRender = null;
            SetProgressScreenVisible(false);
        }
        
        /// <summary>
        /// Handles the render thread when the user navigates to another page.
        /// </summary>
        /// <param name="e">A <see cref="NavigationEventArgs"/> object that contains the event data.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (_stereoProjHigh != null)
            {
                _stereoProjHigh.Interrupt();
            }
            // Leaving the page stops any running save render as well as the preview render.
            if (_stereoProjRender != null)
            {
                _stereoProjRender.Interrupt();
            }
            // A page left with the back key is discarded, so it stops listening to touches.
            if (e.NavigationMode == NavigationMode.Back)
            {
                Touch.FrameReported -= OnTouchFrameReported;
            }
        }

        /// <summary>
        /// Enables or disables the <see cref="savingScreen"/> visibility.
        /// </summary>
        /// <param name="visible">If the screen should be visible.</param>
        private void SetProgressScreenVisible(bool visible)
        {
            // Buttons are turned off while the saving screen shows and turned back on when it
            // hides.
            foreach (ApplicationBarIconButton button in ApplicationBar.Buttons)
            {
                button.IsEnabled = !visible;
            }
            if (visible)
            {
                // Clears the progress left over from the last save before the screen is shown
                // again.
                progressBar.Value = 0;
            }
            var vis = (visible) ? Visibility.Visible : Visibility.Collapsed;
            savingScreen.Visibility = vis;
            savingTextBlock.Visibility = vis;
            progressBar.Visibility = vis;
        }

        /// <summary>
        /// Shows page about.
        /// </summary>
        /// <param name="sender">The icon clicked.</param>
        /// <param name="e">Routed Event Arguments.</param>
        private void OnAppBarAboutClick(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/AboutPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Opens the market place page.
        /// </summary>
        /// <param name="sender">The icon clicked.</param>
        /// <param name="e">Routed Event Arguments.</param>
        private void OnAppBarRateClick(object sender, EventArgs e)
        {
            new MarketplaceReviewTask().Show();
        }

        #endregion
    }
}
