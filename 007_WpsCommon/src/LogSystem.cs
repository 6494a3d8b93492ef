/*
 * Filters messages by a level kept in the current user's registry and appends the ones that pass
 * to a per-name, per-day file under the local application data folder. WriteLog asks
 * IsNeedWritelog, which loads the level once through GetLogLevel into the shared _log_level cache.
 * WriteLevel stores a new level and refreshes the cache, and TrySetDefaultLogLevel uses it to seed
 * a missing or invalid value. A lower number is more severe, and a message passes when its number
 * is at or below the configured one. TryMoveOldLogs moves .log files from the parent folder into
 * the Log folder.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WpsCommon
{
    /// <summary>
    /// Lower values are more severe. The alias names share only four numbers, so ToString on a
    /// value may print any of its aliases.
    /// </summary>
    public enum LOG_LEVEL
    {
        LL_SERIOUS_ERROR = 1,
        LL_SUB_FUNC = 2,
        LL_NORMAL_LOG = 3,
        LL_TRACE_LOG = 4,

        // Names the callers use for the same levels.
        ERROR = LL_SERIOUS_ERROR,
        Error = LL_SERIOUS_ERROR,
        ERR = LL_SERIOUS_ERROR,
        LV_ERROR = LL_SERIOUS_ERROR,
        EXCEPTION = LL_SERIOUS_ERROR,
        WARN = LL_SUB_FUNC,
        Warn = LL_SUB_FUNC,
        WARNING = LL_SUB_FUNC,
        Warning = LL_SUB_FUNC,
        IMPOR = LL_SUB_FUNC,
        INFO = LL_NORMAL_LOG,
        Info = LL_NORMAL_LOG,
        DEBUG = LL_NORMAL_LOG,
        Debug = LL_NORMAL_LOG,
        TRACE = LL_TRACE_LOG,
        Verbose = LL_TRACE_LOG,
        TEST = LL_TRACE_LOG
    }

    public static class Logger
    {
        /// <summary>
        /// Begins and ends with a backslash because GetLogPath and WriteLog join paths by plain
        /// concatenation rather than Path.Combine.
        /// </summary>
        const string LOGPATH = @"\SollaNo\WorldPenScan Go\Log\";
        const string SUB_KEY_PATH = "SOFTWARE\\SollaNo\\WorldPenScan Go";

        static readonly object m_sLockFlag = new object();
        /// <summary>
        /// Cached threshold: 0 means not yet loaded. GetLogGetLevel only returns 1 to 4, so the
        /// first load replaces the 0 and later calls skip the registry until WriteLevel changes the
        /// value.
        /// </summary>
        static int _log_level = 0;

        /// <summary>
        /// 獲取Log檔儲存位置
        /// </summary>
        /// <returns></returns>
        public static String GetLogPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + LOGPATH;
        }

        /// <summary>
        /// 寫入Log
        /// </summary>
        /// <param name="FileName">檔名(副檔名可以輸入, 沒有輸入會自動加上.log)</param>
        /// <param name="level">紀錄層級</param>
        /// <param name="log">記錄文字</param>
        public static void WriteLog(String FileName, LOG_LEVEL level, String log)
        {
            if (IsNeedWritelog(level))
            {
                String Path = GetLogPath();
                if (!Directory.Exists(Path))
                {
                    Directory.CreateDirectory(Path);
                }

                String preName = System.IO.Path.GetFileNameWithoutExtension(FileName);
                String cDate = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                String ext = System.IO.Path.GetExtension(FileName);
                if (String.IsNullOrEmpty(ext)) ext = ".log";

                // Example: FileName "Sync.txt" gives the Log folder plus "Sync", today's yyyyMMdd
                // and ".txt". With no extension, ".log" is used. A new file starts each day.
                String logFileName = Path + preName + cDate + ext;

                // The static lock keeps writers in this process from interleaving lines. A failed
                // append, such as one hitting a file held elsewhere, is swallowed so it does not
                // throw to the caller.
                lock (m_sLockFlag)
                {
                    try
                    {
                        using (StreamWriter wr = File.AppendText(logFileName))
                        {
                            wr.WriteLine("[{0}] ({1}) {2}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:fff", CultureInfo.InvariantCulture), level, log);
                            wr.Close();
                        }
                    }
                    catch (Exception)
                    {
                        //Ignore this exception
                    }
                }
            }
        }

        /// <summary>
        /// 檢查該訊息是否需要被紀錄
        /// </summary>
        /// <param name="iLevel"></param>
        /// <returns></returns>
        private static bool IsNeedWritelog(LOG_LEVEL iLevel)
        {
            if (_log_level == 0) _log_level = (int)GetLogLevel();
            // Example: with the threshold at 2, ERROR (1) and WARN (2) are written, but INFO (3)
            // and TRACE (4) are dropped.
            if ((int)iLevel > _log_level)
                return false;
            return true;
        }


        /// <summary>
        /// 回傳目前的紀錄層級
        /// </summary>
        /// <returns></returns>
        public static LOG_LEVEL GetLogLevelNow()
        {
            if (_log_level == 0) _log_level = (int)GetLogLevel();
            if (_log_level > 4) return LOG_LEVEL.LL_TRACE_LOG;
            if (_log_level < 1) return LOG_LEVEL.LL_SERIOUS_ERROR;
            return (LOG_LEVEL)_log_level;
        }


        /// <summary>
        /// Read the log level setting in the registry.
        /// </summary>
        /// <returns></returns>
        public static LOG_LEVEL GetLogLevel()
        {
            // A missing key, a missing value, a non-DWORD value or any exception leaves 0 here.
            int nLevel = 0;
            try
            {
                RegistryKey RK = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH);
                if (RK != null)
                {
                    Object oLevel = RK.GetValue("LogLevel");//讀取LogLevel值
                    if (oLevel != null)
                    {
                        if (RK.GetValueKind("LogLevel") != RegistryValueKind.DWord)
                        {
                            nLevel = 0;
                        }
                        else
                        {
                            nLevel = Convert.ToInt32(oLevel);
                        }
                    }
                    else
                    {
                        nLevel = 0;
                    }

                    RK.Close();
                    RK.Dispose();
                    RK = null;
                }
            }
            catch
            {
            }

            // 0 falls back to LL_SUB_FUNC (2). A DWORD outside 1 to 4, such as 7, also becomes 2,
            // so the result is always a defined level.
            nLevel = nLevel == 0 ? (int)LOG_LEVEL.LL_SUB_FUNC : nLevel;
            if (nLevel > 4 || nLevel < 1) nLevel = (int)LOG_LEVEL.LL_SUB_FUNC;

            return (LOG_LEVEL)nLevel;
        }


        /// <summary>
        /// Write the log level into the registry.
        /// </summary>
        /// <param name="level">Set the log output level.</param>
        /// <return>True for success, other for fail.</return>
        public static bool WriteLevel(LOG_LEVEL level = LOG_LEVEL.LL_SUB_FUNC)
        {
            int levelValue = (int)level;
            // Rejects casts outside 1 to 4 without touching the registry or the cache.
            if (levelValue > 4 || levelValue < 1) return false;

            try
            {
                // Opens the subkey writable. If it is absent, CreateSubKey below makes the whole
                // path before the value is set.
                RegistryKey RK = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH, true);
                if (RK != null)
                {
                    RK.SetValue("LogLevel", levelValue);
                    RK.Close();
                    RK.Dispose();
                    RK = null;
                }
                else
                {
                    RK = Registry.CurrentUser.CreateSubKey(SUB_KEY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (RK != null)
                    {
                        RK.SetValue("LogLevel", levelValue);
                        RK.Close();
                        RK.Dispose();
                        RK = null;
                    }
                    else return false;
                }
            }
            catch
            {
                return false;
            }

            // The cache is updated only after a successful write, so IsNeedWritelog uses the new
            // level at once without rereading the registry.
            _log_level = levelValue;
            return true;
        }


        /// <summary>
        /// Set the default value of LogLevel in the registry, if it doesn't exist.
        /// </summary>
        /// <returns></returns>
        public static bool TrySetDefaultLogLevel()
        {
            bool exist = false;
            try
            {
                RegistryKey RK = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH);
                if (RK != null)
                {
                    Object oLevel = RK.GetValue("LogLevel");//讀取LogLevel值
                    if (oLevel != null)
                    {
                        if (RK.GetValueKind("LogLevel") == RegistryValueKind.DWord)
                        {
                            int nLevel = Convert.ToInt32(oLevel);
                            // Only a DWORD in 1 to 4 counts as present. Anything else is
                            // overwritten with LL_SUB_FUNC through WriteLevel, which also sets the
                            // cache.
                            if (nLevel > 0 && nLevel <= 4)
                                exist = true;
                        }
                    }
                    RK.Close();
                    RK.Dispose();
                }
            }
            catch
            {
            }

            if (exist) return true;
            return WriteLevel(LOG_LEVEL.LL_SUB_FUNC);//寫入預設值
        }

        /// <summary>
        /// Move log files from the last version folder to the new one.
        /// </summary>
        public static void TryMoveOldLogs()
        {
            // The Log folder from GetLogPath sits inside this folder, and only its top-level *.log
            // files are picked up.
            string oldLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SollaNo\\WorldPenScan Go\\";
            if (!Directory.Exists(oldLogFolder)) return;    // No folder to search.

            try
            {
                var files = Directory.GetFiles(oldLogFolder, "*.log");
                if (files.Length == 0) return;

                string currentLogFolder = GetLogPath();
                if (!Directory.Exists(currentLogFolder)) Directory.CreateDirectory(currentLogFolder);

                foreach (var oldFile in files)
                {
                    string fileName = Path.GetFileName(oldFile);
                    string newPath = Path.Combine(currentLogFolder, fileName);
                    // If the Log folder already has a file of that name, it is kept and the old
                    // copy is deleted. An exception stops the loop, leaving later files in place,
                    // and is only written to the console.
                    if (File.Exists(newPath)) File.Delete(oldFile);
                    else File.Move(oldFile, newPath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
