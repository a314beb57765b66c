/*
 * Exception for a failed authentication, with an optional message; marked Serializable.
 */
namespace BelsaLor.Exceptions
{
    using System;

    [Serializable]
    public class AuthenticationFailException : Exception
    {
        public AuthenticationFailException()
        {
        }

        public AuthenticationFailException(string msg) : base(msg)
        {
        }
    }
}
