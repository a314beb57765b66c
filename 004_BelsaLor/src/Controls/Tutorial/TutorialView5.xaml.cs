/*
 * Code-behind for the sign-up or sign-in tutorial page: it reports its screen view on load, and
 * each of its two click handlers raises SelectedUserType carrying the user type that was picked.
 */
using System.Windows;
using System.Windows.Controls;
using BelsaLor.Analytics;
using BelsaLor.Controls.Tutorial.Model;

namespace BelsaLor.Controls.Tutorial
{
    public partial class TutorialView5 : UserControl
    {
        /// <summary>
        /// The choice handed to subscribers inside UserTypeArgs.
        /// </summary>
        public enum TutorialUserType
        {
            NewUser,
            AlreadyUser,
        }

        public event SelectedUserTypeDelegate SelectedUserType;

        public delegate void SelectedUserTypeDelegate(object sender, UserTypeArgs e);

        public TutorialView5()
        {
            InitializeComponent ();
        }

        private void NewUser_OnClick(object sender, RoutedEventArgs e)
        {
            // With no subscriber, the click is ignored rather than invoking a null delegate.
            if (SelectedUserType == null)
                return;
            SelectedUserType (this, new UserTypeArgs(TutorialUserType.NewUser));
        }

        private void AlreadyUser_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectedUserType == null)
                return;
            SelectedUserType (this, new UserTypeArgs(TutorialUserType.AlreadyUser));
        }

        private void TutorialView5_OnLoaded(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.TrackScreenAsync ("kl_scr_signup_signin");
        }
    }
}
