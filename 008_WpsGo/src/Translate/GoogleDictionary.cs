/*
 * Wraps a native dictionary library through P/Invoke so callers can look up text between two
 * languages. Language tags become numeric ids via GetGoogleDictId, which uses each tag's 1-based
 * position in GoogleDictList, and via GetUiLangId for the interface language. Init and UnInit
 * share the isIninted flag, so repeated Init calls reach the native initializer only once until
 * UnInit clears it. DictionaryContext checks the input length and the language pair, then calls
 * the native lookup. It copies the two returned UTF-16 strings into managed strings, frees the
 * native buffers, and maps the native return code onto Result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Result = WpsGo.Translate.Baidu.BaiduResult;

namespace WpsGo.Translate
{
    internal class GoogleDictionary
    {
        /// <summary>
        /// Relative path that DllImport uses to load the library when the first native method is
        /// called.
        /// </summary>
        const string dllpath = "PPWV/PPWV2Dictionary.dll";
        /// <summary>
        /// Upper bound on pStrText.Length, counted in UTF-16 code units; longer input is rejected
        /// before any native call.
        /// </summary>
        public const int PPTRANSLATION_MOST_CHARACTERS_SUPPORT = 32778;

        /// <summary>
        /// Set by Init and cleared by UnInit; it controls whether those methods call into the
        /// native library.
        /// </summary>
        static bool isIninted = false;

        //https://www.techonthenet.com/js/language_tags.php
        public static readonly List<string> GoogleDictList = new List<string>() { "ar", "bg", "ca", "zh-CN", "zh-TW", "cs", "da", "nl",
            "en", "et", "fi", "fr", "de", "el", "ht", "he", "hi", "hu", "id", "it", "ja", "ko", "lv", "lt", "no", "pl", "pt", "ro", "ru", "sk", "sl", "es", "sv", "th", "tr", "uk", "vi",
            "hr", "af", "sq", "be", "gl", "is", "ga", "mk", "ms", "mt", "sr", "sw", "cy", "az", "eu", "ceb", "co", "fil", "haw", "kk", "mi", "hmn", "sm", "gd", "sn", "so", "tg", "uz", "zu",
            "la"
        };

        /// <summary>
        /// Matches with invariant-culture ignore-case, so "zh-cn" finds "zh-CN" at index 3 and
        /// returns 4, and "en" returns 9. An unknown tag or null returns -1. Because the id is the
        /// list position, inserting or reordering entries in GoogleDictList changes the ids of
        /// later tags.
        /// </summary>
        public static int GetGoogleDictId(string langCode)
        {
            for (int i = 0; i < GoogleDictList.Count; i++)
            {
                if (string.Equals(langCode, GoogleDictList[i], StringComparison.InvariantCultureIgnoreCase))
                    return i + 1;
            }

            return -1;
        }

        /// <summary>
        /// The match is exact and case-sensitive on lower-case tags; any other value, including
        /// null or "EN-US", falls back to 1, the same id as "en-us".
        /// </summary>
        public static int GetUiLangId(string langCode)
        {
            switch (langCode)
            {
                case "en-us": return 1;
                case "zh-cn": return 2;
                case "zh-tw": return 3;
                case "ja-jp": return 4;
                case "ko-kr": return 5;
                case "fr-fr": return 6;
                case "de-de": return 7;
                case "it-it": return 8;
                case "es-es": return 9;
                default: return 1;
            }
        }

        /// <summary>
        /// Its int result is only written to the log by Init.
        /// </summary>
        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall)]
        private static extern int PPDictionary_Initialize(bool bDumpLog);

        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPDictionary_UnInitialize();

        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PPDictionary_IsValidDictionary(int srcLang, int dstLang);
 
        /// <summary>
        /// On a zero return, both ref pointers refer to native UTF-16 strings; DictionaryContext
        /// passes them to PPDictionary_FreeDictionaryResult after copying them.
        /// </summary>
        [DllImport(dllpath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] //Unicode
        private static extern int PPDictionary_GetDictionaryResult(int srcLang, int dstLang, int uiLang, string pSrcText, ref IntPtr pResultText, ref IntPtr pCopyright);

        [DllImport(dllpath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPDictionary_FreeDictionaryResult(ref IntPtr pResultText, ref IntPtr pCopyright);

        /// <param name="bDumpLog">Warning! Just for debug. Must be set to false in production environment.</param>
        public static void Init(bool bDumpLog)
        {
            // Only the first call after startup or after UnInit reaches the native initializer,
            // and its return code is only logged.
            if (!isIninted)
            {
                var ret = PPDictionary_Initialize(bDumpLog);
                WriteLog(WpsCommon.LOG_LEVEL.Info, string.Format("PPDictionary_Initialize() return={0}", ret));
            }

            isIninted = true;
        }

        public static void UnInit()
        {
            // Calling UnInit without a prior Init makes no native call.
            if (isIninted)
                PPDictionary_UnInitialize();

            isIninted = false;
        }

        /// <summary>
        /// Both tags go through GetGoogleDictId, so ("en", "fr") asks the native side about ids (9,
        /// 12). If either tag is unknown, the method returns false without calling native code.
        /// </summary>
        public static bool TestValid(string sourceLangCode, string targetLangCode)
        {
            int srcLang = GetGoogleDictId(sourceLangCode);
            int dstLang = GetGoogleDictId(targetLangCode);

            if (srcLang > 0 && dstLang > 0)
                return PPDictionary_IsValidDictionary(srcLang, dstLang);
            else
                return false;
        }

        /// <summary>
        /// Expects ids that have already been converted, not tags. Both out strings stay empty on
        /// every failure path.
        /// </summary>
        public static Result DictionaryContext(int srcLang, int dstLang, int uiLang, string pStrText, out string resultText, out string copyright)
        {
            Debug.WriteLine("[DictionaryContext]Function Begin");

            WriteLog(WpsCommon.LOG_LEVEL.Verbose,
                string.Format("DictionaryContext()... srcLang={0}, dstLang={1}, uiLang={2}", srcLang, dstLang, uiLang));

            // The out parameters must be assigned before the early returns below; empty strings
            // are what failing callers receive.
            resultText = copyright = string.Empty;

            // A null pStrText throws NullReferenceException here.
            if (pStrText.Length > PPTRANSLATION_MOST_CHARACTERS_SUPPORT)
            {
                Debug.WriteLine("Over PPTRANSLATION_MOST_CHARACTERS_SUPPORT");
                WriteLog(WpsCommon.LOG_LEVEL.Error, "pStrText.Length too long.");
                return Result.PPTRANSLATION_ERROR_FAIL;
            }

            Debug.WriteLine("PPDictionary_IsValidDictionary");

            // A rejected pair returns LANGUAGE_NOT_TRANSLATE before any result buffers are
            // requested.
            if (!PPDictionary_IsValidDictionary(srcLang, dstLang))
            {
                Debug.WriteLine("PPDictionary_IsValidDictionary failed");
                WriteLog(WpsCommon.LOG_LEVEL.Error, string.Format("PPDictionary_IsValidDictionary() not valid. srcLang={0}, dstLang={1}", srcLang, dstLang));
                return Result.PPTRANSLATION_ERROR_LANGUAGE_NOT_TRANSLATE;
            }

            Debug.WriteLine("PPDictionary_GetDictionaryResult");

            // The pointers start at Zero, so the free call below receives Zero for any pointer the
            // native call does not write.
            IntPtr pResultText = IntPtr.Zero;
            IntPtr pCopyright = IntPtr.Zero;
            int ret = PPDictionary_GetDictionaryResult(srcLang, dstLang, uiLang, pStrText, ref pResultText, ref pCopyright);
            if (ret == 0)
            {
                // Strings are copied only on success, while the native buffers still exist.
                resultText = Marshal.PtrToStringUni(pResultText);
                copyright = Marshal.PtrToStringUni(pCopyright);
            }

            // Runs on both success and failure, and must stay after the copies above, because the
            // managed strings no longer depend on the buffers.
            PPDictionary_FreeDictionaryResult(ref pResultText, ref pCopyright);

            if (ret != 0)
            {
                Debug.WriteLine("PPDictionary_GetDictionaryResult failed(ErrorCode:" + ret.ToString() + ")");
                WriteLog(WpsCommon.LOG_LEVEL.Error, "PPDictionary_GetDictionaryResult() failed, code=" + ret.ToString());
                WriteLog(WpsCommon.LOG_LEVEL.Verbose, "Failed pStrText=" + pStrText);

                // A native code that matches a Result member is passed through unchanged; any
                // other code collapses to PPTRANSLATION_ERROR_FAIL.
                if (Enum.IsDefined(typeof(Result), ret))
                    return (Result)ret;
                else
                    return Result.PPTRANSLATION_ERROR_FAIL;
            }

            Debug.WriteLine("[DictionaryContext]Function End");

            WriteLog(WpsCommon.LOG_LEVEL.Verbose, "DictionaryContext()... done.");

            return Result.PPTRANSLATION_ERROR_SUCCESS;
        }

        private static void WriteLog(WpsCommon.LOG_LEVEL level, string log)
        {
            // Tags every entry with the dictionary library's name so its log lines can be told
            // apart from the translation wrapper's.
            WpsCommon.Logger.WriteLog("PPWV2Dictionary", level, log);
        }
    }
}
