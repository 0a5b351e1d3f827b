// Stand-in for the Silverlight controls that the app's pages hold.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    /// <summary>
    /// An element that shows one content, text or another element.
    /// </summary>
    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren => Content is FrameworkElement e ? [e] : [];
    }

    /// <summary>
    /// A control that the user taps.
    /// </summary>
    public class ButtonBase : ContentControl
    {
        public bool IsEnabled { get; set; } = true;

        public event RoutedEventHandler Click;

        /// <summary>
        /// A tap: raises Click unless the control is off.
        /// </summary>
        internal void Tap()
        {
            if (IsEnabled)
                Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    /// <summary>
    /// Shows its Source fitted uniformly into its parent, as Stretch="Uniform" does.
    /// </summary>
    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }

        internal override (double Width, double Height) Size()
        {
            var slot = base.Size();
            if (Source is not BitmapSource { PixelWidth: > 0, PixelHeight: > 0 } bitmap)
                return (0, 0);
            var scale = Math.Min(slot.Width / bitmap.PixelWidth, slot.Height / bitmap.PixelHeight);
            return (bitmap.PixelWidth * scale, bitmap.PixelHeight * scale);
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class ProgressBar : FrameworkElement
    {
        public double Value { get; set; }
    }

    /// <summary>
    /// Lays each of its children over the whole of its own space.
    /// </summary>
    public class Grid : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();

        internal override IEnumerable<FrameworkElement> LogicalChildren => Children.OfType<FrameworkElement>();
    }
}
