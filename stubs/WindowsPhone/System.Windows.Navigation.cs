// Stand-in for the Silverlight navigation types that the app's pages use.
using System.Collections.Generic;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    /// <summary>
    /// A page's way to the frame's navigation.
    /// </summary>
    public class NavigationService
    {
        private readonly PhoneApplicationFrame _frame;

        internal NavigationService(PhoneApplicationFrame frame, Uri source)
        {
            _frame = frame;
            Source = source;
        }

        /// <summary>
        /// The Uri that the page was opened with.
        /// </summary>
        internal Uri Source { get; }

        /// <summary>
        /// Shows the page of the given .xaml, such as "/SettingsPage.xaml?key=value".
        /// </summary>
        public bool Navigate(Uri source) => _frame.Navigate(source);
    }

    /// <summary>
    /// The query of the Uri that a page was opened with.
    /// </summary>
    public class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationMode NavigationMode { get; internal init; }
    }

    public enum NavigationMode
    {
        New, Back
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }
}
