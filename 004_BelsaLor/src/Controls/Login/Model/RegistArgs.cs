namespace BelsaLor.Controls.Login.Model
{
    /// <summary>
    /// The email and password a user signs up with.
    /// </summary>
    public class RegistArgs : LoginArgs
    {
        public RegistArgs(string email, string password) : base(email, password)
        {
        }
    }
}
