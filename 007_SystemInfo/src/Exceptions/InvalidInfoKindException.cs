/*
 * Thrown by ToEnum when an argument matches no InfoKind; Main returns -2.
 */
using System;

namespace SystemInfo.Exceptions
{
    public class InvalidInfoKindException : Exception
    {
        public InvalidInfoKindException() { }
    }
}
