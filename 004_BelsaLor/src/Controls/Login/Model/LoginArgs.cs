namespace BelsaLor.Controls.Login.Model
{
    using System;

    /// <summary>
    /// The email and password a user signs in with.
    /// </summary>
    public class LoginArgs : EventArgs
    {
        public LoginArgs(string email, string password)
        {
            Email = email;
            Password = password;
        }

        public string Email { get; private set; }

        public string Password { get; private set; }
    }
}
