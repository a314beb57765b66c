/*
 * Imports SetThreadExecutionState from kernel32 with its flag values. Callers OR the flags
 * together; ES_CONTINUOUS keeps the requested state until the next call changes it.
 */
using System.Runtime.InteropServices;

namespace KMSCC
{
    internal static class NativeMethods
    {
        // Import SetThreadExecutionState Win32 API and necessary flags
        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(uint esFlags);
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_AWAYMODE_REQUIRED = 0x00000040;
    }

}
