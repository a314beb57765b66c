/*
 * Carries the outcome of an authentication step for one device kind: the kind alone, the kind with
 * an auth token, or the kind with the exception that ended it. Only Exception can be set after
 * construction.
 */
using System;
using BelsaLor.Enums;

namespace BelsaLor.Tasks.Auth
{
    public class AuthEventArgs : EventArgs
    {
        public DeviceKind DeviceKind { get; private set; }
        public string AuthToken { get; private set; }
        public Exception Exception { get; set; }

        public AuthEventArgs(DeviceKind kind)
        {
            DeviceKind = kind;
        }

        public AuthEventArgs(DeviceKind kind, string authToken)
        {
            DeviceKind = kind;
            AuthToken = authToken;
        }

        public AuthEventArgs(DeviceKind kind, Exception exp)
        {
            DeviceKind = kind;
            Exception = exp;
        }
    }
}
