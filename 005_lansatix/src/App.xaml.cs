/*
 * Reads the command-line arguments at startup to decide which install task the program runs, and
 * keeps the results in static fields that other code reads through GetInstallOption, GetLangID and
 * IsNeedRunApp. The first argument is the product name, which is passed to Global.SetExtraPath.
 * The second is the UI language. Later arguments are compared with fixed numeric codes. A
 * single-language code makes the argument after it be read as a language ID. With no arguments the
 * application shuts down without calling base.OnStartup.
 */
using System;
using System.Windows;
using lansatix.Class;


namespace lansatix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public const int INSTALL_RUNTIME = 0;
        public const int INSTALL_LANG   = 1;
        public const int INSTALL_VS2010 = 2;
        public const int COPY_CHDLL = 3;

        /// <summary>
        /// Numbering starts at 1, so DownloadTTS is 2 and SingleLang is 3; InstallOpt stays 0 when
        /// no code is matched.
        /// </summary>
        public enum ExecuteArg
        {
            CheckComponent = 1,
            DownloadTTS,
            SingleLang,
        } ;

        /// <summary>
        /// Set when a single-language code is seen; the next argument clears it after reading the
        /// language ID.
        /// </summary>
        bool IsSingleLang = false;

        /// <summary>
        /// Compared with string Equals against each argument from the third one on.
        /// </summary>
        public  string Arg_Check2010AndRuntime = "6666";
        public  string Arg_DownLoadAndInstallTTS = "6667";
        public  string Arg_InstallSingleLang = "6668";
        public string Arg_InstallSingleLang_Not_Launch = "6669";
        private static int InstallOpt = 0;
        public static int Arg_ID_SingleLang = 0;
        public static string AP_UILang = "";
        /// <summary>
        /// Stays true unless the not-launch single-language code appears.
        /// </summary>
        private static bool IsNeedRestart = true;
        public static string ProductName = "";



        protected override void OnStartup(StartupEventArgs e)
        {

            DebugWriter.WriteLog3("Enter time : " + DateTime.Now.ToString("MMdd-hhmmss-fff"));


            // base.OnStartup is only reached in the else branch, so startup does not go on when
            // there are no arguments.
            if (e.Args.Length == 0)
            {
                DebugWriter.WriteLog3("Arg is empty");
                Shutdown();
            }
            else
            {
                int index = 0;
                foreach (string arg in e.Args)
                {
                    DebugWriter.WriteLog3("Argument " + index.ToString() + " : "+ arg);
                    if (index == 0)
                    {
                        ProductName = arg;
                        Global.SetExtraPath(ProductName);
                    }
                    else
                    {
                        if (index == 1)
                        {
                            AP_UILang = arg;
                        }
                        else
                        {
                            // This check runs before the code matching, so the argument after a
                            // single-language code is read as the language ID; it is then also
                            // compared with the codes. Example: arguments "P", "en", "6668", "9"
                            // set SingleLang at the third argument, and the fourth maps 9 to 9 and
                            // clears the flag.
                            if (IsSingleLang == true)
                            {
                                // int.Parse throws a FormatException if the argument is not a
                                // whole number.
                                Arg_ID_SingleLang = MappingLangID(int.Parse(arg));

                                if (Arg_ID_SingleLang == -1)
                                {
                                    DebugWriter.WriteLog3("Input language arg is error");
                                    Shutdown(0);
                                }
                                IsSingleLang = false;
                            }

                            // The break stops the loop, so any arguments after 6666 or 6667 are
                            // not read and index is not advanced.
                            if (arg.Equals(Arg_Check2010AndRuntime))
                            {
                                InstallOpt = (int)ExecuteArg.CheckComponent;
                                break;
                            }
                            else
                            {
                                if (arg.Equals(Arg_DownLoadAndInstallTTS))
                                {
                                    InstallOpt = (int)ExecuteArg.DownloadTTS;
                                    break;
                                }
                                else
                                {
                                    if (arg.Equals(Arg_InstallSingleLang) ||
                                        arg.Equals(Arg_InstallSingleLang_Not_Launch))
                                    {
                                        InstallOpt = (int)ExecuteArg.SingleLang;
                                        IsSingleLang = true;
                                        if (arg.Equals(Arg_InstallSingleLang_Not_Launch))
                                        {
                                            IsNeedRestart = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    index++;
                }
            base.OnStartup(e);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            DebugWriter.WriteLog3("Exit time : " + System.DateTime.Now.ToString("MMdd-hhmmss-fff"));
        }

        /// <summary>
        /// Returns 0 when no code was matched or when OnStartup has not run yet.
        /// </summary>
        public static int GetInstallOption()
        {
            return InstallOpt;
        }
        public static int GetLangID()
        {
            return Arg_ID_SingleLang;
        }
        /// <summary>
        /// Returns srcID unchanged when it is one of the listed IDs, and -1 for any other value;
        /// for example, 9 gives 9 and 7 gives -1.
        /// </summary>
        private int MappingLangID(int srcID)
        {
            DebugWriter.WriteLog3("MappingLangID..." + srcID.ToString());
            int desID = -1;
            switch (srcID)
            {
                case 4:
                    desID = 4; break;
                case 5:
                    desID = 5; break;
                case 6:
                    desID = 6; break;
                case 9:
                    desID = 9; break;
                case 10:
                    desID = 10; break;
                case 11:
                    desID = 11; break;
                case 12:
                    desID = 12; break;
                case 13:
                    desID = 13; break;
                case 14:
                    desID = 14; break;
                case 20:
                    desID = 20; break;
                case 21:
                    desID = 21; break;
                case 22:
                    desID = 22; break;
                case 26:
                    desID = 26; break;
                case 27:
                    desID = 27; break;
                case 28:
                    desID = 28; break;
                case 30:
                    desID = 30; break;
                case 33:
                    desID = 33; break;
                case 35:
                    desID = 35; break;
                case 39:
                    desID = 39; break;
                default:
                    desID = -1; break;

            }

            return desID;
        }
        /// <summary>
        /// Returns false only when the not-launch single-language code was among the arguments.
        /// </summary>
        public static bool IsNeedRunApp()
        {
            return IsNeedRestart;
        }

    }
}
