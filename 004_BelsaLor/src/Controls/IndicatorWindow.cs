using System.Linq;
using System.Windows;
using BelsaLor.Controls.Loading;
using WpfBaseLibrary.Controls.Adorner;
using WpfBaseLibrary.Util;
using WpfBaseLibrary.Windows;

namespace BelsaLor.Controls
{
    /// <summary>
    /// A Window that has indicators - useful for UX
    /// </summary>
    public class IndicatorWindow : AdornWindow
    {
        /// <summary>
        /// Gets the AdornedControl from the mainwindow
        /// </summary>
        /// <returns></returns>
        protected override AdornedControl GetAdornedControl()
        {
            //look for a adorned control in this window
            var adornedControls = this.FindVisualChildren<AdornedControl>();
            //if there is one, get it
            if (adornedControls.Any())
            {
                // When the window has several adorned controls, the first one found in the visual
                // tree is used.
                return adornedControls.FirstOrDefault();
            }
            //return null if there is none
            return null;
        }

        /// <summary>
        /// Show a cool loading indication
        /// </summary>
        public virtual IIndicator ShowLoadingIndicator(string msg = null)
        {
            //create new indicator
            var indicator = new LoadingIndicator();
            //set the message
            indicator.SetMessage(msg);
            //add the indicator to the adoner
            SetAdornerContent(indicator);
            //show the adorner
            SetAdornerVisible(true);

            // The caller gets the indicator back so it can update or cancel it; hiding goes
            // through HideIndicator, not the returned object.
            return indicator;
        }

        /// <summary>
        /// Shows a cool downloading indication
        /// </summary>
        public virtual IIndicator ShowDownloadIndicator()
        {
            //create new indicator
            var indicator = new DownloadingIndicator();
            //add the indicator to the adoner
            SetAdornerContent(indicator);
            //show the adorner
            SetAdornerVisible(true);

            return indicator;

        }

        /// <summary>
        /// Hides the loading indication
        /// </summary>
        public virtual void HideIndicator()
        {
            //hide the adorner
            SetAdornerVisible(false);
            //remove all indicators
            SetAdornerContent(null);
        }

        /// <summary>
        /// Shows the loading indication on a given window
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="msg"></param>
        public static void ShowLoadingIndicator(DependencyObject dependencyObject, string msg = null)
        {
            //get the window
            var win = Window.GetWindow(dependencyObject) as IndicatorWindow;
            //show the indicator
            if (win == null) return;
            win.ShowLoadingIndicator(msg);

        }

        /// <summary>
        /// Hides the loading indication on a given window
        /// </summary>
        /// <param name="dependencyObject"></param>
        public static void HideLoadingIndicator(DependencyObject dependencyObject)
        {
            //get the window
            var win = Window.GetWindow(dependencyObject) as IndicatorWindow;
            //hide the indicator
            if (win == null) return;
            win.HideIndicator();
        }
    }
}
