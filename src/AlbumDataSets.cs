/*
 * Plain serializable data holders for an image library: an AlbumDataSets holds a list of
 * ImageAlbum records, and each album holds its own list of ImageDescription entries. The
 * constructors create both lists, so a new object never has a null list. Nothing here loads, saves
 * or checks the data.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("RecordID={m_RecordID},Title={m_Title}")]
    public class ImageDescription
    {
        public int m_RecordID { get; set; }
        public string m_URL { get; set; }
        public string  m_Title { get; set; }
        public string m_Description { get; set; }
        public DateTime m_CreateTime { get; set; }
    }

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("RecordID={m_RecordID},Title={m_Title}")]
    public class ImageAlbum
    {
        public int m_RecordID { get; set; }
        public int m_LibraryID { get; set; }
        public int m_Sequence { get; set; }
        public string m_Title { get; set; }
        public string m_Source { get; set; }
        public string m_Catalog { get; set; }
        public string m_Description { get; set; }
        public DateTime m_CreateTime { get; set; }
        /// <summary>
        /// The constructor creates this list empty, and callers add images to it directly.
        /// </summary>
        public List<ImageDescription> m_ImageList { get; set; }
        public int  m_ViewCount{ get; set; }

        public ImageAlbum()
        {
            m_ImageList = new List<ImageDescription>();
        }
    }

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Count={m_Album.Count}")]
    public class AlbumDataSets 
    {
        public List<ImageAlbum> m_Album { get; set; }
        public AlbumDataSets()
        {
            m_Album = new List<ImageAlbum>();
        }
    }
}
