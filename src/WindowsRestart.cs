/*
 * Shuts down or restarts Windows through ExitWindowsEx, after enabling the process's shutdown
 * privilege. Windows only.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TorvoTec
{
    static class WindowsRestart
    {
        /// <summary>
        /// Pack = 1 keeps Luid right after Count, at offset 4 with no padding, so the struct
        /// matches the one-entry privilege list that AdjustTokenPrivileges reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            /// <summary>
            /// Number of privilege entries that follow; 1 here.
            /// </summary>
            public int Count;
            public long Luid;
            public int Attr;
        }

        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_QUERY = 0x00000008;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, ref long lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr TokenHandle, bool DisableAllPrivileges, ref TokPriv1Luid NewState, int BufferLength, IntPtr PreviousState, IntPtr ReturnLength);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(int uFlags, int dwReason);

        /// <summary>
        /// flg is passed to ExitWindowsEx: 2 (EWX_REBOOT) restarts the system.
        /// </summary>
        public static void DoExitWin(int flg)
        {
            // Filled by OpenProcessToken with the handle of this process's access token.
            IntPtr token = IntPtr.Zero;
            OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref token);
            // Attr enables the privilege; Luid stays 0 until LookupPrivilegeValue fills it.
            TokPriv1Luid privilege = new TokPriv1Luid { Count = 1, Luid = 0, Attr = SE_PRIVILEGE_ENABLED };
            // Passing privilege.Luid by ref writes the id of the shutdown privilege straight into
            // the struct.
            LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref privilege.Luid);
            // With a zero buffer length and null pointers, no previous state is returned.
            AdjustTokenPrivileges(token, false, ref privilege, 0, IntPtr.Zero, IntPtr.Zero);
            // Comes after the privilege is enabled, because ExitWindowsEx needs the shutdown
            // privilege to shut down or restart the system.
            ExitWindowsEx(flg, 0);
        }
    }
}
