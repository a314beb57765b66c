/*
 * Holds one indexing-status record as five public string fields that start empty.
 */
using System;

namespace KMSCC
{
    public class KMSIndexingStatus
    {
        public String m_strTarget = "";
        public String m_strDeviceKey = "";
        public String m_strIndexingStatus = "";
        public String m_strAccessToken = "";
        public String m_strHostKey = "";
    }
}
