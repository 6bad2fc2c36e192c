/*
 * Sends usage data to Google Analytics through the GoogleAnalyticsTracker library. The constructor
 * builds a RemoteFaceAnalyticsTracker that adds app version, OS version, app name and UI culture
 * to each parameter set. It binds that tracker to a session keyed by a client id, which is
 * generated once and kept in app settings. Page views, events and session start and end all go
 * through that one tracker, and camera messages from the event aggregator become "Camera" events.
 * EndSession blocks its caller, unlike the other methods.
 */
using ElraVio.Vcp.Events;
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.Interface;
using GoogleAnalyticsTracker.Core.TrackerParameters;
using GoogleAnalyticsTracker.Simple;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Session whose id is set from the caller's value; AnalyticsService passes the persisted
    /// client id, so the id stays the same across runs.
    /// </summary>
    public class SimpleAnalyticsSession : AnalyticsSession
    {
        public SimpleAnalyticsSession(string sessionId)
        {
            SessionId = sessionId;
        }
    }

    public class RemoteFaceAnalyticsTracker : SimpleTracker
    {
        private readonly string AppVersion;
        private readonly string OsVersion;

        /// <summary>
        /// Fills the app-specific fields on the parameters it is given, then lets the base class
        /// add its own. Custom dimension 1 carries the OS version string, and the language is the
        /// current culture name, such as "en-US".
        /// </summary>
        protected override void AmendParameters(GoogleAnalyticsTracker.Core.TrackerParameters.Interface.IGeneralParameters parameters)
        {
            
			parameters.CustomDimension1 = OsVersion;
            parameters.ApplicationVersion = AppVersion;
            parameters.ApplicationName = Properties.Resources.AppName;
            parameters.UserLanguage = System.Globalization.CultureInfo.CurrentCulture.ToString();
            base.AmendParameters(parameters);
        }

        public RemoteFaceAnalyticsTracker(string trackingAccount, GoogleAnalyticsTracker.Core.Interface.ITrackerEnvironment trackerEnvironment, string appVersion = "",  string osVersion = "")
            : base(trackingAccount, trackerEnvironment)
        {
            AppVersion = appVersion;
            OsVersion = osVersion;
        }
    }
    public class AnalyticsService : IAnalyticsService
    {
        private SimpleTracker tracker;
        private SimpleTrackerEnvironment environment;
        private const string RemoteFaceWinId = "UA-XXXXXXXX-X";
        private readonly IAppConfigService _appConfigService;
        private readonly IEventAggregator _ea;

        private readonly string AppVersion;
        private readonly string OsVersion;

        
        public async Task TrackPageAsync(string name, string path)
        {
            // The empty dictionary means no custom dimensions are added per call.
            await tracker.TrackPageViewAsync(name, path, new Dictionary<int, string>(), null);
        }

        public async Task TrackEventAsync(string category, string action, string label)
        {
            await tracker.TrackEventAsync(category, action, label, new Dictionary<int, string>(), null, 1);
        }

        public async Task TrackNamedAsync(INamed named)
        {
            // Both title and path come from DisplayName, and the path adds two spaces and "View":
            // "Settings" is sent with the path "Settings  View".
            await TrackPageAsync(named.DisplayName, named.DisplayName + "  View");
        }

        public void EndSession()
        {
            var eventTracking = new GoogleAnalyticsTracker.Core.TrackerParameters.EventTracking();
            eventTracking.SessionControl = SessionControl.End;
            // Running the send inside Task.Run keeps its continuation off the calling thread, so
            // calling Wait from the UI thread does not deadlock. The wait is capped at 5000 ms,
            // and the method returns even if the send is still running.
            Task.Run(async () => {
                await tracker.TrackAsync(eventTracking);
            }).Wait(5000); //Let's finish sending data
        }
        public async Task StartSession()
        {
            var eventTracking = new GoogleAnalyticsTracker.Core.TrackerParameters.EventTracking();
            eventTracking.SessionControl = SessionControl.Start;
            await tracker.TrackAsync(eventTracking);
        }

        public AnalyticsService(IAppConfigService appConfigService, IEventAggregator eventAggregator)
        {
            _ea = eventAggregator;
            _ea.GetEvent<Events.CameraEvent>().Subscribe(CameraAnalyticsEventHandler);
            _appConfigService = appConfigService;
            AppVersion = _appConfigService.AppVersion;
            OsVersion = _appConfigService.OsVersion;
            environment = new SimpleTrackerEnvironment(Environment.OSVersion.Platform.ToString(), Environment.OSVersion.Version.ToString(), Environment.OSVersion.VersionString);
            tracker = new RemoteFaceAnalyticsTracker(RemoteFaceWinId, environment, AppVersion, OsVersion);
            
            // A client id is generated only when settings hold none; the setter saves it, so later
            // runs reuse the same id for the session.
            if (string.IsNullOrEmpty(_appConfigService.ClientId))
            {
                _appConfigService.ClientId = Guid.NewGuid().ToString();
            }
            tracker.AnalyticsSession = new SimpleAnalyticsSession(_appConfigService.ClientId);
        }

        /// <summary>
        /// Payloads are ';'-separated, with the event code first.
        /// </summary>
        private void CameraAnalyticsEventHandler(string payload)
        {
            var parts = payload.Split(new Char[] { ';' });
            if(parts.Length < 1)
            {
                return;
            }
            var eventCode = parts[0];
            // Codes other than the two below are ignored.
            switch(eventCode)
            {
                case "camera_stoped":
                    // "camera_stoped;timeout" gives the label "timeout"; any other part count,
                    // such as "camera_stoped" or "camera_stoped;a;b", gives an empty label.
                    if (parts.Length == 2)
                    {
                        // The returned tasks are not awaited, so the handler returns while the
                        // event is still being sent.
                        TrackEventAsync("Camera", "Stopped", parts[1]);
                    } else
                    {
                        TrackEventAsync("Camera", "Stopped", "");
                    }
                    break;
                case "camera_started":
                    {
                        TrackEventAsync("Camera", "Started", "");
                    }
                    break;
            }
        }
    }

}
