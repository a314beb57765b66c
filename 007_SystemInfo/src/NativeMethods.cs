/*
 * Declares the kernel32 call and flags that GetPowerStatus combines to ask Windows to keep the
 * system awake while power state is read.
 */
using System.Runtime.InteropServices;

namespace SystemInfo
{
    internal static class NativeMethods
    {
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_AWAYMODE_REQUIRED = 0x00000040;

        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(uint esFlags);
    }
}
