// Stand-in for the phone's choosers and launchers: the photo choosers hand over the picture that
// the phone program was given, the launchers print what the phone would open.
using System;
using System.IO;

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// Lets the user choose a picture of the library.
    /// </summary>
    public class PhotoChooserTask
    {
        /// <summary>
        /// The file that the next chooser returns; without one the user cancels.
        /// </summary>
        internal static string Photo;

        public event EventHandler<PhotoResult> Completed;

        /// <summary>
        /// Opens the chooser, which completes with the photo or with Cancel.
        /// </summary>
        public void Show()
        {
            Console.WriteLine($"{GetType().Name}: {Photo ?? "cancelled"}");
            var result = Photo == null ? new PhotoResult(TaskResult.Cancel, null) : new PhotoResult(TaskResult.OK, new MemoryStream(File.ReadAllBytes(Photo)));
            Photo = null;
            Completed?.Invoke(this, result);
        }
    }

    /// <summary>
    /// Lets the user take a picture with the camera.
    /// </summary>
    public class CameraCaptureTask : PhotoChooserTask
    {
    }

    public class PhotoResult : EventArgs
    {
        internal PhotoResult(TaskResult taskResult, Stream chosenPhoto)
        {
            TaskResult = taskResult;
            ChosenPhoto = chosenPhoto;
        }

        public TaskResult TaskResult { get; }
        public Stream ChosenPhoto { get; }
    }

    public enum TaskResult
    {
        None, OK, Cancel
    }

    /// <summary>
    /// Opens a new e-mail.
    /// </summary>
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }

        public void Show() => Console.WriteLine($"e-mail: to {To}, subject \"{Subject}\"");
    }

    /// <summary>
    /// Opens the store's page for the app.
    /// </summary>
    public class MarketplaceDetailTask
    {
        public void Show() => Console.WriteLine("store: the app's page");
    }

    /// <summary>
    /// Opens the store's review page for the app.
    /// </summary>
    public class MarketplaceReviewTask
    {
        public void Show() => Console.WriteLine("store: the app's review page");
    }
}
