/*
 * Keeps one lazily created checker that reads the AC power state every minute, right at start, and
 * whenever Windows reports a power-mode change.
 */
using fenlania.Checker;
using Microsoft.Win32;
using System.Windows.Forms;

namespace fenlania.Power
{
    public class PowerCheckManager : ScheduleChecker
    {
        /// <summary>
        /// One minute in milliseconds.
        /// </summary>
        private const int PowercheckInterval = 1000*60;
        private static PowerCheckManager _instance;
        public static PowerCheckManager Instance
        {
            get { return _instance ?? (_instance = new PowerCheckManager()); }
        }
        private PowerCheckManager() : base(PowercheckInterval, true)
        {
            // The SystemEvents handler runs the check outside the timer as well.
            SystemEvents.PowerModeChanged += (sender, eventArgs) => OnDoCheck();
        }

        protected override void OnDoCheck()
        {
            IsPowerOnline();
        }

        /// <summary>
        /// Returns true only for Online. Offline, Unknown, and platforms that throw
        /// NotImplementedException all give false.
        /// </summary>
        public bool IsPowerOnline()
        {
            PowerLineStatus powerLineStatus;
            try { powerLineStatus = SystemInformation.PowerStatus.PowerLineStatus; }
            catch (System.NotImplementedException) { powerLineStatus = PowerLineStatus.Unknown; }
            switch (powerLineStatus)
            {
                case PowerLineStatus.Online:
                    return true;
                case PowerLineStatus.Offline:
                case PowerLineStatus.Unknown:
                    return false;
            }

            return false;
        }

    }
}
