/*
 * Holds one machine-bound client profile in the static Cache, along with static paths that the
 * rest of the program shares. SetupCSLNClientInfo must run first. It sets MachineCPUId,
 * DataFilePath, MARCCacheFolder and the log path, creates any missing folders, and then loads
 * CSLNClientInfo.cache by decrypting and deserializing it. SaveCSLNClientInfo does the reverse,
 * and CheckChanges calls it only when bNeedSave is set. GetFileName and the constructor read the
 * statics, so before setup they produce partial paths or a null CPUID.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace MelraBex
{
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("DomainName={DomainName}, LastDownload={LastDownload}, LastUpload={LastUpload}")]
    public class CSLNClientInfo
    {
        /// <summary>
        /// The single loaded profile. It is null until setup runs; after setup it is at least a
        /// fresh empty instance, even when loading fails.
        /// </summary>
        public static  CSLNClientInfo Cache;
        public static  string MachineCPUId;
        public static  string DataFilePath;
        public static  string MARCCacheFolder;
        public static  bool   IsLogin;
        public static  bool   bNeedSave;

        public string  CPUID { get; set; }
        public string  LibraryName { get; set; }
        public string  DomainName { get; set; }
        public string  UserName { get; set; }
        public string  Password { get; set; }
        public int     LibraryId { get; set; }
        public string  HomeURL { get; set; }

        public DateTime LastUpload { get; set; }
        public DateTime LastDownload { get; set; }
        public DateTime LastDownload2 { get; set; }
        public DateTime LastDownload3 { get; set; }
        public DateTime LastDownload6 { get; set; }

        public long    LastUploadPoint { get; set; }

        public string  LastQuery { get; set; }
        /// <summary>
        /// A profile counts as usable only once it is loaded and has a positive LibraryId; a fresh
        /// instance keeps the default 0 and fails this check.
        /// </summary>
        public static  bool  IsValid()
        {
            return  (Cache != null && Cache.LibraryId > 0);
        }
        /// <summary>
        /// Stamps the new profile with the current machine id, which setup later compares against
        /// the stored one.
        /// </summary>
        public CSLNClientInfo()
        {
            this.CPUID = MachineCPUId;
        }
        /// <summary>
        /// Plain concatenation: after setup DataFilePath already ends with a separator, so "books"
        /// gives DataFilePath + "books.cache".
        /// </summary>
        public static string GetFileName(string dataname)
        {
            return DataFilePath + dataname + ".cache";
        }
        public static void SetupCSLNClientInfo()
        {
            try
            {
                // Falls back to the machine name when no CPU id can be read, so the comparison at
                // load time always has a value to compare.
                MachineCPUId = Utils.GetCPUId();
                if (string.IsNullOrEmpty(MachineCPUId))
                    MachineCPUId = System.Environment.MachineName;
                // m_RootDir is concatenated rather than combined, so it has to end with a
                // directory separator for this path to be well formed.
                DataFilePath = DataProcessorsBase.BaseInstance.m_RootDir + System.IO.Path.Combine("setting", "CSLNFiles");

                string logpath = DataProcessorsBase.BaseInstance.m_RootDir + System.IO.Path.Combine("setting", "Logfiles");
                if (!System.IO.Directory.Exists(logpath))
                    System.IO.Directory.CreateDirectory(logpath);
                DataProcessorsBase._staticWorkingDir = logpath + System.IO.Path.DirectorySeparatorChar;
                RuntimeInfoWriterBase.LoggingBasePath = DataProcessorsBase._staticWorkingDir;

                if (!System.IO.Directory.Exists(DataFilePath))
                    System.IO.Directory.CreateDirectory(DataFilePath);
                // GetFileName and the cache file paths below rely on the trailing separator added
                // here.
                DataFilePath = DataFilePath + System.IO.Path.DirectorySeparatorChar;

                MARCCacheFolder = DataFilePath + "MARCCaches";
                if (!System.IO.Directory.Exists(MARCCacheFolder))
                    System.IO.Directory.CreateDirectory(MARCCacheFolder);
                string path2 = System.IO.Path.Combine(MARCCacheFolder, "CacheLibrary");
                if (!System.IO.Directory.Exists(path2))
                    System.IO.Directory.CreateDirectory(path2);

                string body = Utils.LoadDataFile(DataFilePath + "CSLNClientInfo.cache");
                // Each failure to get a usable body, decrypted text or matching CPU id ends in a
                // new empty profile rather than an error.
                if (string.IsNullOrEmpty(body))
                {
                    Cache = new CSLNClientInfo();
                    if (string.IsNullOrEmpty(Cache.HomeURL) || Cache.LibraryId==0)
                        Cache = new CSLNClientInfo();
                }
                else
                {
                    string response = Utils.Decrypt(body, "<encryption-key>");
                    if (string.IsNullOrEmpty(response))
                    {
                        Cache = new CSLNClientInfo();
                    }
                    else
                    {
                        Cache = Utils.DeserializeObject<CSLNClientInfo>(response);
                        // A file saved under another machine id is discarded, which ties the
                        // stored profile to the machine.
                        if (MachineCPUId != Cache.CPUID)
                            Cache = new CSLNClientInfo();
                        else
                        {
                            // Moves both download marks back 32 hours on every load, so time
                            // ranges that start from them begin earlier than the last recorded
                            // download.
                            Cache.LastDownload = Cache.LastDownload.AddHours(-32);
                            Cache.LastDownload6 = Cache.LastDownload6.AddHours(-32);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                // A null result from DeserializeObject throws at the CPUID check and lands here,
                // where a new profile replaces it; a Cache that is already assigned is kept.
                if (Cache == null)
                    Cache = new CSLNClientInfo();
            }
        }

        /// <summary>
        /// Clears the data, log and MARC cache folders; any error stops the remaining deletes and
        /// is ignored.
        /// </summary>
        public static void CleanDataFiles()
        {
            try
            {
                Utils.DeleteFoldersFiles(DataFilePath);
                Utils.DeleteFoldersFiles(DataProcessorsBase.BaseInstance.m_RootDir + "setting\\Logfiles");
                MARCCacheFolder = DataFilePath + "MARCCaches";
                Utils.DeleteFoldersFiles(MARCCacheFolder);
                Utils.DeleteFoldersFiles(MARCCacheFolder + "\\CacheLibrary");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Serializes, encrypts and writes the profile to the file that setup reads; every failure
        /// is swallowed, so a save can be lost without notice.
        /// </summary>
        public void SaveCSLNClientInfo()
        {
            try
            {
                string request = Utils.SerializeObject<CSLNClientInfo>(this);
                string body = Utils.Encrypt(request, "<encryption-key>");
                Utils.SaveDataFile(DataFilePath + "CSLNClientInfo.cache", body);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Requires Cache to be set whenever bNeedSave is true.
        /// </summary>
        public static void CheckChanges()
        {
            if (CSLNClientInfo.bNeedSave)
                CSLNClientInfo.Cache.SaveCSLNClientInfo();
        }

    }
}
