/*
 * Writes timestamped, level-filtered messages to the console and to a rolling log file under a
 * root directory. Each FORMAT call takes a static mutex, lets m_checkLogFileBackup open a new file
 * when none is open or the current one has reached the size limit, then writes and flushes.
 * Exceptions inside the locked section are swallowed, and the mutex is released afterwards either
 * way.
 */
using System;
using System.Text;

using System.IO;
using System.Threading;

namespace KMSCC
{
    public class KMSLogLevel
    {
        /// <summary>
        /// Lower values are more important: a message is kept only when its level is at most the
        /// configured level, so LEVEL1 keeps ERROR and LEVEL1 but drops LEVEL2.
        /// </summary>
        public const int ERROR = 0;
        public const int LEVEL1 = 1;
        public const int LEVEL2 = 2;
    }	

    public class KMSLog
    {
        private String m_strLogRoot = "";
        private String m_strFileName = "";
        private int m_nSaveMegaSize;
		private int m_nLogLevel;
        private FileStream m_fid;
        private String m_strCurFilePath = "";

		/// <summary>
		/// Static, so one lock serializes writes from every KMSLog instance in the process.
		/// </summary>
		private static Mutex mut = new Mutex();

        /* For Test */
        public static KMSLog TESTLOG = null;

		public KMSLog(String strLogRoot,String strFileName,int nSaveMegaSize,int nLogLevel)
		{
			m_strLogRoot = strLogRoot;
			m_strFileName = strFileName;
			m_nSaveMegaSize = nSaveMegaSize;
			m_nLogLevel = nLogLevel;
		}
		
		/// <summary>
		/// The finalizer closes any file still open.
		/// </summary>
		~KMSLog()
		{
            if (m_fid != null) m_fid.Close();
		}

		public void FORMAT(int nLevel,String strValue)
		{
            if (nLevel > m_nLogLevel) return;

            mut.WaitOne();
            try
            {
                m_checkLogFileBackup();
                strValue = String.Format("\r\n[{0}][{1}]: {2}", 
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), nLevel, strValue);
                byte[] d = System.Text.Encoding.UTF8.GetBytes(strValue);
				Console.Write(strValue);
                m_fid.Write(d, 0, d.Length);
                m_fid.Flush();
            }
            catch { }
            // Placed after the empty catch so the mutex is released even when formatting or
            // writing fails.
            mut.ReleaseMutex();
		}

		public void FORMAT(int nLevel,String format, params Object[] args)
		{
            if (nLevel > m_nLogLevel) return;

            mut.WaitOne();
            try
            {
                m_checkLogFileBackup();
                String strValue = String.Format("\r\n[{0}][{1}]: ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), nLevel);
                strValue += String.Format(format, args);
                byte[] d = System.Text.Encoding.UTF8.GetBytes(strValue);
				Console.Write(strValue);
                m_fid.Write(d, 0, d.Length);
                m_fid.Flush();
            }
            catch { }
            mut.ReleaseMutex();
		}
				
		private void m_checkLogFileBackup()
        {
            // The limit is in megabytes, so 10 gives 10485760 bytes; the check runs before
            // writing, so a file can pass the limit by one message.
            if (m_fid == null || m_fid.Length >= (m_nSaveMegaSize * 1024 * 1024))
            {
                String strFirstMsg = "********************************************************\r\n" +
                             "\tlogfile creation time [{0}]\r\n" +
                             "********************************************************\r\n";
                strFirstMsg = String.Format(strFirstMsg, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                if (m_fid != null) { m_fid.Close(); m_fid = null; }
                m_strCurFilePath = m_getLogFilePath();
                // FileMode.Create truncates any file already at that path; FileShare.ReadWrite
                // lets other processes read the log while it is open.
                m_fid = new FileStream(m_strCurFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                byte[] d = System.Text.Encoding.UTF8.GetBytes(strFirstMsg);
                m_fid.Write(d, 0, d.Length);
                m_fid.Flush();
            }
		}

		private String m_getLogFilePath()
		{
			// The name becomes the base name followed by "_yyyyMMddHHmmss.log".
			String strTime = DateTime.Now.ToString("yyyyMMddHHmmss");
			String strName = m_strFileName + "_"+ strTime + ".log";
			// FileInfo.Exists is false for a directory, so CreateDirectory runs on each rotation;
			// it does nothing when the directory exists.
			FileInfo fileinfo = new FileInfo(m_strLogRoot);
			if(!fileinfo.Exists) 
			{
				Directory.CreateDirectory(m_strLogRoot);
			}
			return Path.Combine(m_strLogRoot,strName);
		}
    }

}
