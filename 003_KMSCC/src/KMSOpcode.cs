/*
 * Defines integer opcode constants grouped by use: error, ping, KIS control, router, relay, bypass
 * and agent calls, and notification.
 */
namespace KMSCC
{
    public class KMSOpcode
    {
        public const int KMS_OPCODE_ERROR          = 444;

        /// <summary>
        /// Ping and extended ping form their own pair.
        /// </summary>
        public const int KMS_OPCODE_PING           = 111;
        public const int KMS_OPCODE_PINGEX         = 222;

        public const int KMS_OPCODE_KIS_KILL       = 666;
        public const int KMS_OPCODE_KIS_CHANGEDDEVICE = 667;
        public const int KMS_OPCODE_KIS            = 7927;

        /// <summary>
        /// Router requests share this group.
        /// </summary>
        public const int KMS_OPCODE_ROUTER_CHECKSYSTEM           = 555;
        public const int KMS_OPCODE_ROUTER_ALLOCRELAYSERVER      = 777;
        public const int KMS_OPCODE_ROUTER_GETMAINAGENTIDENTIFIER= 801;

        /// <summary>
        /// Relay requests run in sequence from 1000 to 1003.
        /// </summary>
        public const int KMS_OPCODE_RELAY_REGIST                 = 1000;
        public const int KMS_OPCODE_RELAY_GETLISTHOSTINFO        = 1001;
        public const int KMS_OPCODE_RELAY_UPDATEINDEXINGSTATUS   = 1002;
        public const int KMS_OPCODE_RELAY_GETLISTINDEXINGSTATUS  = 1003;

        /// <summary>
        /// Bypass and agent transaction and file-transfer requests start at 2000.
        /// </summary>
        public const int KMS_OPCODE_BYPASS                       = 2000;
        public const int KMS_OPCODE_AGENT_CALLTRANSACTION        = 2002;
        public const int KMS_OPCODE_AGENT_DOWNLOADFILE           = 2003;
        public const int KMS_OPCODE_AGENT_UPLOADFILE             = 2004;


        public const int KMS_OPCODE_AGENT_NOTIFY                 = 3000;
    }
}
