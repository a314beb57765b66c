namespace BelsaLor.Analytics
{
    using GoogleAnalyticsTracker.Core;

    /// <summary>
    /// The tracker the app sends its screen views and events to.
    /// </summary>
    public class GaTracker : TrackerBase
    {
        public GaTracker(string trackingAccount, string trackingDomain, ITrackerEnvironment environment)
            : base(trackingAccount, trackingDomain, environment)
        {
        }
    }

    /// <summary>
    /// The platform the hits are sent from.
    /// </summary>
    public class GaTrackerEnvironment : ITrackerEnvironment
    {
        public string Hostname { get; set; } = System.Environment.MachineName;

        public string OsPlatform { get; set; } = System.Environment.OSVersion.Platform.ToString();
    }
}
