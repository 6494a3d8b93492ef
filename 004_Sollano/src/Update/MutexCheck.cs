using System;
using System.Threading;

namespace Sollano.Update
{
    /// <summary>
    /// Single instance of the class
    /// </summary>
    public class MutexCheck
    {

        /// <summary>
        /// Single instance of the mutex
        /// </summary>
        private Mutex m_LiveMutex = null;

        /// <summary>
        /// Name of the single instance mutex
        /// </summary>
        private string m_MutexName = "";

        /// <summary>
        /// Establish single instance
        /// </summary>
        /// <param name="inName"></param>
        /// <returns></returns>
        public static MutexCheck Create(string inName)
        {
            // Named mutex held for the lifetime of the check; the name is the key plus "_Mutex".
            bool GotMutex;
            MutexCheck reObj = null;
            try
            {
                reObj = new MutexCheck();
                reObj.m_MutexName = inName + "_Mutex";
                // Asks for initial ownership; GotMutex is false when the name already exists,
                // which means another holder is alive.
                reObj.m_LiveMutex = new Mutex(true, reObj.m_MutexName, out GotMutex);
                if (GotMutex == false)
                {
                    reObj.m_LiveMutex.Dispose();
                    reObj.m_LiveMutex = null;
                    reObj = null;
               }
            }
            catch (System.Exception)
            {
                reObj = null;
            }

            return reObj;
        }

        /// <summary>
        /// Opened single instance
        /// </summary>
        /// <param name="inName"></param>
        /// <returns></returns>
        public static MutexCheck Open(string inName)
        {
            MutexCheck reObj = null;
            try
            {
                reObj = new MutexCheck();
                reObj.m_MutexName = inName + "_Mutex";
                // Opens without taking ownership, so Open succeeds whenever any holder exists.
                reObj.m_LiveMutex = Mutex.OpenExisting(reObj.m_MutexName);

            }
            catch (System.Exception)
            {
                reObj = null;
            }
            return reObj;
        }

        /// <summary>
        /// Check if the single instance mutex exists
        /// </summary>
        /// <returns></returns>
        public bool CheckLive()
        {
            bool re = false;
            try
            {
                Mutex iMutex = null;
                if (this.m_LiveMutex != null)
                {

                    // True only while the named mutex still exists in some process; the handle
                    // opened here is released straight away.
                    iMutex = Mutex.OpenExisting(m_MutexName);
                    if (iMutex != null)
                    {
                        iMutex.Dispose();

                        re = true;
                    }
                }
            }
            catch (System.Exception)
            {
                re = false;
            }
            return re;
        }


        /// <summary>
        /// Close the single instance
        /// </summary>
        /// <returns></returns>
        public void Close()
        {
            // Disposing the handle drops this process's hold; a mutex still owned by this thread
            // is then abandoned for other waiters.
            if (this.m_LiveMutex != null)
                this.m_LiveMutex.Dispose();
        }

    }
}
