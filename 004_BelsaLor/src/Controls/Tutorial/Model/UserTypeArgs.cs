namespace BelsaLor.Controls.Tutorial.Model
{
    using System;

    /// <summary>
    /// User Type State
    /// </summary>
    public class UserTypeArgs : EventArgs
    {
        /// <summary>
        /// User Type
        /// </summary>
        public TutorialView5.TutorialUserType UserType
        {
            // Set only through the constructor, so handlers cannot change the choice.
            get;
            private set;
        }

        /// <summary>
        /// Initialize User Type State
        /// </summary>
        /// <param name="userType">User Type</param>
        public UserTypeArgs(TutorialView5.TutorialUserType userType)
        {
            this.UserType = userType;
        }
    }
}
