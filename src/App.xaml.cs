using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;

namespace Globify
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default <see cref="Application"/> class.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Graphics settings while debugging.
            if (Debugger.IsAttached)
            {
                // Hide the frame rate counters.
                Current.Host.Settings.EnableFrameRateCounter = false;

                // Keep the application's idle detection enabled while under the debugger.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
            }
        }

        /// <summary>
        /// The phone application's root frame.
        /// </summary>
        /// <remarks>This frame provides navigation for the application.</remarks>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// The application settings of this app.
        /// </summary>
        public AppSettings AppSettings { get; set; }

        /// <summary>
        /// The image loaded to globify this session.
        /// </summary>
        public WriteableBitmap InputBitmap { get; set; }

        /// <summary>
        /// When the application is created this is the default (set to true to show a trial or demo app)
        /// </summary>
        private static LicenseInformation _licenseInfo = new LicenseInformation();
        /// <summary>
        /// Stays true until CheckLicense runs at launch or activation, so features are locked until
        /// the license has been read.
        /// </summary>
        private static bool _isTrial = true;
        
        public bool IsTrial
        {
            get { return _isTrial; }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Settings are loaded on a fresh launch; on reactivation the instance in memory is
            // kept, unless the app was tombstoned.
            AppSettings = Globify.AppSettings.Load();
            CheckLicense();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // A tombstoned app returns as a new instance, with no settings in memory.
            if (!e.IsApplicationInstancePreserved)
            {
                AppSettings = Globify.AppSettings.Load();
            }
            // The license is read again on each activation, so a purchase made while the app was
            // in the background takes effect.
            CheckLicense();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Settings are saved only on close, not on deactivation.
            AppSettings.Save();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Check License
        private void CheckLicense()
        {
            _isTrial = _licenseInfo.IsTrial();
        }
        #endregion

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
