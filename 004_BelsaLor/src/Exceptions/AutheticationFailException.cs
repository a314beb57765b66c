namespace BelsaLor.Exceptions
{
    using System;

    /// <summary>
    /// Authentication failure. It holds nothing beyond an optional message.
    /// </summary>
    [Serializable]
    public class AutheticationFailException : Exception
    {
        public AutheticationFailException()
        {
        }

        public AutheticationFailException(string msg) : base(msg)
        {
        }
    }
}
