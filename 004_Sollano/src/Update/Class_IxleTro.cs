/*
 * Runs an external updater executable on a background thread and reports its exit code. Start
 * records a mutex name and launches a thread. That thread takes the named mutex, passes the ID,
 * version, file path and mutex name to the updater as one encrypted Base64 argument, and then
 * polls the process each second until it exits or Stop raises the end flag. The code is stored
 * under a shared lock, handed to ProcessReturnEvent and, if SetNotifyWindow was called, posted as
 * a window message.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Sollano.Update
{
    public class Class_IxleTro
    {

        /// <summary>
        /// None of these values is compared in this class. The reported code is the updater's own
        /// exit code, or 100 when the mutex could not be taken, the process did not start, or it
        /// did not exit within three seconds of Stop.
        /// </summary>
        public static int DEFINE_RETCODE_ERR_UNKNOW = 100;
        public static int DEFINE_RETCODE_ERR_MUTEX = 101;
        public static int DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR = 102;
        public static int DEFINE_RETCODE_ERR_APP_ABOUT = 103;
        public static int DEFINE_RETCODE_OK_EXEKILLED = 1;
        public static int DEFINE_RETCODE_OK_NOUPDATE = 2;
        public static int DEFINE_RETCODE_OK_DOWNLOADING = 3;
        public static int DEFINE_RETCODE_OK_SVRBUSY = 4;
        public static int DEFINE_RETCODE_OK_DOWNLOAD_OK = 10;


        public string m_ID = "";
        public string m_Version = "";
        public string m_FilePath = "";
        public string m_ConsolePPUpdateExe = "";


        /// <summary>
        /// The worker thread reads these without the lock once the updater ends.
        /// </summary>
        private int m_UseMessageNotify = 0;
        private IntPtr m_hWnd = IntPtr.Zero;
        private int m_Message = 0;


        private System.Threading.Thread m_Thread = null;
        /// <summary>
        /// This is set to 1 by Start and never reset, so each instance runs at most one check.
        /// </summary>
        private int m_Open = 0;

        private object thisLock = new object();
        /// <summary>
        /// This pair is a handshake under thisLock: Stop sets m_ThreadEndFlag, and the worker sets
        /// m_ThreadEnded to 1 as its last step. m_ThreadEnded starts at 1, so CheckStop reports
        /// "ended" before any Start.
        /// </summary>
        private int m_ThreadEndFlag = 0;
        private int m_ThreadEnded = 1;

        public string m_MutexKey = "";
        private int m_ProcessReturnCode = Class_IxleTro.DEFINE_RETCODE_ERR_UNKNOW;


        [DllImport("User32.dll")]
        public static extern int PostMessage(System.IntPtr hWnd, int Msg, int wParam, int lParam);
        public event IxleTroDelegate ProcessReturnEvent;

        /// <summary>
        /// Execute a thread to check the information
        /// </summary>
        /// <param name="mutexKey"></param>
        /// <returns></returns>
        public int Start(string mutexKey)
        {
            // Returns 1 when a thread was launched, and 0 when Start was already called on this
            // instance.
            int re = 0;
            
            // if not open
            if (m_Open == 0)
            {
                // Both flags are reset before the thread starts, so a CheckStop or Stop made right
                // after Start sees a running thread.
                this.m_ThreadEnded = 0;
                this.m_ThreadEndFlag = 0;

                this.m_MutexKey = mutexKey;

                this.m_Thread = new System.Threading.Thread(StartFunction);
                this.m_Thread.Start(this);

                this.m_Open = 1;
                re = 1;
            }

            return re;
        }

        /// <summary>
        /// Ask the check thread to end and wait until it has ended
        /// </summary>
        /// <returns></returns>
        public int Stop()
        {
            // Always returns 0. It blocks the caller, checking once a second, until the worker
            // sets m_ThreadEnded. The worker sees the flag only between its one-second waits, then
            // allows the updater up to three more seconds.
            int re = 0;

            if (this.m_Open == 1)
            {
                lock (thisLock)
                {
                    this.m_ThreadEndFlag = 1;
                }

                while (true)
                {
                    int ended = 0;
                    lock (thisLock)
                    {
                        ended = this.m_ThreadEnded;
                    }

                    if (ended == 1)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(1000);

                }
            }

            return re;
        }

        /// <summary>
        /// Has Examine Completed?
        /// </summary>
        /// <returns></returns>
        public int CheckStop()
        {
            // Returns 1 before the first Start or after the worker has finished, and 0 while the
            // worker runs.
            int re = 0;
            lock (thisLock)
            {
                re = this.m_ThreadEnded;
            }
            return re;
        }

        /// <summary>
        /// Gets the return code of the updater process.
        /// 
        /// Return Code:
        ///     100: Unknown error.
        ///     101: Mutex error.
        ///     102: Can not connect updating server.
        ///     103: Application error.
        /// 
        ///     1: Updater process killed.
        ///     2: No newer version.
        ///     3: Downloading.
        ///     4: Update server busy.
        ///     
        ///     10: Download complete.
        /// 
        /// </summary>
        /// <returns></returns>
        public int GetReturnCode()
        {
            int re;
            lock (thisLock)
            {
                re = this.m_ProcessReturnCode;
            }
            return re;
        }

        /// <summary>
        /// Obtain the contents of the update file INI information
        /// </summary>
        /// <param name="iniFileName"></param>
        /// <returns></returns>
        public Class_Update_Ini GetIniInfo(string iniFileName)
        {
            return Class_Update_Ini.Get(iniFileName);
        }

        /// <summary>
        /// Gets the path of the update installer, named after the version in the update INI file
        /// </summary>
        /// <returns></returns>
        public string GetUpdateFileName()
        {

            // Builds the installer name from the version read out of the current INI. For example,
            // folder dir, ID app and INI version 2.1 give dir\app_2.1.exe; a missing Version key
            // gives dir\app_.exe.
            string iniName = this.GetIniFileName();
            Class_Update_Ini ini = this.GetIniInfo(iniName);
            return this.m_FilePath + @"\" + this.m_ID + "_" + ini.m_Version + ".exe";

        }

        /// <summary>
        /// Gets the path of the update INI file
        /// </summary>
        /// <returns></returns>
        public string GetIniFileName()
        {
            return this.m_FilePath + @"\" + this.m_ID + "_" + this.m_Version + ".ini";
        }

        /// <summary>
        /// Called when the updater process has ended; args is the return code (see GetReturnCode)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public delegate void IxleTroDelegate(object sender, int args);

        /// <summary>
        /// Set the Post message after the appearance of the notice
        /// </summary>
        /// <param name="oneWnd"></param>
        /// <param name="iMessage"></param>
        public void SetNotifyWindow(IntPtr oneWnd, int iMessage)
        {
            m_UseMessageNotify = 1;
            m_hWnd = oneWnd;
            m_Message = iMessage;
        }

        /// <summary>
        /// Thread in the run
        /// </summary>
        /// <param name="oneObj"></param>
        private static void StartFunction(object oneObj)
        {
            Class_IxleTro oneIns = (Class_IxleTro)oneObj;

            // A null result means the named mutex could not be taken, so the updater is not
            // launched and the code stays 100. The event and message still fire.
            MutexCheck oneMutex = MutexCheck.Create(oneIns.m_MutexKey);
            Class_Pojo_UpdateInfo sendObj = new Class_Pojo_UpdateInfo();
            int iFlag = 0;
            int iReturnRet = Class_IxleTro.DEFINE_RETCODE_ERR_UNKNOW;
           if (oneMutex != null && sendObj != null)
           {
                sendObj.ID = oneIns.m_ID;
                sendObj.Version = oneIns.m_Version;
                sendObj.FilePath = oneIns.m_FilePath;
                sendObj.Status = Class_Pojo_UpdateInfo.STATUS_INIT;
                sendObj.MutexString = oneIns.m_MutexKey;

                Process oneProc = new Process();
                oneProc.StartInfo.RedirectStandardOutput = false;
                oneProc.StartInfo.UseShellExecute = false;
                oneProc.StartInfo.CreateNoWindow = true;
                oneProc.StartInfo.FileName = oneIns.m_ConsolePPUpdateExe;
                // The request travels as one argument: JSON, encrypted with xxtea and Base64
                // encoded, which is the form Class_Pojo_UpdateInfo.Decode reverses.
                oneProc.StartInfo.Arguments = Class_Pojo_UpdateInfo.Encode(sendObj);

                bool bStart = false;
                try
                {
                    // A missing or unrunnable executable throws here. The exception is swallowed,
                    // bStart stays false, and the code stays 100.
                    bStart = oneProc.Start();
                }
                catch (System.Exception)
                {
               }
               
               if (bStart)
                {
                    while (true)
                    {
                        if (oneProc.WaitForExit(1000))
                        {
                            iReturnRet = oneProc.ExitCode;
                            break;
                        }
                        else
                        {
                            lock (oneIns.thisLock)
                            {
                                iFlag = oneIns.m_ThreadEndFlag;
                            }

                            if (iFlag == 1)
                            {
                                // Closing the mutex, whose name was sent to the updater, comes
                                // before the three-second wait. If the updater has not exited by
                                // then, the code stays 100.
                                oneMutex.Close();

                                if (oneProc.WaitForExit(3000))
                                {
                                    iReturnRet = oneProc.ExitCode;
                                }

                                break;
                            }
                        }
                    }

                }

                lock (oneIns.thisLock)
                {
                    oneIns.m_ProcessReturnCode = iReturnRet;
                }
                oneMutex.Close();
                // This frees only the Process object; an updater still running after Stop is not
                // killed.
                oneProc.Dispose();
            }

            // Handlers run on the worker thread, outside the lock, for every outcome, including a
            // failed launch.
            if (oneIns.ProcessReturnEvent != null)
            {
                oneIns.ProcessReturnEvent(oneIns, iReturnRet);
            }

            if (oneIns.m_UseMessageNotify == 1)
            {
                // The code goes in wParam and lParam is 0. PostMessage queues the message without
                // waiting for the window.
                PostMessage(oneIns.m_hWnd, oneIns.m_Message, iReturnRet, 0);
            }

            lock (oneIns.thisLock)
            {
                // This is set last, so Stop returns and CheckStop reports 1 only after the event
                // has run and the message has been posted.
                oneIns.m_ThreadEnded = 1;
            }

        }
    }

}
