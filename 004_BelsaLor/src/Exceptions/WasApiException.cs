/*
 * An exception that carries a numeric error code together with its message.
 */
using System;
using System.Runtime.Serialization;

namespace BelsaLor.Exceptions
{
    [System.Serializable]
    public class WasApiException : Exception
    {
        /// <summary>
        /// The message goes both to the base Exception message and to ErrorMessage.
        /// </summary>
        public WasApiException(int errorCode, string errorMessage) : base(errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
