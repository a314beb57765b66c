/*
 * Client for a request/response protocol over TCP. Each call fills a KMSParamList with typed
 * items, sends it with an opcode through KMSComm, and reads the reply back from the same list. A
 * reply with the ERROR opcode carries an int code and usually a message, and it becomes a
 * KMSException. Instance methods reach a configured target: either an agent directly, or an agent
 * behind a relay, where the user name and host key are first sent with the BYPASS opcode on the
 * same socket. Each instance transaction connects on demand and disconnects in finally, so every
 * call uses a fresh socket. Static helpers query router and relay servers and probe reachability
 * on short-lived sockets of their own.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using KMSCC.Network;
using KMSCC.Properties;
namespace KMSCC
{
    public class KMSClient
    {
        /// <summary>
        /// none stays in force until a Setup call; agent dials the agent endpoint; agentviarelay
        /// dials the relay and names the target agent before each request.
        /// </summary>
        public enum ConnectType
        {
            none,
            agent,
            agentviarelay
        }

        /// <summary>
        /// Process-wide flag so the notify callback is registered and the listener started at most
        /// once.
        /// </summary>
        protected static bool ms_isSetNotifyCallback = false;

        /// <summary>
        /// List of the current or most recent transaction; replaced on every call and kept in the
        /// field so DownloadStop can reach a transfer in progress.
        /// </summary>
        private KMSParamList m_paramList;

        /// <summary>
        /// Channel over the connected socket; created by m_connect and not cleared by m_disconnect.
        /// </summary>
        private KMSComm m_oComm;

        private string m_strRelayIP = "";
        private string m_strAgentIP = "";

        private int m_nRelayPort;
        private int m_nAgentPort;

        private string m_strUserName = "";
        private string m_strHostKey = "";

        /// <summary>
        /// Set only after both the TCP connect and the KMSComm construction succeed; while true,
        /// m_connect returns at once and reuses the open socket.
        /// </summary>
        private bool m_bConnected;

        private ConnectType m_enumConnectType;

        private TcpClient m_tcpSocket;

        public Object Tag { get; set; }

        /// <summary>
        /// Static, so it is shared by every instance: only one relay-mode transaction runs at a
        /// time in this process. A Mutex belongs to the thread that took it, so WaitOne and
        /// ReleaseMutex must run on the same thread, as they do within each transaction method.
        /// </summary>
        private static Mutex mutexRelay = new Mutex();

        public KMSClient(string strRelayIP, int nPort, string strUserName, string strHostKey)
        {
            this.Setup(strRelayIP, nPort, strUserName, strHostKey);
        }
        public KMSClient(string strAgentIP, int nPort)
        {
            this.Setup(strAgentIP, nPort);
        }

        /// <summary>
        /// Leaves the type as none, so a Setup overload must be called before any transaction;
        /// otherwise CallTransaction throws ERR_WRONGCONNECTTYPE and KillTransaction throws
        /// ERR_NOTCONNECTEDSERVER.
        /// </summary>
        public KMSClient()
        {

        }
        ~KMSClient()
        {


        }

        /// <summary>
        /// Switches to relay mode and leaves the agent fields untouched; m_connect picks the
        /// endpoint by mode alone. Calling Setup while connected does not reconnect, because
        /// m_connect returns early while m_bConnected is true.
        /// </summary>
        public void Setup(string strRelayIP, int nPort, string strUserName, string strHostKey)
        {
            m_enumConnectType = ConnectType.agentviarelay;
            this.m_strRelayIP = strRelayIP;
            this.m_nRelayPort = nPort;
            this.m_strUserName = strUserName;
            this.m_strHostKey = strHostKey;
        }
        public void Setup(string strAgentIP, int nPort)
        {
            m_enumConnectType = ConnectType.agent;
            this.m_strAgentIP = strAgentIP;
            this.m_nAgentPort = nPort;
        }

        public bool Connect()
        {
            if (m_bConnected)
                return true;
            return(this.m_connect());
        }

        /// <summary>
        /// Returns false for none without touching the network. A connect failure is printed to the
        /// console and returned as false rather than thrown; the transaction methods turn that
        /// false into ERR_NOTCONNECTEDSERVER.
        /// </summary>
        private bool m_connect()
        {
            if (m_enumConnectType == ConnectType.none)
            {
                return false;
            }
            if (m_bConnected)
            {
                return true;
            }

            string strIP = "";
            int nPort = 0;
            if (m_enumConnectType == ConnectType.agent)
            {
                strIP = this.m_strAgentIP;
                nPort = this.m_nAgentPort;
            }
            else
            {
                strIP = this.m_strRelayIP;
                nPort = this.m_nRelayPort;
            }

            try
            {
                m_tcpSocket = new TcpClient();
                m_tcpSocket.Connect(strIP, nPort);
                m_oComm = new KMSComm(m_tcpSocket.Client, false);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.ToString());
                // Closes the half-built client when Connect or the KMSComm constructor throws; the
                // null check covers a failure inside the TcpClient constructor.
                m_tcpSocket?.Close();
                return false;
            }
            m_bConnected = true;
            return true;
        }

        public void Disconnect()
        {
            this.m_disconnect();
        }

        /// <summary>
        /// Does nothing when not connected, so the finally blocks can call it after a failed
        /// connect. Closing the TcpClient also closes the socket that m_oComm wraps.
        /// </summary>
        private void m_disconnect()
        {
            if (m_bConnected == false)
            {
                return;
            }
            m_tcpSocket.Close();
            m_bConnected = false;
        }


        public static string GetDeviceKey(){
	        return KMSComm.GetDeviceKey();
        }


        /// <summary>
        /// Adds the callback under "kms_notify" to the singleton KMSServer and starts its agent
        /// service on 50021, once per process. Later calls are ignored even when they pass a
        /// different callback.
        /// </summary>
        public static void SetNotifyCallback(CallBackNotify pFunc)
        {
            KMSServer oServer = KMSServer.Instance;
            if (ms_isSetNotifyCallback == false)
            {
                oServer.AddCallbackFunc("kms_notify", pFunc);
                oServer.StartAgentService(50021);
                ms_isSetNotifyCallback = true;
            }
        }

        /// <summary>
        /// Stops the singleton server but leaves ms_isSetNotifyCallback set, so a later
        /// SetNotifyCallback neither registers nor starts the service again.
        /// </summary>
        public static void StopNotifyCallback()
        {
            KMSServer oServer = KMSServer.Instance;
            oServer.StopService();
        }


        /// <summary>
        /// Shared logger handed to every KMSParamList; the ping helpers skip their error logging
        /// while it is null.
        /// </summary>
        public static KMSLog LOG = null;

        /// <summary>
        /// Asks the current list to stop the transfer named by the file name stored by DownloadFile
        /// or UploadFile. It does nothing before the first transaction creates a list.
        /// </summary>
        public void DownloadStop()
        {
            if (m_paramList != null)
            {
                m_paramList.Stop(this.m_strSaveFileName);
            }
        }

        public void KillTransaction()
        {
            // Taken before the try block, as in CallTransaction, so the finally block releases
            // exactly what was acquired.
            if (this.m_enumConnectType == ConnectType.agentviarelay)
            {
                mutexRelay.WaitOne();
            }
            try
            {
                if (this.m_connect() == false)
                {
                    throw new KMSException(KMSException.ERR_NOTCONNECTEDSERVER);
                }
                if (m_oComm == null)
                { //not connected
                    throw new KMSException(KMSException.ERR_FAILCONNECTEDSERVER);
                }

                m_paramList = new KMSParamList(m_oComm, LOG);
                // Sends the kill opcode with no parameters; the reply is not read.
                m_paramList.RemoteCall(KMSOpcode.KMS_OPCODE_KIS_KILL);
            }
            finally
            {
                if (this.m_enumConnectType == ConnectType.agentviarelay)
                {
                    mutexRelay.ReleaseMutex();
                }
                m_disconnect();
            }
        }

        /// <summary>
        /// Transaction
        /// </summary>
        public string CallTransaction(string strTRName, string strSendMsg)
        {
            // A relay-mode caller blocks here until any other relay-mode call in the process has
            // finished.
            if (this.m_enumConnectType == ConnectType.agentviarelay)
            {
                mutexRelay.WaitOne();
            }
            string strRecvMsg = "";
            try
            {
                if (this.m_enumConnectType == ConnectType.none)
                {
                    throw new KMSException(KMSException.ERR_WRONGCONNECTTYPE);
                }
                if (this.m_connect() == false)
                {
                    throw new KMSException(KMSException.ERR_NOTCONNECTEDSERVER);
                }
                if (m_oComm == null) //not connected
                {
                    throw new KMSException(KMSException.ERR_FAILCONNECTEDSERVER);
                }

                // A new list is made for every call, so no reply items carry over from an earlier
                // transaction.
                m_paramList = new KMSParamList(m_oComm, LOG);
                if (this.m_enumConnectType == ConnectType.agentviarelay)
                {
                    // The relay has to accept the user name and host key on this socket first; an
                    // error reply there throws before the request is sent.
                    m_sendTargetInfo();
                }
                // Clearing drops whatever the BYPASS reply left in the list, so the request
                // carries only the name and message.
                m_paramList.Clear();
                m_paramList.Enqueue(new KMSParam(m_paramList, strTRName, true));
                m_paramList.Enqueue(new KMSParam(m_paramList, strSendMsg, true));
                m_paramList.RemoteCall(KMSOpcode.KMS_OPCODE_AGENT_CALLTRANSACTION);

                if (m_paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    // C# evaluates arguments left to right, so the first reply item is read as the
                    // int error code and the second as the message.
                    throw new KMSException(m_paramList.Dequeue().GetInt(), m_paramList.Dequeue().GetStr(true));
                }
                // On success the first reply item is the result string.
                strRecvMsg = m_paramList.Dequeue().GetStr(true);
            }
            finally
            {
                if (this.m_enumConnectType == ConnectType.agentviarelay)
                {
                    mutexRelay.ReleaseMutex();
                }
                m_disconnect();
            }
            return strRecvMsg;
        }


        private string m_strSaveFileName = "";
        /// <summary>
        /// Validates the type and the connection before taking the mutex and again inside try; the
        /// second m_connect returns true at once because the socket is already open. The TESTLOG
        /// lines trace progress as BP1 to BP7 when a test log is set.
        /// </summary>
        public string DownloadFile(string strTRName, string strSendMsg, string strRootPathOnLocal, string strFileNameOnLocal, ProgressStatus ps)
        {
            if (this.m_enumConnectType == ConnectType.none)
            {
                throw new KMSException(KMSException.ERR_WRONGCONNECTTYPE);
            }
            if (this.m_connect() == false)
            {
                throw new KMSException(KMSException.ERR_NOTCONNECTEDSERVER);
            }

            if (m_oComm == null) //not connected
            {
                throw new KMSException(KMSException.ERR_FAILCONNECTEDSERVER);
            }
            if (this.m_enumConnectType == ConnectType.agentviarelay)
            {
                mutexRelay.WaitOne();
            }
            string strRecvMsg = "";
            try
            {
                if (KMSLog.TESTLOG != null)
                {
                    KMSLog.TESTLOG.FORMAT(KMSLogLevel.LEVEL1, "downloadfile start:" + strFileNameOnLocal);
                }
                if (this.m_enumConnectType == ConnectType.none)
                {
                    throw new KMSException(KMSException.ERR_WRONGCONNECTTYPE);
                }
                if (KMSLog.TESTLOG != null)
                {
                    KMSLog.TESTLOG.FORMAT(KMSLogLevel.LEVEL1, "downloadfile start:" + strFileNameOnLocal + "BP1");
                }
                if (this.m_connect() == false)
                {
                    throw new KMSException(KMSException.ERR_NOTCONNECTEDSERVER);
                }
                if (KMSLog.TESTLOG != null)
                {
                    KMSLog.TESTLOG.FORMAT(KMSLogLevel.LEVEL1, "downloadfile start:" + strFileNameOnLocal + "BP2");
                }
                if (m_oComm == null) //not connected
                {
                    throw new KMSException(KMSException.ERR_FAILCONNECTEDSERVER);
                }
                if (KMSLog.TESTLOG != null)
                {
                    KMSLog.TESTLOG.FORMAT(KMSLogLevel.LEVEL1, "downloadfile start:" + strFileNameOnLocal + "BP3");
                }
                // Kept so DownloadStop can name this transfer.
                m_strSaveFileName = strFileNameOnLocal;
                // This list constructor also takes the local root path and the progress delegate
                // used while the file arrives.
                m_paramList = new KMSParamList(m_oComm, strRootPathOnLocal, ps, LOG);

                if (this.m_enumConnectType == ConnectType.agentviarelay)
                {
                    m_sendTargetInfo();
                }
                m_paramList.Clear();
                if (KMSLog.TESTLOG != null)
                {
                    KMSLog.TESTLOG.FORMAT(KMSLogLevel.LEVEL1, "downloadfile start:" + strFileNameOnLocal + "BP4");
                }
                m_paramList.Enqueue(new KMSParam(m_paramList, strTRName, true));
                m_paramList.Enqueue(new KMSParam(m_paramList, strSendMsg, true));
                if (KMSLog.TESTLOG != null)
                {
                    KMSLog.TESTLOG.FORMAT(KMSLogLevel.LEVEL1, "downloadfile start:" + strFileNameOnLocal + "BP5");
                }
                m_paramList.RemoteCall(KMSOpcode.KMS_OPCODE_AGENT_DOWNLOADFILE);
                if (KMSLog.TESTLOG != null)
                {
                    KMSLog.TESTLOG.FORMAT(KMSLogLevel.LEVEL1, "downloadfile start:" + strFileNameOnLocal + "BP6");
                }

                if (m_paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    int nErrCode = m_paramList.Dequeue().GetInt();
                    string strErrCode = m_paramList.Dequeue().GetStr(true);
                    if (KMSLog.TESTLOG != null)
                    {
                        KMSLog.TESTLOG.FORMAT(KMSLogLevel.LEVEL1, "downloadfile start: error{0} {1}BP7", nErrCode, strFileNameOnLocal);
                    }
                    throw new KMSException(nErrCode, strErrCode);
                }
                // On success the reply holds a string item, read here and discarded, followed by
                // the file item.
                m_paramList.Dequeue().GetStr(true);
                // GetFile stores the incoming file under the given local name, and its string
                // result is what the method returns.
                strRecvMsg = m_paramList.Dequeue().GetFile(strFileNameOnLocal);
                if (KMSLog.TESTLOG != null)
                {
                    KMSLog.TESTLOG.FORMAT(KMSLogLevel.LEVEL1, "downloadfile end:" + strFileNameOnLocal);
                }
            }
            finally
            {
                if (this.m_enumConnectType == ConnectType.agentviarelay)
                {
                    mutexRelay.ReleaseMutex();
                }
                m_disconnect();
            }
            return strRecvMsg;
        }

        /// <summary>
        /// Enqueues onto the current list, so callers run it before Clear. An error reply here
        /// carries only an int code, which becomes the exception.
        /// </summary>
        private void m_sendTargetInfo()
        {
            m_paramList.Enqueue(new KMSParam(m_paramList, m_strUserName, true));
            m_paramList.Enqueue(new KMSParam(m_paramList, m_strHostKey, true));
            m_paramList.RemoteCall(KMSOpcode.KMS_OPCODE_BYPASS);

            if (m_paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
            {
                throw new KMSException(m_paramList.Dequeue().GetInt());
            }
        }


        /// <summary>
        /// upload File
        /// </summary>
        public string UploadFile(string strTRName, string strSendMsg, string strRootPathOnLocal, string strFileNameOnLocal, ProgressStatus ps)
        {
            if (this.m_enumConnectType == ConnectType.none)
            {
                throw new KMSException(KMSException.ERR_WRONGCONNECTTYPE);
            }
            if (this.m_connect() == false)
            {
                throw new KMSException(KMSException.ERR_NOTCONNECTEDSERVER);
            }

            if (m_oComm == null) //not connected
            {
                throw new KMSException(KMSException.ERR_FAILCONNECTEDSERVER);
            }
            if (this.m_enumConnectType == ConnectType.agentviarelay)
            {
                mutexRelay.WaitOne();
            }
            string strRecvMsg = "";
            try
            {
                m_strSaveFileName = strFileNameOnLocal;
                m_paramList = new KMSParamList(m_oComm, strRootPathOnLocal, ps, LOG);

                if (this.m_enumConnectType == ConnectType.agentviarelay)
                {
                    m_sendTargetInfo();
                }
                m_paramList.Clear();
                m_paramList.Enqueue(new KMSParam(m_paramList, strTRName, true));
                m_paramList.Enqueue(new KMSParam(m_paramList, strSendMsg, true));
                m_paramList.Enqueue(new KMSParam(m_paramList, Path.Combine(strRootPathOnLocal, strFileNameOnLocal), 0L, false));
                m_paramList.RemoteCall(KMSOpcode.KMS_OPCODE_AGENT_UPLOADFILE);

                if (m_paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    // Code first, then message, as in CallTransaction.
                    throw new KMSException(m_paramList.Dequeue().GetInt(), m_paramList.Dequeue().GetStr(true));
                }
                strRecvMsg = m_paramList.Dequeue().GetStr(true);
            }
            finally
            {
                if (this.m_enumConnectType == ConnectType.agentviarelay)
                {
                    mutexRelay.ReleaseMutex();
                }
                m_disconnect();
            }
            return strRecvMsg;
        }

        /// <summary>
        /// Counter shared by the ping helpers to tag their log lines; PingThread also uses its
        /// parity.
        /// </summary>
        public static int ms_nIndex = 0;


        public static void SetLogFile(KMSLog log)
        {
            LOG = log;
        }



        /// <summary>
        /// Opens its own router connection, independent of any instance setup, and sends five items
        /// in this fixed order, with the version as an int item. It returns the first reply string.
        /// Connect failures propagate, and the socket is closed in finally on every path.
        /// </summary>
        public static string CheckSystem(string strRouterServerIP, int nRouterServerPort
            , string strDeviceKey, string strOSType, string strOSVersion, int nAPPVersion, string strParam)
        {
            string strMinAPPVersion = "";
            TcpClient tcp = null;
            try
            {
                tcp = new TcpClient();
                tcp.Connect(strRouterServerIP, nRouterServerPort);
                KMSComm oComm = new KMSComm(tcp.Client, false);
                KMSParamList paramList = new KMSParamList(oComm, LOG);
                paramList.Enqueue(new KMSParam(paramList, strDeviceKey, true));
                paramList.Enqueue(new KMSParam(paramList, strOSType, true));
                paramList.Enqueue(new KMSParam(paramList, strOSVersion, true));
                paramList.Enqueue(new KMSParam(paramList, nAPPVersion));
                paramList.Enqueue(new KMSParam(paramList, strParam, true));
                paramList.RemoteCall(KMSOpcode.KMS_OPCODE_ROUTER_CHECKSYSTEM);

                if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    throw new KMSException(paramList.Dequeue().GetInt(), paramList.Dequeue().GetStr(true));
                }
                strMinAPPVersion = paramList.Dequeue().GetStr(true);
            }
            finally
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
            return strMinAPPVersion;
        }

        /// <summary>
        /// GetRelayServerInfo
        /// </summary>
        public static void GetRelayServerInfo(string strRouterServerIP, int nRouterServerPort
            , string strDeviceKey, ref string strRelayServerIP, ref int nRelayServerPort)
        {
            // On success the reply holds the relay IP string, an int that is read and discarded,
            // and then the port; the ref outputs are written only on that path.
            TcpClient tcp = null;
            try
            {
                tcp = new TcpClient();
                tcp.Connect(strRouterServerIP, nRouterServerPort);
                KMSComm oComm = new KMSComm(tcp.Client, false);
                KMSParamList paramList = new KMSParamList(oComm, LOG);
                paramList.Enqueue(new KMSParam(paramList, strDeviceKey, true));
                paramList.RemoteCall(KMSOpcode.KMS_OPCODE_ROUTER_ALLOCRELAYSERVER);

                if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    throw new KMSException(paramList.Dequeue().GetInt(), paramList.Dequeue().GetStr(true));
                }
                strRelayServerIP = paramList.Dequeue().GetStr(true);
                paramList.Dequeue().GetInt();
                nRelayServerPort = paramList.Dequeue().GetInt();
            }
            finally
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
        }
        /// <summary>
        /// Hostkey를 받는다
        /// </summary>
        public static void GetHostkeyforIndexing(string strRouterServerIP, int nRouterServerPort
            , string strUserName, string strDeviceKey, ref string strHostKey)
        {
            // Sends the user name and then the device key; strHostKey is assigned only when the
            // reply is not an error.
            TcpClient tcp = null;

            try
            {
                tcp = new TcpClient();
                tcp.Connect(strRouterServerIP, nRouterServerPort);
                KMSComm oComm = new KMSComm(tcp.Client, false);
                KMSParamList paramList = new KMSParamList(oComm, LOG);
                paramList.Enqueue(new KMSParam(paramList, strUserName, true));
                paramList.Enqueue(new KMSParam(paramList, strDeviceKey, true));
                paramList.RemoteCall(KMSOpcode.KMS_OPCODE_ROUTER_GETMAINAGENTIDENTIFIER);

                if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    throw new KMSException(paramList.Dequeue().GetInt(), paramList.Dequeue().GetStr(true));
                }
                strHostKey = paramList.Dequeue().GetStr(true);
            }
            finally
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
        }


        /// <summary>
        /// 서버 호스트 리스트를 받는다
        /// </summary>
        public static string GetListHostInfo(string strRelayIP, int nPort, string strUserName)
        {
            // Dials the relay directly with no BYPASS step and returns the first reply string.
            TcpClient tcp = null;
            string strRecvMsg = "";

            try
            {
                tcp = new TcpClient();
                tcp.Connect(strRelayIP, nPort);
                KMSComm oComm = new KMSComm(tcp.Client, false);
                KMSParamList paramList = new KMSParamList(oComm, LOG);
                paramList.Enqueue(new KMSParam(paramList, strUserName, true));
                paramList.RemoteCall(KMSOpcode.KMS_OPCODE_RELAY_GETLISTHOSTINFO);

                if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    throw new KMSException(paramList.Dequeue().GetInt(), paramList.Dequeue().GetStr(true));
                }
                strRecvMsg = paramList.Dequeue().GetStr(true);
            }
            finally
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
            return strRecvMsg;
        }

        /// <summary>
        /// Agent 연결 체크
        /// </summary>
        public static bool PingEx(string strTargetIP, int nPort, string strDeviceKey, int nTimeOut)
        {
            // The counter is taken before the argument checks, so every call uses up one value.
            // The method never throws for network or protocol errors; it returns false instead.
            int nIndex = ms_nIndex++;

            // A target of "0" or a non-positive port is rejected without opening a socket.
            if (strTargetIP.Equals("0"))
            {
                return false;
            }
            if (nPort <= 0)
            {
                return false;
            }

            TcpClient tcp = null;
            try
            {
                tcp = TimeOutSocket.Connect(strTargetIP, nPort, nTimeOut);
                KMSComm oComm = new KMSComm(tcp.Client, false);
                KMSParamList paramList = new KMSParamList(oComm, LOG);

                paramList.Enqueue(new KMSParam(paramList, strDeviceKey, true));
                paramList.RemoteCall(KMSOpcode.KMS_OPCODE_PINGEX);
                // Only the ERROR opcode counts as a failure; the reply items themselves are not
                // read.
                if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                if (LOG != null)
                {
                    LOG.FORMAT(KMSLogLevel.ERROR, "{0} {1}", nIndex, e.ToString());
                }
                return false;
            }
            finally
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
            return true;
        }


        /// <summary>
        /// Relay variant: the BYPASS step names the target, the list is cleared, and then PINGEX
        /// goes through on the same socket.
        /// </summary>
        public static bool PingEx(string strRelayServerIP, int nRelayServerPort, string strUserName, string strDeviceKey, int nTimeOut)
        {
            int nIndex = ms_nIndex++;

            TcpClient tcp = null;
            try
            {
                tcp = TimeOutSocket.Connect(strRelayServerIP, nRelayServerPort, nTimeOut);
                KMSComm oComm = new KMSComm(tcp.Client, false);
                KMSParamList paramList = new KMSParamList(oComm, LOG);

                paramList.Enqueue(new KMSParam(paramList, strUserName, true));
                paramList.Enqueue(new KMSParam(paramList, strDeviceKey, true));
                paramList.RemoteCall(KMSOpcode.KMS_OPCODE_BYPASS);

                if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    // Thrown inside try, so the catch below logs it and turns it into false, the
                    // same as a connect failure.
                    throw new KMSException(paramList.Dequeue().GetInt());
                }
                paramList.Clear();
                paramList.Enqueue(new KMSParam(paramList, strDeviceKey, true));
                paramList.RemoteCall(KMSOpcode.KMS_OPCODE_PINGEX);
                if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                if (LOG != null)
                {
                    LOG.FORMAT(KMSLogLevel.ERROR, "{0} {1}", nIndex, e.ToString());
                }
                return false;
            }
            finally
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Same checks as PingEx, but sends PING with no parameters.
        /// </summary>
        public static bool Ping(string strTargetIP, int nPort, int nTimeOut)
        {
            int nIndex = ms_nIndex++;

            if (strTargetIP.Equals("0"))
            {
                return false;
            }
            if (nPort <= 0)
            {
                return false;
            }

            TcpClient tcp = null;
            try
            {
                tcp = TimeOutSocket.Connect(strTargetIP, nPort, nTimeOut);
                KMSComm oComm = new KMSComm(tcp.Client, false);
                KMSParamList paramList = new KMSParamList(oComm, LOG);
                paramList.RemoteCall(KMSOpcode.KMS_OPCODE_PING);

                if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                if (LOG != null)
                {
                    LOG.FORMAT(KMSLogLevel.ERROR, "{0} {1}", nIndex, e.ToString());
                }
                return false;
            }
            finally
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
            return true;
        }


        /// <summary>
        /// Relay variant of Ping: BYPASS first, then a parameterless PING after clearing the list.
        /// </summary>
        public static bool Ping(string strRelayServerIP, int nRelayServerPort, string strUserName, string strDeviceKey, int nTimeOut)
        {
            int nIndex = ms_nIndex++;

            TcpClient tcp = null;
            try
            {
                tcp = TimeOutSocket.Connect(strRelayServerIP, nRelayServerPort, nTimeOut);
                KMSComm oComm = new KMSComm(tcp.Client, false);
                KMSParamList paramList = new KMSParamList(oComm, LOG);

                paramList.Enqueue(new KMSParam(paramList, strUserName, true));
                paramList.Enqueue(new KMSParam(paramList, strDeviceKey, true));
                paramList.RemoteCall(KMSOpcode.KMS_OPCODE_BYPASS);

                if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    throw new KMSException(paramList.Dequeue().GetInt());
                }
                paramList.Clear();
                paramList.RemoteCall(KMSOpcode.KMS_OPCODE_PING);
                if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                if (LOG != null)
                {
                    LOG.FORMAT(KMSLogLevel.ERROR, "{0} {1}", nIndex, e.ToString());
                }
                return false;
            }
            finally
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// The object parameter matches a thread-start signature and is not used. The method dials
        /// a fixed endpoint with a timeout value of 1000 and sends PING only when the counter is
        /// even before the increment. For example, counter 4 sends a ping and leaves 5, so the next
        /// call only connects and closes. All exceptions are swallowed and no result is reported.
        /// </summary>
        public static void PingThread(object o)
        {
            TcpClient tcp = null;
            try
            {
                tcp = TimeOutSocket.Connect("10.10.17.171", 50020, 1000);
                KMSComm oComm = new KMSComm(tcp.Client, false);
                if (ms_nIndex++ % 2 == 0)
                {
                    KMSParamList paramList = new KMSParamList(oComm, LOG);
                    paramList.RemoteCall(KMSOpcode.KMS_OPCODE_PING);
                    if (paramList.OpCode == KMSOpcode.KMS_OPCODE_ERROR)
                    {
                        return;
                    }
                }
            }
            catch
            {
                return;
            }
            finally
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
        }
    }
}
