// Stand-in for the Silverlight touch input: the phone program reports each frame of finger
// positions, relative to the element touched.
using System.Collections.Generic;

namespace System.Windows.Input
{
    /// <summary>
    /// The application-wide touch frames.
    /// </summary>
    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;

        internal static void Report(TouchPointCollection points) => FrameReported?.Invoke(null, new TouchFrameEventArgs(points));
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    /// <summary>
    /// One frame of touch points; their positions are relative to the element touched.
    /// </summary>
    public class TouchFrameEventArgs : EventArgs
    {
        private readonly TouchPointCollection _points;

        internal TouchFrameEventArgs(TouchPointCollection points)
        {
            _points = points;
        }

        /// <summary>
        /// The first finger's point.
        /// </summary>
        public TouchPoint GetPrimaryTouchPoint(UIElement relativeTo) => _points[0];

        public TouchPointCollection GetTouchPoints(UIElement relativeTo) => _points;
    }

    public class TouchPointCollection : List<TouchPoint>
    {
    }

    /// <summary>
    /// A finger's point in a frame: down, moving or lifted.
    /// </summary>
    public class TouchPoint
    {
        internal TouchPoint(TouchAction action, Point position, TouchDevice touchDevice)
        {
            Action = action;
            Position = position;
            TouchDevice = touchDevice;
        }

        public TouchAction Action { get; }
        public Point Position { get; }
        public TouchDevice TouchDevice { get; }
    }

    /// <summary>
    /// A finger, and the element it is over.
    /// </summary>
    public class TouchDevice
    {
        internal TouchDevice(int id, UIElement directlyOver)
        {
            Id = id;
            DirectlyOver = directlyOver;
        }

        public int Id { get; }
        public UIElement DirectlyOver { get; }
    }

    public enum TouchAction
    {
        Down, Move, Up
    }
}
