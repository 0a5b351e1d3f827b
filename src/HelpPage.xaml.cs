/*
 * Lets two sample images on the help page start a projection by copying the clicked button's image
 * into the app-wide input bitmap that the stereographic page reads.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;

namespace Globify
{
    public partial class HelpPage : PhoneApplicationPage
    {
        private readonly App _app = (App)Application.Current;
        public HelpPage()
        {
            InitializeComponent();
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            // Any sender other than button1 falls back to image2.
            var sourceImage = (sender == button1) ? image1 : image2;
            _app.InputBitmap = new WriteableBitmap((BitmapSource)sourceImage.Source);
            NavigationService.Navigate(new Uri("/StereographicPage.xaml", UriKind.Relative));
        }
    }
}
