using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading;

namespace PPTranslationCSharp
{
    /// <summary>
    /// Delegates by which hosts receive the credit line, result links, errors and completion.
    /// </summary>
    public delegate void CopyrightCallback(String result);
    public delegate void LinkCallback(String result);
    public delegate void ErrorCallback(String result);
    public delegate void CompleteCallback_ForGDict();

    public delegate void DictToTransCallback(int DictSource);

    /// <summary>
    /// Looks a text up in the Google, Baidu or Yahoo dictionary. Asked for the link only, it hands
    /// the dictionary page link to the Link callback at once, on the caller's thread; otherwise it
    /// fetches and parses the page on a worker thread and hands the outcome to the Result,
    /// NetWork and Copyright callbacks.
    /// </summary>
    public class PPTranslation
    {
        // Dictionary types, numbered as the host numbers them
        private const int DICT_GOOGLE = 1;
        private const int DICT_BAIDU = 2;
        private const int DICT_YAHOO = 3;
        private const int DICT_YAHOO_AND_GOOGLE = 7;

        // The host's language codes for the PPDefine.BAIDU_* ids, BAIDU_ARA to BAIDU_VIE
        private static readonly string[] mBaiduLangCodes = { "ar", "de", "ru", "fr", "ko", "pt", "ja", "th", "wyw", "es", "it", "en", "zh-TW", "zh-CN", "nl", "el", "et", "bg", "pl", "da", "fi", "cs", "ro", "sv", "sl", "hu", "vi" };

        private YahooTranslation mYahoo = new YahooTranslation();
        private OldBaiduTranslation mBaidu = new OldBaiduTranslation();
        private Semaphore mSearchSlots;
        private int mSearchId = 0;
        private TheadCallback mTheadCallback;

        private ResultCallback mResultCallback;
        private ErrorCallback mNetWorkCallback;
        private CopyrightCallback mCopyrightCallback;
        private LinkCallback mLinkCallback;

        /// <summary>
        /// initSize is how many searches may fetch at once; a further one waits for a free slot.
        /// </summary>
        public PPTranslation(int initSize)
        {
            mSearchSlots = new Semaphore(initSize, initSize);
            mTheadCallback = new TheadCallback(OnSearchDone);
        }

        public void Register_Result_Callback(ResultCallback callback)
        {
            mResultCallback = callback;
        }

        public void Register_NetWork_Callback(ErrorCallback callback)
        {
            mNetWorkCallback = callback;
        }

        public void Register_Copyright_Callback(CopyrightCallback callback)
        {
            mCopyrightCallback = callback;
        }

        public void Register_Link_Callback(LinkCallback callback)
        {
            mLinkCallback = callback;
        }

        /// <summary>
        /// Searches still running hand nothing over once they are stopped.
        /// </summary>
        public void StopAllDictionarySearch()
        {
            Interlocked.Increment(ref mSearchId);
        }

        public void PPDictionaryRelease()
        {
            StopAllDictionarySearch();
            mResultCallback = null;
            mNetWorkCallback = null;
            mCopyrightCallback = null;
            mLinkCallback = null;
        }

