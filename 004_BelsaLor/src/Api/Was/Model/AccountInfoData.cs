/*
 * Carries the account record read from JSON and keeps track of its expiry locally. Setting
 * ExpireRemainTime sets IsExpired at once. If time remains, it starts a DispatcherTimer that sets
 * IsExpired to true once that time has passed. A long countdown ticks at most once a day, and each
 * tick checks against a fixed UTC deadline.
 */
namespace BelsaLor.Api.Was.Model
{
    using System;
    using System.Windows.Threading;

    using Newtonsoft.Json;

    using BelsaLor.Api.Was.PropertyConverter;

    public class AccountInfoData
    {
        private TimeSpan _expireRemainTime;

        private DispatcherTimer _expireTimer;

        /// <summary>
        /// A timer can't wait longer than about 24 days, so a longer countdown ticks once a day
        /// until this time.
        /// </summary>
        private static readonly TimeSpan MaxTimerInterval = TimeSpan.FromDays(1);

        /// <summary>
        /// UTC deadline fixed when the timer starts; each tick measures the time left against it
        /// rather than adding up intervals.
        /// </summary>
        private DateTime _expireAt;

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("sub_email")]
        public string SubEmail { get; set; }

        [JsonProperty("created_time")]
        [JsonConverter(typeof(WasTimeConverter))]
        public DateTime CreatedTime { get; set; }

        [JsonProperty("updated_time")]
        [JsonConverter(typeof(WasTimeConverter))]
        public DateTime UpdatedTime { get; set; }

        [JsonProperty("expire_date")]
        [JsonConverter(typeof(WasTimeConverter))]
        public DateTime ExpireDate { get; set; }

        [JsonProperty("expire_remain_time")]
        [JsonConverter(typeof(WasTimeConverter))]
        public TimeSpan ExpireRemainTime
        {
            get => _expireRemainTime;
            set
            {
                _expireRemainTime = value;
                // Zero or negative remaining time marks the account expired, and DoStartTimer then
                // returns without starting a timer.
                this.IsExpired = _expireRemainTime.TotalSeconds <= 0;
                this.DoStartTimer(value);
            }
        }

        private void DoStartTimer(TimeSpan time)
        {
            // Stopping the previous timer first means a new value replaces the old countdown
            // instead of running beside it.
            if (_expireTimer != null)
            {
                _expireTimer.Stop();
                _expireTimer = null;
            }

            if (this.IsExpired)
            {
                return;
            }

            this._expireAt = DateTime.UtcNow + time;
            // For example, 3 days left gives a 1-day interval, and 2 hours left gives a 2-hour
            // interval that normally ends the countdown on its first tick.
            this._expireTimer = new DispatcherTimer { Interval = time < MaxTimerInterval ? time : MaxTimerInterval };
            this._expireTimer.Tick += this.ExpireTimerOnTick;
            this._expireTimer.Start();
        }

        private void ExpireTimerOnTick(object sender, EventArgs eventArgs)
        {
            var left = this._expireAt - DateTime.UtcNow;
            // While time is still left, the next interval becomes the remainder or one day,
            // whichever is smaller, and the timer keeps running.
            if (left > TimeSpan.Zero)
            {
                this._expireTimer.Interval = left < MaxTimerInterval ? left : MaxTimerInterval;
                return;
            }

            this.IsExpired = true;
            this._expireTimer.Stop();
        }

        public bool IsExpired { get; set; }

        [JsonProperty("lang")]
        public string Lang { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }
    }
}
