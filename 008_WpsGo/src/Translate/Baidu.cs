using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using PPTranslationCSharp;

namespace WpsGo.Translate
{
	static class Baidu
	{
		public static event EventHandler<BaiduUrlArgs> UrlCallback;
		public static event EventHandler<BaiduUrlArgs> ErrorCallback;
		private const string dllpath = "PPWV/PPWV2BaiduEngine.dll";

		public static int GetBaiduTranslateId(string langCode)
		{
			if (langCode == null) return -1;
			switch (langCode.ToLower())
			{
				case "ar": return 0;
				case "de": return 1;
				case "ru": return 2;
				case "fr": return 3;
				case "ko": return 4;
				case "pt": return 5;
				case "ja": return 6;
				case "th": return 7;
				case "es": return 8;
				case "it": return 9;
				case "en": return 10;
				case "zh-cn": return 11;
				case "zh-tw": return 12;
				case "baidu_wyw": return 13;
				case "nl": return 14;
				case "el": return 15;
				case "et": return 16;
				case "bg": return 17;
				case "pl": return 18;
				case "da": return 19;
				case "fi": return 20;
				case "cs": return 21;
				case "ro": return 22;
				case "sv": return 23;
				case "sl": return 24;
				case "hu": return 25;
				case "vi": return 26;
				case "zh-hk":
				case "baidu_yue": return 27;
				case "id": return 28;
				case "ms": return 29;
				case "ca": return 30;
				case "eu": return 31;
				case "tl": return 32;
				case "gl": return 33;
				case "hr": return 34;
				case "is": return 35;
				case "lt": return 36;
				case "no": return 37;
				case "sk": return 38;
				case "tr": return 39;
				case "sr": return 40;
				case "uk": return 41;
				case "ta": return 42;
				case "bs": return 43;
				case "sq": return 44;
				case "az": return 45;
				case "be": return 46;
				case "ceb": return 47;
				case "co": return 48;
				case "eo": return 49;
				case "ht": return 50;
				case "ne": return 51;
				case "jw": return 52;
				case "lv": return 53;
				case "sw": return 54;
				case "mk": return 55;
				case "ps": return 56;
				case "hi": return 57;
			}
			return -1;
		}

		[DllImport(dllpath, CallingConvention = CallingConvention.StdCall)]
		private static extern bool PPBD_Initial(ref uint dwServiceID,bool bDumpLog);

		[DllImport(dllpath, CallingConvention = CallingConvention.StdCall)]
		private static extern bool PPBD_Uninitial(uint dwServiceID);

