// Stand-in for the phone's application service (the lifetime events) and the application bar.
using System;
using System.Collections;

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// Raises the application's lifetime events, as the phone starts, leaves, returns to and
    /// closes the app.
    /// </summary>
    public class PhoneApplicationService
    {
        /// <summary>
        /// Makes this the current service.
        /// </summary>
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseActivated(bool preserved) => Activated?.Invoke(this, new ActivatedEventArgs { IsApplicationInstancePreserved = preserved });
        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
        /// <summary>
        /// False when the phone ended the app while it was away, and this is a new instance.
        /// </summary>
        public bool IsApplicationInstancePreserved { get; internal init; }
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public enum IdleDetectionMode
    {
        Enabled, Disabled
    }

    /// <summary>
    /// A page's application bar: icon buttons, and the items of its menu.
    /// </summary>
    public class ApplicationBar
    {
        public IList Buttons { get; } = new ArrayList();
        public IList MenuItems { get; } = new ArrayList();
    }

    /// <summary>
    /// An item of the application bar's menu.
    /// </summary>
    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;

        public event EventHandler Click;

        /// <summary>
        /// A tap: raises Click unless the item is off.
        /// </summary>
        internal void Tap()
        {
            if (IsEnabled)
                Click?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A button of the application bar.
    /// </summary>
    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
    }
}
