/*
 * Wraps a native translation library through P/Invoke, following the same flow as the dictionary
 * wrapper but with its own id scheme. GetPPTranslateId maps tags through a fixed table in which
 * some aliases share an id, and GetUiLangId picks the interface language. Init and UnInit toggle
 * isInited so the native initializer runs once per cycle. TranslateContext rejects oversize text,
 * then takes a static lock around the native validity check, the translation, the string copies
 * and the buffer release. It then maps the native return code onto Result. FreeDictionaryResult
 * exposes the native release call directly, without that lock.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Result = WpsGo.Translate.Baidu.BaiduResult;

namespace WpsGo.Translate
{
    static class GoogleTranslate
    {
        /// <summary>
        /// Relative path that DllImport uses to load the translation library when the first native
        /// method is called.
        /// </summary>
        const string TRANSLATE_DLL = "PPWV/PPWV2Translation.dll";
        /// <summary>
        /// Upper bound on pStrText.Length in UTF-16 code units; TranslateContext checks it before
        /// taking the lock.
        /// </summary>
        public const int PPTRANSLATION_MOST_CHARACTERS_SUPPORT = 32778;

        /// <summary>
        /// Set by Init and cleared by UnInit; it decides whether those methods call into the native
        /// library.
        /// </summary>
        static bool isInited = false;

        /// <summary>
        /// 獲取PPTranslation中的語言代碼ID
        /// </summary>
        /// <param name="langCode">IANA language code, https://www.techonthenet.com/js/language_tags.php</param>
        /// <returns>-1 if unrecongnized language</returns>
        public static int GetPPTranslateId(string langCode)
        {
            // This null check must come first, because ToLower below would throw on null.
            if (langCode == null)
                return -1;

            // Lower-casing makes "ZH-CN" match "zh-cn" and return 7. These ids are not positions
            // in GoogleDictList: "en" is 13 here but 9 in GoogleDictionary, so ids from one class
            // must not be passed to the other.
            switch (langCode.ToLower())
            {
                case "af": return 1;
                case "sq": return 2;
                case "ar": return 3;
                case "be": return 4;
                case "bg": return 5;
                case "ca": return 6;
                case "zh-cn": return 7;
                case "zh-tw": return 8;
                case "hr": return 9;
                case "cs": return 10;
                case "da": return 11;
                case "nl": return 12;
                case "en": return 13;
                case "et": return 14;
                // Alias tags fall through to a shared id, so "tl" and "fil" both give 15, "he" and
                // "iw" give 21, and "jv" and "jw" give 64.
                case "tl":
                case "fil": return 15;  //Filipino, Tagalog
                case "fi": return 16;
                case "fr": return 17;
                case "gl": return 18;
                case "de": return 19;
                case "el": return 20;
                case "he":
                case "iw": return 21; //Hebrew, Old Hebrew
                case "hi": return 22;
                case "hu": return 23;
                case "is": return 24;
                case "id": return 25;
                case "ga": return 26;
                case "it": return 27;
                case "ja": return 28;
                case "ko": return 29;
                case "lv": return 30;
                case "lt": return 31;
                case "mk": return 32;
                case "ms": return 33;
                case "mt": return 34;
                case "no": return 35;
                case "fa": return 36;
                case "pl": return 37;
                case "pt": return 38;
                case "ro": return 39;
                case "ru": return 40;
                case "sr": return 41;
                case "sk": return 42;
                case "sl": return 43;
                case "es": return 44;
                case "sw": return 45;
                case "sv": return 46;
                case "th": return 47;
                case "tr": return 48;
                case "uk": return 49;
                case "vi": return 50;
                case "cy": return 51;
                case "yi": return 52;
                case "hy": return 53;
                case "az": return 54;
                case "eu": return 55;
                case "bn": return 56;
                case "bs": return 57;
                case "ceb": return 58;
                case "eo": return 59;
                case "ka": return 60;
                case "gu": return 61;
                case "ht": return 62;
                case "hmn": return 63;
                case "jv":
                case "jw": return 64; //Javanese
                case "kn": return 65;
                case "km": return 66;
                case "lo": return 67;
                case "la": return 68;
                case "mr": return 69;
                case "ta": return 70;
                case "te": return 71;
                case "ur": return 72;
                case "ne": return 73;
                case "uz": return 74;
                case "co": return 75;
                case "ps": return 76;
            }

            // Reached for any tag the switch does not list, including an empty string.
            return -1;
        }

        public static int GetUiLangId(string langCode)
        {
            // The match is exact and case-sensitive, with no lower-casing unlike GetPPTranslateId,
            // so "EN-US" or null falls to the default id 1.
            switch(langCode)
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
        /// Returns void, so unlike the dictionary initializer there is no code for Init to log.
        /// </summary>
        [DllImport(TRANSLATE_DLL, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPTranslation_Initialize(bool bDumpLog);

        [DllImport(TRANSLATE_DLL, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPTranslation_UnInitialize();

        [DllImport(TRANSLATE_DLL, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PPTranslation_IsValidTranslation(int srcLang, int dstLang);

        /// <summary>
        /// On a zero return, both ref pointers hold native UTF-16 strings; TranslateContext
        /// releases them with PPTranslation_FreeTranslateResult after copying.
        /// </summary>
        [DllImport(TRANSLATE_DLL, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] //Unicode
        private static extern int PPTranslation_GetTranslateResult(int srcLang, int dstLang, int uiLang, string pSrcText, ref IntPtr pResultText, ref IntPtr pCopyright);

        [DllImport(TRANSLATE_DLL, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPTranslation_FreeTranslateResult(ref IntPtr pResultText, ref IntPtr pCopyright);

        /// <summary>
        /// Shared by every TranslateContext call; Init, UnInit and FreeDictionaryResult do not take
        /// it.
        /// </summary>
        static readonly object translate_lock = new object();

        /// <param name="bDumpLog">Warning! Just for debug. Must be set to false in production environment.</param>
        public static void Init(bool bDumpLog)
        {
            // Only the first call after startup or after UnInit reaches the native initializer.
            if(!isInited)
                PPTranslation_Initialize(bDumpLog);

            isInited = true;
        }

        public static void UnInit()
        {
            // Calling UnInit without a prior Init makes no native call.
            if (isInited)
                PPTranslation_UnInitialize();

            isInited = false;
        }

        // it uses single thread!!! locking is required
        public static Result TranslateContext(int srcLang, int dstLang, int uiLang, string pStrText, out string resultText, out string copyright)
        {
            Debug.WriteLine("[DictionaryContext]Function Begin");

            WriteLog(WpsCommon.LOG_LEVEL.Verbose,
                string.Format("DictionaryContext()... srcLang={0}, dstLang={1}, uiLang={2}", srcLang, dstLang, uiLang));

            // The out parameters must be set before the early returns; callers get empty strings
            // on every failure.
            resultText = copyright = string.Empty;

            // A null pStrText throws NullReferenceException here. Oversize text is rejected before
            // the lock, so it never waits on other callers.
            if (pStrText.Length > PPTRANSLATION_MOST_CHARACTERS_SUPPORT)
            {
                Debug.WriteLine("Over PPTRANSLATION_MOST_CHARACTERS_SUPPORT");
                WriteLog(WpsCommon.LOG_LEVEL.Error, "pStrText.Length too long.");
                return Result.PPTRANSLATION_ERROR_FAIL;
            }

            Debug.WriteLine("PPDictionary_IsValidDictionary");

            int retCode;

            // The validity check, the translation, the copies and the free all run under one lock,
            // so no other caller enters the native library between them. The early return inside
            // still releases the lock.
            lock (translate_lock)
            {
                if (!PPTranslation_IsValidTranslation(srcLang, dstLang))
                {
                    Debug.WriteLine("PPTranslation_IsValidTranslation failed");
                    WriteLog(WpsCommon.LOG_LEVEL.Error, string.Format("PPTranslation_IsValidTranslation() not valid. srcLang={0}, dstLang={1}", srcLang, dstLang));
                    return Result.PPTRANSLATION_ERROR_LANGUAGE_NOT_TRANSLATE;
                }

                Debug.WriteLine("PPDictionary_GetDictionaryResult");
                // Both pointers start at Zero, so the free call receives Zero for any pointer the
                // native call does not write.
                IntPtr pTranslateResultText = IntPtr.Zero;
                IntPtr pTranslateCopyright = IntPtr.Zero;
                retCode = PPTranslation_GetTranslateResult(srcLang, dstLang, uiLang, pStrText, ref pTranslateResultText, ref pTranslateCopyright);
                // Strings are copied only on success, before the buffers are released.
                if (retCode == 0)
                {
                    resultText = Marshal.PtrToStringUni(pTranslateResultText);
                    copyright = Marshal.PtrToStringUni(pTranslateCopyright);
                }

                // Runs on success and failure alike, inside the lock and after the copies; moving
                // it earlier would free the buffers before PtrToStringUni reads them.
                PPTranslation_FreeTranslateResult(ref pTranslateResultText, ref pTranslateCopyright);
            }

            // Error mapping happens outside the lock and uses the retCode captured inside it.
            if (retCode != 0)
            {
                Debug.WriteLine("PPTranslation_GetTranslateResult failed(ErrorCode:" + retCode.ToString() + ")");
                WriteLog(WpsCommon.LOG_LEVEL.Error, "PPTranslation_GetTranslateResult() failed, code=" + retCode.ToString());
                WriteLog(WpsCommon.LOG_LEVEL.Verbose, "Failed pStrText=" + pStrText);
                // A code matching a Result member passes through unchanged; any other code becomes
                // PPTRANSLATION_ERROR_FAIL.
                if (Enum.IsDefined(typeof(Result), retCode))
                    return (Result)retCode;
                else
                    return Result.PPTRANSLATION_ERROR_FAIL;
            }

            Debug.WriteLine("[DictionaryContext]Function End");

            return Result.PPTRANSLATION_ERROR_SUCCESS;
        }

        /// <summary>
        /// Forwards to the translation library's release function rather than the dictionary's, and
        /// does not take translate_lock.
        /// </summary>
        public static void FreeDictionaryResult(ref IntPtr pResultText, ref IntPtr pCopyright)
        {
            Debug.WriteLine("[FreeTranslateResult]Function Begin");

            PPTranslation_FreeTranslateResult(ref pResultText, ref pCopyright);

            Debug.WriteLine("[FreeTranslateResult]Function End");
        }

        private static void WriteLog(WpsCommon.LOG_LEVEL level, string log)
        {
            WpsCommon.Logger.WriteLog("PPWV2Translation", level, log);
        }
    }
}
