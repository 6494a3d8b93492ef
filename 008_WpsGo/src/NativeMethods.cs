using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace WpsGo
{
    /// <summary>
    /// Windows and network calls shared by the windows and ClientManager.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        /// <summary>
        /// True while any network connection is up; the loopback one does not count.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// The window message another process sends to close WpsGo's dialogs. Every process gets
        /// the same id for the same name.
        /// </summary>
        public static int RegisterCloseMessage()
        {
            return RegisterWindowMessage("WPSGO_CLOSE");
        }
    }
}
