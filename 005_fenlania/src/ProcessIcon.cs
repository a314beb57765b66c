/*
 * Owns the tray icon. Display shows it, creates the context menu, which starts the processes, and
 * starts the JavaChecker schedule. Dispose stops the processes, removes the icon and stops the
 * checker.
 */
using System;
using System.Windows.Forms;
using fenlania.Checker;
using fenlania.Properties;

namespace fenlania
{
    internal class ProcessIcon : IDisposable
    {
        NotifyIcon ni;
        public NotifyIcon NotifyIcon
        {
            get { return this.ni; }
        }

        public ProcessIcon()
        {
            ni = new NotifyIcon();
        }

        public void Display()
        {
            ni.MouseDoubleClick += new MouseEventHandler
                (ni_MouseDoubleClick);

            ni.Icon = Resources.start;
            ni.Text = "BelsaLor Engine";
            ni.Visible = true;

            // Must be set before Create runs, and ms_AutoRevive.ProcessIcon must already be
            // assigned, because Create calls Start, which calls ChangeIcon through
            // Program.ms_AutoRevive.
            Program.ms_AutoRevive.ContextMenu = new ContextMenus();
            ni.ContextMenuStrip = Program.ms_AutoRevive.ContextMenu.Create();

            JavaChecker.Instance.StartSchedule();
        }

        public void ChangeIcon(bool bStart)
        {
            if (bStart)
            {
                ni.Icon = Resources.start;
            }
            else
            {
                ni.Icon = Resources.stop;
            }
        }

        public void Dispose()
        {
            // Stopping first switches off Exited events and kills the processes, so nothing
            // revives after the icon is gone.
            Program.ms_AutoRevive.ContextMenu.Stop();
            ni.Dispose();
            JavaChecker.Instance.StopSchedule();
        }

        /// <summary>
        /// Only a left double-click launches the main application.
        /// </summary>
        void ni_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Program.ms_AutoRevive.RunBelsaLor();
            }
        }
    }
}
