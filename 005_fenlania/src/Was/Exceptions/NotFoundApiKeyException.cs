using System;

namespace fenlania.Was.Exceptions
{
    /// <summary>
    /// No session API key: the session file is missing or can't be read.
    /// </summary>
    public class NotFoundApiKeyException : Exception
    {
    }
}
