using System;
using System.Net.Sockets;

namespace KMSCC.Network
{
    public class TimeOutSocket
    {
        /// <summary>
        /// A connected TcpClient; throws when the peer refuses or does not answer within the time.
        /// </summary>
        public static TcpClient Connect(string strHost, int nPort, int nTimeOutMilliSec)
        {
            var tcp = new TcpClient();
            try
            {
                IAsyncResult result = tcp.BeginConnect(strHost, nPort, null, null);
                if (!result.AsyncWaitHandle.WaitOne(nTimeOutMilliSec))
                    throw new TimeoutException("connect to " + strHost + ":" + nPort + " timed out");
                tcp.EndConnect(result);
                return tcp;
            }
            catch
            {
                tcp.Close();
                throw;
            }
        }
    }
}
