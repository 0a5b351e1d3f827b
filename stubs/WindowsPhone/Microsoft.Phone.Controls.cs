// Stand-in for the phone's frame and page, and the toolkit's ListPicker.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// The application's frame: it creates the pages, keeps the back stack and lays the page out
    /// on the screen, 480x800 in portrait and 800x480 in landscape.
    /// </summary>
    public class PhoneApplicationFrame : FrameworkElement
    {
        private readonly Stack<PhoneApplicationPage> _backStack = new Stack<PhoneApplicationPage>();

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// The page shown.
        /// </summary>
        internal PhoneApplicationPage Page { get; private set; }

        /// <summary>
        /// How the phone is held; a page that supports it turns with it.
        /// </summary>
        internal PageOrientation Orientation { get; private set; }

        /// <summary>
        /// Creates the page whose .xaml (its x:Class) the Uri names, and shows it.
        /// </summary>
        public bool Navigate(Uri source)
        {
            var parts = source.OriginalString.Split('?');
            PhoneApplicationPage page;
            try
            {
                var pageClass = XElement.Load(Application.Beside(Application.Current, parts[0])).Attributes().First(a => a.Name.LocalName == "Class").Value;
                page = (PhoneApplicationPage)Activator.CreateInstance(Application.Current.GetType().Assembly.GetType(pageClass, true));
            }
            catch (Exception)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                throw;
            }
            var query = parts.Length > 1 ? parts[1].Split('&').Select(p => p.Split('=')) : [];
            page.NavigationService = new NavigationService(this, source);
            page.NavigationContext = new NavigationContext(query.ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1])));
            if (Page != null)
            {
                Page.OnNavigatedFrom(new NavigationEventArgs());
                _backStack.Push(Page);
            }
            Show(page);
            return true;
        }

        /// <summary>
        /// The back key: shows the previous page, or answers false when the app is left.
        /// </summary>
        internal bool GoBack()
        {
            Page.OnNavigatedFrom(new NavigationEventArgs { NavigationMode = NavigationMode.Back });
            if (_backStack.Count == 0)
                return false;
            Show(_backStack.Pop());
            return true;
        }

        /// <summary>
        /// Turns the phone.
        /// </summary>
        internal void Rotate(PageOrientation orientation)
        {
            Orientation = orientation;
            Layout();
        }

        private void Show(PhoneApplicationPage page)
        {
            Page = page;
            Console.WriteLine("page: " + page.GetType().Name);
            Navigated?.Invoke(this, new NavigationEventArgs());
            page.OnNavigatedTo(new NavigationEventArgs());
            Layout();
            page.RaiseLoaded();
        }

        /// <summary>
        /// Lays the page out at the screen's size, and raises OrientationChanged when it turns.
        /// </summary>
        private void Layout()
        {
            var orientation = Page.SupportedOrientations == SupportedPageOrientation.PortraitOrLandscape ? Orientation : PageOrientation.PortraitUp;
            var landscape = orientation >= PageOrientation.LandscapeLeft;
            Page.Arrange(landscape ? 800 : 480, landscape ? 480 : 800);
            if (Page.Orientation == orientation)
                return;
            Page.Orientation = orientation;
            Page.RaiseOrientationChanged();
        }
    }

    /// <summary>
    /// A page of the app.
    /// </summary>
    public class PhoneApplicationPage : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public PageOrientation Orientation { get; internal set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public ApplicationBar ApplicationBar { get; set; }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        /// <summary>
        /// Called when the page becomes the one shown.
        /// </summary>
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Called when the page stops being the one shown.
        /// </summary>
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void RaiseOrientationChanged() => OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(Orientation));
    }

    /// <summary>
    /// How the phone is held; the landscape ones come last.
    /// </summary>
    public enum PageOrientation
    {
        PortraitUp, PortraitDown, LandscapeLeft, LandscapeRight
    }

    public enum SupportedPageOrientation
    {
        Portrait, PortraitOrLandscape
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        internal OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; }
    }

    /// <summary>
    /// A list to choose one item of.
    /// </summary>
    public class ListPicker : FrameworkElement
    {
        public List<object> Items { get; } = new List<object>();
        public int SelectedIndex { get; set; }
    }
}
