/*
 * Login-area control that records a screen view with the analytics singleton when it loads, and
 * passes its OK button click on to whoever subscribes to Ok.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelsaLor.Analytics;

namespace BelsaLor.Controls.Login
{
    /// <summary>
    /// IndexingControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IndexingControl : UserControl
    {
        public delegate void OkDelegate(object sender, System.EventArgs e);

        public event OkDelegate Ok;

        public IndexingControl()
        {
            InitializeComponent();
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Without this check, raising Ok with no handler attached would throw a
            // NullReferenceException.
            if (Ok == null) return;
            Ok(this, new EventArgs());
        }

        private void IndexingControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_indexing");
        }
    }
}
