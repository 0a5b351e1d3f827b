// Stand-in for the phone that runs the app: it creates App, raises its lifetime events, opens the
// start page of WMAppManifest.xml and passes the user's commands on, then backs out of the app.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Xml.Linq;
using Globify;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using SixLabors.ImageSharp.Formats.Png;

namespace Phone
{
    public static class Program
    {
        /// <summary>
        /// [--data DIR] [--token NAME] COMMAND...
        /// </summary>
        public static int Main(string[] args)
        {
            string data = "phone", token = null;
            var i = 0;
            for (; i + 1 < args.Length && args[i].StartsWith("--"); i += 2)
            {
                if (args[i] == "--data")
                    data = args[i + 1];
                else if (args[i] == "--token")
                    token = args[i + 1];
                else
                    break;
            }
            var phone = new PhoneDevice(data);
            try
            {
                phone.Launch(token);
                phone.Run(args[i..]);
                phone.BackOut();
                return 0;
            }
            catch (Exception e)
            {
                Application.Current?.RaiseUnhandledException();
                Console.Error.WriteLine("the app stopped: " + e);
                return 1;
            }
        }
    }

    /// <summary>
    /// The phone, with the app on it.
    /// </summary>
    public sealed class PhoneDevice
    {
        private readonly string _data;
        private readonly UiQueue _queue = new UiQueue();
        private SynchronizationContext _previousContext;
        private Point[] _fingers = [];
        private UIElement _touched;
        private bool _closed;

        public PhoneDevice(string data)
        {
            _data = data;
        }

        public App App { get; private set; }
        public PhoneApplicationFrame Frame => App.RootFrame;
        public PhoneApplicationPage Page => Frame.Page;

        /// <summary>
        /// Starts the app, with the picture's token when the photo viewer opens it.
        /// </summary>
        public void Launch(string token)
        {
            _previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_queue);
            PhoneStorage.Folder = _data;
            IsolatedStorageSettings.Reload();
            PhotoChooserTask.Photo = null;
            App = new App();
            PhoneApplicationService.Current.RaiseLaunching();
            var manifest = XElement.Load(Application.Beside(App, "Properties/WMAppManifest.xml")).Descendants();
            var start = "/" + manifest.First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
            if (token != null)
            {
                if (!manifest.Any(e => (string)e.Attribute("ExtensionName") == "Photos_Extra_Viewer"))
                    throw new InvalidOperationException("the app is no photo viewer extension");
                start += "?token=" + Uri.EscapeDataString(token);
            }
            Frame.Navigate(new Uri(start, UriKind.Relative));
            Pump();
        }

        /// <summary>
        /// Runs the commands, each followed by the UI queue until no background render is pending.
        /// </summary>
        public void Run(params string[] commands)
        {
            for (var i = 0; i < commands.Length && !_closed; i++)
            {
                i = Execute(commands, i);
                Pump();
            }
        }

        /// <summary>
        /// Runs the UI queue until no background render is pending.
        /// </summary>
        public void Pump() => _queue.RunUntilIdle();

