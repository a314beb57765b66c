/*
 * Keeps the sign-in views on a stack. The login view sits at the bottom, the find-password view is
 * pushed over it on request, and each view's back event pops one off. A successful sign-in hands
 * over to the application's main run and closes this window. A failed one leaves the login view up
 * with the error shown.
 */
namespace BelsaLor.Dlg.Login
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using BelsaLor.Controls.Login;
    using BelsaLor.Controls.Login.Model;
    using BelsaLor.Controls.Message;
    using BelsaLor.Work;

    /// <summary>
    /// Sign-in: the login view, with the find-password view stacked over it. Backing out of the
    /// last view closes the window.
    /// </summary>
    public partial class LoginDlg : Window
    {
        /// <summary>
        /// The top of the stack is the view on screen, and Back relies on that to bring back the
        /// one beneath it.
        /// </summary>
        private readonly Stack<UserControl> _views = new Stack<UserControl>();

        public LoginDlg()
        {
            InitializeComponent();
            var login = new LoginControl();
            login.Login += LoginOnLogin;
            login.FindPasswordClick += (sender, args) =>
            {
                var find = new FindPasswordControl();
                find.BackStack += (s, e) => Back();
                Push(find);
            };
            login.BackStack += (sender, args) => Back();
            Push(login);
        }

        private void Push(UserControl view)
        {
            _views.Push(view);
            ViewHost.Content = view;
        }

        private void Back()
        {
            // Popping the login view empties the stack, so backing out of it closes the whole
            // window.
            _views.Pop();
            if (_views.Count == 0)
                Close();
            else
                ViewHost.Content = _views.Peek();
        }

        private void LoginOnLogin(object sender, LoginArgs e)
        {
            try
            {
                CommonWork.Login(e.Email, e.Password);
            }
            catch (Exception ex)
            {
                MsgBox.ShowWasError(ex);
                // The main run starts only after a sign-in that threw nothing.
                return;
            }

            ((App)Application.Current).RunMainApplication();
            Close();
        }
    }
}
