/*
 * Maps a file extension to an enum category, an HTTP MIME type name and the extension itself,
 * bundled in a ContentType object. GetHTTPContentType holds all the logic: a chain of exact string
 * comparisons tried from top to bottom, where the first match builds and returns a new instance.
 * Any input that matches nothing reaches the final branch, so the method never returns null.
 */
using System;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary>
    /// The debugger shows these three properties as the summary line instead of the type name, so a
    /// mapping can be checked at a glance while stepping.
    /// </summary>
    [DebuggerDisplay("Type={Type}, TypeName={TypeName}, Ext={Extension}")]
    public class ContentType
    {
        public CONTENTTYPE Type { get; set; }
        public string TypeName { get; set; }
        public string Extension { get; set; }

        /// <summary>
        /// Leaves all three properties at their defaults: null strings and the enum's zero value,
        /// for callers that fill them through the setters.
        /// </summary>
        public ContentType()
        {
            
        }

        public ContentType(CONTENTTYPE ty, string name, string ext)
        {
            Type = ty;
            TypeName = name;
            Extension = ext;
        }

        public static ContentType GetHTTPContentType( string strFilePostfix  )
        {
            // Comparisons use string ==, which is ordinal and case-sensitive, and the input must
            // include the leading dot: ".png" matches, while "png" or ".PNG" fall through to the
            // last branch with application/octet-stream. Null also reaches that branch without
            // throwing. Extension always echoes the input unchanged, so ".docx" keeps ".docx"
            // while sharing the DOC category and MIME name with ".doc".
            if (strFilePostfix == ".asf")
                return new ContentType(CONTENTTYPE.ASF, "video/x-ms-asf", strFilePostfix);
            else if (strFilePostfix == ".png")
                return new ContentType(CONTENTTYPE.PNG, "image/png", strFilePostfix);
            else if (strFilePostfix == ".avi")
                return new ContentType(CONTENTTYPE.AVI, "video/avi", strFilePostfix);
            else if (strFilePostfix == ".doc" || strFilePostfix == ".docx")
                return new ContentType(CONTENTTYPE.DOC, "application/msword", strFilePostfix);
            else if (strFilePostfix == ".ppt" || strFilePostfix == ".pptx")
                return new ContentType(CONTENTTYPE.PPT, "application/vnd.ms-powerpoint", strFilePostfix);
            else if (strFilePostfix == ".pdf")
                return new ContentType(CONTENTTYPE.PDF, "application/x-pdf", strFilePostfix);
            else if (strFilePostfix == ".zip")
                return new ContentType(CONTENTTYPE.ZIP, "application/zip", strFilePostfix);
            else if (strFilePostfix == ".xls" || strFilePostfix == ".xlsx")
                return new ContentType(CONTENTTYPE.XLS, "application/vnd.ms-excel", strFilePostfix);
            else if (strFilePostfix == ".gif")
                return new ContentType(CONTENTTYPE.GIF, "image/gif", strFilePostfix);
            else if (strFilePostfix == ".ico")
                return new ContentType(CONTENTTYPE.ICO, "image/x-icon", strFilePostfix);
            else if (strFilePostfix == ".jpg" || strFilePostfix == ".jpeg")
                return new ContentType(CONTENTTYPE.JPG, "image/jpeg", strFilePostfix);
            else if (strFilePostfix == ".wav")
                return new ContentType(CONTENTTYPE.WAV, "audio/wav", strFilePostfix);
            else if (strFilePostfix == ".mpg" || strFilePostfix == ".mpeg")
                return new ContentType(CONTENTTYPE.MPG, "video/mpeg", strFilePostfix);
            else if (strFilePostfix == ".rtf")
                return new ContentType(CONTENTTYPE.RTF, "application/rtf", strFilePostfix);
            else if (strFilePostfix == ".htm" ||strFilePostfix == ".html")
                return new ContentType(CONTENTTYPE.ZIP, "text/html", strFilePostfix);
            else if (strFilePostfix == ".txt")
                return new ContentType(CONTENTTYPE.TXT, "text/plain", strFilePostfix);
            else if (strFilePostfix == ".mp3")
                return new ContentType( CONTENTTYPE.MP3,"audio/mpeg3", strFilePostfix);
            else  if (strFilePostfix == ".mp4")
                return new ContentType(CONTENTTYPE.MP4,"video/mp4", strFilePostfix);
            else 
                return new ContentType(CONTENTTYPE.SWF,"application/octet-stream", strFilePostfix);         
        }
    }
}