        /// <summary>
        /// Runs the command at i, without the UI queue; answers the index of its last word.
        /// </summary>
        public int Execute(string[] commands, int i)
        {
            switch (commands[i])
            {
                case "photo":
                    PhotoChooserTask.Photo = commands[++i];
                    break;
                case "tap":
                    Tap(commands[++i]);
                    break;
                case "touch":
                    var element = (UIElement)Page.FindName(commands[++i]);
                    var points = commands.Skip(i + 1).TakeWhile(c => c.Contains(',') && c.Split(',').All(n => double.TryParse(n, out _))).ToArray();
                    TouchFrame(element, points.Select(p => p.Split(',').Select(double.Parse).ToArray()).Select(p => new Point(p[0], p[1])).ToArray());
                    i += points.Length;
                    break;
                case "lift":
                    TouchFrame(_touched, []);
                    break;
                case "rotate":
                    Frame.Rotate(Enum.Parse<PageOrientation>(commands[++i]));
                    break;
                case "pick":
                    var picker = (ListPicker)Page.FindName(commands[++i]);
                    var index = int.Parse(commands[++i]);
                    picker.SelectedIndex = index < picker.Items.Count ? index : throw new ArgumentOutOfRangeException(commands[i]);
                    break;
                case "show":
                    var name = commands[++i];
                    var bitmap = (BitmapSource)((Image)Page.FindName(name)).Source;
                    using (var file = File.Create(commands[++i]))
                        bitmap.Encode(file, new PngEncoder(), bitmap.PixelWidth, bitmap.PixelHeight);
                    Console.WriteLine($"{name} shows {bitmap.PixelWidth}x{bitmap.PixelHeight}: {commands[i]}");
                    break;
                case "back":
                    if (!Frame.GoBack())
                        Close();
                    break;
                case "leave":
                    Page.OnNavigatedFrom(new NavigationEventArgs());
                    PhoneApplicationService.Current.RaiseDeactivated();
                    IsolatedStorageSettings.ApplicationSettings.Save();
                    break;
                case "return":
                    PhoneApplicationService.Current.RaiseActivated(true);
                    Page.OnNavigatedTo(new NavigationEventArgs());
                    break;
                case "tombstone":
                    // Returns to an app that the phone ended while it was away: a new App is
                    // activated, not launched, and opens the page that was shown.
                    var source = Page.NavigationService.Source;
                    IsolatedStorageSettings.Reload();
                    App = new App();
                    PhoneApplicationService.Current.RaiseActivated(false);
                    Frame.Navigate(source);
                    break;
                default:
                    throw new ArgumentException("unknown command: " + commands[i]);
            }
            return i;
        }

        /// <summary>
        /// Backs out of the app, page by page, and closes it.
        /// </summary>
        public void BackOut()
        {
            while (!_closed && Frame.GoBack())
            {
            }
            Close();
        }

        /// <summary>
        /// Taps the button or link of that name or content, or the app bar button or menu item of that text.
        /// </summary>
        private void Tap(string name)
        {
            var button = Page.Descendants().OfType<ButtonBase>().FirstOrDefault(b => b.Name == name || b.Content as string == name);
            if (button != null)
            {
                button.Tap();
                return;
            }
            var bar = Page.ApplicationBar;
            var item = bar?.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(b => b.Text == name);
            (item ?? throw new ArgumentException("nothing to tap: " + name)).Tap();
        }

        /// <summary>
        /// Reports one frame: the given fingers down or moving, the others lifted.
        /// </summary>
        private void TouchFrame(UIElement element, Point[] points)
        {
            var frame = new TouchPointCollection();
            for (var k = 0; k < Math.Max(points.Length, _fingers.Length); k++)
            {
                var action = k >= points.Length ? TouchAction.Up : k >= _fingers.Length ? TouchAction.Down : TouchAction.Move;
                frame.Add(new TouchPoint(action, k < points.Length ? points[k] : _fingers[k], new TouchDevice(k, element)));
            }
            _fingers = points;
            _touched = element;
            if (frame.Count > 0)
                Touch.Report(frame);
        }

        private void Close()
        {
            if (_closed)
                return;
            _closed = true;
            PhoneApplicationService.Current.RaiseClosing();
            IsolatedStorageSettings.ApplicationSettings.Save();
            SynchronizationContext.SetSynchronizationContext(_previousContext);
        }
    }

    /// <summary>
    /// The phone's UI thread queue: what background workers post runs here, on the main thread.
    /// </summary>
    internal sealed class UiQueue : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _work = new();
        private int _pending;

        public override void Post(SendOrPostCallback d, object state) => _work.Add((d, state));

        public override void OperationStarted() => Interlocked.Increment(ref _pending);

        public override void OperationCompleted() => Interlocked.Decrement(ref _pending);

        /// <summary>
        /// Runs what is posted until no operation, such as a background render, is pending.
        /// </summary>
        public void RunUntilIdle()
        {
            while (Volatile.Read(ref _pending) > 0 || _work.Count > 0)
            {
                if (_work.TryTake(out var item, 10))
                    item.Callback(item.State);
            }
        }
    }
}
