/*
 * Shows a balloon tip on a tray icon and attaches a click handler to it.
 */
using System;
using System.Windows.Forms;

namespace fenlania.Checker
{
    public class NotificationUtil
    {
        public static void FireNotification(NotifyIcon notifyIcon, ToolTipIcon icon, string title, string message, EventHandler clickEventHandler, int timeout = 0)
        {
            if (notifyIcon == null)
            {
                return;
            }

            try
            {
                // Removing the handler before adding it stops repeated calls from stacking
                // duplicate handlers. A null icon is ignored and display errors are swallowed.
                notifyIcon.BalloonTipClicked -= clickEventHandler;

                notifyIcon.BalloonTipClicked += clickEventHandler;

                notifyIcon.ShowBalloonTip(timeout, title, message, icon);
            }
            catch
            {
            }
        }
    }
}
