/*
 * Code-behind for the first tutorial page; when the control loads, it reports a screen view to
 * Google Analytics under this page's screen name.
 */
using System.Windows;
using System.Windows.Controls;
using BelsaLor.Analytics;

namespace BelsaLor.Controls.Tutorial
{
    public partial class TutorialView1 : UserControl
    {
        public TutorialView1()
        {
            InitializeComponent ();
        }
        private void TutorialView1_OnLoaded(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.TrackScreenAsync ("kl_scr_tutorial1");
        }
    }
}
