/*
 * Runs OnDoCheck every Interval milliseconds on a WinForms timer once StartSchedule is called, and
 * optionally once right away. That timer ticks on the UI thread, and only while a message loop
 * such as Application.Run is running.
 */
using System;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
namespace fenlania.Checker
{
    public abstract class ScheduleChecker
    {
        private Timer _timer;
        private readonly bool _checkWithStart;
        protected int Interval { get; private set; }

        protected ScheduleChecker(int interval, bool checkWithStart)
        {
            Interval = interval;
            _checkWithStart = checkWithStart;

            InitTimer();
        }

        private void InitTimer()
        {
            _timer = new Timer
            {
                Interval = Interval
            };
            _timer.Tick += TimerOnTick;
        }

        /// <summary>
        /// The immediate check runs after the timer starts and only when checkWithStart was given.
        /// </summary>
        public void StartSchedule()
        {
            if (_timer == null)
            {
                InitTimer();
            }

            _timer.Start();
            if (_checkWithStart)
            {
                OnDoCheck();
            }
        }

        /// <summary>
        /// Keeps the timer so a later StartSchedule can reuse it.
        /// </summary>
        public void StopSchedule()
        {
            if (_timer == null)
            {
                return;
            }

            _timer.Stop();
        }

        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            OnDoCheck();
        }

        protected abstract void OnDoCheck();
    }
}
