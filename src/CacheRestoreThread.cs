/*
 * Loads a cache object from a file on an asynchronous delegate call and lets another thread wait
 * for it: StartRestore launches RestoreThread, which sets CacheReady whether or not the load
 * succeeded, and WaitforInitComplete polls that flag.
 */
using System;

namespace MelraBex
{
    public class CacheRestoreThread<T>
    {
        private delegate void RestoreAsyncDelegate();

        public string FileNmae { get; set; }
        public T CacheObject { get; set; }
        public bool CacheReady { get; set; }
        public CacheRestoreThread(string file)
        {
            FileNmae = file;
        }
        public void StartRestore()
        {
            RestoreAsyncDelegate caller = new RestoreAsyncDelegate(RestoreThread);
            caller.BeginInvoke(ar => caller.EndInvoke(ar), null);
        }
        private void RestoreThread()
        {
            try
            {
                Utils.CacheUpdateLog("<span style=\"color: #6495ED;\">. . . . Restore Cache FromFile: [{0}] ....</span>", FileNmae);
                CacheObject = Utils.RestoreCache<T>(FileNmae);
            }
            catch (Exception) { }
            // Set even after a failed load, which leaves CacheObject unchanged, so waiters are
            // released.
            CacheReady = true;
        }
        public void WaitforInitComplete()
        {
            // Polls every 20 ms for about 50000 rounds, roughly 1000 seconds, then returns even if
            // loading has not finished.
            int x = 50000;
            while (!CacheReady)
            {
                System.Threading.Thread.Sleep(20);
                if (--x < 0) break;
            }
        }
    }
}
