using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Threading;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Shell;

namespace Globify
{
    /// <summary>
    /// Main app screen.
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        private readonly App _app = (App)Application.Current;
        private readonly CameraCaptureTask _camera = new CameraCaptureTask();
        private readonly PhotoChooserTask _photoChooser = new PhotoChooserTask();
        private readonly MarketplaceDetailTask _marketPlaceDetailTask = new MarketplaceDetailTask();

        #region constructor and handlers

        /// <summary>
        /// Instantiates a new <see cref="MainPage"/>.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            // The camera and the photo chooser share one completion handler because both return a
            // PhotoResult.
            _camera.Completed += OnPhotoTaskCompleted;
            _photoChooser.Completed += OnPhotoTaskCompleted;
            // Blocks the UI thread for 1.25 seconds while the page is built.
            Thread.Sleep(1250);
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
        /// Shows the photo returned by the camera or the photo chooser.
        /// </summary>
        /// <param name="sender">The task sending the event.</param>
        /// <param name="e">A <see cref="PhotoResult"/> object that contains the chosen photo.</param>
        private void OnPhotoTaskCompleted(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                var bmp = new BitmapImage
                              {
                                  CreateOptions = BitmapCreateOptions.None
                              };
                bmp.SetSource(e.ChosenPhoto);
                ShowCurrentImage(bmp);
            }
        }

        /// <summary>
        /// Triggers the camera.
        /// </summary>
        /// <param name="sender">The button clicked.</param>
        /// <param name="e">Routed Event Arguments.</param>
        private void OnCameraSourceClick(object sender, RoutedEventArgs e)
        {
            _camera.Show();
        }

        /// <summary>
        /// Triggers media library.
        /// </summary>
        /// <param name="sender">The button clicked.</param>
        /// <param name="e">Routed Event Arguments.</param>
        private void OnPictureSourceClick(object sender, RoutedEventArgs e)
        {
            _photoChooser.Show();
        }

        /// <summary>
        /// Triggers when image is clicked to start the stereographic render screen.
        /// </summary>
        /// <param name="sender">The button clicked.</param>
        /// <param name="e">Routed Event Arguments.</param>
        private void OnImageClick(object sender, RoutedEventArgs e)
        {
            // The page to be opened reads the image from the application object, so it has to be
            // set before navigating.
            _app.InputBitmap = new WriteableBitmap((BitmapSource) globifyImg.Source);
            NavigationService.Navigate(new Uri("/StereographicPage.xaml", UriKind.Relative));
        }

        #endregion

        #region methods

        /// <summary>
        /// Triggers when page loads from navigation.
        /// </summary>
        /// <param name="e">A <see cref="NavigationEventArgs"/> object that contains the event data.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (_app.IsTrial)
            {
                buyBtn.Visibility = Visibility.Visible;
            }
            else
            {
                buyBtn.Visibility = Visibility.Collapsed;
            }

            // A "token" query value means the page was opened with a picture from the library; it
            // is loaded and shown as if the user had chosen it.
            if (NavigationContext.QueryString.ContainsKey("token"))
            {
                var library = new MediaLibrary();
                Picture pic = library.GetPictureFromToken(NavigationContext.QueryString["token"]);
                var bmp = new BitmapImage()
                {
                    CreateOptions = BitmapCreateOptions.None
                };
                var image = pic.GetImage();
                bmp.SetSource(image);
                image.Close();
                ShowCurrentImage(bmp);
                library.Dispose();
            }
          }

        /// <summary>
        /// Shows the selected image in a thumbnail.
        /// </summary>
        /// <param name="src">The source image to use.</param>
        private void ShowCurrentImage(BitmapImage src)
        {
            globifyImg.Source = src;
            globifyBtn.IsEnabled = true;
        }

        #endregion   

        
        private void OnBuyButtonClick(object sender, RoutedEventArgs e)
        {
            _marketPlaceDetailTask.Show();
        }

        private void OnHelpClick(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/HelpPage.xaml", UriKind.Relative));
        }

        private void OnAppBarAboutClick(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/AboutPage.xaml", UriKind.Relative));
        }

        private void OnAppBarRateClick(object sender, EventArgs e)
        {
            new MarketplaceReviewTask().Show();
        }
    }
}
