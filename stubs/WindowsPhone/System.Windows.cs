// Stand-in for the Silverlight for Windows Phone types of System.Windows that the app calls: the
// application object, the base elements with their layout, and the message box.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Resources;

namespace System.Windows
{
    /// <summary>
    /// The application object: the current instance, its root visual and its files.
    /// </summary>
    public class Application
    {
        /// <summary>
        /// Makes this the current application.
        /// </summary>
        public Application()
        {
            Current = this;
        }

        /// <summary>
        /// The application that runs.
        /// </summary>
        public static Application Current { get; private set; }

        /// <summary>
        /// What the screen shows: the root frame once the first page is there.
        /// </summary>
        public UIElement RootVisual { get; set; }

        /// <summary>
        /// The plug-in host and its settings.
        /// </summary>
        public SilverlightHost Host { get; } = new SilverlightHost();

        /// <summary>
        /// Services that live as long as the application, such as the PhoneApplicationService of App.xaml.
        /// </summary>
        public IList ApplicationLifetimeObjects { get; } = new ArrayList();

        /// <summary>
        /// Raised by the phone when the application's code throws and nothing catches it.
        /// </summary>
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseUnhandledException() => UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs());

        /// <summary>
        /// Opens a file that ships with the application, relative to its assembly.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource) => new StreamResourceInfo(File.OpenRead(Beside(Current, uriResource.OriginalString)));

        /// <summary>
        /// Loads the .xaml of a component ("/Assembly;component/X.xaml") into it.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator) =>
            XamlLoader.Load(component, Beside(component, resourceLocator.OriginalString.Split("component/").Last()));

        /// <summary>
        /// The path of a file beside the assembly of the given object's type.
        /// </summary>
        internal static string Beside(object owner, string path) => Path.Combine(Path.GetDirectoryName(owner.GetType().Assembly.Location), path.TrimStart('/'));
    }

    /// <summary>
    /// The data of <see cref="Application.UnhandledException"/>.
    /// </summary>
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Whether an element shows.
    /// </summary>
    public enum Visibility
    {
        Visible, Collapsed
    }

    /// <summary>
    /// A point on the screen, in pixels.
    /// </summary>
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Anything on the screen.
    /// </summary>
    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    /// <summary>
    /// An element with a name, a size and a Loaded event. Without Width or Height it takes its
    /// parent's size.
    /// </summary>
    public class FrameworkElement : UIElement
    {
        private double _slotWidth, _slotHeight;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double ActualWidth => Size().Width;
        public double ActualHeight => Size().Height;

        /// <summary>
        /// Raised when the element has been laid out to be shown.
        /// </summary>
        public event RoutedEventHandler Loaded;

        /// <summary>
        /// The element of this name, this one or one inside it.
        /// </summary>
        public object FindName(string name) => Descendants().FirstOrDefault(e => e.Name == name);

        /// <summary>
        /// This element and all the elements inside it.
        /// </summary>
        internal IEnumerable<FrameworkElement> Descendants() => LogicalChildren.SelectMany(c => c.Descendants()).Prepend(this);

        internal virtual IEnumerable<FrameworkElement> LogicalChildren => [];

        internal virtual (double Width, double Height) Size() => (double.IsNaN(Width) ? _slotWidth : Width, double.IsNaN(Height) ? _slotHeight : Height);

        /// <summary>
        /// Gives the element the space of its parent, and its own to its children.
        /// </summary>
        internal void Arrange(double width, double height)
        {
            _slotWidth = width;
            _slotHeight = height;
            foreach (var child in LogicalChildren)
                child.Arrange(ActualWidth, ActualHeight);
        }

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// The data of a routed event such as a click.
    /// </summary>
    public class RoutedEventArgs : EventArgs
    {
    }

    public enum MessageBoxButton
    {
        OK, OKCancel
    }

    public enum MessageBoxResult
    {
        None, OK, Cancel
    }

    /// <summary>
    /// The phone's message box: it prints the box, and the user answers OK.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine($"message box [{caption}, {button}]: {messageBoxText.Replace("\n", " ")}");
            Console.WriteLine("answer: OK");
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Interop
{
    /// <summary>
    /// The plug-in host of the application.
    /// </summary>
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    /// <summary>
    /// The host's settings.
    /// </summary>
    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    /// <summary>
    /// A file of the application, opened.
    /// </summary>
    public class StreamResourceInfo
    {
        internal StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }
}
