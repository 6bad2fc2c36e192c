// Stand-in for GoogleAnalyticsTracker (an analytics service, not served by the registry): it sends
// nothing and records each hit it would send, after the tracker amended its parameters.
using System.Collections.Generic;
using System.Threading.Tasks;
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.Interface;
using GoogleAnalyticsTracker.Core.TrackerParameters;
using GoogleAnalyticsTracker.Core.TrackerParameters.Interface;

namespace GoogleAnalyticsTracker.Core
{
    public enum SessionControl
    {
        Start,
        End
    }

    public class AnalyticsSession
    {
        public string SessionId { get; set; }
    }
}

namespace GoogleAnalyticsTracker.Core.Interface
{
    public interface ITrackerEnvironment
    {
    }
}

namespace GoogleAnalyticsTracker.Core.TrackerParameters.Interface
{
    public interface IGeneralParameters
    {
        string CustomDimension1 { get; set; }

        string ApplicationVersion { get; set; }

        string ApplicationName { get; set; }

        string UserLanguage { get; set; }
    }
}

namespace GoogleAnalyticsTracker.Core.TrackerParameters
{
    public class GeneralParameters : IGeneralParameters
    {
        public string CustomDimension1 { get; set; }

        public string ApplicationVersion { get; set; }

        public string ApplicationName { get; set; }

        public string UserLanguage { get; set; }
    }

    public class EventTracking : GeneralParameters
    {
        public SessionControl? SessionControl { get; set; }

        public string Category { get; set; }

        public string Action { get; set; }

        public string Label { get; set; }
    }

    public class PageViewTracking : GeneralParameters
    {
        public string DocumentTitle { get; set; }

        public string DocumentPath { get; set; }
    }
}

namespace GoogleAnalyticsTracker.Simple
{
    public class SimpleTrackerEnvironment : ITrackerEnvironment
    {
        public SimpleTrackerEnvironment(string osPlatform, string osVersion, string osVersionString)
        {
        }
    }

    public class SimpleTracker
    {
        private readonly List<GeneralParameters> _hits = new List<GeneralParameters>();

        /// <summary>
        /// Both arguments are ignored, and the tracker keeps no tracking account.
        /// </summary>
        public SimpleTracker(string trackingAccount, ITrackerEnvironment trackerEnvironment)
        {
        }

        public AnalyticsSession AnalyticsSession { get; set; } = new AnalyticsSession();

        /// <summary>The hits this tracker would have sent, in order.</summary>
        public IReadOnlyList<GeneralParameters> Hits
        {
            get { lock (_hits) return _hits.ToArray(); }
        }

        protected virtual void AmendParameters(IGeneralParameters parameters)
        {
        }

        /// <summary>
        /// The custom dimensions and metrics are dropped, so the recorded hit keeps only the title
        /// and the path.
        /// </summary>
        public Task TrackPageViewAsync(string pageTitle, string pageUrl, IDictionary<int, string> customDimensions, IDictionary<int, long?> customMetrics)
            => TrackAsync(new PageViewTracking { DocumentTitle = pageTitle, DocumentPath = pageUrl });

        /// <summary>
        /// The custom dimensions, metrics and value are dropped, so the recorded hit keeps only the
        /// category, action and label.
        /// </summary>
        public Task TrackEventAsync(string category, string action, string label, IDictionary<int, string> customDimensions, IDictionary<int, long?> customMetrics, long value)
            => TrackAsync(new EventTracking { Category = category, Action = action, Label = label });

        public Task TrackAsync(GeneralParameters hit)
        {
            AmendParameters(hit);
            lock (_hits)
            {
                _hits.Add(hit);
            }
            return Task.CompletedTask;
        }
    }
}
