/*
 * Lists the files in a folder that match a wildcard pattern and returns them oldest first by
 * last-write time, using a sortable timestamp string as the key.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
namespace MelraBex
{
    public class DiskFileItem:IComparable
    {
        public string FileName;
        public string SortKey;
        public int CompareTo(object obj)
        {
            DiskFileItem st = (DiskFileItem)obj;
            return (new CaseInsensitiveComparer()).Compare(this.SortKey, st.SortKey);
        }
        /// <summary>
        /// Returns null, after tracing the error, when the folder can't be listed; a pattern with
        /// no matches gives an empty list.
        /// </summary>
        public static List<DiskFileItem> CheckBookingObject(string path, string part)
        {
            try
            {
                string[] files = Directory.GetFiles(path, part);
                List<DiskFileItem> alist = new List<DiskFileItem>();
                foreach (string filename in files)
                {
                    FileInfo info = new FileInfo(filename);
                    DiskFileItem pItem = new DiskFileItem();
                    pItem.FileName = filename;
                    // A fixed-width yyyyMMddHHmmss string sorts alphabetically in time order, to
                    // the second; files written in the same second have no defined order.
                    pItem.SortKey = info.LastWriteTime.ToString("yyyyMMddHHmmss");
                    alist.Add(pItem); 
                }
                alist.Sort(delegate(DiskFileItem s1, DiskFileItem s2)
                {
                    string t1 = s1.SortKey;
                    string t2 = s2.SortKey;
                    return (new CaseInsensitiveComparer()).Compare(t1, t2);
                });

                return alist;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
            return null;
        }
    }
}
