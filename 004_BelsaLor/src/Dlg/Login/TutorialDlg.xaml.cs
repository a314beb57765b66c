namespace BelsaLor.Dlg.Login
{
    using System.Windows;

    /// <summary>
    /// The first-run tutorial; its last page opens sign-up or sign-in and closes this window.
    /// </summary>
    public partial class TutorialDlg : Window
    {
        public TutorialDlg()
        {
            InitializeComponent();
        }
    }
}
