/*
 * Wraps BackgroundWorker so a loading indicator on the hosting IndicatorWindow is shown when work
 * starts and hidden when it completes, with the worker thread using the application's UI culture.
 * Callers start it through RunLoadingWorkerAsync; plain RunWorkerAsync skips showing the
 * indicator, but completion still hides it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace BelsaLor.Controls.Loading
{
    public class LoadingBackgroundWorker : BackgroundWorker
    {
        public IndicatorWindow IndicatorWindow { get; private set; }

        public LoadingBackgroundWorker(IndicatorWindow indicatorWindow)
        {
            this.IndicatorWindow = indicatorWindow;
        }

        public LoadingBackgroundWorker(UserControl indicatorWindow)
        {
            // If the control isn't hosted in an IndicatorWindow, IndicatorWindow stays null and
            // the worker runs without an indicator.
            if (Window.GetWindow(indicatorWindow) is IndicatorWindow)
            {
                this.IndicatorWindow = (IndicatorWindow)Window.GetWindow(indicatorWindow);
            }
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Localized resources read during DoWork then match the UI's language instead of the
            // thread's default.
            Thread.CurrentThread.CurrentUICulture = BelsaLorApplication.CurrentUiCulture;
            base.OnDoWork(e);
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (this.IndicatorWindow != null)
            {
                this.IndicatorWindow.HideIndicator();
            }
            base.OnRunWorkerCompleted(e);
        }

        public void RunLoadingWorkerAsync(object argument = null, string loadingMessage = null)
        {
            if (this.IndicatorWindow != null)
            {
                this.IndicatorWindow.ShowLoadingIndicator(loadingMessage);
            }
            RunWorkerAsync(argument);
        }
    }
}
