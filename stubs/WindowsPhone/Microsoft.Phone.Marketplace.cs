// Stand-in for the phone's licence: the app is always a trial. Only a test's own call can make it
// full; nothing in the phone program or the app can.
namespace Microsoft.Phone.Marketplace
{
    /// <summary>
    /// The app's licence.
    /// </summary>
    public class LicenseInformation
    {
        /// <summary>
        /// Whether the licence is a trial; set by tests alone.
        /// </summary>
        internal static bool Trial = true;

        public bool IsTrial() => Trial;
    }
}
