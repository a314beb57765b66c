/*
 * Writes and reads one typed parameter of a message, prefixed by its type code. Strings are
 * length-prefixed bytes, and files stream in chunks with progress reported through the owning
 * list. A received file first lands in a uniquely named temporary file and stays there until
 * GetFile moves it to its final name. Stop on the owning list is checked between chunks. The class
 * also offers AES-128 helpers that return a random IV followed by the ciphertext, encoded as
 * Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KMSCC.Network
{
    /// <summary>
    /// One parameter of a message: an int, a string, or a file. On the wire an int is its 4 bytes,
    /// a string its byte length and bytes, and a file its name, offset and size followed by the
    /// content from the offset on.
    /// </summary>
    public class KMSParam
    {
        /// <summary>
        /// Its 16 ASCII bytes match the 128-bit key size that both AES helpers set.
        /// </summary>
        private static readonly byte[] ms_aesKey = Encoding.ASCII.GetBytes("KMSCC-AES128-KEY");

        private readonly KMSParamList m_list;
        private readonly int m_nType;
        private readonly int m_nValue;
        private readonly string m_strValue;
        /// <summary>
        /// Only the string constructor changes this; every other kind keeps true.
        /// </summary>
        private readonly bool m_bUTF8 = true;
        private readonly long m_lOffset;
        private readonly bool m_bDelete;

        public KMSParam(KMSParamList list, string strValue, bool bUTF8)
        {
            m_list = list;
            m_nType = KMSParamType.PARAM_STRING;
            // A null string is kept as "", so it goes out as length 0 with no data bytes.
            m_strValue = strValue ?? "";
            m_bUTF8 = bUTF8;
        }

        public KMSParam(KMSParamList list, int nValue)
        {
            m_list = list;
            m_nType = KMSParamType.PARAM_INT;
            m_nValue = nValue;
        }

        /// <summary>
        /// A file to send from the offset on; bDelete removes it once sent.
        /// </summary>
        public KMSParam(KMSParamList list, string strFilePath, long lOffset, bool bDelete)
        {
            m_list = list;
            m_nType = KMSParamType.PARAM_FILE;
            m_strValue = strFilePath;
            m_lOffset = lOffset;
            m_bDelete = bDelete;
        }

        /// <summary>
        /// Used only by Receive: the value is the temporary path holding the received content, and
        /// FileName is the sender's name.
        /// </summary>
        private KMSParam(KMSParamList list, string strTempPath, string strFileName)
        {
            m_list = list;
            m_nType = KMSParamType.PARAM_TEMPFILE;
            m_strValue = strTempPath;
            FileName = strFileName;
        }

        /// <summary>
        /// The name the sender gave a received file.
        /// </summary>
        public string FileName { get; private set; }

        public int GetInt()
        {
            if (m_nType != KMSParamType.PARAM_INT)
                throw new KMSException(KMSException.ERR_PARAMTYPE_INT);
            return m_nValue;
        }

        public string GetStr(bool bUTF8)
        {
            if (m_nType != KMSParamType.PARAM_STRING)
                throw new KMSException(KMSException.ERR_PARAMTYPE_STRING);
            return m_strValue;
        }

        /// <summary>
        /// Saves a received file as localName under the list's local root and returns its path.
        /// </summary>
        public string GetFile(string strLocalName)
        {
            // A received file can be saved only once: after a successful move the temporary path
            // is gone, so a second call fails with ERR_FAILFILECREATE.
            if (m_nType != KMSParamType.PARAM_TEMPFILE)
                throw new KMSException(KMSException.ERR_PARAMTYPE_FILE);
            if (string.IsNullOrEmpty(strLocalName))
                throw new KMSException(KMSException.ERR_EMPTYFILENAME);
            string strPath = Path.Combine(m_list.LocalRoot ?? Path.GetTempPath(), strLocalName);
            try
            {
                // An existing file is deleted first because File.Move throws when the destination
                // exists.
                if (File.Exists(strPath))
                    File.Delete(strPath);
                File.Move(m_strValue, strPath);
            }
            catch (Exception)
            {
                throw new KMSException(KMSException.ERR_FAILFILECREATE);
            }
            return strPath;
        }

        internal void Send(KMSComm oComm)
        {
            // The type code goes first so that Receive on the other side can choose how to read
            // the value.
            oComm.SendInt(m_nType);
            switch (m_nType)
            {
                case KMSParamType.PARAM_INT:
                    oComm.SendInt(m_nValue);
                    break;
                case KMSParamType.PARAM_STRING:
                    SendString(oComm, m_strValue, m_bUTF8);
                    break;
                // Any other type, including a received temporary file, is sent as a file from the
                // path it holds.
                default:
                    SendFile(oComm);
                    break;
            }
        }

        private static void SendString(KMSComm oComm, string strValue, bool bUTF8)
        {
            // The prefix is the byte count, not the character count: "é" is 1 character but 2
            // UTF-8 bytes, so the prefix is 2.
            byte[] aBytes = (bUTF8 ? Encoding.UTF8 : Encoding.Default).GetBytes(strValue);
            oComm.SendInt(aBytes.Length);
            if (aBytes.Length > 0)
                oComm.SendData(aBytes, 0, aBytes.Length);
        }

        private static string RecvString(KMSComm oComm)
        {
            int nLength = oComm.RecvInt();
            // A negative length is rejected before reading; 0 yields "" without reading data.
            if (nLength < 0)
                throw new KMSException(KMSException.ERR_WRONG_STRINGSIZE);
            // Decoding is always UTF-8, so every received string is constructed with bUTF8 set to
            // true.
            return nLength == 0 ? "" : Encoding.UTF8.GetString(oComm.RecvData(nLength));
        }

        private void SendFile(KMSComm oComm)
        {
            if (string.IsNullOrEmpty(m_strValue))
                throw new KMSException(KMSException.ERR_EMPTYFILENAME);
            FileStream stream;
            try
            {
                stream = File.OpenRead(m_strValue);
            }
            catch (Exception)
            {
                throw new KMSException(KMSException.ERR_CANNOTACCESSFILE);
            }
            using (stream)
            {
                long lSize = stream.Length;
                // The offset may equal the size: with size 100 and offset 100, the header goes out
                // followed by no content bytes.
                if (m_lOffset < 0 || m_lOffset > lSize)
                    throw new KMSException(KMSException.ERR_WRONGFILEOFFSET);
                // Only the file name is sent, without its directory.
                SendString(oComm, Path.GetFileName(m_strValue), true);
                oComm.SendLong(m_lOffset);
                // The total size is sent, not the remaining count; the receiver reads size minus
                // offset bytes.
                oComm.SendLong(lSize);
                stream.Position = m_lOffset;
                var aBuffer = new byte[KMSParamSize.TCP_BUFFER_SIZE];
                // Counting starts at the offset, so progress reaches lSize when the last chunk is
                // sent.
                long lSent = m_lOffset;
                int nRead;
                while ((nRead = stream.Read(aBuffer, 0, aBuffer.Length)) > 0)
                {
                    oComm.SendData(aBuffer, 0, nRead);
                    lSent += nRead;
                    m_list.Progress?.Invoke(lSize, lSent);
                }
            }
            // The file is deleted only after the stream is closed and the whole send succeeded; a
            // failure above leaves it in place.
            if (m_bDelete)
                File.Delete(m_strValue);
        }

        internal static KMSParam Receive(KMSParamList list, KMSComm oComm)
        {
            int nType = oComm.RecvInt();
            switch (nType)
            {
                case KMSParamType.PARAM_INT:
                    return new KMSParam(list, oComm.RecvInt());
                case KMSParamType.PARAM_STRING:
                    return new KMSParam(list, RecvString(oComm), true);
                case KMSParamType.PARAM_FILE:
                    string strName = RecvString(oComm);
                    // The name is read before the content, and Path.GetFileName drops any
                    // directory part the sender included.
                    return new KMSParam(list, RecvFile(list, oComm), Path.GetFileName(strName));
                default:
                    throw new KMSException(KMSException.ERR_WRONG_PARAMTYPE);
            }
        }

        /// <summary>
        /// Receives the file content into a temporary file under the local root, reporting
        /// progress, and returns that file's path.
        /// </summary>
        private static string RecvFile(KMSParamList list, KMSComm oComm)
        {
            long lOffset = oComm.RecvLong();
            long lSize = oComm.RecvLong();
            if (lOffset < 0 || lOffset > lSize)
                throw new KMSException(KMSException.ERR_WRONGFILEOFFSET);
            string strRoot = list.LocalRoot ?? Path.GetTempPath();
            // A GUID name keeps concurrent transfers into the same root from colliding.
            string strTemp = Path.Combine(strRoot, Guid.NewGuid().ToString("N") + ".part");
            try
            {
                // The root is created if it is missing.
                Directory.CreateDirectory(strRoot);
                using (var stream = File.Create(strTemp))
                {
                    // The temporary file holds only the bytes from the offset on: with offset 40
                    // and size 100, 60 bytes are written while progress runs from 40 to 100.
                    long lDone = lOffset;
                    while (lDone < lSize)
                    {
                        // Cancellation is noticed only between chunks; Stop on the list also stops
                        // the connection, so a receive that is blocked fails instead.
                        if (list.IsStopped)
                            throw new KMSException(KMSException.ERR_DOWNLOADCANCEL);
                        // Each chunk is at most one receive unit and never more than the bytes
                        // that remain.
                        byte[] aChunk = oComm.RecvData((int)Math.Min(KMSParamSize.TCP_RECEIVE_UNIT, lSize - lDone));
                        stream.Write(aChunk, 0, aChunk.Length);
                        lDone += aChunk.Length;
                        list.Progress?.Invoke(lSize, lDone);
                    }
                }
            }
            catch (Exception)
            {
                // A partial file is removed on any failure, including cancellation, and the
                // original exception is rethrown.
                File.Delete(strTemp);
                throw;
            }
            return strTemp;
        }

        public static string AESEncrypt128(string strPlain)
        {
            using (var aes = Aes.Create())
            {
                aes.KeySize = 128;
                aes.Key = ms_aesKey;
                // A fresh random IV on each call makes encrypting the same text twice give
                // different output.
                aes.GenerateIV();
                byte[] aPlain = Encoding.UTF8.GetBytes(strPlain);
                byte[] aCipher = aes.CreateEncryptor().TransformFinalBlock(aPlain, 0, aPlain.Length);
                // The output layout is the IV bytes followed by the ciphertext; AESDecrypt128
                // expects exactly this.
                byte[] aAll = new byte[aes.IV.Length + aCipher.Length];
                aes.IV.CopyTo(aAll, 0);
                aCipher.CopyTo(aAll, aes.IV.Length);
                return Convert.ToBase64String(aAll);
            }
        }

        public static string AESDecrypt128(string strCipher)
        {
            byte[] aAll = Convert.FromBase64String(strCipher);
            using (var aes = Aes.Create())
            {
                aes.KeySize = 128;
                aes.Key = ms_aesKey;
                byte[] aIV = new byte[16];
                // The first 16 bytes, one AES block, are taken as the IV, and the rest is
                // decrypted. Input shorter than 16 bytes makes this copy throw.
                Array.Copy(aAll, aIV, 16);
                aes.IV = aIV;
                byte[] aPlain = aes.CreateDecryptor().TransformFinalBlock(aAll, 16, aAll.Length - 16);
                return Encoding.UTF8.GetString(aPlain);
            }
        }
    }
}
