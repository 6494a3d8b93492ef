/*
 * Sends usage, launch, ad-view and error reports to an analytics tracker on a background worker,
 * so callers do not wait on the network. Init must run first. It reads an opt-out flag from the
 * current user's registry, and an attached debugger also opts out. Only when tracking is on does
 * it build the tracker and the workers. Each public method returns at once when opted out;
 * otherwise it packs its data into an argument array for the single send worker, which tells the
 * kinds apart by array length. A request made while that worker is busy is dropped, not queued.
 * Launch counting compares against the stored LastLaunchTime setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using WpsCommon;
using WpsGoTracker;

namespace WpsGo.Tools
{
    static class MatomoAnalytics
    {
        private const string SERVER_URL = "https://matomo.example";
        private const string APP_NAME = "WPSGo";
        private const string REGISTRY_PATH = @"SOFTWARE\Sollano\WorldPenScan Go";
        private const int SITE_ID = 11;

        /// <summary>
        /// Created only by Init when tracking is enabled and stays null when opted out, which is
        /// why every public method checks doNotTrack before anything can reach it.
        /// </summary>
        private static Tracker tracker;

        /// <summary>
        /// The one worker behind every Try method; RunWorkerAsync throws while a worker is busy, so
        /// each caller checks IsBusy first and gives up rather than waiting.
        /// </summary>
        private static BackgroundWorker sendWorker;
        private static BackgroundWorker eventWorker;

        /// <summary>
        /// Set by ReadTrackKey and forced on by an attached debugger; once true, Init builds
        /// nothing and every public method returns at once.
        /// </summary>
        private static bool doNotTrack = false;
        /// <summary>
        /// Gates logging of failed results in Worker_RunWorkerCompleted.
        /// </summary>
        private static readonly bool completeLog = false;

        #region Dll Import

        /// <summary>
        /// Win32 call that Init uses to read the primary screen width and height in pixels.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(SystemMetric smIndex);

        #endregion

        #region Public métodos

        public static void Init()
        {
            // ReadTrackKey resets doNotTrack to false before reading, so the registry value and
            // then the debugger check decide the final state.
            ReadTrackKey();
            if (Debugger.IsAttached)
                doNotTrack = true;
            if (doNotTrack)
                return;

            // The ID comes from the registry, else from a newly stored GUID, else from the machine
            // UUID, in that order.
            string fingerprint = GetFingerprint();

            // Get resolution
            int horizontalResolution = GetSystemMetrics(SystemMetric.SM_CXSCREEN);
            int verticalResolution = GetSystemMetrics(SystemMetric.SM_CYSCREEN);

            // Get OS version
            var osVersion = SystemInfo.GetOSVersion();

            tracker = new Tracker(SERVER_URL, SystemInfo.GetVersionInfo(), 
                fingerprint, null, SITE_ID, APP_NAME, 
                horizontalResolution, verticalResolution, false, 
                osVersion.Major, osVersion.Minor);

            // Send
            sendWorker = new BackgroundWorker();
            sendWorker.WorkerSupportsCancellation = false;
            // Both workers report to the same completion handler, which looks only at the
            // TrackerResult left in e.Result.
            sendWorker.DoWork += SendWorker_DoWork;
            sendWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            // Events
            eventWorker = new BackgroundWorker();
            eventWorker.WorkerSupportsCancellation = false;
            eventWorker.DoWork += EventWorker_DoWork;
            eventWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        /// <summary>
        /// A one-element array holding the enum selects the standard-operation branch in
        /// SendWorker_DoWork. When the worker is already running, a console message is written and
        /// the request is lost.
        /// </summary>
        private static bool TryDoWork<T>(T param) where T : Enum
        {
            if (!sendWorker.IsBusy)
            {
                var arg = new object[] { param };
                sendWorker.RunWorkerAsync(argument: arg);
                return true;
            }
            else
            {
                Console.WriteLine($"{nameof(sendWorker)} is busy!");
                return false;
            }
        }

        /// <summary>
        /// Also a one-element array, but holding a list of names that the worker sends one by one
        /// as custom operations.
        /// </summary>
        private static bool TryDoWork(List<string> customOps)
        {
            if (!sendWorker.IsBusy)
            {
                var arg = new object[] { customOps };
                sendWorker.RunWorkerAsync(argument: arg);
                return true;
            }
            else
            {
                Console.WriteLine($"{nameof(sendWorker)} is busy!");
                return false;
            }
        }

        /// <summary>
        /// Two elements with AD first select the ad-view branch in SendWorker_DoWork; a busy worker
        /// drops the request without any message.
        /// </summary>
        private static bool TrySendAdView(string adLocation)
        {
            if (!sendWorker.IsBusy)
            {
                var arg = new object[] { WPS_OP.AD, adLocation };
                sendWorker.RunWorkerAsync(argument: arg);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Three elements select the error-log branch, where each must be a string, so a null title
        /// would be rejected there as an argument error.
        /// </summary>
        private static bool TrySendError(string moduleName, string errorMessage, string title)
        {
            if (!sendWorker.IsBusy)
            {
                var arg = new object[] { moduleName, errorMessage, title };
                sendWorker.RunWorkerAsync(argument: arg);
                return true;
            }
            else
            {
                return false;
            }
        }

        private static void SendWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The default result is what remains when no branch sends anything, for example for an
            // argument array of some other length.
            TrackerResult result = new TrackerResult();

            // Without a connection nothing is sent, and the NO_INTERNET result goes straight to
            // the completion handler.
            if (!NativeMethods.IsConnectedToInternet())
            {
                result.ExcptionType = TrackerExcptionType.NO_INTERNET;
                result.Message = "No internet";
                e.Result = result;
                return;
            }

            var arg = e.Argument as object[];
            // A one-element array carries either a WPS_OP or a List<string>; any other type sends
            // nothing and leaves the default result.
            if (arg?.Length == 1 && arg[0] != null) // common
            {
                WPS_OP? op = null;
                List<string> customOps = null;

                var obj1 = arg[0];
                if (obj1 is WPS_OP)
                    op = (WPS_OP)obj1;
                else if (obj1 is List<string>)
                    customOps = obj1 as List<string>;

                if (op != null)
                {
                    result = tracker.SendOperation((WPS_OP)op);
                    // A successful Launch is always followed by a LaunchDaily, so a Launch is
                    // never counted without one.
                    if (result.ExcptionType == TrackerExcptionType.Success && op == WPS_OP.Launch)
                    {
                        result = tracker.SendOperation(WPS_OP.LaunchDaily); // 搭配 Launch
                    }
                }
                else if (customOps != null) // custom
                {
                    // Names go out in list order and the loop stops at the first failure, so
                    // result holds that failure or else the last success. An empty list sends
                    // nothing and keeps the default result.
                    foreach (string op1 in customOps)
                    {
                        result = tracker.SendCustomOperation(op1);
                        if (result.ExcptionType != TrackerExcptionType.Success)
                        {
                            break;
                        }
                    }
                }
            }
            else if (arg?.Length == 2) // SendAdView
            {
                if (arg[0] == null || arg[1] == null)
                {
                    result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                    return;
                }

                // Only the AD op is accepted as the first element; anything else leaves the
                // default result.
                if (arg[0] is WPS_OP && (WPS_OP)arg[0] == WPS_OP.AD)
                    result = tracker.SendAdView((string)arg[1]);
            }
            else if (arg?.Length == 3) // SendErrorLog
            {
                if (arg[0] is string && arg[1] is string && arg[2] is string)
                    result = tracker.SendErrorLog((string)arg[0], (string)arg[1], (string)arg[2]);
                else
                {
                    result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                    return;
                }
            }

            e.Result = result;
        }
        private static void EventWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            TrackerResult result = new TrackerResult();

            if (!NativeMethods.IsConnectedToInternet())
            {
                result.ExcptionType = TrackerExcptionType.NO_INTERNET;
                result.Message = "No internet";
                e.Result = result;
                return;
            }

            var arg = e.Argument as object[];
            if (arg?.Length == 3) // SendEvent
            {
                if (arg[0] == null || arg[1] == null || arg[2] == null)
                {
                    result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                    return;
                }

                // The third element is unboxed with an int cast, so it must be a boxed int.
                result = tracker.SendEvent((string)arg[0], (string)arg[1], (int)arg[2]);
            }

            e.Result = result;
        }
        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A run that left no TrackerResult in e.Result is skipped.
            if (e.Result is TrackerResult result)
            {
                if (completeLog == true && result.ExcptionType != TrackerExcptionType.Success)
                    Logger.WriteLog("Matomo", LOG_LEVEL.INFO, "Matomo result is: " + result.ExcptionType.ToString());
            }
        }

        public static void TrackOP(WPS_OP op)
        {
            if (doNotTrack)
                return;

            // Launch and LaunchDaily do not go straight to the tracker. They pass through the
            // once-a-day logic in DaliyUse.
            if (op == WPS_OP.Launch || op == WPS_OP.LaunchDaily)
                DaliyUse();
            else
                TryDoWork(op);
        }

        public static void ReportError(string moduleName, WpsCommon.LOG_LEVEL logLevel, string errorMessage, string title = null)
        {
            if (doNotTrack)
                return;

            // A missing module name or message sends nothing.
            if (string.IsNullOrEmpty(moduleName) || string.IsNullOrEmpty(errorMessage))
                return;

            // The level name is put in front of the message, so WARN and "disk full" become
            // "WARN/disk full". A null title becomes an empty string so that the worker's check
            // that all three elements are strings passes.
            TrySendError(moduleName, $"{logLevel.ToString()}/{errorMessage}", string.IsNullOrEmpty(title) ? string.Empty : title);
        }

        public static void TrackViewAd(string adLocation)
        {
            if (doNotTrack)
                return;

            if (string.IsNullOrEmpty(adLocation))
                return;

            TrySendAdView(adLocation);
        }

        public static void TrackLaunch(string callerName = null)
        {
            if (doNotTrack)
                return;

            // Unlike TrackOP, this path appends the caller name to the launch names and sends them
            // as custom operations.
            DaliyUse(callerName);
        }

        public static void TrackTTS(SPEAK_AREA area, string sourceLang)
        {
            if (doNotTrack)
                return;

            // Example: "Speak/<area>/en".
            string op = WPS_OP.Speak.ToString() + "/" + area.ToString() + "/" + sourceLang;
            TryDoWork(new List<string>() { op });
        }

        [Obsolete]
        public static void TrackOCR(string sourceLang)
        {
            if (doNotTrack)
                return;

            string op = WPS_OP.OCR.ToString() + "/" + sourceLang;
            TryDoWork(new List<string>() { op });
        }

        public static void TrackDict(WPS_OP op, WPS_DICT_TYPE dict, string sourceLang, string destLang)
        {
            if (doNotTrack)
                return;

            // Produces a name such as "<op>/<dict>/From_en/To_ja" from the two enum names and the
            // two language codes.
            string op2 = op.ToString() + "/" + dict.ToString() + "/From_" + sourceLang + "/To_" + destLang;
            TryDoWork(new List<string>() { op2 });
        }

        public static void TrackButtonToBuffer()
        {
            if (doNotTrack)
                return;

            string op = WPS_OP.SendButton.ToString() + "/To_Buffer";
            TryDoWork(new List<string>() { op });
        }
        public static void TrackButtonToApp()
        {
            if (doNotTrack)
                return;

            string op = WPS_OP.SendButton.ToString() + "/To_App";
            TryDoWork(new List<string>() { op });
        }

        public static void TrackScanToBuffer(string sourceLang)
        {
            if (doNotTrack)
                return;

            // Source language en gives "OCR/en/To_Buffer"; TrackScanToApp builds the same shape
            // ending in To_App.
            string op = WPS_OP.OCR.ToString() + "/" + sourceLang + "/To_Buffer";
            TryDoWork(new List<string>() { op });
        }
        public static void TrackScanToApp(string sourceLang)
        {
            if (doNotTrack)
                return;

            string op = WPS_OP.OCR.ToString() + "/" + sourceLang + "/To_App";
            TryDoWork(new List<string>() { op });
        }

        public static void TrackDownloadExcerpt()
        {
            if (doNotTrack)
                return;

            // DownloadFile and InsertFile names take an Excerpt or Record suffix to tell the two
            // file kinds apart.
            string op = WPS_OP.DownloadFile.ToString() + "/Excerpt";
            TryDoWork(new List<string>() { op });
        }

        public static void TrackInsetExcerppt()
        {
            if (doNotTrack)
                return;

            string op = WPS_OP.InsertFile.ToString() + "/Excerpt";
            TryDoWork(new List<string>() { op });
        }

        public static void TrackDownloadRecord()
        {
            if (doNotTrack)
                return;

            string op = WPS_OP.DownloadFile.ToString() + "/Record";
            TryDoWork(new List<string>() { op });
        }

        public static void TrackInsetRecord()
        {
            if (doNotTrack)
                return;

            string op = WPS_OP.InsertFile.ToString() + "/Record";
            TryDoWork(new List<string>() { op });
        }

        public static void TrackSearch(SEARCH_TARGET target)
        {
            if (doNotTrack)
                return;

            // The target enum name becomes the second part, as in "Search/<target>".
            string op = WPS_OP.Search.ToString() + "/" + target.ToString();
            TryDoWork(new List<string>() { op });
        }

        #endregion

        #region private methods

        // AUTO REPORT
        private static void DaliyUse()
        {
            try
            {
                // MinValue means no launch has been stored yet, so the first run counts as a
                // Launch.
                DateTime lastTime = Properties.Settings.Default.LastLaunchTime;
                if (lastTime == DateTime.MinValue)
                {
                    // Sending Launch as an enum makes SendWorker_DoWork follow it with LaunchDaily
                    // once Launch succeeds.
                    TryDoWork(WPS_OP.Launch);
                }
                else
                {
                    // The stored time is cut to midnight, so any launch on a later calendar date
                    // gives Days >= 1. For example, last 23:50 and now 00:10 the next day gives
                    // diff 1 day 0:10, which counts as a Launch.
                    DateTime last = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day);
                    DateTime now = DateTime.Now;
                    var diff = now - last;
                    if (diff.Days >= 1)
                    {
                        TryDoWork(WPS_OP.Launch);
                    }
                    else if (diff.Days == 0)
                    {
                        TryDoWork(WPS_OP.LaunchDaily);
                    }
                }
                // The new time is stored whether or not the worker accepted the request. It is
                // also stored when a negative Days value sent nothing, as when the stored time is
                // later than now.
                Properties.Settings.Default.LastLaunchTime = DateTime.Now;
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                // Any exception from reading or saving the settings is logged as a warning and not
                // rethrown.
                Logger.WriteLog("Matomo", LOG_LEVEL.WARN, "DaliyUse fail: " + e);
            }
        }

        /// <summary>
        /// Builds the Launch and LaunchDaily names into a single custom op list so that both go out
        /// in one worker run. The caller name is added as a suffix, for example "LaunchDaily/Tray".
        /// </summary>
        private static void DaliyUse(string callerName)
        {
            // A null or empty caller name is left as is; concatenating null adds nothing, so the
            // names are then plain "Launch" and "LaunchDaily".
            if (!string.IsNullOrEmpty(callerName))
                callerName = "/" + callerName;

            var ops = new List<string>();

            DateTime lastTime = Properties.Settings.Default.LastLaunchTime;
            // First run: both names go into the same list, Launch first, so one worker run sends
            // them.
            if (lastTime == DateTime.MinValue)
            {
                ops.Add(WPS_OP.Launch.ToString() + callerName);
                // Always paired with the Launch, as in SendWorker_DoWork.
                ops.Add(WPS_OP.LaunchDaily.ToString() + callerName); // 搭配 Launch
            }
            else
            {
                DateTime last = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day);
                DateTime now = DateTime.Now;
                var diff = now - last;
                // Same midnight cut as in DaliyUse(). With the last launch at 23:50 and now 00:10
                // the next day, Days is 1 and both names are sent. A later launch on the same day
                // gives Days 0 and only LaunchDaily.
                if (diff.Days >= 1)
                {
                    ops.Add(WPS_OP.Launch.ToString() + callerName);
                    ops.Add(WPS_OP.LaunchDaily.ToString() + callerName); // 搭配 Launch
                }
                else if (diff.Days == 0)
                    ops.Add(WPS_OP.LaunchDaily.ToString() + callerName);
            }
            // A negative Days value leaves ops empty, and the worker then sends nothing.
            TryDoWork(ops);

            // Stored whether or not the worker was free to take the list.
            Properties.Settings.Default.LastLaunchTime = DateTime.Now;
            Properties.Settings.Default.Save();
        }

        private static void ReadTrackKey()
        {
            // Reset first, so a missing key, a missing value or a read error all leave tracking
            // on.
            doNotTrack = false;
            try
            {
                using RegistryKey rk = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH);
                var value = rk?.GetValue("DoNotTrack", null);
                if (value != null)
                {
                    // Only text that bool.TryParse accepts, such as "True" or "false", sets the
                    // flag; any other text makes TryParse write false.
                    bool.TryParse(value.ToString(), out doNotTrack);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// After the first call stores an ID, later calls return that same stored value. The wmic
        /// UUID is used only when the registry can neither supply nor store an ID.
        /// </summary>
        private static string GetFingerprint()
        {
            // Use UUID
            string guid = ReadID();
            if (string.IsNullOrEmpty(guid))
                guid = SetNewID();
            if (string.IsNullOrEmpty(guid))
                guid = GetWindowsUUID();

            return guid;
        }

        private static string SetNewID()
        {
            // create uuid
            Guid newguid = Guid.NewGuid();

            try
            {
                // Opens the key for writing and creates it with read-write access if it does not
                // exist; any exception leads to an empty return.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true);
                if(rk == null)
                    rk = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                // Stored under the value name Uuid, the same name ReadID reads.
                rk.SetValue(nameof(SendData.Uuid), newguid.ToString());
                rk.Close();
                return newguid.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return string.Empty;
        }

        private static string ReadID()
        {
            try
            {
                using RegistryKey rk = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH);
                // The default is empty, so a key without the value yields an empty string. A
                // missing key makes rk and value null, which falls through to the same empty
                // result.
                var value = rk?.GetValue(nameof(SendData.Uuid), string.Empty);
                if (value != null)
                    return value.ToString();
            }
            catch (Exception ex)
            {
            }
            return string.Empty;
        }

        private static string GetWindowsUUID()
        {
            // Runs wmic through cmd with no window and reads all of its output, blocking until the
            // output ends. The header word UUID is removed, and the rest is trimmed and
            // upper-cased.
            ProcessStartInfo start = new ProcessStartInfo("cmd", @"/c wmic csproduct get UUID")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using Process p = new Process() { StartInfo = start };
            p.Start();
            return p.StandardOutput.ReadToEnd().Replace("UUID", string.Empty).Trim().ToUpper();
        }

        public static string GetFrieldlyIDInfo()
        {
            // Goes through GetFingerprint, so a call can create and store a new ID when none
            // exists yet.
            string info = "[User ID]" + Environment.NewLine + GetFingerprint();
            return info;
        }
        #endregion

        /// <summary>
        /// Index values passed to GetSystemMetrics: 0 returns the primary screen width, 1 its
        /// height.
        /// </summary>
        internal enum SystemMetric : int
        {
            SM_CXSCREEN = 0,
            SM_CYSCREEN = 1,
        }
    }
}
