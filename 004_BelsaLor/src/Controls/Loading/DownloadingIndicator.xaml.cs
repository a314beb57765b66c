using System.Windows;
using System.Windows.Controls;

namespace BelsaLor.Controls.Loading
{
    /// <summary>
    /// UI Logic for DownloadingIndicator.xaml
    /// </summary>
    public partial class DownloadingIndicator : UserControl, IIndicator
    {
        /// <summary>
        /// Occurs upon cancel
        /// </summary>
        public event CancelDelegate Cancel;

        /// <summary>
        /// Returns the type of this indicator
        /// </summary>
        public Indicators IndicatorType { get; set; }

        /// <summary>
        /// ctor
        /// </summary>
        public DownloadingIndicator()
        {
            // InitializeComponent must run before anything touches the named children
            // (ProgressBar, Message, CancelButton), which are null until the XAML is loaded.
            InitializeComponent();

            IndicatorType = Indicators.Progress;
        }

        /// <summary>
        /// Sets a message for this indicator
        /// </summary>
        /// <param name="msg"></param>
        public void SetMessage(string msg)
        {
            // A null or empty message collapses the top line so it takes no space above the bar;
            // the text is still assigned, so an empty string clears any old message.
            TopMessage.Visibility = string.IsNullOrEmpty(msg) ? Visibility.Collapsed : Visibility.Visible;
            TopMessage.Text = msg;
        }

        /// <summary>
        /// Sets a progress for this indicator with the given value
        /// </summary>
        /// <param name="value"></param>
        public void SetProgress(int value)
        {
            // The bar starts indeterminate, and the first reported value switches it to a fixed
            // fill; it never switches back, so later calls only move the value.
            if (ProgressBar.IsIndeterminate)
            {
                ProgressBar.IsIndeterminate = false;
            }

            // The bar's range is 0 to 100, so a value of 42 fills it 42% and shows "42%" below it;
            // values outside the range are not clamped here.
            ProgressBar.Value = value;
            Message.Text = $"{value}%";
        }

        /// <summary>
        /// Makes a cancel request if possible
        /// </summary>
        public void DoCancel()
        {
            // With no handler attached, a cancel request does nothing, so the button may be
            // clicked safely before anyone subscribes.
            if (Cancel == null)
            {
                return;
            }
            Cancel(this, new System.EventArgs());
        }

        /// <summary>
        /// Cancel button click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DoCancel();
        }

        /// <summary>
        /// Enables / Disables the cancel button
        /// </summary>
        /// <param name="enable"></param>
        public void EnableButton(bool enable)
        {
            this.CancelButton.IsEnabled = enable;
        }
    }
}
