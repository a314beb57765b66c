/*
 * Click handlers for the close, minimize and maximize buttons of a shared window template. Each
 * handler finds its window as the TemplatedParent of the clicked element.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BelsaLor.Styles
{
    public partial class WindowStyle : ResourceDictionary
    {
        public WindowStyle() { }

        /// <summary>
        /// 창닫기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickClose(object sender, RoutedEventArgs e)
        {
            // The cast throws unless the sender sits directly in a Window's control template.
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.Close();
        }

        /// <summary>
        /// 창최소화
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickMinimize(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 창최대화
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickMaximize(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            // Toggles the state: Normal becomes Maximized, and Maximized or Minimized both become
            // Normal.
            window.WindowState = (window.WindowState == WindowState.Normal) ? WindowState.Maximized : WindowState.Normal;
        }
    }
}
