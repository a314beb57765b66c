/*
 * Download exception that can be raised with or without a message, and is marked serializable.
 */
using System;

namespace BelsaLor.Exceptions.Download
{
    [Serializable]
    public class ExpirePremiumException : DownloadException
    {
        public ExpirePremiumException()
        {

        }

        public ExpirePremiumException(string msg) : base(msg)
        {

        }
    }
}