		[DllImport(dllpath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern int PPBD_Translate(uint dwServiceID, int srcLang, int dstLang, string pSrcText, ref IntPtr pwszResultText);

		[DllImport(dllpath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern int PPBD_Dictionary(uint dwServiceID, int srcLang, int dstLang, string pSrcText, ref IntPtr pwszResultText);

		[DllImport(dllpath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern void PPBD_FreeMemory(uint dwServiceID, IntPtr lpText);

		private static uint m_dwServiceId = 0;

		public enum BaiduResult
		{
			PPTRANSLATION_ERROR_SUCCESS = 0,
			PPTRANSLATION_DICT_TYPE_ERROR = 1,
			PPTRANSLATION_CALLBACK_UNASSIGN_ERROR = 2,
			PPTRANSLATION_ERROR_ISBUSY = 3,
			PPTRANSLATION_NEED_GOOGLE_TRANSLATION = 4,
			PPTRANSLATION_ERROR_FAIL = 5,
			PPTRANSLATION_ERROR_NETUNAVAILABLE = 6,
			PPTRANSLATION_ERROR_PARAMETER_INVALID = 7,
			PPTRANSLATION_ERROR_NOT_ENOUGH_MEMORY = 8,
			PPDICTIONARY_ERROR_PARSINGERROR = 9,
			PPTRANSLATION_PREV_CALL_CANCEL = 10,
			// The name the dictionary and translation wrappers give 4: a pair they do not translate.
			PPTRANSLATION_ERROR_LANGUAGE_NOT_TRANSLATE = PPTRANSLATION_NEED_GOOGLE_TRANSLATION
		}

		private static PPTranslationCSharp.PPTranslation PPDictObj;
		private static bool isInited = false;
		private static readonly object translate_lock = new object();

		private enum PPDictList
		{
			mGoogleTranslation = 0,
			mGoogle = 1,
			mBaidu = 2,
			mYahoo = 3,
			mTranStar = 4,
			mStarDict = 5,
			mLingoes = 6,
			mYahooAndGoogle = 7
		}

		public static readonly List<string> BaiduLangList = new List<string>() { "ar", "de", "ru", "fr", "ko", "pt", "ja", "th", "wyw", "es", "it", "en", "zh-TW", "zh-CN", "nl", "el" };

		public static bool Init(bool bDumpLog)
		{
			if (!isInited)
			{
				isInited = true;
				int initSize = 5;
				PPDictObj = new PPTranslationCSharp.PPTranslation(initSize);
				PPDictObj.Register_Result_Callback(new PPTranslationCSharp.ResultCallback(PPDict_Result));
				PPDictObj.Register_NetWork_Callback(new PPTranslationCSharp.ErrorCallback(PPDict_NetWorkError));
				PPDictObj.Register_Copyright_Callback(new PPTranslationCSharp.CopyrightCallback(PPDict_Copyright));
				PPDictObj.Register_Link_Callback(new PPTranslationCSharp.LinkCallback(PPDict_Link));

				bool ret = PPBD_Initial(ref m_dwServiceId, bDumpLog);
				// A failed start is tried again by the next Init.
				isInited = ret;
				return ret;
			}
			else
			{
				return true;
			}
		}

		public static bool UnInit()
		{
			isInited = false;
			PPDictObj?.StopAllDictionarySearch();
			PPDictObj?.PPDictionaryRelease();
			if (m_dwServiceId == 0)
			{
				return true;
			}

			bool released = PPBD_Uninitial(m_dwServiceId);
			// The released id is not used again; Translate and Dictionary check for 0.
			m_dwServiceId = 0;
			return released;
		}

		public static int Dictionary(int iSrcLang, int iDestLang, string strSrcText, out string resultText)
		{
			int ret = 0;
			resultText = string.Empty;

			if (m_dwServiceId == 0)
			{
				return ret;
			}

#if DEBUG
			Debug.Write("PPBD_Dictionary");
#endif
			IntPtr retText = IntPtr.Zero;
			ret = PPBD_Dictionary(m_dwServiceId, iSrcLang, iDestLang, strSrcText, ref retText);
			if (ret == 0)
			{
				resultText = Marshal.PtrToStringUni(retText);
			}
			FreeText(retText);
#if DEBUG
			Debug.Write("PPBD_Dictionary done");
#endif
			return ret;
		}

		public static int Translate(int iSrcLang, int iDestLang, string strSrcText, out string resultText)
		{
			int ret = 0;
			resultText = string.Empty;

			if (m_dwServiceId == 0)
			{
				return ret;
			}
			if (iSrcLang < 0 || iDestLang < 0) return 4;

#if DEBUG
			Debug.Write("PPBD_Translate");
#endif
			IntPtr retText = IntPtr.Zero;
			lock (translate_lock)
			{
				ret = PPBD_Translate(m_dwServiceId, iSrcLang, iDestLang, strSrcText, ref retText);
				if (ret == 0)
				{
					resultText = Marshal.PtrToStringUni(retText);
				}
				FreeText(retText);
			}
#if DEBUG
			Debug.Write("PPBD_Translate done");
#endif
			return ret;
		}

		public static int BaiduDictionaryWV2(string srcLang, string destLang, string strSrcText, int uiLang)
		{
			PPDictObj.StopAllDictionarySearch();

			if (srcLang == "uz" || destLang == "uz") return 4;
			long ret = PPDictObj.PPTranslation_GetDictResult((int)PPDictList.mBaidu, GetUILanguage2Baidu(uiLang), srcLang, destLang, (int)uiLang, strSrcText, true);
			return (int)ret;
		}

		public static int GoogleDictionaryWV2(string srcLang, string destLang, string strSrcText, int uiLang)
		{
			PPDictObj.StopAllDictionarySearch();
			if (!GoogleDictionary.TestValid(srcLang, destLang))
			{
				Debug.WriteLine("PPDictionary_IsValidDictionary failed");
				return 6;
			}

			int yahooOrBingInt = (srcLang == "en" && destLang == "zh-TW") ? (int)PPDictList.mYahooAndGoogle : (int)PPDictList.mGoogle;
			string uIlanguage = GetUILanguage2Google(uiLang);
			long ret = PPDictObj.PPTranslation_GetDictResult(yahooOrBingInt, uIlanguage, srcLang, destLang, (int)uiLang, strSrcText, true);
			if (yahooOrBingInt == (int)PPDictList.mYahooAndGoogle && ret == PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID)
			{
				ret = PPDictObj.PPTranslation_GetDictResult(((int)PPDictList.mGoogle), uIlanguage, srcLang, destLang, (int)uiLang, strSrcText, true);
			}
			return (int)ret;
		}

		public static void ForceStop()
		{
			PPDictObj.StopAllDictionarySearch();
		}

		public static bool FreeText(IntPtr pwszResultText)
		{
			if (m_dwServiceId != 0)
			{
				PPBD_FreeMemory(m_dwServiceId, pwszResultText);
			}
			return true;
		}

		private static void PPDict_Result(string DictResult, string TransResult, string Copyright)
		{
		}

		private static void PPDict_NetWorkError(string msg)
		{
			ErrorCallback?.Invoke(null, new BaiduUrlArgs() { URL = msg });
		}

		private static void PPDict_Copyright(string msg)
		{
		}

		private static void PPDict_Link(string DictLink)
		{
			UrlCallback?.Invoke(null, new BaiduUrlArgs() { URL = DictLink });
		}

		private static string GetUILanguage2Baidu(int uILang)
		{
			switch (uILang)
			{
				case 1: return "en";
				case 2: return "zh-CN";
				case 3: return "zh-TW";
				case 4: return "ja";
				default: return "en";
			}
		}

		private static string GetUILanguage2Google(int uILang)
		{
			switch (uILang)
			{
				case 1: return "en";
				case 2: return "zh-CN";
				case 3: return "zh-TW";
				case 4: return "ja";
				default: return "en";
			}
		}
	}
}
