/*
 * Hosts a five-step tutorial in a view pager with a navigator bound to it. The final step asks
 * whether the user is new or already registered. That choice opens the registration or login
 * dialog and closes the window that holds this control.
 */
namespace BelsaLor.Controls.Tutorial
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using Dlg.Login;

    using BelsaLor.Controls.Tutorial.Model;

    /// <summary>
    /// Tutorial.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Tutorial : UserControl
    {
        #region Constructors and Destructors

        public Tutorial()
        {
            this.InitializeComponent();

            // The order here is the paging order. Only the fifth view needs a handler, which
            // GetSelectUserTypeTutorial attaches.
            var viewList = new List<UserControl>
                           {
                               new TutorialView1(),
                               new TutorialView2(),
                               new TutorialView3(),
                               new TutorialView4(),
                               this.GetSelectUserTypeTutorial()
                           };

            this.ViewPager.ViewList = viewList;

            // The navigator is given the pager only after its ViewList is set.
            this.ViewPagerNavigator.SetViewPager(this.ViewPager);
        }

        #endregion Constructors and Destructors eof

        #region Methods

        private TutorialView5 GetSelectUserTypeTutorial()
        {
            var view = new TutorialView5();
            view.SelectedUserType += this.TutorialOnSelectedUserType;
            return view;
        }

        private void TutorialOnSelectedUserType(object sender, UserTypeArgs e)
        {
            // The dialog is shown modelessly, so the code goes straight on to close the host
            // window. A user type not matched here opens no dialog.
            switch (e.UserType)
            {
                case TutorialView5.TutorialUserType.NewUser:
                    var dlgRegist = new RegistUserDlg();
                    dlgRegist.Show();
                    break;

                case TutorialView5.TutorialUserType.AlreadyUser:
                    var dlgLogin = new LoginDlg();
                    dlgLogin.Show();
                    break;
            }

            // GetWindow returns null when the control is not inside a window, and then nothing is
            // closed.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.Close();
            }
        }

        #endregion Methods eof
    }
}
