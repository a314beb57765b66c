using System;
using System.Collections.Generic;
using System.IO;

namespace KMSCC.Network
{
    /// <summary>
    /// The parameters of one message and the call that exchanges them. A message is the 8-byte
    /// header (check-start mark, opcode), the parameter count, each parameter as its type and
    /// value, and the check-end mark. RemoteCall sends the queued parameters and leaves the reply's
    /// parameters in the queue; a received file is kept under the local root until GetFile names it.
    /// </summary>
    public class KMSParamList
    {
        public const int CHECK_START = 0x4B4D5353;
        public const int CHECK_END = 0x4B4D5345;

        private readonly Queue<KMSParam> m_queue = new Queue<KMSParam>();
        private readonly KMSComm m_oComm;
        private readonly KMSLog m_log;
        private volatile bool m_bStop;

        public string LocalRoot { get; private set; }
        public ProgressStatus Progress { get; private set; }
        public int OpCode { get; private set; }

        public KMSParamList(KMSComm oComm, KMSLog log) : this(oComm, null, null, log)
        {
        }

        public KMSParamList(KMSComm oComm, string strLocalRoot, ProgressStatus ps, KMSLog log)
        {
            m_oComm = oComm;
            LocalRoot = strLocalRoot;
            Progress = ps;
            m_log = log;
        }

        public void Enqueue(KMSParam param)
        {
            m_queue.Enqueue(param);
        }

        public KMSParam Dequeue()
        {
            if (m_queue.Count == 0)
                throw new KMSException(KMSException.ERR_RECVEMPTY);
            return m_queue.Dequeue();
        }

        public int Count
        {
            get { return m_queue.Count; }
        }

        public void Clear()
        {
            m_queue.Clear();
        }

        /// <summary>
        /// Sends the queued parameters under the opcode, then waits for the reply and puts its
        /// parameters in the queue.
        /// </summary>
        public void RemoteCall(int nOpCode)
        {
            Send(nOpCode);
            Receive();
        }

        /// <summary>
        /// Ends a file transfer in progress from another thread: the transfer throws
        /// ERR_DOWNLOADCANCEL.
        /// </summary>
        public void Stop(string strLocalFileName)
        {
            if (m_log != null) m_log.FORMAT(KMSLogLevel.LEVEL1, "stop transfer: " + strLocalFileName);
            m_bStop = true;
            m_oComm.Stop();
        }

        public void Send(int nOpCode)
        {
            var aParams = m_queue.ToArray();
            m_queue.Clear();
            m_oComm.SendInt(CHECK_START);
            m_oComm.SendInt(nOpCode);
            m_oComm.SendInt(aParams.Length);
            foreach (var param in aParams)
                param.Send(m_oComm);
            m_oComm.SendInt(CHECK_END);
        }

        /// <summary>
        /// Reads one message: sets OpCode and queues its parameters.
        /// </summary>
        public void Receive()
        {
            m_queue.Clear();
            try
            {
                if (m_oComm.RecvInt() != CHECK_START)
                    throw new KMSException(KMSException.ERR_WRONG_CHECKSTART);
                OpCode = m_oComm.RecvInt();
                int nCount = m_oComm.RecvInt();
                for (int i = 0; i < nCount; i++)
                    m_queue.Enqueue(KMSParam.Receive(this, m_oComm));
                if (m_oComm.RecvInt() != CHECK_END)
                    throw new KMSException(KMSException.ERR_WRONG_CHECKEND);
            }
            catch (Exception) when (m_bStop)
            {
                throw new KMSException(KMSException.ERR_DOWNLOADCANCEL);
            }
        }

        internal bool IsStopped
        {
            get { return m_bStop; }
        }
    }
}
