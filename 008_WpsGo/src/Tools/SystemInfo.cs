/*
 * Builds the plain-text diagnostic report and a few values that depend on the current culture.
 * GetFullSystemInfo joins sections, each a "\n\n[Header]\n" block: the app name, the OS, the CPU,
 * process and machine memory, and the last model, firmware and serial number held in
 * ClientManager. The OS text comes from an external VersionTool.exe process, with Environment
 * values as the fallback. The current UI culture drives the UI language code, the locale tag and
 * the support link segments, each mapped by its own switch. No fields are kept, so every value is
 * read again on each call.
 */
using CpuClrNet45;
using ppspttsnet;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Reflection;
using WpsCommon;

namespace WpsGo.Tools
{
    internal static class SystemInfo
    {
        public static string GetCPUInfo()
        {
            // Returns an empty string when the CpuId lookup throws, so the CPU section drops out
            // of the full report.
            try
            {
                CpuId cpu = new CpuId();
                return "\n\n[CPU Info]\n" + cpu.GetName();
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string GetMemoryinfo()
        {
            Process p = Process.GetCurrentProcess();
            // Each size is divided twice by 1024 with integer division and truncated to whole MB;
            // for example, 1,610,612,735 bytes gives 1535.
            long pagedMemory = p.PagedMemorySize64 / 1024 / 1024;
            long workingMemory = p.WorkingSet64 / 1024 / 1024;
            // ComputerInfo supplies machine-wide physical memory, while the two values above cover
            // this process only.
            Microsoft.VisualBasic.Devices.ComputerInfo computer = new Microsoft.VisualBasic.Devices.ComputerInfo();
            ulong availableMemeory = computer.AvailablePhysicalMemory / 1024 / 1024;
            ulong totalmemory = computer.TotalPhysicalMemory / 1024 / 1024;

            string message = string.Format("\n\n[Memory Info]\nPagedMemorySize = {0} MB\nWorkingSet = {1} MB\nTotalMemory = {2} MB\nAvailableMemory = {3} MB",
                pagedMemory, workingMemory, totalmemory, availableMemeory);

            return message;
        }

        public static string GetOSInfo()
        {
            // Runs VersionTool.exe hidden and without the shell so that its standard output can be
            // redirected and read.
            ProcessStartInfo psi = new ProcessStartInfo()
            {
                FileName = "VersionTool.exe",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            string result = null;
            try
            {
                using (Process p = Process.Start(psi))
                {
                    // The output is read to the end before WaitForExit, because waiting first
                    // could block if the child fills the redirected pipe.
                    result = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                }
                // Line breaks are removed and a trailing space is added so that the architecture
                // text appended later stays on the same line.
                result = result.Replace("\r", string.Empty);
                result = result.Replace("\n", string.Empty);
                result += " ";
            }
            catch
            {
                // On any failure, including the tool not starting, the runtime's OS string is used
                // instead, followed by a comma and a space.
                result = Environment.OSVersion.VersionString + ", ";
            }
            finally
            {
                // Both paths pass through here, so "Windows NT" becomes "Windows" before the check
                // below strips the "Microsoft Windows " prefix.
                if (!string.IsNullOrEmpty(result))
                    result = result.Replace("Windows NT", "Windows");
            }

            try
            {
                // Builds at or above 10.0.22000 are relabelled as Windows 11. For example, if the
                // tool printed "Microsoft Windows NT 10.0.22631.0", the stripped text
                // "10.0.22631.0" parses, compares higher and gives "Microsoft Windows 11
                // (10.0.22631.0) ". The fallback string keeps its trailing comma, so it fails to
                // parse and stays unchanged.
                Version win10ver = new Version(10, 0, 22000, 0);
                string win11str = result.Replace("Microsoft Windows ", "").Trim();
                if (Version.TryParse(win11str, out Version win11Ver))
                {
                    if (win11Ver >= win10ver)
                    {
                        result = "Microsoft Windows 11 (" + win11str + ") ";
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            string info = result;

            // Appends the architecture, the .NET Framework release from the registry and, on a new
            // line, the culture's English name, as in "..., .NET Framework 4.8.0\nEnglish (United
            // States)".
            info += Environment.Is64BitOperatingSystem ? "X64" : "X86";
            info += ", .NET Framework " + CheckFor45DotVersion();
            info += "\n" + CultureInfo.CurrentCulture.EnglishName;
            return info;
        }

        /// <summary>
        /// Returns the version the tool prints once its "Microsoft Windows NT " prefix is removed;
        /// if the process fails or the text does not parse, Environment.OSVersion.Version is
        /// returned.
        /// </summary>
        public static Version GetOSVersion()
        {
            ProcessStartInfo psi = new ProcessStartInfo()
            {
                FileName = "VersionTool.exe",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            string versionStr = null;
            try
            {
                using (Process p = Process.Start(psi))
                {
                    versionStr = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                }
                versionStr = versionStr.Replace("Microsoft Windows NT ", "");
                if (Version.TryParse(versionStr, out Version result))
                {
                    return result;
                }
            }
            catch
            {
            }
            return Environment.OSVersion.Version;
        }

        private static int Get45or451FromRegistry()
        {
            // Reads the Release value from the 32-bit registry view of HKLM; Convert.ToInt32 turns
            // a missing value, which is null, into 0.
            using (Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                int releaseKey = Convert.ToInt32(ndpKey.GetValue("Release"));
                return releaseKey;
            }
        }

        private static string CheckFor45DotVersion()
        {
            int releaseKey = Get45or451FromRegistry();

            // Thresholds are tested from the highest down, so the first one the key reaches names
            // the release. For example, 461814 is below 528040 but at least 461808, giving
            // "4.7.2". A key of 0 falls through every branch.
            if (releaseKey >= 528040)
            {
                return "4.8.0";
            }
            else if (releaseKey >= 461808)
            {
                return "4.7.2";
            }
            else if (releaseKey >= 461308)
            {
                return "4.7.1";
            }
            else if (releaseKey >= 460798)
            {
                return "4.7";
            }
            else if (releaseKey >= 394802)
            {
                return "4.6.2";
            }
            else if (releaseKey >= 394254)
            {
                return "4.6.1";
            }
            else if (releaseKey >= 393295)
            {
                return "4.6";
            }
            else if (releaseKey >= 393273)
            {
                return "4.6 RC";
            }
            else if (releaseKey >= 379893)
            {
                return "4.5.2";
            }
            else if (releaseKey >= 378675)
            {
                return "4.5.1";
            }
            else if (releaseKey >= 378389)
            {
                return "4.5";
            }
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return "No 4.5 or later version detected";
        }

        public static string GetVersionInfo()
        {
            string info = "v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

            return info;
        }

        public static string GetUpdateVersionInfo()
        {
            Version myVersion = Assembly.GetExecutingAssembly().GetName().Version;
            string info = myVersion.Major.ToString() + myVersion.Minor.ToString() + myVersion.Build.ToString();

            return info;
        }

        public static string GetLogPath()
        {
            return Logger.GetLogPath();
        }

        public static string GetSystemInfo()
        {
            return "\n\n[OS Info]\n" + GetOSInfo();
        }

        public static int GetUiLanguage()
        {
            WCUI_CharSet ui_Char = WCUI_CharSet.ENGLISH;
            // Languages that are not listed keep the ENGLISH default, and the enum value is
            // returned as an int.
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh":
                    // zh-CN and zh-CHS count as Simplified, while every other Chinese culture,
                    // such as zh-TW or zh-HK, falls to Traditional.
                    if (CultureInfo.CurrentUICulture.Name == "zh-CN" || CultureInfo.CurrentUICulture.Name == "zh-CHS")
                        ui_Char = WCUI_CharSet.CHINESE_SC;
                    else
                        ui_Char = WCUI_CharSet.CHINESE_TC;
                    break;

                case "de":
                    ui_Char = WCUI_CharSet.GERMAN;
                    break;

                case "en":
                    ui_Char = WCUI_CharSet.ENGLISH;
                    break;

                case "es":
                    ui_Char = WCUI_CharSet.SPANISH;
                    break;

                case "fr":
                    ui_Char = WCUI_CharSet.FRENCH;
                    break;

                case "it":
                    ui_Char = WCUI_CharSet.ITALIAN;
                    break;

                case "ja":
                    ui_Char = WCUI_CharSet.JAPANESE;
                    break;
            }
            return (int)ui_Char;
        }

        public static string GetAppName()
        {
            // Has no leading newlines because it opens the report, giving for example
            // "[App]\n<title> v2.1.5 (en-US)".
            return $"[App]\n" + WpsGo.Properties.Resources.TitleMessage + " " + GetVersionInfo() + " ("+ GetAppLocale() +")";
        }

        private enum WCUI_CharSet
        {
            CHINESE_TC = 1028,
            CHINESE_SC = 2052,
            GERMAN = 1031,
            ENGLISH = 1033,
            SPANISH = 1034,
            FRENCH = 1036,
            ITALIAN = 1040,
            JAPANESE = 1041
        }

        public static string GetAppLocale()
        {
            // Only the exact name zh-CN yields "zh-CN"; any other Chinese culture gives "zh-TW",
            // and unlisted languages fall to "en-US".
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh": if (CultureInfo.CurrentUICulture.Name == "zh-CN") return "zh-CN"; return "zh-TW";
                case "ja": return "ja-JP";
                case "de": return "de-DE";
                case "es": return "es-ES";
                case "fr": return "fr-FR";
                case "it": return "it-IT";
                case "en": 
                default:
                    return "en-US";
            }
        }

        public static string GetFullSystemInfo()
        {
            // Sections are joined in this fixed order, and each one after the first opens with a
            // blank line, so an empty CPU section leaves no gap.
            return GetAppName() + GetSystemInfo() + GetCPUInfo() + GetMemoryinfo() + GetLastModel() + GetLastFW() + GetLastSN() + "\n\n" + MatomoAnalytics.GetFrieldlyIDInfo();
        }

        private static string GetLastModel()
        {
            string message = $"\n\n[Model]\n";
            // ClientManager.LastModel is read at call time, and a null or empty value prints
            // "(Disconnected)".
            if (string.IsNullOrEmpty(ClientManager.LastModel)) message += "(Disconnected)"; else message += ClientManager.LastModel;
            return message;
        }

        private static string GetLastFW()
        {
            string message = $"\n\n[Firmware]\n";
            // Uses the same null-or-empty rule for the firmware version.
            if (string.IsNullOrEmpty(ClientManager.LastFwVersion)) message += "(Disconnected)"; else message += ClientManager.LastFwVersion;
            return message;
        }

        private static string GetLastSN()
        {
            string message = $"\n\n[SN]\n";
            // Uses the same null-or-empty rule for the serial number.
            if (string.IsNullOrEmpty(ClientManager.LastSN)) message += "(Disconnected)"; else message += ClientManager.LastSN;
            return message;
        }

        public static string GetProductUrl()
        {
            string url = "https://www.product.example/";

            // Only the exact culture name zh-CN switches to the alternate site; other Chinese
            // cultures keep the default.
            if (CultureInfo.CurrentUICulture.Name == "zh-CN")
                url = "https://www.product-cn.example/";

            return url;
        }

        public static string GetFaqUrl()
        {
            string url = "https://support.example/";

            return url;
        }

        public static string GetConnectFaqlUrl()
        {
            // The base always ends with "/", so relative paths are appended directly; for example,
            // a fr-CA UI gives the "fr" segment.
            string url = GetZendeskBaseUrl() + "sections/4402746157337";
            return url;
        }

        public static string GetFirewallFaqlUrl()
        {
            string url = GetZendeskBaseUrl() + "articles/4403089350297";
            return url;
        }

        public static string GetTutorilUrl()
        {
            string url = GetZendeskBaseUrl() + "articles/4413819744409";
            return url;
        }

        private static string GetZendeskBaseUrl()
        {
            string culture;
            // Chinese is split on the exact name zh-CN, a few languages use their two-letter code,
            // and anything else, English included, becomes "en-us".
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh":
                    if (CultureInfo.CurrentUICulture.Name == "zh-CN")
                        culture = "zh-cn";
                    else
                        culture = "zh-tw";
                    break;

                case "ja":
                    culture = "ja";
                    break;

                case "de":
                    culture = "de";
                    break;

                case "es":
                    culture = "es";
                    break;

                case "fr":
                    culture = "fr";
                    break;

                case "it":
                    culture = "it";
                    break;

                default:
                    culture = "en-us";
                    break;
            }
            string url = "https://support.example/hc/" + culture + "/";
            return url;
        }
    }
}
