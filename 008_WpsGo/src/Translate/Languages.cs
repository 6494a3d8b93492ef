/*
 * Builds the language lists used for dictionary lookup, translation and OCR, and converts between
 * language codes, localized display names from the LangNames resources, and numeric OCR ids.
 * InitLanguages must run before the other list methods: it fills the three service target lists
 * from resource entries, builds OcrLangs from OCR ids 0 to 157, copies OcrLangs into the translate
 * and dictionary target lists, and only then appends vertical OCR entries. The Add and Remove
 * methods later change OcrLangs in place and rename the Chinese and Japanese entries to match.
 * LanguageCodeToString and StringToLanguageCode link codes and resource names in both directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using WpsCommon;
using WpsGo.Properties;
using WpsGo.Tools;

namespace WpsGo.Translate
{
	internal class Languages
	{
		/// <summary>
		/// All six lists stay null until InitLanguages runs. On later runs the first four are
		/// cleared and reused, so existing references see the new contents, while
		/// TargetTranslateLangs and TargetDictLangs are replaced with new list objects.
		/// </summary>
		public static List<LangModel> GoogleDictTargetLangs { get; private set; }
		public static List<LangModel> GoogleTranslateTargetLangs { get; private set; }
		public static List<LangModel> BaiduTargetLangs { get; private set; }
		public static List<LangModel> OcrLangs { get; private set; }
		public static List<LangModel> TargetTranslateLangs { get; private set; }
		public static List<LangModel> TargetDictLangs { get; private set; }
		/// <summary>
		/// Each of the three service lists may receive the same LangModel instance, so changing an
		/// entry in one list changes it in the others.
		/// </summary>
		public static void InitLanguages()
		{
			if (GoogleDictTargetLangs == null)
				GoogleDictTargetLangs = new List<LangModel>();
			else
				GoogleDictTargetLangs.Clear();

			if (GoogleTranslateTargetLangs == null)
				GoogleTranslateTargetLangs = new List<LangModel>();
			else
				GoogleTranslateTargetLangs.Clear();

			if (BaiduTargetLangs == null)
				BaiduTargetLangs = new List<LangModel>();
			else
				BaiduTargetLangs.Clear();


			// List.Sort relies on LangModel's own ordering and throws InvalidOperationException if
			// LangModel provides none.
			List<LangModel> allLangs = GetAllLanguages();
			allLangs.Sort();

			// 橫向
			allLangs.RemoveAll(x => x.Orientation != Orientation.Default);

			// Only Default-orientation entries remain at this point, so resource entries whose
			// keys end in _H or _V never reach the service lists.
			foreach (LangModel lang in allLangs)
			{
				// A negative id means that service has no mapping for the code, so the language is
				// left out of that list only.
				if (GoogleDictionary.GetGoogleDictId(lang.LanguageCode) >= 0)
				{
					GoogleDictTargetLangs.Add(lang);
				}

				if (GoogleTranslate.GetPPTranslateId(lang.LanguageCode) >= 0)
				{
					GoogleTranslateTargetLangs.Add(lang);
				}

				if (Baidu.GetBaiduTranslateId(lang.LanguageCode) >= 0)
				{
					BaiduTargetLangs.Add(lang);
				}
			}

			// ocr語系
			if (OcrLangs == null)
				OcrLangs = new List<LangModel>();
			else
				OcrLangs.Clear();

			// Ids run from 0 to 157 inclusive with defaultNull set, so ids flagged in
			// OcrIdToLanguageCode, and unlisted ids such as 97, 109 and 129, yield null and are
			// skipped. The unlisted ids also log a warning. Many ids share a code: id 3 adds "en",
			// and ids 4 to 8 are then dropped by the set.
			HashSet<string> PPLcodes = new HashSet<string>();
			for (int i = 0; i <= 157; ++i)
			{
				string shortLang = OcrIdToLanguageCode(i.ToString(), true);
				if (!String.IsNullOrEmpty(shortLang))
				{
					if (PPLcodes.Contains(shortLang))
						continue;
					PPLcodes.Add(shortLang);

					// Horizontal orientation gives zh-TW, zh-CN, zh-HK and ja their _H names,
					// because vertical entries are added to this list at the end.
					OcrLangs.Add(new LangModel
					{
						Name = LanguageCodeToString(shortLang, Orientation.Horizontal),
						LanguageCode = shortLang
					});
				}
			}

			TargetTranslateLangs = new List<LangModel>();
			TargetDictLangs = new List<LangModel>();

			// Each entry is cloned, so renaming the translate copy leaves the OCR entry's _H name
			// unchanged. The dictionary copy is cloned again, so the two target lists share no
			// instances.
			foreach (LangModel lang in OcrLangs)
			{
				LangModel trLang = (LangModel)lang.Clone();
				if (trLang.LanguageCode == "zh-TW")
					trLang.Name = LangNames.IDS_TRAN_CHINESE_TRADITIONAL;
				else if (trLang.LanguageCode == "zh-CN")
					trLang.Name = LangNames.IDS_TRAN_CHINESE_SIMPLIFIED;
				else if (trLang.LanguageCode == "zh-HK")
					trLang.Name = LangNames.IDS_TRAN_CHINESE_HONGKONG;
				else if (trLang.LanguageCode == "ja")
					trLang.Name = LangNames.IDS_TRAN_JAPANESE;

				TargetTranslateLangs.Add(trLang);

				LangModel dictLang = (LangModel)trLang.Clone();
				TargetDictLangs.Add(dictLang);
			}

			TargetTranslateLangs.Sort();
			TargetDictLangs.Sort();

			// The vertical entries are added after the target lists were copied, so those lists
			// never contain vertical entries.
			AddVerticalToOcrNow();
			OcrLangs.Sort();
		}

		/// <summary>
		/// The init loop already produces "hi" (id 86) and "zh-HK" (id 1), so this adds an entry
		/// only after RemoveHindiHkFromOcr has taken it out. It returns true if either code was
		/// added and sorts only in that case.
		/// </summary>
		public static bool AddHindiHkToOcr()
		{
			if (OcrLangs == null)
			{
				WriteLog(LOG_LEVEL.WARN, "AddHindiHkToOcr() OcrLangs is null.");
				return false;
			}

			bool added = false;
			if (!OcrLangs.Exists(x => x.LanguageCode == "hi"))
			{
				OcrLangs.Add(new LangModel { Name = LangNames.IDS_TRAN_HINDI, LanguageCode = "hi" });
				added = true;
			}
			if (!OcrLangs.Exists(x => x.LanguageCode == "zh-HK"))
			{
				OcrLangs.Add(new LangModel { Name = LangNames.IDS_TRAN_CHINESE_HONGKONG, LanguageCode = "zh-HK" });
				added = true;
			}

			if (added)
				OcrLangs.Sort();

			return added;
		}

		/// <summary>
		/// RemoveAll matches on the code alone, so it also removes the vertical zh-HK entry added
		/// for id 1. It returns true if anything was removed.
		/// </summary>
		public static bool RemoveHindiHkFromOcr()
		{
			if (OcrLangs == null)
			{
				WriteLog(LOG_LEVEL.WARN, "RemoveHindiHkFromOcr() OcrLangs is null.");
				return false;
			}

			int count = OcrLangs.RemoveAll(x => x.LanguageCode == "hi");
			count += OcrLangs.RemoveAll(x => x.LanguageCode == "zh-HK");

			return (count > 0);
		}

		/// <summary>
		/// Ids 0, 1, 2 and 18 map to zh-CN, zh-HK, zh-TW and ja. Entries are appended without a
		/// duplicate check or a sort, so callers must guard against repeats and sort afterwards.
		/// OcrLangs must already exist.
		/// </summary>
		private static void AddVerticalToOcrNow()
		{
			int[] vertId = new int[] { 0, 1, 2, 18 };
			foreach (int id in vertId)
			{
				string vertLang = OcrIdToLanguageCode(id.ToString(), true);
				OcrLangs.Add(new LangModel
				{
					Name = LanguageCodeToString(vertLang, Orientation.Vertical),
					LanguageCode = vertLang,
					Orientation = Orientation.Vertical
				});
			}
		}

		/// <summary>
		/// This runs only when no vertical entry is present, so repeated calls don't duplicate
		/// entries. It first gives the four horizontal entries their _H names so they can be told
		/// apart from the new _V ones. OcrLangs must already be set. It returns false when vertical
		/// entries already exist.
		/// </summary>
		public static bool AddVertivalToOcr()
		{
			if (!OcrLangs.Exists(x => x.Orientation == Orientation.Vertical))
			{
				foreach (LangModel lang in OcrLangs)
				{
					if (lang.LanguageCode == "zh-TW")
						lang.Name = LangNames.IDS_TRAN_CHINESE_TRADITIONAL_H;
					else if (lang.LanguageCode == "zh-CN")
						lang.Name = LangNames.IDS_TRAN_CHINESE_SIMPLIFIED_H;
					else if (lang.LanguageCode == "zh-HK")
						lang.Name = LangNames.IDS_TRAN_CHINESE_HONGKONG_H;
					else if (lang.LanguageCode == "ja")
						lang.Name = LangNames.IDS_TRAN_JAPANESE_H;
				}
				AddVerticalToOcrNow();
				OcrLangs.Sort();

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// The plain names are restored even when no vertical entry was removed. The return value
		/// reports only whether something was removed.
		/// </summary>
		public static bool RemoveVerticalFromOcr()
		{
			int count = OcrLangs.RemoveAll(x => x.Orientation == Orientation.Vertical);
			foreach (LangModel lang in OcrLangs)
			{
				if (lang.LanguageCode == "zh-TW")
					lang.Name = LangNames.IDS_TRAN_CHINESE_TRADITIONAL;
				else if (lang.LanguageCode == "zh-CN")
					lang.Name = LangNames.IDS_TRAN_CHINESE_SIMPLIFIED;
				else if (lang.LanguageCode == "zh-HK")
					lang.Name = LangNames.IDS_TRAN_CHINESE_HONGKONG;
				else if (lang.LanguageCode == "ja")
					lang.Name = LangNames.IDS_TRAN_JAPANESE;
			}

			return (count > 0);
		}

		/// <summary>
		/// Null or empty input returns an empty string. Any exception, such as
		/// CultureNotFoundException for a code CultureInfo doesn't know, is logged and also gives
		/// an empty string.
		/// </summary>
		public static string LanguageCodeToString(string languageCode, Orientation orientation = Orientation.Default)
		{
			if (string.IsNullOrEmpty(languageCode))
			{
				WriteLog(LOG_LEVEL.INFO, "Language code is empty!");
				return string.Empty;
			}

			try
			{
				// Lowercasing lets mixed-case input such as "zh-TW" match the lowercase
				// comparisons below.
				languageCode = languageCode.ToLower();
				if (languageCode == "zh-tw")
				{
					if (orientation == Orientation.Horizontal)
						return LangNames.IDS_TRAN_CHINESE_TRADITIONAL_H;
					else if (orientation == Orientation.Vertical)
						return LangNames.IDS_TRAN_CHINESE_TRADITIONAL_V;
					else
						return LangNames.IDS_TRAN_CHINESE_TRADITIONAL;
				}
				else if (languageCode == "zh-cn")
				{
					if (orientation == Orientation.Horizontal)
						return LangNames.IDS_TRAN_CHINESE_SIMPLIFIED_H;
					else if (orientation == Orientation.Vertical)
						return LangNames.IDS_TRAN_CHINESE_SIMPLIFIED_V;
					else
						return LangNames.IDS_TRAN_CHINESE_SIMPLIFIED;
				}
				else if (languageCode == "zh-hk")
				{
					if (orientation == Orientation.Horizontal)
						return LangNames.IDS_TRAN_CHINESE_HONGKONG_H;
					else if (orientation == Orientation.Vertical)
						return LangNames.IDS_TRAN_CHINESE_HONGKONG_V;
					else
						return LangNames.IDS_TRAN_CHINESE_HONGKONG;
				}
				else if (languageCode == "ja")
				{
					if (orientation == Orientation.Horizontal)
						return LangNames.IDS_TRAN_JAPANESE_H;
					else if (orientation == Orientation.Vertical)
						return LangNames.IDS_TRAN_JAPANESE_V;
					else
						return LangNames.IDS_TRAN_JAPANESE;
				}
				else if (languageCode == "bn")
					return LangNames.IDS_TRAN_BENGALI;
				else if (languageCode == "ceb")
					return LangNames.IDS_TRAN_CEBUANO;
				else if (languageCode == "hmn")
					return LangNames.IDS_TRAN_HMONG;
				else if (languageCode == "ht")
					return LangNames.IDS_TRAN_HAITIANCREOLE;
				else if (languageCode == "jw")
					return LangNames.IDS_TRAN_JAVANESE;
				else if (languageCode == "iw")
					return LangNames.IDS_TRAN_HEBREW;
				else if (languageCode == "sw")
					return LangNames.IDS_TRAN_SWAHILI;
				else if (languageCode == "tl")
					return LangNames.IDS_TRAN_FILIPINO;
				else if (languageCode == "zu")
					return LangNames.IDS_TRAN_ZULU;
				else if (languageCode == "fy")
					return LangNames.IDS_TRAN_FRISIAN;
				else if (languageCode == "su")
					return LangNames.IDS_TRAN_SUNDANESE;
				else if (languageCode == "bu")
					return LangNames.IDS_TRAN_BURMESE;
				else if (languageCode == "yi")
					return LangNames.IDS_TRAN_YIDDISH;
				else if (languageCode == "eo")
					return LangNames.IDS_TRAN_ESPERANTO;
				else if (languageCode == "la")
					return LangNames.IDS_TRAN_LATIN;
				else if (languageCode == "mk")
					return LangNames.IDS_TRAN_MACEDONIAN;
				else if (languageCode == "az")
					return LangNames.IDS_TRAN_AZERBAIJANI;

				// For other codes the resource key comes from the culture's English name. For
				// example, "fr" gives EnglishName "French", which becomes key "IDS_TRAN_FRENCH".
				// If no resource has that key, the culture name itself, here "fr", is returned.
				var culture = new CultureInfo(languageCode);
				string eName = culture.EnglishName;
				eName = "IDS_TRAN_" + eName.ToUpperInvariant();
				string resourceName = LangNames.ResourceManager.GetString(eName);

				return resourceName ?? culture.Name;
			}
			catch (Exception e)
			{
				WriteLog(LOG_LEVEL.INFO, "Get language name error: " + e.Message);
				return string.Empty;
			}
		}

		/// <summary>
		/// This reverses LanguageCodeToString. It finds the resource key whose value equals the
		/// display text in the given culture, which defaults to the current UI culture. It then
		/// reads the PPLangID constant with that key name as the code. Orientation may already be
		/// set when the method returns null.
		/// </summary>
		public static string StringToLanguageCode(string langInput, out Orientation orientation, CultureInfo cliCulture = null)
		{
			if (cliCulture == null)
				cliCulture = CultureInfo.CurrentUICulture;

			orientation = Orientation.Default;

			string id = FindResourceName(langInput, cliCulture);
			if (!string.IsNullOrEmpty(id))
			{
				try
				{
					// For example, "IDS_TRAN_JAPANESE_V" becomes "IDS_TRAN_JAPANESE" with Vertical
					// orientation before the field lookup.
					if (id.EndsWith("_H"))
					{
						id = id.Substring(0, id.Length - 2);
						orientation = Orientation.Horizontal;
					}
					else if (id.EndsWith("_V"))
					{
						id = id.Substring(0, id.Length - 2);
						orientation = Orientation.Vertical;
					}

					// When PPLangID has no field with this name, the prefix checks map regional or
					// spelling variants to a base code. For example, a key starting with
					// "IDS_TRAN_GERMAN" gives "de".
					var prop = typeof(PPLangID).GetField(id);
					if (prop == null)
					{
						if (id.StartsWith("IDS_TRAN_DUTCH"))
							return "nl";
						else if (id.StartsWith("IDS_TRAN_GERMAN"))
							return "de";
						else if (id.StartsWith("IDS_TRAN_NORWEGIAN"))
							return "no";
						else if (id.StartsWith("IDS_TRAN_PORTUGUESE"))
							return "pt";
						else if (id.StartsWith("IDS_TRAN_RUSSIAN"))
							return "ru";
						else if (id.StartsWith("IDS_TRAN_UZBEK"))
							return "uz";
						else if (id.StartsWith("IDS_TRAN_NEPALI"))
							return "ne";
						else if (id.StartsWith("IDS_TRAN_MONGOLIAN"))
							return "mn";
						else if (id.StartsWith("IDS_TRAN_SINHALA"))
							return "si";
						else if (id.StartsWith("IDS_TRAN_CORSICAN"))
							return "co";
						else if (id.StartsWith("IDS_TRAN_PASHTO"))
							return "ps";
						else if (id.StartsWith("IDS_TRAN_BURMESE"))
							return "bu";
						else if (id.StartsWith("IDS_TRAN_FRISIAN"))
							return "fy";
						else if (id.StartsWith("IDS_TRAN_KYRGYZ"))
							return "ky";
						else if (id.StartsWith("IDS_TRAN_KAZAKH"))
							return "kk";
						else if (id.StartsWith("IDS_TRAN_SUNDANESE"))
							return "su";
						else if (id.StartsWith("IDS_TRAN_AMHARIC"))
							return "am";
						else if (id.StartsWith("IDS_TRAN_ZULU"))
							return "zu";

						Console.WriteLine("Cannot find lang code for id: " + id);
						WriteLog(LOG_LEVEL.WARN, "Cannot find lang code for id: " + id);
						return null;
					}

					// GetRawConstantValue works only on constant fields; for any other field it
					// throws, and the empty catch below turns that into a null result.
					object rid = prop.GetRawConstantValue();
					string plc = rid.ToString();
					return plc;
				}
				catch
				{
				}
			}
			else
			{
				WriteLog(LOG_LEVEL.WARN, "Cannot find lang code for: " + langInput);
			}

			return null;
		}

		/// <summary>
		/// Non-numeric input returns "en" even when defaultNull is set. Ids 900, 901, 902 and 918
		/// are the vertical forms of ids 0, 1, 2 and 18 and give the same codes. With defaultNull
		/// set, the flagged ids return null, and so do unknown ids after the warning.
		/// </summary>
		public static string OcrIdToLanguageCode(string sid, bool defaultNull = false)
		{
			int id;
			if (!int.TryParse(sid, out id))
				return "en"; // Default language is English

			switch (id)
			{
				case 900:
				case 0:
					return "zh-CN";
				case 901:
				case 1:
					return "zh-HK";
				case 902:
				case 2:
					return "zh-TW";
				case 3:
				case 4:
				case 5:
				case 6:
				case 7:
				case 8:
				case 31:
				case 32:
				case 33:
				case 116:
				case 117:
				case 118:
				case 119:
				case 134:
				case 135:
				case 136:
				case 137:
				case 141:
				case 142:
				case 143:
				case 146:
				case 148:
					return "en";
				case 10:
					return "da";
				case 11:
				case 90:
				case 91:
					return "de";
				case 12:
				case 13:
				case 34:
				case 35:
				case 36:
				case 37:
				case 38:
				case 39:
				case 40:
				case 41:
				case 42:
				case 43:
				case 44:
				case 45:
				case 46:
				case 47:
				case 48:
				case 49:
				case 50:
				case 51:
					return "es";
				case 14:
					return "fi";
				case 15:
				case 16:
				case 89:
				case 151:
					return "fr";
				case 17:
					return "it";
				case 9:
				case 71:
				case 72:
				case 73:
				case 74:
				case 75:
				case 76:
				case 77:
				case 78:
				case 79:
				case 80:
				case 81:
				case 82:
				case 83:
				case 84:
				case 138:
				case 139:
				case 140:
					return "ar";
				case 18:
				case 918:
					return "ja";
				case 19:
					return "ko";
				case 20:
					return "nl";
				case 21:
				case 144:
				case 145:
					return "pl";
				case 22:
				case 23:
					return "pt";
				case 24:
				case 149:
					return "ru";
				case 25:
					return "sv";
				case 26:
					if (defaultNull)
						return null;
					return "af";
				case 27:
					return "id";
				case 28:
				case 150:
					return "ms";
				case 29:
					return "ca";
				case 30:
					return "cs";
				case 52:
					return "eu";
				case 53:
					return "tl";
				case 54:
					return "gl";
				case 55:
					return "hr";
				case 56:
					if (defaultNull)
						return null;
					return "zu";
				case 57:
					return "is";
				case 58:
					return "lt";
				case 59:
					return "hu";
				case 60:
					return "no";
				case 61:
					return "ro";
				case 62:
					return "sk";
				case 63:
					return "sl";
				case 64:
					return "vi";
				case 65:
					return "tr";
				case 66:
				case 147:
					if (defaultNull)
						return null;
					return "el";
				case 67:
					return "bg";
				case 68:
				case 158:
					return "sr";
				case 69:
					return "uk";
				case 70:
					if (defaultNull)
						return null;
					return "iw";
				case 85:
					if (defaultNull)
						return null;
					return "fa";
				case 86:
					return "hi";
				case 87:
					return "th";
				case 92:
				case 126:
				case 127:
				case 128:
					return "ta";
				case 93:
					return "bs";
				case 94:
					return "et";
				case 95:
					return "sq";
				case 96:
					if (defaultNull)
						return null;
					return "am";
				case 98:
					return "az";
				case 99:
					return "be";
				case 100:
				case 114:
				case 115:
					if (defaultNull)
						return null;
					return "bn";
				case 101:
					return "ceb";
				case 102:
					return "co";
				case 103:
					return "eo";
				case 104:
					if (defaultNull)
						return null;
					return "fy";
				case 105:
					if (defaultNull)
						return null;
					return "ka";
				case 106:
					if (defaultNull)
						return null;
					return "gu";
				case 107:
					return "ht";
				case 108:
					if (defaultNull)
						return null;
					return "ug";
				case 110:
					if (defaultNull)
						return null;
					return "lo";
				case 111:
					return "ne";
				case 112:
					if (defaultNull)
						return null;
					return "si";
				case 113:
					if (defaultNull)
						return null;
					return "hy";
				case 120:
					return "jw";
				case 121:
					if (defaultNull)
						return null;
					return "km";
				case 122:
					return "lv";
				case 123:
					if (defaultNull)
						return null;
					return "su";
				case 124:
				case 125:
					return "sw";
				case 130:
					if (defaultNull)
						return null;
					return "bo";
				case 131:
					if (defaultNull)
						return null;
					return "mn";
				case 132:
					if (defaultNull)
						return null;
					return "ur";
				case 133:
					if (defaultNull)
						return null;
					return "bu";
				case 152:
					return "uz";
				case 153:
					if (defaultNull)
						return null;
					return "kk";
				case 154:
					if (defaultNull)
						return null;
					return "ky";
				case 155:
					return "mk";
				case 156:
					if (defaultNull)
						return null;
					return "mr";
				case 157:
					return "ps";
			}

			WriteLog(LOG_LEVEL.WARN, string.Format("Unknown ocr id {0}, using English(en).", id));
			return defaultNull ? null : "en";
		}

		/// <summary>
		/// Vertical ids are used only when a last firmware version is known and is at least
		/// SpecialVersions.VerticalVersion. Only the three Chinese codes and "ja" have vertical
		/// ids. For example, "ja" gives 918 on such firmware and 18 otherwise.
		/// </summary>
		public static int LanguageCodeToOcrId(string langCode, bool isVertical)
		{
			var fwVerstion = ClientManager.GetLastFwVersion();
			if (fwVerstion == null)
				isVertical = false;
			else if (isVertical && fwVerstion < SpecialVersions.VerticalVersion)
				isVertical = false;

			// Matching is case-sensitive, and each code picks one of its ids, so "fr" gives 16
			// although 15 also maps to "fr". Unlisted codes, including ones OcrIdToLanguageCode
			// can return such as "el" or "fa", and differently cased ones such as "zh-cn", fall
			// through to 3.
			switch (langCode)
			{
				case "zh-CN":
					return ((isVertical) ? 900 : 0);
				case "zh-HK":
					return ((isVertical) ? 901 : 1);
				case "zh-TW":
					return ((isVertical) ? 902 : 2);
				case "en":
					return 3;
				case "da":
					return 10;
				case "de":
					return 11;
				case "es":
					return 12;
				case "fi":
					return 14;
				case "fr":
					return 16;
				case "it":
					return 17;
				case "ja":
					return ((isVertical) ? 918 : 18);
				case "ko":
					return 19;
				case "nl":
					return 20;
				case "pl":
					return 21;
				case "pt":
					return 23;
				case "ru":
					return 24;
				case "sv":
					return 25;
				case "id":
					return 27;
				case "ms":
					return 28;
				case "ca":
					return 29;
				case "cs":
					return 30;
				case "eu":
					return 52;
				case "tl":
					return 53;
				case "gl":
					return 54;
				case "hr":
					return 55;
				case "is":
					return 57;
				case "lt":
					return 58;
				case "hu":
					return 59;
				case "no":
					return 60;
				case "ro":
					return 61;
				case "sk":
					return 62;
				case "sl":
					return 63;
				case "vi":
					return 64;
				case "tr":
					return 65;
				case "bg":
					return 67;
				case "sr":
					return 68;
				case "uk":
					return 69;
				case "ar":
					return 73;
				case "hi":
					return 86;
				case "th":
					return 87;
				case "ta":
					return 92;
				case "bs":
					return 93;
				case "et":
					return 94;
				case "sq":
					return 95;
				case "az":
					return 98;
				case "be":
					return 99;
				case "ceb":
					return 101;
				case "co":
					return 102;
				case "eo":
					return 103;
				case "ht":
					return 107;
				case "ne":
					return 111;
				case "jw":
					return 120;
				case "lv":
					return 122;
				case "sw":
					return 125;
				case "uz":
					return 152;
				case "mk":
					return 155;
				case "ps":
					return 157;
			}

			WriteLog(LOG_LEVEL.WARN, "Unknown language code " + langCode + ", using English(3).");
			return 3;
		}

		/// <summary>
		/// Matching is exact and case-sensitive. "iw" is the code this class maps to the Hebrew
		/// name.
		/// </summary>
		public static bool IsRTL(string langCode)
		{
			if (langCode == "ar" || langCode == "fa" || langCode == "ur" || langCode == "ps" || langCode == "iw")
				return true;
			else
				return false;
		}

		#region Private Methods

		/// <summary>
		/// One entry is built per resource in the LangNames set for the current UI culture, falling
		/// back to parent cultures when that culture has none. Each code comes from the reverse
		/// lookup and may be null. The regional and spelling variants are then dropped by display
		/// name, so only base-language entries remain.
		/// </summary>
		private static List<LangModel> GetAllLanguages()
		{
			List<LangModel> langs = new List<LangModel>();

			var list = LangNames.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
			Orientation ori;
			foreach (System.Collections.DictionaryEntry item in list)
			{
				langs.Add(new LangModel
				{
					Name = item.Value.ToString(),
					LanguageCode = StringToLanguageCode(item.Value.ToString(), out ori),
					Orientation = ori
				});
			}

			// Remove languages
			langs.RemoveAll(x => x.Name == LangNames.IDS_TRAN_DUTCH_BELGIUM);
			langs.RemoveAll(x => x.Name == LangNames.IDS_TRAN_DUTCH_Netherlands);
			langs.RemoveAll(x => x.Name == LangNames.IDS_TRAN_GERMAN_Luxembourg);
			langs.RemoveAll(x => x.Name == LangNames.IDS_TRAN_GERMAN_new_spelling);
			langs.RemoveAll(x => x.Name == LangNames.IDS_TRAN_NORWEGIAN_Bokmal);
			langs.RemoveAll(x => x.Name == LangNames.IDS_TRAN_NORWEGIAN_Nynorsk);
			langs.RemoveAll(x => x.Name == LangNames.IDS_TRAN_PORTUGUESE_Brazil);
			langs.RemoveAll(x => x.Name == LangNames.IDS_TRAN_PORTUGUESE_Portugal);
			langs.RemoveAll(x => x.Name == LangNames.IDS_TRAN_RUSSIAN_old_spelling);

			return langs;
		}

		/// <summary>
		/// DictionaryEntry is a struct, so when no value matches, FirstOrDefault returns a default
		/// entry with a null Key and the null-conditional call yields null. If several entries
		/// share a value, the one returned depends on the resource set's enumeration order.
		/// </summary>
		private static string FindResourceName(string langName, CultureInfo info)
		{
			var resId = LangNames
				.ResourceManager
				.GetResourceSet(info, true, true)
				.OfType<System.Collections.DictionaryEntry>()
				.FirstOrDefault(x => x.Value.ToString() == langName)
				.Key
				?.ToString();

			return resId;
		}

		/// <summary>
		/// Every message from this class is logged under the "Languages" source.
		/// </summary>
		private static void WriteLog(LOG_LEVEL level, string log)
		{
			Logger.WriteLog("Languages", level, log);
		}

		#endregion
	}
}
