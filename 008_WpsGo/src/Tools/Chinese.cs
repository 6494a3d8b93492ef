using System;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.International.Converters.TraditionalChineseToSimplifiedConverter;
using System.Runtime.InteropServices;

namespace WpsGo.Tools
{
    /// <summary>
    /// Chinese单词及基本符号处理操作类
    /// </summary>
    internal static class Chinese
    {
        /// <summary>
        /// These LCMapString declarations are not used by any method here; the conversion goes
        /// through ChineseConverter.
        /// </summary>
        const int LcmapSimplifiedChinese = 0x02000000;
        const int LcmapTraditionalChinese = 0x04000000;
        const int LocaleSystemDefault = 0x0800;
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        static extern int LCMapString(
        int locale,
        int dwMapFlags,
        string lpSrcStr,
        int cchSrc,
        [Out] string lpDestStr,
        int cchDest);

        /// <summary>
        /// 判断一段文字是否含有中文或日文字符
        /// </summary>
        public static bool ContainsChinese(string str)
        {
            //char 类型的 ASCII 码范围为 0 到 65535 ； 十六进制的 0x4e00 等于十进制的 19968 ；十六进制的 0x9fa5 等于十进制的 40869

            string tmp = str;
            // Tests only U+4E00 through U+9FA5. Punctuation, extension blocks and kana give false,
            // and a null str throws.
            for (int i = 0; i < tmp.Length; i++)
            {
                if (Regex.IsMatch(tmp[i].ToString(), "^[\u4E00-\u9FA5]$"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 简繁互换
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string SwapChineseChars(string str)
        {
            // The string is treated as traditional if any hanzi fails IsSimplified. ASCII, digits
            // and spaces are not hanzi, so "abc 中" converts to traditional, while a string with a
            // hanzi outside GB2312 converts to simplified.
            bool isTraditional = false;//假设为简体
            string tmp = str;
            for (int i = 0; i < tmp.Length; i++)
            {
                char chr = tmp[i];
                if (ContainsChinese(chr.ToString()) && !IsSimplified(chr))
                {
                    isTraditional = true;
                }
            }
            if (isTraditional)
            {
                //转换为简体
                return ToSimplified(str);
            }
            else
            {
                //转换为繁体
                return ToTraditional(str);
            }
        }

        /// <summary>
        /// 转换为简体中文
        /// </summary>
        public static string ToSimplified(string argSource)
        {
            // Null, empty or whitespace-only input is returned unchanged rather than converted.
            if (string.IsNullOrWhiteSpace(argSource))
            {
                return argSource;
            }

            String source = ChineseConverter.Convert(argSource, ChineseConversionDirection.TraditionalToSimplified);

            return source;
        }

        /// <summary>
        /// 转换为繁体中文
        /// </summary>
        public static string ToTraditional(string argSource)
        {
            if (string.IsNullOrWhiteSpace(argSource))
            {
                return argSource;
            }
            String source = ChineseConverter.Convert(argSource, ChineseConversionDirection.SimplifiedToTraditional);

            return source;
        }

        //判断输入的字符是否是简体中文
        static bool IsSimplified(char c)
        {
            // Two-byte GB2312 codes with a lead byte of 0xB0–0xF7 and a trail byte of 0xA1–0xFE
            // are the hanzi area. A character with no GB2312 form encodes as "?", one byte, and
            // gives false.
            Encoding sEncoding = Encoding.GetEncoding("GB2312");
            string s = c.ToString();
            var b = sEncoding.GetBytes(s);
            if (b.Length == 2)
            {
                if ((b[0] >= 0xB0) && (b[0] <= 0xF7) && (b[1] >= 0xA1) && (b[1] <= 0xFE))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
