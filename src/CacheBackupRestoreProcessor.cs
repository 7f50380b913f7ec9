/*
 * Writes a list of cache objects to a numbered series of files and reads the series back.
 * BackupCache cuts the list into chunks whose size limit grows by Ascending for each file, writes
 * CacheFile0.cache, CacheFile1.cache and so on, and records the last index in MaxFileNo.
 * RestoreCache starts one CacheRestoreThread per file and joins their arrays in file order, so the
 * restored list keeps the saved order. The dictionary variants convert to and from a list keyed by
 * GetObjectID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelraBex
{
    public class CacheBackupRestoreProcessor<T> where T : ICacheBackupRestore
    {
        /// <summary>
        /// Highest file index written by the last BackupCache, or -1 when the list was empty; pass
        /// it to RestoreCache to read the same series back.
        /// </summary>
        public int MaxFileNo { get; set; }
        public int BackupObjectCount { get; set; }

        public bool BackupCache(List<T> CacheContainer, string CacheFile, int StartSize, int Ascending)
        {
            PerformanceTimer Timer = new PerformanceTimer();
            try
            {
                int pos = CacheFile.LastIndexOfAny(new char[] { '\\', '/' });
                // CacheFile needs a directory part before its last slash; a bare name, or a path
                // whose only slash is at the start, returns false.
                if (pos < 1)
                    return false;
                
                string path = CacheFile.Substring(0, pos);
                string pattern = CacheFile.Substring(pos+1) + "*.cache";
                // Old chunk files that share the name prefix are removed first, so a shorter new
                // series leaves no stale files behind.
                Utils.DeleteFilesWildcard(path, pattern);
                int i = 0, j = 0, v = 0;
                int size = StartSize;
                while (v < CacheContainer.Count)
                {
                    int s = 0, last = v, n = 0;
                    // Objects are added while the running total is still below the limit, so the
                    // object that crosses it stays in the chunk. Example with StartSize 100,
                    // Ascending 50 and objects of size 40: the first chunk takes 3 objects (total
                    // 120), the limit becomes 150, and the next chunk takes 4 (total 160).
                    while (last < CacheContainer.Count && s < size)
                    {
                        s = s + CacheContainer[last].GetObjectBackupSize();
                        last++;
                        n++;
                    }
                    T[] list = new T[n];
                    // Copies objects v through v+n-1 into the array that is serialized as one
                    // file.
                    CacheContainer.CopyTo(v, list, 0, n);
                    v = v + n;
                    string resultfile = CacheFile + (j++).ToString() + ".cache";
                    Utils.SerializedObjectToFile(resultfile, list, typeof(T[]));
                    i = i + n;
                    size = size + Ascending;
                    Utils.CacheUpdateLog("<span style=\"color: #6B8E23;\">BackupCache ->{0}, Cache Object: {1}, Total Entries: {2},</span>", resultfile, n, s);
                }
                this.MaxFileNo = j-1;
                this.BackupObjectCount = i;
                Utils.CacheUpdateLog("<span style=\"color: #000000;\">Successfully BackupCache Total Cache Object: {0}, TimeSpan: {1} Seconds</span> [{2}]", i, Timer.TotalSeconds, CacheFile);
                return true;

            }
            catch (Exception ex)
            {
                Utils.CacheUpdateLog("BackupCache Filename: {0}, Exception: {1}", CacheFile, ex.Message);
            }
            return false;            
        }

        public List<T> RestoreCache(string CacheFile, int MaxFileNo)
        {
            PerformanceTimer Timer = new PerformanceTimer();
            try
            {
                List<T> CacheContainer = new List<T>();
                List<CacheRestoreThread<T[]>> restorelist = new List<CacheRestoreThread<T[]>>();
                // Reads files 0 to MaxFileNo and stops at the first missing file, so a gap ends
                // the series there.
                for (int j = 0; j <= MaxFileNo; j++)
                {
                    string resultfile = CacheFile + j.ToString() + ".cache";

                    if (!File.Exists(resultfile))
                        break;
                    CacheRestoreThread<T[]> thRestore = new CacheRestoreThread<T[]>(resultfile);
                    // Every restore is started before any is waited on, so the files are read in
                    // parallel.
                    thRestore.StartRestore();
                    restorelist.Add(thRestore);
                }
                if (restorelist.Count == 0)
                {
                    Utils.CacheUpdateLog("<span style=\"color: #ff4040;\">??? RestoreCache Fatal!  [{0}] </span> ", CacheFile);
                    return null;
                }

                // Waiting in list order keeps the restored objects in file order; a single failed
                // chunk makes the whole restore return null.
                foreach (CacheRestoreThread<T[]> thRestore in restorelist)
                {
                    thRestore.WaitforInitComplete();
                    if (thRestore.CacheObject == null)
                    {
                        Utils.CacheUpdateLog("<span style=\"color: #ff4040;\">??? RestoreCache Fatal(partial) ![{0}] </span> ", thRestore.FileNmae);
                        return null;
                    }
                    CacheContainer.AddRange(thRestore.CacheObject.ToList());
                    Utils.CacheUpdateLog(" - - - - - RestoreCache ->{0}, Total Cache Objects: {1}", thRestore.FileNmae, thRestore.CacheObject.Length);
                }

                RuntimeInfoWriter.RuntimeReport("<span style=\"color: #000000;\">Successfully RestoreCache Total Cache Object: {0}, TimeSpan: {1} Seconds</span> [{2}]", CacheContainer.Count, Timer.TotalSeconds, CacheFile);
                return CacheContainer;
            }
            catch (Exception ex)
            {
                RuntimeInfoWriter.RuntimeReport("BackupCache Filename: {0}, Exception: {1}", CacheFile, ex.Message);
            }
            return null;
        }
        public Dictionary<int, T> RestoreIDDictionary(string CacheFile, int MaxFileNo)
        {
            try
            {
                List<T> CacheContainer = RestoreCache(CacheFile, MaxFileNo);
                Dictionary<int, T> IDDictionary = new Dictionary<int, T>();
                // A null result from RestoreCache throws here, and the method then returns null
                // through the catch.
                foreach (T obj in CacheContainer)
                {
                    // When IDs repeat, the first object read wins and each later one is only
                    // logged.
                    if (IDDictionary.ContainsKey(obj.GetObjectID()))
                        Utils.CacheUpdateLog("RestoreIDDictionary ObjectID({0}) already exists in CacheContainer, CacheFile: {1}", obj.GetObjectID(), CacheFile);
                    else
                        IDDictionary.Add(obj.GetObjectID(), obj);
                }
                return IDDictionary;
            }
            catch (Exception ex)
            {
                Utils.CacheUpdateLog("BackupCache Filename: {0}, Exception: {1}", CacheFile, ex.Message);
            }
            return null;
        }
        public bool BackupIDDictionary(Dictionary<int, T> CacheContainer, string CacheFile, int StartSize, int Ascending)
        {
            try
            {
                // Dictionary value order decides the order of objects in the files.
                List<T> list = CacheContainer.Values.ToList();
                return BackupCache(list, CacheFile, StartSize, Ascending);
            }
            catch (Exception ex)
            {
                Utils.CacheUpdateLog("BackupCache Filename: {0}, Exception: {1}", CacheFile, ex.Message);
            }
            return false;
        }
    }
}