        /// <summary>
        /// srcLang and dstLang are the host's language codes ("en", "zh-TW", "ja", ...). An empty
        /// text, an unknown dictionary type or a pair the dictionary has no page for gives
        /// PARAMETER_INVALID and no callback. Google pages are only given as links.
        /// </summary>
        public long PPTranslation_GetDictResult(int dictType, string uiLangCode, string srcLang, string dstLang, int uiLang, string text, bool bLinkOnly)
        {
            MyTracer.WriteLine("PPTranslation_GetDictResult... dictType=" + dictType + ", " + srcLang + " to " + dstLang);
            if (text == null || text.Length == 0)
                return PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID;

            PPResultObject mPPResObj = new PPResultObject();
            int src = -1;
            int dst = -1;
            switch (dictType)
            {
                case DICT_GOOGLE:
                    if (!bLinkOnly || String.IsNullOrEmpty(srcLang) || String.IsNullOrEmpty(dstLang))
                        return PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID;
                    mPPResObj.Link = "https://translate.google.com/?hl=" + uiLangCode + "&sl=" + srcLang + "&tl=" + dstLang + "&text=" + Uri.EscapeDataString(text) + "&op=translate";
                    break;
                case DICT_BAIDU:
                    src = GetLangId(mBaiduLangCodes, srcLang);
                    dst = GetLangId(mBaiduLangCodes, dstLang);
                    if (src < 0 || dst < 0)
                        return PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID;
                    if (bLinkOnly)
                        mPPResObj.Link = "https://fanyi.baidu.com/#" + OldBaiduTranslation.m_LangMappingStr[src] + "/" + OldBaiduTranslation.m_LangMappingStr[dst] + "/" + Uri.EscapeDataString(text);
                    break;
                case DICT_YAHOO:
                case DICT_YAHOO_AND_GOOGLE:
                    // The host looks the pair up in Google when Yahoo has no dictionary for it.
                    src = GetLangId(YahooTranslation.mLanguageCodeMapping, srcLang);
                    dst = GetLangId(YahooTranslation.mLanguageCodeMapping, dstLang);
                    if (!mYahoo.IsValidDictionary(src, dst))
                        return PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID;
                    if (bLinkOnly)
                    {
                        mYahoo.GetYahooDictLink(uiLangCode, src, dst, uiLang, text, ref mPPResObj.Link);
                        if (mPPResObj.Link == null)
                            return PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID;
                    }
                    break;
                default:
                    return PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID;
            }

            if (bLinkOnly)
            {
                OnSearchDone(mPPResObj);
                return PPDefine.PPTRANSLATION_ERROR_SUCCESS;
            }

            int searchId = mSearchId;
            Thread searchThread = new Thread(() => Search(searchId, dictType, src, dst, uiLang, text, mPPResObj));
            searchThread.IsBackground = true;
            searchThread.Start();
            return PPDefine.PPTRANSLATION_ERROR_SUCCESS;
        }

        private static int GetLangId(string[] langCodes, string langCode)
        {
            for (int i = 0; i < langCodes.Length; i++)
            {
                if (String.Equals(langCodes[i], langCode, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        // Worker thread: fetches and parses one search, then hands it over unless it was stopped.
        private void Search(int searchId, int dictType, int src, int dst, int uiLang, string text, PPResultObject mPPResObj)
        {
            mSearchSlots.WaitOne();
            try
            {
                if (dictType == DICT_BAIDU)
                {
                    string json = "";
                    mPPResObj.ErrorCode = mBaidu.GetJsonString(src, dst, text, ref json);
                    if (mPPResObj.ErrorCode == PPDefine.PPTRANSLATION_ERROR_SUCCESS)
                    {
                        mPPResObj.ErrorCode = mBaidu.DictionaryParse(json, ref mPPResObj.DictResult, src, dst);
                        mBaidu.BaiduParseTranslatedResult(json, ref mPPResObj.TransResult);
                    }
                }
                else
                {
                    mPPResObj.ErrorCode = mYahoo.GetDictionaryResult(src, dst, uiLang, text, ref mPPResObj.DictResult, ref mPPResObj.Copyright);
                }
            }
            catch (Exception e)
            {
                MyTracer.WriteLine(e.Message);
                mPPResObj.ErrorCode = PPDefine.PPTRANSLATION_ERROR_FAIL;
            }
            finally
            {
                mSearchSlots.Release();
            }

            if (searchId == mSearchId)
                mTheadCallback(mPPResObj);
        }

        // A link goes to the Link callback, a network failure to the NetWork callback, anything
        // else to the Copyright and Result callbacks (an empty result when nothing was found).
        private void OnSearchDone(PPResultObject mPPResObj)
        {
            MyTracer.WriteLine("PPTranslation search done, code=" + mPPResObj.ErrorCode);
            if (mPPResObj.Link != null)
            {
                mLinkCallback?.Invoke(mPPResObj.Link);
            }
            else if (mPPResObj.ErrorCode == PPDefine.PPTRANSLATION_ERROR_NETUNAVAILABLE)
            {
                mNetWorkCallback?.Invoke("Network unavailable");
            }
            else
            {
                if (mPPResObj.Copyright.Length > 0)
                    mCopyrightCallback?.Invoke(mPPResObj.Copyright);
                mResultCallback?.Invoke(mPPResObj.DictResult, mPPResObj.TransResult, mPPResObj.Copyright);
            }
        }
    }
}
