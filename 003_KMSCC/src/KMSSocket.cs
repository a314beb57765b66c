/*
 * Pairs a socket with an index and a relay-connection flag.
 */
using System.Net.Sockets;

namespace KMSCC
{
    public class KMSSocket
    {
        public int m_nIndex;
        public Socket m_socket = null;
        public bool m_bRelayServerConn = false;
    }
}
