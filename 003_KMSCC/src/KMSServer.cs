/*
 * Accepts loopback connections on a background thread and hands each socket to the thread pool.
 * Each connection carries one message, gets one reply, and is then closed. The callback table is
 * shared between callers and pool threads under one lock, and it is read again for every
 * connection, so a callback may be registered before or after StartAgentService. StopService ends
 * the accept thread by stopping the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KMSCC.Network;

namespace KMSCC
{
    /// <summary>
    /// Listens on 127.0.0.1 for the notices the agent pushes (opcode 3000 with the message as a
    /// string) and hands each message to the callback registered as "kms_notify".
    /// </summary>
    public class KMSServer
    {
        private static readonly KMSServer ms_instance = new KMSServer();
        /// <summary>
        /// Guarded by locking the dictionary itself, because Serve reads it on thread-pool threads
        /// while callers may add entries at any time.
        /// </summary>
        private readonly Dictionary<string, CallBackNotify> m_callbacks = new Dictionary<string, CallBackNotify>();
        private TcpListener m_listener;

        public static KMSServer Instance
        {
            get { return ms_instance; }
        }

        public void AddCallbackFunc(string strName, CallBackNotify pFunc)
        {
            // A second registration under the same name replaces the first rather than throwing.
            lock (m_callbacks)
                m_callbacks[strName] = pFunc;
        }

        /// <summary>
        /// Throws when the port can't be opened.
        /// </summary>
        public void StartAgentService(int nPort)
        {
            var listener = new TcpListener(IPAddress.Loopback, nPort);
            listener.Start();
            // The field is set only after Start succeeds, so a failed start leaves it as it was.
            m_listener = listener;
            // The loop gets the local listener, so clearing m_listener in StopService does not
            // affect it; the loop stops only when that listener is stopped.
            new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "KMSServer" }.Start();
        }

        public void StopService()
        {
            if (m_listener != null)
                m_listener.Stop();
            m_listener = null;
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    // Stopping the listener makes this blocking accept throw, which is the loop's
                    // only exit.
                    socket = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(socket));
            }
        }

        private void Serve(Socket socket)
        {
            try
            {
                var oComm = new KMSComm(socket, true);
                var paramList = new KMSParamList(oComm, KMSClient.LOG);
                paramList.Receive();
                int nOpCode = paramList.OpCode;
                // A notice with no parameters is treated as an empty message rather than failing
                // on Dequeue.
                string strMessage = paramList.Count > 0 ? paramList.Dequeue().GetStr(true) : "";
                CallBackNotify pFunc;
                lock (m_callbacks)
                    m_callbacks.TryGetValue("kms_notify", out pFunc);
                if (nOpCode == KMSOpcode.KMS_OPCODE_AGENT_NOTIFY && pFunc != null)
                {
                    // The callback runs on the pool thread; if it throws, no reply is sent and the
                    // exception is logged below.
                    pFunc(strMessage);
                    // Echoes the opcode with whatever parameters are still queued, which is none
                    // when the notice carried only its message.
                    paramList.Send(nOpCode);
                }
                else
                {
                    // An unknown opcode, or no "kms_notify" callback, is answered with the error
                    // opcode carrying an error code and a text.
                    paramList.Enqueue(new KMSParam(paramList, KMSException.ERR_NOTEXISTREQTYPE));
                    paramList.Enqueue(new KMSParam(paramList, "unknown notice", true));
                    paramList.Send(KMSOpcode.KMS_OPCODE_ERROR);
                }
            }
            catch (Exception e)
            {
                if (KMSClient.LOG != null) KMSClient.LOG.FORMAT(KMSLogLevel.ERROR, "{0}", e.ToString());
            }
            finally
            {
                // Runs on every path, so each connection is closed after its single exchange.
                socket.Close();
            }
        }
    }
}
