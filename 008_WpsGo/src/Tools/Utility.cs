/*
 * Opens a link through the shell and hashes strings with MD5 into uppercase hex. The link opener
 * logs errors, shows them in a message box and does not rethrow them.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using WpsCommon;
using WpsGo.Properties;

namespace WpsGo.Tools
{
    internal static class Utility
    {

        public static void GoURL(string url, Window parent)
        {
            // UseShellExecute lets the shell open the URL with its default handler instead of
            // treating it as an executable path.
            ProcessStartInfo sInfo = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true,
            };

            try
            {
                Process.Start(sInfo);
            }
            catch (Exception ex)
            {
                // The failure is logged under the "Dictionary" tag and shown in a message box
                // owned by parent.
                Logger.WriteLog("Dictionary", LOG_LEVEL.LV_ERROR, "GoURL() error: " + ex);
                MessageBox.Show(parent, ex.Message, Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static byte[] GetHash(string inputString)
        {
            // Hashes the UTF-8 bytes of the input with MD5, giving 16 bytes.
            using (System.Security.Cryptography.HashAlgorithm algorithm = System.Security.Cryptography.MD5.Create())
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        public static string GetHashString(string inputString)
        {
            // Null, empty or whitespace-only input returns null rather than a hash.
            if (string.IsNullOrWhiteSpace(inputString))
                return null;

            var sb = new StringBuilder();

            // Each byte becomes two uppercase hex digits, so 0x0A gives "0A" and the result has 32
            // characters.
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));

            return sb.ToString();

        }
    }
}
