// Stand-in for GoogleAnalyticsTracker, which no registry serves: only what the client's GaTracker
// uses. Analytics is an outside service: every hit is accepted and nothing is recorded or sent.
using System.Threading.Tasks;
using GoogleAnalyticsTracker.Core.TrackerParameters;

namespace GoogleAnalyticsTracker.Core.TrackerParameters
{
    public abstract class GeneralParameters
    {
        public string UserLanguage { get; set; }
    }

    public class ScreenviewTracking : GeneralParameters
    {
        public string ApplicationName { get; set; }
        public string ApplicationId { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationInstallerId { get; set; }
        public string ScreenName { get; set; }
    }

    public class EventTracking : GeneralParameters
    {
        public string Category { get; set; }
        public string Action { get; set; }
        public string Label { get; set; }
        public long Value { get; set; }
    }
}

namespace GoogleAnalyticsTracker.Core
{
    public interface ITrackerEnvironment
    {
        string Hostname { get; set; }
        string OsPlatform { get; set; }
    }

    public class TrackingResult
    {
        public bool Success { get; set; }
    }

    public abstract class TrackerBase
    {
        protected TrackerBase(string trackingAccount, string trackingDomain, ITrackerEnvironment environment)
        {
            TrackingAccount = trackingAccount;
            TrackingDomain = trackingDomain;
            Environment = environment;
        }

        public string TrackingAccount { get; }
        public string TrackingDomain { get; }
        public ITrackerEnvironment Environment { get; }
        /// <summary>
        /// UseSsl and Language are stored but never read, since no hit is sent.
        /// </summary>
        public bool UseSsl { get; set; }
        public string Language { get; set; }

        public Task<TrackingResult> TrackAsync(GeneralParameters parameters)
        {
            return Task.FromResult(new TrackingResult { Success = true });
        }
    }
}
