/*
 * Sends screen views and events to Google Analytics through one lazily created GaTracker. The
 * private constructor sets the tracker to use SSL with a language-region tag. It also prepares one
 * screenview payload carrying the application name, the current device key as application id and
 * the installed version. TrackScreenAsync writes a screen name onto that shared payload before
 * sending it, while TrackEventAsync builds a new event payload on each call. Both public methods
 * return void, so callers cannot await them, and any failure is logged rather than passed to the
 * caller.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

using log4net;

using S22.Imap;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using Google.Apis.Drive.v2;

using DropNet;
using DropNet.Exceptions;
using DropNet.Models;

using Evernote;
using Evernote.EDAM.Error;

using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.TrackerParameters;

using BelsaLor.Localization;
using BelsaLor.Utils;
using BelsaLor.Enums;
using BelsaLor.Api.Was;
using BelsaLor.Api.Was.Model;
using BelsaLor.Tasks.Auth;
using BelsaLor.Env;

using BelsaLor.Controls.Message;
using BelsaLor.Controls;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace BelsaLor.Analytics
{
    public class GoogleAnalytics
	{
        #region singleton

        /// <summary>
        /// Volatile so that a thread taking the unlocked first null check sees a fully constructed
        /// instance once it is assigned.
        /// </summary>
        private static volatile GoogleAnalytics _instance;
        private static readonly object LockObject = new object();

        public static GoogleAnalytics Instance
        {
            get
            {
                #region double check locking
                if (_instance == null)
                {
                    lock (LockObject)
                    {
                        // Checked again under the lock because another thread may have created the
                        // instance while this one waited; without this second check two trackers
                        // could be built.
                        if (_instance == null)
                        {
                            _instance = new GoogleAnalytics();
                        }
                    }
                }
                #endregion

                return _instance;
            }
        }

        #endregion

        #region properties

        public GaTracker Tracker { get; private set; }

        private ScreenviewTracking ScreenTrackData { get; set; }

        #endregion

        /// <summary>
        /// 구글 Analytics 구현
        /// </summary>
        private GoogleAnalytics()
		{
            this.Tracker = new GaTracker("UA-XXXXXXXX-X", "www.tracker-host.example", new GaTrackerEnvironment())
            {
                UseSsl = true,
                Language = string.Format("{0}-{1}", LocaleUtil.GetIsoTwoLetterLanguageName(), LocaleUtil.GetIsoTwoLetterRegionName()),
            };

            this.ScreenTrackData = new ScreenviewTracking
            {
                ApplicationName = "BelsaLor",
                ApplicationId = SharedData.Instance.CurrentDeviceKey,
                ApplicationVersion = Work.CommonWork.GetInstalledAppVersion(),
                ApplicationInstallerId = null,

                UserLanguage = this.Tracker.Language
            };
        }

        static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 화면 페이지 구글 서버에 로그 보내기
        /// </summary>
        /// <param name="screenName">보내길 원하는 페이지 명(영어로)</param>
        public async void TrackScreenAsync(string screenName)
        {
            try
            {
                await TrackScreenviewAsync(this.Tracker, screenName);
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }
        }

        private async Task<TrackingResult> TrackScreenviewAsync(GaTracker tracker, string screenName)
        {
            // The payload object is reused across calls, so the screen name set here stays on it
            // until the next call replaces it.
            this.ScreenTrackData.ScreenName = screenName;

            return await tracker.TrackAsync(this.ScreenTrackData);
        }

        public async void TrackEventAsync(string category, string action, string label = null, long value = 0)
        {
            try
            {
                EventTracking eventData = new EventTracking
                {
                    Category = category,
                    Action = action,
                    UserLanguage = this.Tracker.Language
                };

                // The label is attached only when non-empty, and the value only when positive, so
                // the default value of 0 or any negative value leaves the field unset.
                if (!string.IsNullOrEmpty(label)) eventData.Label = label;

                if (value > 0) eventData.Value = value;

                await this.Tracker.TrackAsync(eventData);
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }
        }

    }
}
