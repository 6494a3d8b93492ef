/*
 * Checks for and downloads application updates through Class_IxleTro, then hands a ready installer
 * to the caller. RunUpdate stores paths and callback and calls Update. Update proceeds only when
 * AutoUpdate is on and NextUpdateTime has passed, and starts a new Class_IxleTro under a key of
 * product code and version. Results return through ProcessReturnEvent. No update or a busy server
 * moves the next check 1 or 2 days out. A failed connection retries on a timer up to five times. A
 * finished download picks a message in the UI language and invokes the callback.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Timers;

using Sollano.Update;

using WpsCommon;

namespace WpsGo.Tools
{
    class SollanoUpdate
    {
        /// <summary>
        /// Receives the chosen release message, the installer path and a version string such as
        /// "v1.2.3".
        /// </summary>
        public delegate void UpdateReturnDelegate(string tmpMessage, string setupFilePath, string version);

        private string m_ExecutablePath = null;
        private string m_UpdateFilePath = null;

        private const int WCUI_CHARSET_ENG = 1033;
        private const string PRODUCT_CODE = "WPSGO1";

        private const int MAX_RETRY_COUNT = 5;
        /// <summary>
        /// Static, so the five attempts are shared by every instance; only Retry changes it, by
        /// incrementing.
        /// </summary>
        private static int m_RetryCount = 0;

        /// <summary>
        /// Created on the first retry and reused after that; its Elapsed handler reruns the whole
        /// update.
        /// </summary>
        private Timer m_RetryTimer = null;

        private Class_IxleTro m_Update = null;
        private UpdateReturnDelegate m_UpdateReturn = null;

        private string m_mutexKey;

        public void RunUpdate(string executablePath, string updateFilePath, UpdateReturnDelegate updateReturn)
        {
            m_ExecutablePath = executablePath;
            m_UpdateFilePath = updateFilePath;
            m_UpdateReturn = updateReturn;
            Update();
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            if (!Properties.Settings.Default.AutoUpdate)
                return;
            // Compare is negative while now is earlier than the stored next-check time, so the
            // check is skipped until then.
            int kk = DateTime.Compare(DateTime.Now, Properties.Settings.Default.NextUpdateTime);
            if (kk < 0)
                return;

            // update
            WriteLog("Update...", LOG_LEVEL.TEST);
            m_Update = new Class_IxleTro();

            if (m_Update != null)
            {
                // Plain concatenation, so executablePath must end with a path separator.
                string ConsolePPUpdateExe = m_ExecutablePath + @"AutoUpdate\" + "ConsolePPUpdate.exe";
                WriteLog("m_ConsolePPUpdateExe = " + ConsolePPUpdateExe, LOG_LEVEL.TEST);
                m_Update.m_ID = PRODUCT_CODE;
                WriteLog("m_ID = " + m_Update.m_ID, LOG_LEVEL.TEST);

                m_Update.m_Version = SystemInfo.GetUpdateVersionInfo();
                WriteLog("m_Version = " + m_Update.m_Version, LOG_LEVEL.TEST);

                m_Update.m_ConsolePPUpdateExe = ConsolePPUpdateExe;
                m_Update.m_FilePath = m_UpdateFilePath;
                WriteLog("m_FilePath = " + m_UpdateFilePath, LOG_LEVEL.TEST);

                // Each run builds a fresh Class_IxleTro, so the handler is attached to that new
                // object.
                m_Update.ProcessReturnEvent += new Class_IxleTro.IxleTroDelegate(m_Update_ProcessReturnEvent);

                // The key is "WPSGO1_" followed by the update version string.
                m_mutexKey = m_Update.m_ID + "_" + m_Update.m_Version;
                WriteLog("mutexKey = " + m_mutexKey, LOG_LEVEL.TEST);
                try
                {
                    // Any return other than 1 is only logged as a warning.
                    int nRet = m_Update.Start(m_mutexKey);
                    if (nRet != 1)
                    {
                        WriteLog("m_Update.Start(m_mutexKey) code=" + nRet.ToString(), LOG_LEVEL.WARN);
                    }
                }
                catch (Exception e)
                {
                    WriteLog("Class_IxleTro start error: " + e?.ToString(), LOG_LEVEL.WARN);
                }
            }

            WriteLog("Update...done.", LOG_LEVEL.TEST);
        }

        private void m_Update_ProcessReturnEvent(object sender, int iRetCode)
        {
            // Results that arrive after AutoUpdate was turned off are ignored.
            if (!Properties.Settings.Default.AutoUpdate)
                return;

            if (iRetCode == Class_IxleTro.DEFINE_RETCODE_ERR_UNKNOW || iRetCode == -1)
            {
                WriteLog("DEFINE_RETCODE_ERR_UNKNOW", LOG_LEVEL.WARN);
            }
            else if (iRetCode == Class_IxleTro.DEFINE_RETCODE_ERR_MUTEX || iRetCode == -2)
            {
                WriteLog("DEFINE_RETCODE_ERR_MUTEX", LOG_LEVEL.WARN);
            }
            else if (iRetCode == Class_IxleTro.DEFINE_RETCODE_ERR_APP_ABOUT || iRetCode == -5)
            {
                WriteLog("DEFINE_RETCODE_ERR_APP_ABOUT", LOG_LEVEL.WARN);
            }
            else if (iRetCode == Class_IxleTro.DEFINE_RETCODE_OK_NOUPDATE)
            {
                WriteLog("DEFINE_RETCODE_OK_NOUPDATE", LOG_LEVEL.INFO);
                // The next check is scheduled and the update folder deleted, since there is
                // nothing to install.
                SetNextUpdateDay(); DelFile();
            }
            else if (iRetCode == Class_IxleTro.DEFINE_RETCODE_OK_SVRBUSY)
            {
                WriteLog("DEFINE_RETCODE_OK_SVRBUSY", LOG_LEVEL.INFO);
                // A busy server only delays the next check; the update folder is kept.
                SetNextUpdateDay();
            }
            else if (iRetCode == Class_IxleTro.DEFINE_RETCODE_OK_DOWNLOADING)
            {
                WriteLog("DEFINE_RETCODE_OK_DOWNLOADING", LOG_LEVEL.INFO);
            }
            else if (iRetCode == Class_IxleTro.DEFINE_RETCODE_OK_DOWNLOAD_OK)
            {
                // With no callback set, a finished download is neither reported nor logged.
                if (m_UpdateReturn != null)
                {
                    Class_IxleTro ll = (Class_IxleTro)sender;
                    string iniName = ll.GetIniFileName();
                    Class_Update_Ini iniInfo = ll.GetIniInfo(iniName);
                    if (iniInfo != null)
                    {
                        string setupFileName = ll.GetUpdateFileName();
                        if (File.Exists(setupFileName))
                        {
                            if (iniInfo.m_MessageLst?.datas != null)
                            {
                                int iCount = iniInfo.m_MessageLst.datas.Count;
                                if (iCount > 0)
                                {
                                    // The first entry's memo is the default. The first loop keeps
                                    // the last entry whose code matches the UI language. If none
                                    // matches, the second loop keeps the last entry whose code
                                    // equals WCUI_CHARSET_ENG.
                                    string message = iniInfo.m_MessageLst.datas[0].memo;
                                    int uiLanguage = SystemInfo.GetUiLanguage();
                                    int data;
                                    bool findMsg = false;
                                    for (int i = 0; i < iCount; i++)
                                    {
                                        // A language code that cannot be parsed as an integer
                                        // makes ConvertFromString throw.
                                        data = (int)new Int32Converter().ConvertFromString(iniInfo.m_MessageLst.datas[i].language_code);
                                        if (uiLanguage == data) // 抓與UI相同 language/code
                                        {
                                            message = iniInfo.m_MessageLst.datas[i].memo;
                                            findMsg = true;
                                        }
                                    }
                                    if (!findMsg)
                                    {
                                        for (int i = 0; i < iCount; i++)
                                        {
                                            data = (int)new Int32Converter().ConvertFromString(iniInfo.m_MessageLst.datas[i].language_code);
                                            if (WCUI_CHARSET_ENG == data)
                                            {
                                                message = iniInfo.m_MessageLst.datas[i].memo;
                                            }
                                        }
                                        // An empty message, as from an English entry with an empty
                                        // memo, falls back to the first entry's memo.
                                        if (message.Length == 0)
                                            message = iniInfo.m_MessageLst.datas[0].memo;
                                    }

                                    string version = GetVersion(iniInfo.m_Version);
                                    m_UpdateReturn(message, setupFileName, version);
                                    // Returning here skips the warning below. That warning is
                                    // logged when the ini data, the installer file or the message
                                    // list is missing or empty.
                                    return;
                                }
                            }                            
                        }
                    }
                    WriteLog("DEFINE_RETCODE_OK_DOWNLOAD_OK, read file fail!", LOG_LEVEL.WARN);                    
                }
            }
            else if (iRetCode == Class_IxleTro.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR || iRetCode == -4)
            {
                WriteLog("DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR", LOG_LEVEL.WARN);
                // The server cannot be reached, so a timed retry follows instead of moving the
                // next-check date.
                Retry();
            }
            else if (iRetCode == Class_IxleTro.DEFINE_RETCODE_OK_EXEKILLED)
            {
                WriteLog("DEFINE_RETCODE_OK_EXEKILLED", LOG_LEVEL.INFO);
            }
            else
            {
                WriteLog("ProcessReturnEvent unhandled code:" + iRetCode.ToString(), LOG_LEVEL.INFO);
            }
        }

        private void Retry()
        {
            // Each retry waits a random 1 to 10 minutes; num 3 gives 1000*60*3 = 180000 ms. After
            // five retries the next check moves 1 or 2 days out instead.
            if (m_RetryCount < MAX_RETRY_COUNT)
            {
                if (m_RetryTimer == null)
                {
                    m_RetryTimer = new Timer();
                    m_RetryTimer.Elapsed += OnRetryTimedEvent;
                }
                Random ran = new Random();
                int num = ran.Next(1, 11);
                m_RetryTimer.Interval = 1000 * 60 * num;
                m_RetryTimer.Enabled = true; //啟用Timer
                m_RetryTimer.Start();

                m_RetryCount++;
            }
            else
            {
                SetNextUpdateDay();
            }
        }

        private void OnRetryTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Stopped first so the timer fires once per Retry. Elapsed runs on a thread-pool
            // thread, so the rerun happens there too.
            m_RetryTimer.Enabled = false;
            m_RetryTimer.Stop();

            if (!Properties.Settings.Default.AutoUpdate)
                return;

            // Update checks NextUpdateTime again, so the rerun goes ahead only if that time has
            // passed.
            RunUpdate(m_ExecutablePath, m_UpdateFilePath, m_UpdateReturn);
        }

        private static void SetNextUpdateDay()
        {
            Random ran = new Random();
            // Next(1, 3) excludes 3, so the delay is 1 or 2 days from now.
            int days = ran.Next(1, 3);
            DateTime nextDay = DateTime.Now.AddDays(days);
            Properties.Settings.Default.NextUpdateTime = nextDay;
            Properties.Settings.Default.Save();
        }

        public void Abort()
        {
            try
            {
                // Stops the retry timer so no further rerun starts, then stops the updater; an
                // exception from either is logged and not rethrown.
                if (m_RetryTimer != null)
                {
                    m_RetryTimer.Enabled = false;
                    m_RetryTimer.Stop();
                }
                m_Update?.Stop();
            }
            catch (Exception e)
            {
                WriteLog("Abort() error: " + e.Message, LOG_LEVEL.WARN);
            }
        }
        /// <summary>
        /// 刪除檔案
        /// </summary>
        private void DelFile()
        {
            try
            {
                // m_UpdateFilePath is treated as a folder and removed with everything in it.
                if (Directory.Exists(m_UpdateFilePath))
                {
                    Directory.Delete(m_UpdateFilePath, true);
                }
            }
            catch (Exception e)
            {
                WriteLog("DelFile() error: " + e.Message, LOG_LEVEL.WARN);
            }
        }

        private static string GetVersion(string rawVersion)
        {
            string version = "v";
            for (int kk = 0; kk < rawVersion.Length; kk++)
            {
                version += rawVersion[kk];
                if (kk < rawVersion.Length - 1)
                    version += ".";
            }
            return version;
        }

        private static void WriteLog(string log, LOG_LEVEL level)
        {
            Logger.WriteLog("AutoUpdate", level, log);
        }
    }

    /// <summary>
    /// Shared read-only Version values, created once when the class is first used.
    /// </summary>
    static class SpecialVersions
    {
        public readonly static Version ChtDictVersion = new Version(1, 0, 22);
        public readonly static Version HindiHkVersion = new Version(1, 0, 22);
        public readonly static Version VerticalVersion = new Version(2, 0, 30);
    }
}
