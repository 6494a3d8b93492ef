/*
 * Converts text into a WAV file with the Microsoft Speech Platform synthesizer, choosing the voice
 * by an integer language id. Initialize fills a static table that maps each id to a voice name, a
 * culture name and a prompt id. TTSToAudioFile finds the id through GetLangInfoIndex, speaks the
 * text into the file and turns any exception into one of the negative error codes. The table is
 * shared by all instances, so Initialize must run before any lookup, and Uninitialize drops the
 * table for every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Speech.Synthesis;

namespace ppspttsnet
{
	public class ppspttsnet_Class
	{
		#region error_code

		/// <summary>
		/// Results of TTSToAudioFile: zero means the file was written, and each kind of failure has
		/// its own negative value.
		/// </summary>
		public const int Err_Succeed = 0;

		public const int Err_OutOfRange_LangId = -1;
		public const int Err_MSSpeechPlatformRuntimeNotInstalled = -2;
		public const int Err_MSSpeechPlatformRuntimLanguageNotInstalled = -3;
		public const int Err_NullOrEmptyParameter = -4;
		public const int Err_SomeAppUsingCannotAccessTheWaveFile = -5;
		public const int Err_Unknown = -6;

		#endregion

		#region variables

		/// <summary>
		/// The lookup table is built by Initialize and set to null by Uninitialize. It is static,
		/// so every instance sees the same list, and a later Initialize replaces it for all of
		/// them.
		/// </summary>
		static  List<mssprtLangInfo> g_msspRTLanglist;
		#endregion   
        /// <summary>
        /// These values are the LangId keys in the table. Callers pass them as plain ints, so only
        /// these numbers resolve to a voice.
        /// </summary>
        private enum LANGID   // mssprtLangInfo.LangId value
        {
            ca_ES = 4,	
            zh_CN = 5,
            zh_TW = 6,
            da_DK = 9,
            nl_NL = 10,
            en_US = 11,
            fi_FI = 12,
            fr_FR = 13,
            de_DE = 14,
            it_IT = 20,
            ja_JP = 21,
            ko_KR = 22,
            nb_NO = 26,
            pl_PL = 27,
            pt_PT = 28,
            ru_RU = 30,
            es_ES = 33,
            sv_SE = 35,
            zh_HK = 39,            
        };

		#region public_method

		/// <summary>
		/// Builds a new list on every call, so repeated calls leave one entry per LANGID member and
		/// no duplicates. Always returns true.
		/// </summary>
		public bool Initialize()
		{
			g_msspRTLanglist = new List<mssprtLangInfo>();

			// The order of the entries sets their list indexes: ca_ES is index 0, en_US (id 11) is
			// index 5, and zh_HK is the last, at index 18.
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.ca_ES, @"Microsoft Server Speech Text to Speech Voice (ca-ES, Herena)", "ca-ES", "TTS_MS_ca-ES_Herena_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.zh_CN, @"Microsoft Server Speech Text to Speech Voice (zh-CN, HuiHui)", "zh-CN", "TTS_MS_zh-CN_HuiHui_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.zh_TW, @"Microsoft Server Speech Text to Speech Voice (zh-TW, HanHan)", "zh-TW", "TTS_MS_zh-TW_HanHan_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.da_DK, @"Microsoft Server Speech Text to Speech Voice (da-DK, Helle)", "da-DK", "TTS_MS_da-DK_Helle_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.nl_NL, @"Microsoft Server Speech Text to Speech Voice (nl-NL, Hanna)", "nl-NL", "TTS_MS_nl-NL_Hanna_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.en_US, @"Microsoft Server Speech Text to Speech Voice (en-US, Helen)", "en-US", "TTS_MS_en-US_Helen_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.fi_FI, @"Microsoft Server Speech Text to Speech Voice (fi-FI, Heidi)", "fi-FI", "TTS_MS_fi-FI_Heidi_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.fr_FR, @"Microsoft Server Speech Text to Speech Voice (fr-FR, Hortense)", "fr-FR", "TTS_MS_fr-FR_Hortense_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.de_DE, @"Microsoft Server Speech Text to Speech Voice (de-DE, Hedda)", "de-DE", "TTS_MS_de-DE_Hedda_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.it_IT, @"Microsoft Server Speech Text to Speech Voice (it-IT, Lucia)", "it-IT", "TTS_MS_it-IT_Lucia_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.ja_JP, @"Microsoft Server Speech Text to Speech Voice (ja-JP, Haruka)", "ja-JP", "TTS_MS_ja-JP_Haruka_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.ko_KR, @"Microsoft Server Speech Text to Speech Voice (ko-KR, Heami)", "ko-KR", "TTS_MS_ko-KR_Heami_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.nb_NO, @"Microsoft Server Speech Text to Speech Voice (nb-NO, Hulda)", "nb-NO", "TTS_MS_nb-NO_Hulda_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.pl_PL, @"Microsoft Server Speech Text to Speech Voice (pl-PL, Paulina)", "pl-PL", "TTS_MS_pl-PL_Paulina_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.pt_PT, @"Microsoft Server Speech Text to Speech Voice (pt-PT, Helia)", "pt-PT", "TTS_MS_pt-PT_Helia_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.ru_RU, @"Microsoft Server Speech Text to Speech Voice (ru-RU, Elena)", "ru-RU", "TTS_MS_ru-RU_Elena_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.es_ES, @"Microsoft Server Speech Text to Speech Voice (es-ES, Helena)", "es-ES", "TTS_MS_es-ES_Helena_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.sv_SE, @"Microsoft Server Speech Text to Speech Voice (sv-SE, Hedvig)", "sv-SE", "TTS_MS_sv-SE_Hedvig_11.0"));
			g_msspRTLanglist.Add(new mssprtLangInfo((int)LANGID.zh_HK, @"Microsoft Server Speech Text to Speech Voice (zh-HK, HunYee)", "zh-HK", "TTS_MS_zh-HK_HunYee_11.0"));

			LogOut("enter Initialize(), count = " + g_msspRTLanglist.Count);
			return true;
		}
		
		/// <summary>
		/// Returns Err_Succeed or a negative code and reports failures by code rather than by
		/// throwing. Initialize must have run first, because the lookup reads the static table.
		/// </summary>
		public int TTSToAudioFile(int LangId, string textToSpeak, string audioFilePath)
		{
			LogOut("enter TTSToAudioFile(), LangId(" + LangId + "), textToSpeak(" + textToSpeak
			       + "), audioFilePath(" + audioFilePath + ")");
			
			int nResult = Err_Succeed;
			
			LogOut("b4 String.IsNullOrEmpty()");

			// Empty text or an empty path fails before any synthesizer is created, and the method
			// returns without writing the leave log.
			if (String.IsNullOrEmpty(textToSpeak) || String.IsNullOrEmpty(audioFilePath))
			{
				return Err_NullOrEmptyParameter;
			}
			LogOut("after String.IsNullOrEmpty()");
			#region 获取LangId的对应GetLangInfo的list里的index
			// Example: LangId 11 gives index 5, the en-US entry. LangId 7 matches no entry, gives
			// -1 and leads to the out-of-range code.
			int index = GetLangInfoIndex(LangId);
			LogOut("GetLangInfoIndex() = " + index);
			if (-1 == index)
			{
				nResult = Err_OutOfRange_LangId;
			}
			else
			{
				#region 获取LangId在list中名下的GetLangInfo的值
				// Declared outside the try so that finally can release the synthesizer even when a
				// later step throws.
				SpeechSynthesizer synth = null;
				try
				{
					mssprtLangInfo el = g_msspRTLanglist[index];
					LogOut("VoiceName = " + el.VoiceName + ", Culture = " + el.Culture + ", Id = " + el.Id);
					#region 
					//调用speechSynthesizer来保存语音, 并进行错误处理
					
					synth = new SpeechSynthesizer();
					LogOut("synth = " + synth);
					// Output is sent to the file before the voice is chosen, so a locked or
					// unwritable path fails here, and the handler looks for that path in the
					// exception message.
					synth.SetOutputToWaveFile(audioFilePath);
					// Throws ArgumentException when the named voice is not installed or is
					// disabled; the first catch maps that case to the language-not-installed code.
					synth.SelectVoice(el.VoiceName);
					
					PromptBuilder prmptBldr = new PromptBuilder();
					prmptBldr.AppendText(textToSpeak);
					prmptBldr.Culture = new CultureInfo(el.Culture);
					prmptBldr.Id = el.Id;
					// Speak is synchronous, so the file has been fully written when it returns.
					synth.Speak(prmptBldr);

					#endregion

					
				}
				catch (ArgumentException e)
				{
					// The error is classified by its message text, so only this exact wording
					// gives the language code. Any other argument error counts as unknown.
					if (e.Message.Contains(@"No matching voice is installed or the voice was disabled"))
					{
						nResult = Err_MSSpeechPlatformRuntimLanguageNotInstalled;
					}
					else
					{
						nResult = Err_Unknown;
					}
					LogOut("ArgumentException, msg = " + e.Message);
				}
				catch (Exception e)
				{
					// A missing runtime shows up as a COM class-not-registered error. An error
					// whose message names the output path is taken to mean the file could not be
					// accessed.
					if (e.Message.Contains("REGDB_E_CLASSNOTREG"))
					{
						nResult = Err_MSSpeechPlatformRuntimeNotInstalled;
					}
					else if (e.Message.Contains(audioFilePath))
					{
						nResult = Err_SomeAppUsingCannotAccessTheWaveFile;
					}
					else
					{
						nResult = Err_Unknown;
					}
					LogOut("Exception, msg = " + e.Message);
				}
				finally
				{
					if(null != synth)
					{
						LogOut("finally, synth = " + synth);
						// Detaches the wave file output before Dispose, whether or not speaking
						// succeeded.
						synth.SetOutputToNull();
						synth.Dispose();
						synth = null;
					}
					
				}
				#endregion
			}
			#endregion	
			LogOut("leave TTSToAudioFile(), nResult = " + nResult);

			return nResult;
		}

		/// <summary>
		/// Linear search that returns the first list position whose LangId equals the argument, or
		/// -1 if there is none. It reads the static table, so Initialize must run first.
		/// </summary>
		public int GetLangInfoIndex(int LangId)
		{
			int index = -1;
			LogOut("GetLangInfoIndex(), LangId = " + LangId);
			int count = g_msspRTLanglist.Count;
			LogOut("count = " + count);
			for(int idx = 0; idx < count; ++idx)
			{
				if (g_msspRTLanglist[idx].LangId == LangId)
				{
					index = idx;
					break;
				}
				
			}
			return index;
		}
		
		public void Uninitialize()
		{
			// The null check lets Uninitialize run twice, or before Initialize, without error.
			if(null != g_msspRTLanglist)
			{
				for(int i = g_msspRTLanglist.Count, j = 0; j < i; ++j)  
				{
					g_msspRTLanglist.RemoveAt(0);
				}
				g_msspRTLanglist.Clear();
				// After this the table is null, so lookups need a new call to Initialize.
				g_msspRTLanglist = null;
			}
			
			LogOut("enter Uninitialize()...");
		}
		
		public static void LogOut(string logString)
		{
		}
		#endregion
	}

	#region class mssprtLangInfo
	
	/// <summary>
	/// Holds one voice entry. LangId is the lookup key, VoiceName goes to SelectVoice, Culture
	/// becomes the prompt's CultureInfo, and Id becomes the prompt id.
	/// </summary>
	internal class mssprtLangInfo
	{
		public int LangId {get; set;}
		public string VoiceName {get; set;}
		public string Culture {get; set;}
		public string Id {get; set;}
		
		public mssprtLangInfo (int langid, string voicename, string culture, string id)  
		{
			LangId = langid;
			VoiceName = voicename;
			Culture = culture;
			Id = id;
		}
	}
	#endregion

}
