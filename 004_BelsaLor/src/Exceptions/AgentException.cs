/*
 * Groups the agent exceptions as nested types: one for failing to reach a host, one for an invalid
 * request and one for an invalid response. Each takes an optional message and is marked
 * Serializable.
 */
namespace BelsaLor.Exceptions
{
    using System;

    public static class AgentException
    {
        [Serializable]
        public class CannotConnectHostException : Exception
        {
            public CannotConnectHostException()
            {
            }

            public CannotConnectHostException(string msg): base(msg)
            {
            }
        }

        [Serializable]
        public class InvalidRequestException : Exception
        {
            public InvalidRequestException()
            {
            }

            public InvalidRequestException(string msg): base(msg)
            {
            }
        }

        [Serializable]
        public class InvalidResponseException : Exception
        {
            public InvalidResponseException()
            {
            }

            public InvalidResponseException(string msg): base(msg)
            {
            }
        }
    }
}
