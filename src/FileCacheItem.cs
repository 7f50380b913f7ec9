using System;
using System.IO;

namespace MelraBex
{
    /// <summary>
    /// A file or image held in memory. A LastWriteTime in or before 1900 marks the item stale.
    /// </summary>
    public class FileCacheItem
    {
        public byte[] Content;
        public DateTime LastWriteTime { get; set; }
        public string CacheKey { get; set; }
        public string ContentID { get; set; }
        public string Ext { get; set; }

        public FileCacheItem()
        {
            Content = new byte[0];
        }

        public FileCacheItem(byte[] content)
        {
            Content = content;
            LastWriteTime = DateTime.Now;
        }

        /// <summary>
        /// A relative path is taken from the site root, as SiteAccessControl.SendFile does.
        /// </summary>
        public FileCacheItem(string filePath)
        {
            if (!Path.IsPathRooted(filePath))
                filePath = ActiveUserList.m_Application.m_RootDir + filePath.Replace("/", "\\");
            Content = File.ReadAllBytes(filePath);
            LastWriteTime = File.GetLastWriteTime(filePath);
            Ext = Path.GetExtension(filePath);
        }

        public void SetNewData(FileCacheItem rhs)
        {
            Content = rhs.Content;
            LastWriteTime = rhs.LastWriteTime;
            ContentID = rhs.ContentID;
            Ext = rhs.Ext;
        }
    }
}
