/*
 * Shows the second tutorial page and, once it is loaded, reports a screen view to Google Analytics
 * without waiting for the call to finish.
 */
using System.Windows;
using System.Windows.Controls;
using BelsaLor.Analytics;
using BelsaLor.Constants;

namespace BelsaLor.Controls.Tutorial
{
    public partial class TutorialView2 : UserControl
    {
        public TutorialView2()
        {
            InitializeComponent();
        }

        private void TutorialView2_OnLoaded(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.TrackScreenAsync(GaResource.ScTutorial2);
        }
    }
}
