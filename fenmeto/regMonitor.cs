using System;
using System.Runtime.InteropServices;

namespace fenmeto
{
    /// <summary>
    /// Waits on Windows' registry change notification for the test's progress values
    /// under HKCU\SOFTWARE\MellaDor\FendeFen.
    /// </summary>
    static class regMonitor
    {
        /// <summary>
        /// Windows' predefined handle value for HKEY_CURRENT_USER.
        /// </summary>
        private static readonly UIntPtr HKEY_CURRENT_USER = (UIntPtr)0x80000001u;
        private const int KEY_NOTIFY = 0x0010;
        private const int REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, int notifyFilter, IntPtr hEvent, bool asynchronous);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// Returns when a value under the key changes.
        /// </summary>
        internal static void startMonitor()
        {
            IntPtr key;
            // Returns at once if the key cannot be opened, so the caller's loop runs again without
            // waiting.
            if (RegOpenKeyEx(HKEY_CURRENT_USER, @"SOFTWARE\MellaDor\FendeFen", 0, KEY_NOTIFY, out key) != 0)
            {
                return;
            }
            try
            {
                // Synchronous with no event: blocks this thread until a value directly under the
                // key is added, deleted or changed.
                RegNotifyChangeKeyValue(key, false, REG_NOTIFY_CHANGE_LAST_SET, IntPtr.Zero, false);
            }
            finally
            {
                // The key is closed after each notification, so every call waits for exactly one
                // change.
                RegCloseKey(key);
            }
        }
    }
}
