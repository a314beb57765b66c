using System.Windows;
using WpfBaseLibrary.Controls.Adorner;

namespace WpfBaseLibrary.Windows
{
    /// <summary>
    /// A window that lays content, such as a busy indicator, over its AdornedControl.
    /// </summary>
    public class AdornWindow : Window
    {
        protected virtual AdornedControl GetAdornedControl()
        {
            return null;
        }

        public void SetAdornerContent(FrameworkElement content)
        {
            var adorned = GetAdornedControl();
            if (adorned != null)
                adorned.AdornerContent = content;
        }

        public void SetAdornerVisible(bool visible)
        {
            var adorned = GetAdornedControl();
            if (adorned != null)
                adorned.IsAdornerVisible = visible;
        }
    }
}
