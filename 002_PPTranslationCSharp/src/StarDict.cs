/*
 * Wraps a native dictionary library through P/Invoke. Initial starts a service for one of several
 * modes, rooted in a user-data folder it creates under the roaming application-data folder, and
 * keeps the service handle that every other call needs. Until Initial succeeds that handle is
 * zero, and ReadSetting, SearchOnDict, ImportDict and OpenDict return false or 0 without calling
 * the library; Destroy releases the handle and zeroes it again. Dictionary names come from walking
 * the library's linked list of entries, which Initial, GetDictList and OpenDict each fetch and
 * walk afresh. Util.KSleep waits while still pumping window messages.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace PPTranslationCSharp
{
    public class StarDict
    {
        private const string StarDictDllPath = "PPStarDictLib.dll";
        /// <summary>
        /// Service handle set by PPSD_Initial. Zero means the service was never started or has been
        /// destroyed, and each wrapper checks it before calling into the library.
        /// </summary>
        private IntPtr m_dwServiceID;
        /// <summary>
        /// Head of the entry list that PPSD_Initial hands back; the list walks below fetch the list
        /// again with PPSD_GetDictLit instead of reading this field.
        /// </summary>
        private IntPtr m_pStarDictList;
        private string m_CurrentDictName;

        #region Dll Import
        /// <summary>
        /// Every import passes strings as UTF-16, and returned string pointers are read with
        /// Marshal.PtrToStringUni, so the library is spoken to in wide characters throughout.
        /// </summary>
        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern bool PPSD_Initial(ref IntPtr pdwServiceID, string lpRootPath, ref IntPtr pStarDictList, int InitType);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern int PPSD_GetDictLit(IntPtr dwServiceID, ref IntPtr pStartDictList);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern bool PPSD_GetStructValue(IntPtr pStarDictList, ref IntPtr pPrev, ref IntPtr pNext);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern IntPtr PPSD_GetStructDictName(IntPtr pStarDictList);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern IntPtr PPSD_GetStructOpenDict(IntPtr pStarDictList);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern bool PPSD_GetMsgID(IntPtr dwServiceID, ref uint Msg_Count, ref uint Msg_Progress, ref uint Msg_Finish);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern int PPSD_ImportDict(IntPtr dwServiceID, IntPtr hWnd, string lpFilePath);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern int PPSD_OpenDict(IntPtr dwServiceID, string lpGuid);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern int PPSD_Search(IntPtr dwServiceID, string lpSearchWord, ref IntPtr lpResult);

        /// <summary>
        /// The library writes a word into lpResult; SearchOnDict passes it a 4096-character buffer.
        /// </summary>
        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern int PPSD_IsStringInDict(IntPtr dwServiceID, uint dwMode, string lpSearchWord, StringBuilder lpResult);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern int PPSD_DeleteDict(IntPtr dwServiceID, IntPtr lpGuid);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern int PPSD_GetFailDictLit(IntPtr dwServiceID, ref IntPtr pFailDictList);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern void PPSD_Uninitial(IntPtr dwServiceID);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern void PPSD_CloseDict(IntPtr dwServiceID);

        [DllImport(StarDictDllPath, CharSet = CharSet.Unicode)]
        private static extern bool PPSD_ReadSetting(IntPtr dwServiceID);
        #endregion

        /// <summary>
        /// Names gathered by the last list walk. Each walk clears it first, so repeated calls do
        /// not pile up duplicates.
        /// </summary>
        private List<string> mDictList = new List<string>();
        /// <summary>
        /// Message ids filled by PPSD_GetMsgID during Initial; they stay 0 when the service did not
        /// start.
        /// </summary>
        public uint Msg_Count = 0;
        public uint Msg_Progress = 0;
        public uint Msg_Finish = 0;
        int InitDictType = 1; // default

        /// <summary>
        /// Only 1, 4 and 5 get their own case in Initial; any other value takes the default mode
        /// and folder.
        /// </summary>
        public StarDict(int InitType = 1)
        {
            // InitType == 1: Write2Go, 
            // InitType == 4: Write2Go Anywhere
            InitDictType = InitType;
            m_CurrentDictName = null;
            m_dwServiceID = IntPtr.Zero;
            m_pStarDictList = IntPtr.Zero;
        }

        public bool ReadSetting()
        {
            // With no running service this returns false without calling the library.
            if (m_dwServiceID != IntPtr.Zero)
            {
                return PPSD_ReadSetting(m_dwServiceID);
            }
            return false;
        }

        public bool Initial()
        {
            bool Result = false;
            int MODE = 1;

            string RelativePath = @"\SollaNo\Write2Go\UserData";

            // Maps InitDictType to the mode given to the library and to its folder. For example,
            // InitType 4 gives mode 4, the default InitType 1 gives mode 2, and 7 falls through to
            // mode 3.
            switch (InitDictType)
            {
                case 1:
                    MODE = 2;
                    RelativePath = @"\SollaNo\Write2Go\UserData";
                    break;
                case 4:
                    MODE = 4;
                    RelativePath = @"\SollaNo\Write2GoAnywhere\UserData";
                    break;
                case 5:
                    MODE = 5;
                    RelativePath = @"\SollaNo\Worldictionary USB\UserData";
                    break;
                default:
                    MODE = 3;
                    RelativePath = @"\SollaNo\PPJr\DictionaryUserData";
                    break;
            }

            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + RelativePath;

            // The folder is created before the library is started, because the library is given it
            // as its root path.
            if (!Directory.Exists(appPath))
                Directory.CreateDirectory(appPath);

            string lpRootPath = appPath;

            // Initial dll file
            try
            {
                // A failure to load or call the library is only traced. Result then stays false
                // and the handle stays zero, so the list walk below is skipped.
                Result = PPSD_Initial(ref m_dwServiceID, lpRootPath, ref m_pStarDictList, MODE);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }

            mDictList.Clear();
            if (m_dwServiceID != IntPtr.Zero)
            {
                // Fills the public message-id fields from the library.
                PPSD_GetMsgID(m_dwServiceID, ref Msg_Count, ref Msg_Progress, ref Msg_Finish);

                IntPtr pDictLit = System.IntPtr.Zero;
                int dictLitCount = PPSD_GetDictLit(m_dwServiceID, ref pDictLit);

                if (pDictLit != System.IntPtr.Zero)
                {
                    IntPtr pStarDictList = pDictLit;

                    // Walks until the next pointer is zero. PPSD_GetStructValue supplies the
                    // previous and next links of the current entry, and entries with a null or
                    // empty name are left out of the list.
                    while (pStarDictList != System.IntPtr.Zero)
                    {
                        IntPtr pNextList = System.IntPtr.Zero;
                        IntPtr pPreviousList = System.IntPtr.Zero;
                        IntPtr pDictNameList = PPSD_GetStructDictName(pStarDictList);
                        IntPtr pOpenDict = PPSD_GetStructOpenDict(pStarDictList);
                        string lpName = Marshal.PtrToStringUni(pDictNameList);
                        string lpOpenDict = Marshal.PtrToStringUni(pOpenDict);

                        PPSD_GetStructValue(pStarDictList, ref pPreviousList, ref pNextList);

                        if (lpName != null && lpName.Length > 0)
                        {
                            mDictList.Add(lpName);
                        }

                        pStarDictList = pNextList;
                    }
                }

            }
            return Result;
        }

        public void Destroy()
        {
            if (m_dwServiceID != IntPtr.Zero)
            {
                PPSD_Uninitial(m_dwServiceID);
                m_dwServiceID = IntPtr.Zero;
            }
        }

        /// <summary>
        /// On success, returns true with the entry text in Result; on failure, Result is left as it
        /// was passed in.
        /// </summary>
        public bool SearchOnDict(string SearchString, ref string Result)
        {
            if (SearchString == null || SearchString.Length == 0)
                return false;

            IntPtr pSearchResult = System.IntPtr.Zero;

            if (m_dwServiceID != IntPtr.Zero)
            {
                int searchStatus = PPSD_Search(m_dwServiceID, SearchString, ref pSearchResult);

                // A nonzero status with an empty text returns false without a second try; only a
                // zero status goes on to the fallback lookup.
                if (searchStatus != 0)
                {
                    Result = Marshal.PtrToStringUni(pSearchResult);
                    if (Result != null && Result.Length > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    // Second Search
                    Debug.WriteLine("Second Search....");
                    StringBuilder searchWordInDict = new StringBuilder(4096);
                    // With mode 5 the library writes a word into the buffer. A positive status
                    // means it did, and that word is then searched in place of SearchString.
                    int checkedStatus = PPSD_IsStringInDict(m_dwServiceID, 5, SearchString, searchWordInDict);
                    
                    if (checkedStatus > 0)
                    {
                        Debug.WriteLine("Second Search - string in dict :" + searchWordInDict.ToString());
                        string pSecondResult = "";
                        IntPtr pTmpSearchResult = System.IntPtr.Zero;
                        PPSD_Search(m_dwServiceID, searchWordInDict.ToString(), ref pTmpSearchResult);
                        pSecondResult = Marshal.PtrToStringUni(pTmpSearchResult);

                        if (pSecondResult != null && pSecondResult.Length > 0)
                        {
                            Result = pSecondResult;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Refreshes the name list and hands it back through pDictList as the very list object this
        /// class keeps, so a later walk clears and refills what the caller holds.
        /// </summary>
        public bool GetDictList(ref List<string> pDictList)
        {
            mDictList.Clear();
            if (m_dwServiceID != IntPtr.Zero)
            {
                IntPtr pDictLit = System.IntPtr.Zero;
                int dictLitCount = PPSD_GetDictLit(m_dwServiceID, ref pDictLit);

                if (pDictLit != System.IntPtr.Zero)
                {
                    IntPtr pStarDictList = pDictLit;

                    while (pStarDictList != System.IntPtr.Zero)
                    {
                        IntPtr pNextList = System.IntPtr.Zero;
                        IntPtr pPreviousList = System.IntPtr.Zero;
                        IntPtr pDictNameList = PPSD_GetStructDictName(pStarDictList);
                        IntPtr pOpenDict = PPSD_GetStructOpenDict(pStarDictList);
                        string lpName = Marshal.PtrToStringUni(pDictNameList);
                        string lpOpenDict = Marshal.PtrToStringUni(pOpenDict);

                        PPSD_GetStructValue(pStarDictList, ref pPreviousList, ref pNextList);

                        if (lpName != null && lpName.Length > 0)
                        {
                            mDictList.Add(lpName);
                        }

                        pStarDictList = pNextList;
                    }
                }

            }
            pDictList = mDictList;
            return false;
        }

        /// <summary>
        /// Returns the library's import status, or 0 when no service is running; hWnd is passed
        /// through to the library as given.
        /// </summary>
        public int ImportDict( IntPtr hWnd, string lpstrFile)
        {
            if (m_dwServiceID != IntPtr.Zero)
            {
                int importStatus = PPSD_ImportDict(m_dwServiceID, hWnd, lpstrFile);
                return importStatus;
            }
            else
                return 0;
        }

        /// <summary>
        /// Opens the first entry whose name equals lpGuid exactly (ordinal, case-sensitive),
        /// handing the library that entry's open-dict string rather than its name. Returns 0 when
        /// no service runs or nothing matches; lpGuid must not be null once a named entry is
        /// reached.
        /// </summary>
        public int OpenDict(string lpGuid)
        {
            if (m_dwServiceID != IntPtr.Zero)
            {
                IntPtr pDictLit = System.IntPtr.Zero;
                int dictLitCount = PPSD_GetDictLit(m_dwServiceID, ref pDictLit);

                if (pDictLit != System.IntPtr.Zero)
                {
                    IntPtr pStarDictList = pDictLit;

                    while (pStarDictList != System.IntPtr.Zero)
                    {
                        IntPtr pNextList = System.IntPtr.Zero;
                        IntPtr pPreviousList = System.IntPtr.Zero;
                        IntPtr pDictNameList = PPSD_GetStructDictName(pStarDictList);
                        IntPtr pOpenDict = PPSD_GetStructOpenDict(pStarDictList);
                        string lpName = Marshal.PtrToStringUni(pDictNameList);
                        string lpOpenDict = Marshal.PtrToStringUni(pOpenDict);

                        PPSD_GetStructValue(pStarDictList, ref pPreviousList, ref pNextList);

                        if (lpName != null && lpName.Length > 0)
                        {
                            if (lpGuid.Equals(lpName))
                            {
                                int openDictStatus = 0;
                                openDictStatus = PPSD_OpenDict(m_dwServiceID, lpOpenDict);
                                return openDictStatus;
                            }
                        }

                        pStarDictList = pNextList;
                    }
                }
            }
            return 0;
        }
    }

    class Util
    {
        /// <summary>
        /// Waits dwMilliseconds while keeping the message loop alive. Ticks are 100 ns, so 250 ms
        /// is 250 * 10000 = 2,500,000 ticks, and each pass handles pending window messages and then
        /// yields the thread. The wait is measured on the wall clock.
        /// </summary>
        public static void KSleep(uint dwMilliseconds)
        {
            long stopTime = DateTime.Now.Ticks;
            while ((DateTime.Now.Ticks - stopTime) < dwMilliseconds * 10000)
            {
                Application.DoEvents();
                Thread.Sleep(0);
            }
        }
    }
}
