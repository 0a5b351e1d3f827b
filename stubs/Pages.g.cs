// Stand-in for what the Windows Phone SDK's markup compiler generates from each .xaml of the app:
// the fields of its x:Name elements and InitializeComponent, which loads the .xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Globify
{
    public partial class App
    {
        /// <summary>
        /// Loads App.xaml.
        /// </summary>
        public void InitializeComponent()
        {
            LoadComponent(this, new Uri("/Globify;component/App.xaml", UriKind.Relative));
        }
    }

    public partial class MainPage
    {
        internal Button globifyBtn;
        internal Image globifyImg;
        internal Button buyBtn;

        /// <summary>
        /// Loads MainPage.xaml and finds its named elements.
        /// </summary>
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Globify;component/MainPage.xaml", UriKind.Relative));
            globifyBtn = (Button)FindName("globifyBtn");
            globifyImg = (Image)FindName("globifyImg");
            buyBtn = (Button)FindName("buyBtn");
        }
    }

    public partial class StereographicPage
    {
        internal Grid LayoutRoot;
        internal Image projectionImage;
        internal Grid savingScreen;
        internal TextBlock savingTextBlock;
        internal ProgressBar progressBar;

        /// <summary>
        /// Loads StereographicPage.xaml and finds its named elements.
        /// </summary>
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Globify;component/StereographicPage.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            projectionImage = (Image)FindName("projectionImage");
            savingScreen = (Grid)FindName("savingScreen");
            savingTextBlock = (TextBlock)FindName("savingTextBlock");
            progressBar = (ProgressBar)FindName("progressBar");
        }
    }

    public partial class SettingsPage
    {
        internal ListPicker previewQualityPicker;
        internal ListPicker aspectRatioPicker;
        internal ListPicker outputSizePicker;

        /// <summary>
        /// Loads SettingsPage.xaml and finds its named elements.
        /// </summary>
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Globify;component/SettingsPage.xaml", UriKind.Relative));
            previewQualityPicker = (ListPicker)FindName("previewQualityPicker");
            aspectRatioPicker = (ListPicker)FindName("aspectRatioPicker");
            outputSizePicker = (ListPicker)FindName("outputSizePicker");
        }
    }

    public partial class HelpPage
    {
        internal Button button1;
        internal Image image1;
        internal Image image2;

        /// <summary>
        /// Loads HelpPage.xaml and finds its named elements.
        /// </summary>
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Globify;component/HelpPage.xaml", UriKind.Relative));
            button1 = (Button)FindName("button1");
            image1 = (Image)FindName("image1");
            image2 = (Image)FindName("image2");
        }
    }

    public partial class AboutPage
    {
        internal TextBlock versionTB;
        internal HyperlinkButton contactHL;

        /// <summary>
        /// Loads AboutPage.xaml and finds its named elements.
        /// </summary>
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Globify;component/AboutPage.xaml", UriKind.Relative));
            versionTB = (TextBlock)FindName("versionTB");
            contactHL = (HyperlinkButton)FindName("contactHL");
        }
    }
}
