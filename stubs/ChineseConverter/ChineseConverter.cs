// Stand-in for the Traditional/Simplified Chinese converter library (ChineseConverter), which no
// registry serves. It has only what WpsGo's Chinese.cs calls, and converts through the Windows
// LCMapString mapping; where that is not available (not Windows) the text comes back unchanged.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.International.Converters.TraditionalChineseToSimplifiedConverter
{
    public enum ChineseConversionDirection
    {
        SimplifiedToTraditional,
        TraditionalToSimplified
    }

    public static class ChineseConverter
    {
        private const int LOCALE_ZH_CN = 0x0804;
        private const uint LCMAP_SIMPLIFIED_CHINESE = 0x02000000;
        private const uint LCMAP_TRADITIONAL_CHINESE = 0x04000000;

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int LCMapStringW(int locale, uint mapFlags, string src, int srcLength, StringBuilder dest, int destLength);

        public static string Convert(string text, ChineseConversionDirection direction)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            uint flags = direction == ChineseConversionDirection.TraditionalToSimplified ? LCMAP_SIMPLIFIED_CHINESE : LCMAP_TRADITIONAL_CHINESE;
            try
            {
                var dest = new StringBuilder(text.Length + 1);
                int length = LCMapStringW(LOCALE_ZH_CN, flags, text, text.Length, dest, dest.Capacity);
                return length > 0 ? dest.ToString(0, length) : text;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return text;
            }
        }
    }
}
