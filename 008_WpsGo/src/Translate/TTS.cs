/*
 * Turns text into speech: a native engine writes a wave file into a per-user temp folder, and a
 * WPF media player plays that file. Init must run first; it creates the player on the dispatcher
 * thread and creates the engine once. StartSpeak maps a language code to an engine id,
 * synthesizes, then plays, and MediaEnded raises SpeakCompleted. When the engine reports a missing
 * runtime or language, the install methods raise TtsHideWindow, call UnInit and start a helper
 * process. The helper's exit raises TtsShowWindow with any error text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using WpsCommon;
using Application = System.Windows.Application;

namespace WpsGo.Translate
{
    internal class TTS
    {
        public List<string> SpeakList = new List<string>();

        #region Const:AddinGetConst() - Do not modify : 

        ///<summary>
        /// to install 2010 Lite and .NET 3.5 SP1
        ///</summary>
        public const string Arg_Check2010AndRuntime = "6666";
        ///<summary>
        /// to install all TTS files
        ///</summary>
        public const string Arg_DownLoadAndInstallTTS = "6667";
        ///<summary>
        /// to install single language
        ///</summary>
        public const string Arg_InstallSingleLang = "6668";
        //Error Codes
        public const int RESULT_SUCCEED = 1000;
        /// <summary>
        /// RESULT_FAILED (0), error_Terminate_FAILED (1) and error_Unknown all produce the
        /// TTS_Install_Error message in P_Exited. RESULT_SUCCEED (1000) is the only exit code it
        /// logs as success.
        /// </summary>
        public const int RESULT_FAILED = 0;
        public const int error_Terminate_FAILED = 1;
        public const int error_AbortInstall = -100;
        /// <summary>
        /// Both abort codes share the TTS_Install_Aborted message, while error_DownloadFailed gets
        /// TTS_Download_Failed.
        /// </summary>
        public const int error_AbortDownload = -101;
        public const int error_DownloadFailed = -102;
        public const int error_Unknown = -103;

        ///<summary>
        /// AFRIKAANS
        ///</summary>
        public const int PPONLINETTS_LANG_AFRIKAANS = -1;
        ///<summary>
        /// ALBANIAN
        ///</summary>
        public const int PPONLINETTS_LANG_ALBANIAN = -1;
        ///<summary>
        /// ARABIC
        ///</summary>
        public const int PPONLINETTS_LANG_ARABIC = -1;
        ///<summary>
        /// CATALAN
        ///</summary>
        public const int PPONLINETTS_LANG_CATALAN = 4;
        ///<summary>
        /// CHINESE_SIMPLIFIED
        ///</summary>
        public const int PPONLINETTS_LANG_CHINESE_SIMPLIFIED = 5;
        ///<summary>
        /// CHINESE_TRADITIONAL
        ///</summary>
        public const int PPONLINETTS_LANG_CHINESE_TRADITIONAL = 6;
        ///<summary>
        /// CROATIAN
        ///</summary>
        public const int PPONLINETTS_LANG_CROATIAN = -1;
        ///<summary>
        /// CZECH
        ///</summary>
        public const int PPONLINETTS_LANG_CZECH = -1;
        ///<summary>
        /// DANISH
        ///</summary>
        public const int PPONLINETTS_LANG_DANISH = 9;
        ///<summary>
        /// DUTCH
        ///</summary>
        public const int PPONLINETTS_LANG_DUTCH = 10;
        ///<summary>
        /// ENGLISH
        ///</summary>
        public const int PPONLINETTS_LANG_ENGLISH = 11;
        ///<summary>
        /// FINNISH
        ///</summary>
        public const int PPONLINETTS_LANG_FINNISH = 12;
        ///<summary>
        /// FRENCH
        ///</summary>
        public const int PPONLINETTS_LANG_FRENCH = 13;
        ///<summary>
        /// GERMAN
        ///</summary>
        public const int PPONLINETTS_LANG_GERMAN = 14;
        ///<summary>
        /// GREEK
        ///</summary>
        public const int PPONLINETTS_LANG_GREEK = -1;
        ///<summary>
        /// HINDI
        ///</summary>
        public const int PPONLINETTS_LANG_HINDI = -1;
        ///<summary>
        /// HUNGARIAN
        ///</summary>
        public const int PPONLINETTS_LANG_HUNGARIAN = -1;
        ///<summary>
        /// ICELANDIC
        ///</summary>
        public const int PPONLINETTS_LANG_ICELANDIC = -1;
        ///<summary>
        /// INDONESIAN
        ///</summary>
        public const int PPONLINETTS_LANG_INDONESIAN = -1;
        ///<summary>
        /// ITALIAN
        ///</summary>
        public const int PPONLINETTS_LANG_ITALIAN = 20;
        ///<summary>
        /// JAPANESE
        ///</summary>
        public const int PPONLINETTS_LANG_JAPANESE = 21;
        ///<summary>
        /// KOREAN
        ///</summary>
        public const int PPONLINETTS_LANG_KOREAN = 22;
        ///<summary>
        /// LATVIAN
        ///</summary>
        public const int PPONLINETTS_LANG_LATVIAN = -1;
        ///<summary>
        /// MACEDONIAN
        ///</summary>
        public const int PPONLINETTS_LANG_MACEDONIAN = -1;
        ///<summary>
        /// MALAY
        ///</summary>
        public const int PPONLINETTS_LANG_MALAY = -1;
        ///<summary>
        /// NORWEGIAN
        ///</summary>
        public const int PPONLINETTS_LANG_NORWEGIAN = 26;
        ///<summary>
        /// POLISH
        ///</summary>
        public const int PPONLINETTS_LANG_POLISH = 27;
        ///<summary>
        /// PORTUGUESE
        ///</summary>
        public const int PPONLINETTS_LANG_PORTUGUESE = 28;
        ///<summary>
        /// ROMANIAN
        ///</summary>
        public const int PPONLINETTS_LANG_ROMANIAN = -1;
        ///<summary>
        /// RUSSIAN
        ///</summary>
        public const int PPONLINETTS_LANG_RUSSIAN = 30;
        ///<summary>
        /// SERBIAN
        ///</summary>
        public const int PPONLINETTS_LANG_SERBIAN = -1;
        ///<summary>
        /// SLOVAK
        ///</summary>
        public const int PPONLINETTS_LANG_SLOVAK = -1;
        ///<summary>
        /// SPANISH
        ///</summary>
        public const int PPONLINETTS_LANG_SPANISH = 33;
        ///<summary>
        /// SWAHILI
        ///</summary>
        public const int PPONLINETTS_LANG_SWAHILI = -1;
        ///<summary>
        /// SWEDISH
        ///</summary>
        public const int PPONLINETTS_LANG_SWEDISH = 35;
        ///<summary>
        /// TURKISH
        ///</summary>
        public const int PPONLINETTS_LANG_TURKISH = -1;
        ///<summary>
        /// VIETNAMESE
        ///</summary>
        public const int PPONLINETTS_LANG_VIETNAMESE = -1;
        ///<summary>
        /// WELSH
        ///</summary>
        public const int PPONLINETTS_LANG_WELSH = -1;
        ///<summary>
        /// CHINESE_HK
        ///</summary>
        public const int PPONLINETTS_LANG_CHINESE_HK = 39;
        ///<summary>
        /// SollaNo Online TTS API Call Results
        ///</summary>
        public const int PPONLINETTS_ERROR_SUCCESS = 0;
        public const int PPONLINETTS_ERROR_FAIL = 1;
        public const int PPONLINETTS_ERROR_NETUNAVAILABLE = 2;
        public const int PPONLINETTS_ERROR_PARAMETER_INVALID = 3;

        /// <summary>
        /// 上限為xxx個字
        /// </summary>
        public const int SOLLANO_ONLINETTS_MAXSTRINGLENGTH = 300;

        /// <summary>
        /// Mirrors the integers returned by TTSToAudioFile. StartSpeak casts the raw result to this
        /// type, so a value with no member here falls to the default branch of its switch and is
        /// logged with its number, language id, path and text.
        /// </summary>
        private enum TTS_Status
        {
            Err_Succeed = 0,
            Err_OutOfRange_LangId = -1,
            Err_MSSpeechPlatformRuntimeNotInstalled = -2,
            Err_MSSpeechPlatformRuntimLanguageNotInstalled = -3,
            Err_NullOrEmptyParameter = -4,
            Err_SomeAppUsingCannotAccessTheWaveFile = -5,
            Err_Unknown = -6
        }

        #endregion

        /// <summary>
        /// The helper executable is expected in a TTS subfolder of the application's base
        /// directory. BaseDirectory normally ends with a separator, so plain concatenation yields a
        /// full path.
        /// </summary>
        private static readonly string helperPath = AppDomain.CurrentDomain.BaseDirectory + "TTS\\ppmsttsautorun.exe";
        /// <summary>
        /// The engine wrapper is created once by Init and released and set to null by UnInit. Every
        /// synthesis in StartSpeak goes through it.
        /// </summary>
        private static ppspttsnet.ppspttsnet_Class g_ppspttsnetClass;                      //TTS
        /// <summary>
        /// The name carries its own quotes, so it reaches the helper as a single quoted first
        /// argument.
        /// </summary>
        private const string PRODUCT_NAME = "\"WPS_Go\"";
        /// <summary>
        /// Set by Init with a trailing backslash, so StartSpeak can append a file name directly.
        /// </summary>
        private static string g_strAudioFilePath = null;

        /// <summary>
        /// Created on the dispatcher thread in Init. As a WPF dispatcher object, it is then driven
        /// from StartSpeak and StopSpeak, which need to run on that same thread.
        /// </summary>
        private static System.Windows.Media.MediaPlayer mediaPlayer;

        /// <summary>
        /// All four events are static and raised with a null sender. Apart from TtsShowWindow, they
        /// also carry null arguments.
        /// </summary>
        public static event EventHandler SpeakCompleted;
        public static event EventHandler TtsHideWindow;
        public static event EventHandler<TtsInstallArgs> TtsShowWindow;
        public static event EventHandler TtsCloseApp;

        /// <summary>
        /// Carries the text to show after an install attempt. Error is null when the helper's exit
        /// code matched no failure case, RESULT_SUCCEED included. It holds an exception message
        /// when the helper could not be started at all.
        /// </summary>
        internal class TtsInstallArgs : EventArgs
        {
            public TtsInstallArgs(string error)
            {
                Error = error;
            }

            public string Error { get; }
        }

        /// <summary>
        /// Each object is created only while it is null, so calling Init after UnInit recreates the
        /// engine but reuses the existing, closed player. Dispatcher.Invoke runs the player
        /// creation synchronously, so the player exists by the time Init returns.
        /// </summary>
        public static void Init()
        {
            WriteLog(LOG_LEVEL.DEBUG, "TTS Init...");

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (mediaPlayer == null)
                {
                    mediaPlayer = new System.Windows.Media.MediaPlayer();
                    mediaPlayer.MediaEnded += MediaPlayer_MediaEnded;
                }
            });

            // The engine is created outside the dispatcher call, on whatever thread called Init.
            if (g_ppspttsnetClass == null)
            {
                g_ppspttsnetClass = new ppspttsnet.ppspttsnet_Class();
                g_ppspttsnetClass.Initialize();
            }

            // The folder path is recomputed on every call. If the folder cannot be created, the
            // failure is only logged and Init still completes.
            g_strAudioFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Temp\\PPTTS\\";
            if (!Directory.Exists(g_strAudioFilePath))
            {
                try
                {
                    Directory.CreateDirectory(g_strAudioFilePath);
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.WARN, "Cannot create temp direcroty: " + ex);
                }
            }

            WriteLog(LOG_LEVEL.DEBUG, "TTS Init... done.");
        }

        /// <summary>
        /// Releases the engine and stops the player inside one synchronous dispatcher call. The
        /// player is closed but kept, so it can open a file again. The engine is set to null, so
        /// Init must run again before StartSpeak can synthesize; otherwise the null engine throws
        /// inside StartSpeak's try, and it returns false.
        /// </summary>
        public static void UnInit()
        {
            WriteLog(LOG_LEVEL.DEBUG, "TTS Uninit...");

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (g_ppspttsnetClass != null)
                {
                    g_ppspttsnetClass.Uninitialize();
                    g_ppspttsnetClass = null;
                }

                if (mediaPlayer != null)
                {
                    mediaPlayer.Stop();
                    mediaPlayer.Close();
                }
            });

            WriteLog(LOG_LEVEL.DEBUG, "TTS Uninit... done.");
        }

        /// <summary>
        /// Maps a language code to an engine language id by exact, case-sensitive comparison. For
        /// example, "en" gives 11 and "zh-HK" gives 39, while "EN", "en-US", null or empty give -1.
        /// Many recognized codes, such as "af", map to constants of -1, so callers must test for a
        /// negative result rather than for a match. StartSpeak treats any negative id as
        /// unsupported.
        /// </summary>
        public static int IsLangSupport(string langCode)
        {
            if (String.IsNullOrEmpty(langCode))
                return -1;

            int ilang = -1;

            if (langCode.Equals("af"))
                ilang = PPONLINETTS_LANG_AFRIKAANS;
            else if (langCode.Equals("sq"))
                ilang = PPONLINETTS_LANG_ALBANIAN;
            else if (langCode.Equals("ar"))
                ilang = PPONLINETTS_LANG_ARABIC;
            else if (langCode.Equals("ca"))
                ilang = PPONLINETTS_LANG_CATALAN;
            else if (langCode.Equals("zh-CN"))
                ilang = PPONLINETTS_LANG_CHINESE_SIMPLIFIED;
            else if (langCode.Equals("zh-TW"))
                ilang = PPONLINETTS_LANG_CHINESE_TRADITIONAL;
            else if (langCode.Equals("zh-HK"))
                ilang = PPONLINETTS_LANG_CHINESE_HK;
            else if (langCode.Equals("hr"))
                ilang = PPONLINETTS_LANG_CROATIAN;
            else if (langCode.Equals("cs"))
                ilang = PPONLINETTS_LANG_CZECH;
            else if (langCode.Equals("da"))
                ilang = PPONLINETTS_LANG_DANISH;
            else if (langCode.Equals("nl"))
                ilang = PPONLINETTS_LANG_DUTCH;
            else if (langCode.Equals("en"))
                ilang = PPONLINETTS_LANG_ENGLISH;
            else if (langCode.Equals("fi"))
                ilang = PPONLINETTS_LANG_FINNISH;
            else if (langCode.Equals("fr"))
                ilang = PPONLINETTS_LANG_FRENCH;
            else if (langCode.Equals("de"))
                ilang = PPONLINETTS_LANG_GERMAN;
            else if (langCode.Equals("el"))
                ilang = PPONLINETTS_LANG_GREEK;
            else if (langCode.Equals("hi"))
                ilang = PPONLINETTS_LANG_HINDI;
            else if (langCode.Equals("hu"))
                ilang = PPONLINETTS_LANG_HUNGARIAN;
            else if (langCode.Equals("is"))
                ilang = PPONLINETTS_LANG_ICELANDIC;
            else if (langCode.Equals("id"))
                ilang = PPONLINETTS_LANG_INDONESIAN;
            else if (langCode.Equals("it"))
                ilang = PPONLINETTS_LANG_ITALIAN;
            else if (langCode.Equals("ja"))
                ilang = PPONLINETTS_LANG_JAPANESE;
            else if (langCode.Equals("ko"))
                ilang = PPONLINETTS_LANG_KOREAN;
            else if (langCode.Equals("lv"))
                ilang = PPONLINETTS_LANG_LATVIAN;
            else if (langCode.Equals("mk"))
                ilang = PPONLINETTS_LANG_MACEDONIAN;
            else if (langCode.Equals("ms"))
                ilang = PPONLINETTS_LANG_MALAY;
            else if (langCode.Equals("no"))
                ilang = PPONLINETTS_LANG_NORWEGIAN;
            else if (langCode.Equals("pl"))
                ilang = PPONLINETTS_LANG_POLISH;
            else if (langCode.Equals("pt"))
                ilang = PPONLINETTS_LANG_PORTUGUESE;
            else if (langCode.Equals("ro"))
                ilang = PPONLINETTS_LANG_ROMANIAN;
            else if (langCode.Equals("ru"))
                ilang = PPONLINETTS_LANG_RUSSIAN;
            else if (langCode.Equals("sr"))
                ilang = PPONLINETTS_LANG_SERBIAN;
            else if (langCode.Equals("sk"))
                ilang = PPONLINETTS_LANG_SLOVAK;
            else if (langCode.Equals("es"))
                ilang = PPONLINETTS_LANG_SPANISH;
            else if (langCode.Equals("sw"))
                ilang = PPONLINETTS_LANG_SWAHILI;
            else if (langCode.Equals("sv"))
                ilang = PPONLINETTS_LANG_SWEDISH;
            else if (langCode.Equals("tr"))
                ilang = PPONLINETTS_LANG_TURKISH;
            else if (langCode.Equals("vi"))
                ilang = PPONLINETTS_LANG_VIETNAMESE;
            else if (langCode.Equals("cy"))
                ilang = PPONLINETTS_LANG_WELSH;
            else
                ilang = -1;

            return ilang;
        }

        /// <summary>
        /// Converts a culture name such as CurrentUICulture.Name into the number passed to the
        /// helper as its second argument. Only the eight full culture names listed match; any
        /// other, for example "en-US" or a bare "zh", yields 2.
        /// </summary>
        private static int LangCodeToUiLang(string langCode)
        {
            switch (langCode)
            {
                case "zh-TW":
                    return 0;
                case "zh-CN":
                    return 1;
                case "ja-JP":
                    return 3;
                case "ko-KR":
                    return 4;
                case "fr-FR":
                    return 5;
                case "de-DE":
                    return 6;
                case "it-IT":
                    return 7;
                case "es-ES":
                    return 8;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// Returns a localized display name from the LangNames resources for a subset of the codes
        /// IsLangSupport knows. Every other code returns null, including "zh-HK" and every code
        /// whose engine id is -1.
        /// </summary>
        public static string TryGetSupportLanguageName(string langCode)
        {
            return langCode switch
            {
                "nl" => Properties.LangNames.IDS_TRAN_DUTCH_Netherlands,
                "no" => Properties.LangNames.IDS_TRAN_NORWEGIAN_Bokmal,
                "pt" => Properties.LangNames.IDS_TRAN_PORTUGUESE_Portugal,
                "ca" => Properties.LangNames.IDS_TRAN_CATALAN,
                "zh-CN" => Properties.LangNames.IDS_TRAN_CHINESE_SIMPLIFIED,
                "zh-TW" => Properties.LangNames.IDS_TRAN_CHINESE_TRADITIONAL,
                "da" => Properties.LangNames.IDS_TRAN_DANISH,
                "en" => Properties.LangNames.IDS_TRAN_ENGLISH,
                "fi" => Properties.LangNames.IDS_TRAN_FINNISH,
                "fr" => Properties.LangNames.IDS_TRAN_FRENCH,
                "de" => Properties.LangNames.IDS_TRAN_GERMAN,
                "it" => Properties.LangNames.IDS_TRAN_ITALIAN,
                "ja" => Properties.LangNames.IDS_TRAN_JAPANESE,
                "ko" => Properties.LangNames.IDS_TRAN_KOREAN,
                "pl" => Properties.LangNames.IDS_TRAN_POLISH,
                "ru" => Properties.LangNames.IDS_TRAN_RUSSIAN,
                "es" => Properties.LangNames.IDS_TRAN_SPANISH,
                "sv" => Properties.LangNames.IDS_TRAN_SWEDISH,
                _ => null
            };
        }

        /// <summary>
        /// Returns true only when the engine wrote the file and playback started. Empty text, an
        /// unsupported code, any nonzero engine result or any exception yields false. Playback runs
        /// asynchronously, so its end is reported later through SpeakCompleted, not by this return
        /// value.
        /// </summary>
        public static bool StartSpeak(string langCode, string text)
        {
            if (String.IsNullOrEmpty(text))
                return false;

            int ilang = IsLangSupport(langCode);
            if (ilang < 0)
                return false;

            WriteLog(LOG_LEVEL.DEBUG, "StartSpeak() iLang=" + ilang);
            try
            {
                // The 24-hour clock and milliseconds give each call its own file, so a file the
                // player still holds is not written again. Example: 14:05:09.123 gives
                // "20240101-140509123.wav".
                string audioFilePath = g_strAudioFilePath + DateTime.Now.ToString("yyyyMMdd-HHmmssfff")+".wav";
                // The engine reports failure through this status code rather than by throwing. The
                // missing-runtime and missing-language statuses also start the installer before
                // this method returns false.
                int nResult = g_ppspttsnetClass.TTSToAudioFile(ilang, text, audioFilePath);
                TTS_Status status = (TTS_Status)(nResult);
                switch (status)
                {
                    case TTS_Status.Err_Succeed:
                        WriteLog(LOG_LEVEL.DEBUG, "TTS Succeed.");
                        break;
                    case TTS_Status.Err_OutOfRange_LangId:
                        WriteLog(LOG_LEVEL.ERROR, "Error : Lang Id is out of range !");
                        break;
                    case TTS_Status.Err_MSSpeechPlatformRuntimeNotInstalled:
                        WriteLog(LOG_LEVEL.ERROR, "Error : MS Speech Platform Runtime Not Installed !");
                        InstallFullLanguages();
                        break;
                    case TTS_Status.Err_MSSpeechPlatformRuntimLanguageNotInstalled:
                        WriteLog(LOG_LEVEL.ERROR, "Error : MS Speech Platform Runtime Language Not Installed !");
                        InstallMissingLanguages(ilang);
                        break;
                    case TTS_Status.Err_NullOrEmptyParameter:
                        WriteLog(LOG_LEVEL.ERROR, "Error : Null or empty parameter !");
                        break;
                    case TTS_Status.Err_SomeAppUsingCannotAccessTheWaveFile:
                        WriteLog(LOG_LEVEL.ERROR, "Error : Some App is using the .wav file, cannot access it !");
                        break;
                    case TTS_Status.Err_Unknown:
                    default:
                        WriteLog(LOG_LEVEL.ERROR, $"Error : Unknown ! nResult={nResult}, lang id={ilang}, path={audioFilePath}, text={text}.");
                        break;
                }

                // Every nonzero status ends here, whether or not it started an installer above.
                if (nResult != (int)TTS_Status.Err_Succeed)
                    return false;

                WriteLog(LOG_LEVEL.DEBUG, "StartSpeak() playing: " + audioFilePath);

                Uri uriResult = new Uri(audioFilePath);
                // Stop and Close release the previously opened file before the new one is opened,
                // so an utterance still playing is cut off rather than queued.
                mediaPlayer.Stop();
                mediaPlayer.Close();
                mediaPlayer.Open(uriResult);
                mediaPlayer.Play();

                WriteLog(LOG_LEVEL.DEBUG, "StartSpeak() playing done.");

                return true;
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.ERROR, "StartSpeak() exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Raised when a file plays through to its end, and forwarded as SpeakCompleted with no
        /// sender or arguments.
        /// </summary>
        private static void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.DEBUG, "MediaPlayer_MediaEnded()");
            SpeakCompleted?.Invoke(null, null);
        }

        /// <summary>
        /// Stops and closes whatever is playing. It does nothing before Init has created the
        /// player.
        /// </summary>
        public static void StopSpeak()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.Stop();
                mediaPlayer.Close();
            }
        }

        /// <summary>
        /// Hands a full download-and-install to the helper. The window is hidden and the engine
        /// released before the helper starts. The arguments are the quoted product name, the UI
        /// language number and Arg_DownLoadAndInstallTTS, for example "WPS_Go" "2" "6667" under an
        /// en-US UI. The method returns once the process starts, and the outcome arrives through
        /// P_Exited. If anything throws, TtsShowWindow is raised at once with the exception
        /// message.
        /// </summary>
        private static void InstallFullLanguages()
        {
            WriteLog(LOG_LEVEL.DEBUG, "InstallFullLanguages()...");

            try
            {
                TtsHideWindow?.Invoke(null, null);

                //釋放DLL
                UnInit();

                int langid = LangCodeToUiLang(System.Globalization.CultureInfo.CurrentUICulture.Name);

                string args = PRODUCT_NAME + " \"" + langid + "\" \"" + Arg_DownLoadAndInstallTTS + "\"";
                WriteLog(LOG_LEVEL.INFO, "args=" + args);

                ProcessStartInfo info = new ProcessStartInfo(helperPath, args);
                Process p = new Process();
                p.StartInfo = info;
                p.StartInfo.Verb = "runas"; //需要狛是非常重要的一步, 它是VISTA用來激活UAC的.
                // EnableRaisingEvents must be set for Exited to fire. Without it, P_Exited would
                // never run and the hidden window would not be shown again.
                p.EnableRaisingEvents = true;
                p.Exited += P_Exited;
                p.Start();
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.ERROR, "InstallFullLanguages error " + ex.ToString());

                TtsShowWindow?.Invoke(null, new TtsInstallArgs(ex.Message));
            }
        }

        /// <summary>
        /// Follows the same flow as InstallFullLanguages but asks the helper for one language,
        /// adding the engine id as a fourth quoted argument. For Japanese under a zh-CN UI, the
        /// arguments are "WPS_Go" "1" "6668" "21".
        /// </summary>
        private static void InstallMissingLanguages(int iLangId)
        {
            WriteLog(LOG_LEVEL.DEBUG, "InstallMissingLanguages()...");

            try
            {
                TtsHideWindow?.Invoke(null, null);

                //釋放DLL
                UnInit();

                int langid = LangCodeToUiLang(System.Globalization.CultureInfo.CurrentUICulture.Name);

                string args = PRODUCT_NAME + " \"" + langid + "\" \"" + Arg_InstallSingleLang + "\" \"" + iLangId.ToString() + "\"";
                WriteLog(LOG_LEVEL.INFO, "args=" + args);

                ProcessStartInfo info = new ProcessStartInfo(helperPath, args);
                Process p = new Process();
                p.StartInfo = info;
                p.StartInfo.Verb = "runas";//需要狛是非常重要的一步, 它是VISTA用來激活UAC的.
                p.EnableRaisingEvents = true;
                p.Exited += P_Exited;
                p.Start();
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.ERROR, $"InstallMissingLanguages iLangId {iLangId}, error {ex.ToString()}");

                TtsShowWindow?.Invoke(null, new TtsInstallArgs(ex.Message));
            }
        }

        /// <summary>
        /// Runs when the helper exits. Without a SynchronizingObject, Process raises Exited on a
        /// thread-pool thread, so handlers of TtsShowWindow must marshal to the UI themselves.
        /// </summary>
        private static void P_Exited(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.DEBUG, "P_Exited() ...");

            try
            {
                Process p = (Process)sender;
                // ExitCode is read before Close because Close releases the process resources,
                // after which the code can no longer be read.
                int exitCode = p.ExitCode;
                if (exitCode != RESULT_SUCCEED)
                    WriteLog(LOG_LEVEL.ERROR, "P_Exited() install error code=" + exitCode);
                else
                    WriteLog(LOG_LEVEL.DEBUG, "P_Exited() install success.");

                p.Close();

                string errorMsg = null;

                // Only the listed failure codes produce a message. RESULT_SUCCEED and any unlisted
                // code leave errorMsg null; for example, exit code 1000 raises TtsShowWindow with
                // a null Error.
                switch (exitCode)
                {
                    case error_AbortInstall:
                    case error_AbortDownload:
                        errorMsg = WpsGo.Properties.Resources.TTS_Install_Aborted + " (" + exitCode + ")";
                        break;
                    case error_DownloadFailed:
                        errorMsg = WpsGo.Properties.Resources.TTS_Download_Failed + " (" + exitCode + ")";
                        break;
                    case RESULT_FAILED:// 0
                    case error_Terminate_FAILED:// 1
                        errorMsg = WpsGo.Properties.Resources.TTS_Install_Error + " (" + exitCode + ")";
                        break;
                    case error_Unknown:
                        errorMsg = WpsGo.Properties.Resources.TTS_Install_Error + " (" + exitCode + ")";
                        break;
                }

                // Blocks this exit-handler thread for one second before the window is asked to
                // show again.
                System.Threading.Thread.Sleep(1000);  //睡眠一秒

                TtsShowWindow?.Invoke(null, new TtsInstallArgs(errorMsg));

                WriteLog(LOG_LEVEL.DEBUG, "P_Exited() ... done.");
            }
            catch (Exception ex)
            {
                // A failure here is only logged. In that case TtsShowWindow is not raised, and the
                // window hidden before the install stays hidden.
                WriteLog(LOG_LEVEL.ERROR, "P_Exited() exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Tags every entry from this class with the OnlineTTS category.
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("OnlineTTS" , level, log);
        }
    }
}
