/*
 * Exception for a failed connection in the Was layer, with an optional message; marked
 * Serializable.
 */
namespace BelsaLor.Exceptions
{
    using System;

    [Serializable]
    public class WasConnectionException : Exception
    {
        public WasConnectionException()
        {
        }

        public WasConnectionException(string msg) : base(msg)
        {
        }
    }
}
