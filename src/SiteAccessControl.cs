/*
 * Filters and routes each incoming request at BeginRequest, and serves static files from disk or
 * from a shared in-memory cache. ApplicationBeginRequest refuses some extensions and turns
 * bang-prefixed, keyed and prefixed paths into rewrites or redirects to fixed pages. It hands
 * remaining requests to the virtual URLRewrite, with the first path segment recorded as a folder
 * name when that name is not reserved. Subclass rewrites call SendNoneProgramFile or the
 * ProcessRequested methods, which fetch bytes through GetFileCacheItem, may answer 304 through
 * CheckIfModifiedSince, then write the body and end the response. CachedObjectList is static,
 * shared by all requests, and locked on itself by the static accessors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.SessionState;
using System.IO;
using System.Text;
using System.Reflection;
using System.Threading;

namespace MelraBex
{
    /// <summary>
    /// Base request module: Init attaches ApplicationBeginRequest, and URLRewrite is left empty for
    /// the subclasses in URLCheckingModules.cs to fill.
    /// </summary>
    public class SiteAccessControl : IRequiresSessionState, IHttpModule
    {
        /// <summary>
        /// Read once at type initialisation from the MaxURLLength setting, with 200 passed as the
        /// default.
        /// </summary>
        public static int MaxURLLength = Utils.GetConfigurationInteger("MaxURLLength", 200);
        /// <summary>
        /// Fixed once at type initialisation to seven days before that moment. CheckIfModifiedSince
        /// compares against it when it has no cache item or file name; for example, if the class
        /// was loaded on the 10th, any If-Modified-Since after the 3rd gets 304.
        /// </summary>
        public static DateTime DefaultModifiedSince = DateTime.Now.AddDays(-7);
        /// <summary>
        /// The names IsNameReserved treats as reserved. Only the presence of a key matters, not its
        /// category value, and NameValueCollection matches keys case-insensitively by default, so
        /// 'Images' matches too.
        /// </summary>
        public static NameValueCollection SystemFolderList = SiteAccessControl.BuildFolderList();
        /// <summary>
        /// Shared across all requests and threads and keyed by whatever path string the caller
        /// passed. GetFileCacheItem, GetCachedObject and HasCacheItem lock on this instance around
        /// each access.
        /// </summary>
        public static Dictionary<string,FileCacheItem> CachedObjectList = new Dictionary<string, FileCacheItem>();
        public static string AssemblyDLLName;
        /// <summary>
        /// The assembly file that GetAssemblyType loads on every call.
        /// </summary>
        public static string AssemblyDLLPath;
        /// <summary>
        /// Incremented with Interlocked at the start of each BeginRequest, so concurrent requests
        /// do not lose counts.
        /// </summary>
        public static int RequestCount;

        /// internal classes used to read bytes from disk and cache
        internal class FileCacheItemImage
        {
            internal byte[] Content;
            internal DateTime DateEntered = DateTime.Now;

            internal FileCacheItemImage(byte[] content)
            {
                Content = content;
            }
        }

        internal class FileCacheItemText
        {
            internal string Content;
            internal DateTime DateEntered = DateTime.Now;

            internal FileCacheItemText(string content)
            {
                Content = content;
            }
        }

        /// <summary>
        /// Stores the bytes in the ASP.NET cache with a file dependency on the same string, so
        /// cacheKey must be a file path; the entry is evicted when that file changes. Insert
        /// replaces any earlier entry under the key.
        /// </summary>
        private FileCacheItemImage UpdateFileCacheImage(HttpContext context, byte[] content, string cacheKey)
        {
            FileCacheItemImage cachedObject = new FileCacheItemImage(content);
            CacheDependency dependencies = new CacheDependency(cacheKey);
            context.Cache.Insert(cacheKey, cachedObject, dependencies);
            return cachedObject;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Same as UpdateFileCacheImage, but for text: cacheKey again doubles as the watched file
        /// path.
        /// </summary>
        private FileCacheItemText UpdateFileCacheText(HttpContext context, string content, string cacheKey)
        {
            FileCacheItemText cachedObject = new FileCacheItemText(content);
            CacheDependency dependencies = new CacheDependency(cacheKey);
            context.Cache.Insert(cacheKey, cachedObject, dependencies);
            return cachedObject;
        }

        /// <summary>
        /// Copies every key before removing any, so the cache is not modified while its enumerator
        /// is live. This empties the whole application cache, not only the entries made in this
        /// class.
        /// </summary>
        public void ClearCache(HttpContext context)
        {
            List<string> keys = new List<string>();
            IDictionaryEnumerator objEnum = context.Cache.GetEnumerator();
            while (objEnum.MoveNext())
            {
                keys.Add(objEnum.Key.ToString());
            }

            foreach (string key in keys)
            {
                context.Cache.Remove(key);
            }
        }
        /// <summary>
        /// Loads the compiled page assembly whose path is built from the root directory,
        /// 'bin\\App_Web_', the script name and a fixed suffix. If the assembly holds a single
        /// type, that type is returned; otherwise the first class whose name ends in 'aspx' wins. A
        /// missing file, a load failure and no match all yield null.
        /// </summary>
        public static Type GetAssemblyType20(String scriptname)
        {
            try
            {
                StringBuilder pathBuilder = new StringBuilder();
                pathBuilder.Append(ActiveUserList.m_Application.m_RootDir);
                pathBuilder.Append("bin\\App_Web_");
                pathBuilder.Append(scriptname);
                pathBuilder.Append(".aspx.cdcab7d2.dll");

                Type[] WindowTypes = Assembly.LoadFrom(pathBuilder.ToString()).GetTypes();
                if (WindowTypes.Length == 1)
                {
                    return WindowTypes[0];
                }

                foreach (Type ClassAssembly in WindowTypes)
                {
                    if (ClassAssembly.IsClass && ClassAssembly.Name.EndsWith("aspx"))
                    {
                        return ClassAssembly;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return (null);
        }

        /// <summary>
        /// Finds a page class in AssemblyDLLPath by comparing names case-insensitively. The
        /// assembly is loaded on each call; GetPageObject keeps this to once per page by storing
        /// the resulting Type. Any load or reflection error returns null.
        /// </summary>
        public static Type GetAssemblyType(String scriptname)
        {
            try
            {
                Type[] WindowTypes = Assembly.LoadFrom(AssemblyDLLPath).GetTypes();

                // Only the exact string 'default' maps to '_default', so it finds a class named
                // _Default. Other spellings such as 'Default' are not mapped.
                if (scriptname == "default")
                {
                    scriptname = "_default";
                }
                foreach (Type ClassAssembly in WindowTypes)
                {
                    if (ClassAssembly.IsClass)
                    {
                        if (String.Compare(ClassAssembly.Name, scriptname, true) == 0)
                        {
                            return ClassAssembly;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return (null);
        }


        /// <summary>
        /// GetHTTPContentType
        /// </summary>
        /// <param name="strFilePostfix"></param>
        /// <returns></returns>
        public static string GetHTTPContentType(string strFilePostfix)
        {
            // Matches the postfix exactly and case-sensitively, dot included, so '.JPG' or 'jpg'
            // fall through to application/octet-stream. Unlike GetContentType, this method never
            // throws.
            if (strFilePostfix == ".asf")
                return "video/x-ms-asf";
            if (strFilePostfix == ".avi")
                return "video/avi";
            if (strFilePostfix == ".doc")
                return "application/msword";
            if (strFilePostfix == ".ppt")
                return "application/vnd.ms-powerpoint";
            if (strFilePostfix == ".pdf")
                return "application/x-pdf";
            if (strFilePostfix == ".zip")
                return "application/zip";
            if (strFilePostfix == ".xls")
                return "application/vnd.ms-excel";
            if (strFilePostfix == ".avi")
                return "video/avi";
            if (strFilePostfix == ".gif")
                return "image/gif";
            if (strFilePostfix == ".ico")
                return "image/x-icon";
            if (strFilePostfix == ".jpg" || strFilePostfix == ".jpeg")
                return "image/jpeg";
            if (strFilePostfix == ".wav")
                return "audio/wav";
            if (strFilePostfix == ".mpg" || strFilePostfix == ".mpeg")
                return "video/mpeg";
            if (strFilePostfix == ".rtf")
                return "application/rtf";
            if (strFilePostfix == ".htm" || strFilePostfix == ".html")
                return "text/html";
            if (strFilePostfix == ".txt")
                return "text/plain";

            if (strFilePostfix == ".mp3")
                return "audio/mpeg3";
            if (strFilePostfix == ".mp4")
                return "video/mpeg";
            return "application/octet-stream";
        }
        /// <summary>
        /// Returns a new page instance for the script name. It returns null when the name is
        /// unknown, when the page has no file name, when the page is already marked as having no
        /// type, or when the type cannot be resolved; each of these cases is reported through
        /// RuntimeInfoWriter.
        /// </summary>
        public static Page GetPageObject(String ScriptName)
        {
            Page objPage = null;
            try
            {
                PageProperties PageInfo = ActiveUserList.m_Application.m_ApplicationPages[ScriptName];
                if (PageInfo == null)
                {
                    RuntimeInfoWriter.RuntimeReport("GetPageObject Can't Found Page: {0}", ScriptName);
                    return (null);
                }
                if (PageInfo.m_FileName.Length == 0 || !PageInfo.m_HasAssemblyType)
                {
                    RuntimeInfoWriter.RuntimeReport("GetPageObject HasAssemblyType: {0},  PageInfo.m_FileName: {1}, AssemblyType: {2}", 
                        PageInfo.m_HasAssemblyType, PageInfo.m_FileName, PageInfo.m_AssemblyType);
                    return null;
                }
                // The type is resolved on first use and stored on the shared PageProperties, so
                // later calls skip the assembly load.
                if (PageInfo.m_AssemblyType == null)
                {
                    PageInfo.m_AssemblyType = GetAssemblyType(PageInfo.m_FileName);
                    if (PageInfo.m_AssemblyType == null)
                    {
                        // Marking the page typeless makes later calls stop at the
                        // m_HasAssemblyType check above instead of reloading the assembly each
                        // time.
                        PageInfo.m_HasAssemblyType = false;
                        RuntimeInfoWriter.RuntimeReport("GetPageObject AssemblyType is null, HasAssemblyType: {0},  PageInfo.m_FileName: {1}",
                            PageInfo.m_HasAssemblyType, PageInfo.m_FileName);
                        return null;
                    }
                    PageInfo.m_HasAssemblyType = true;
                }
                // Creates a new instance on every call. The cast throws if the type is not a Page,
                // which lands in the catch and leaves objPage null.
                objPage = (Page)Activator.CreateInstance(PageInfo.m_AssemblyType);
               
                if ((Object)objPage is WebPageLib)
                {
                    WebPageLib localpage = (WebPageLib)(Object)objPage;
                    // Example: m_FileName 'Search' gives ScreenName 'search' and ScriptName
                    // 'Search.aspx'.
                    localpage.ScreenName = PageInfo.m_FileName.ToLower();
                    localpage.ScriptName = PageInfo.m_FileName + ".aspx";
                    localpage.m_CurrentPageProperties = PageInfo;
                }
            }
            catch (Exception ex)
            {
                // Errors are dumped and swallowed; the caller gets whatever objPage held when the
                // exception was thrown.
                DataProcessorsBase.DumpError(ex);
            }
            return (objPage);
        }
        /// <summary>
        /// Maps the request's physical path to a file under the application root: the part after
        /// '~' and one separator is appended to PhysicalApplicationPath, and '.ashx' is removed. A
        /// missing file gets 404. Extensions unknown to GetContentType throw NotSupportedException
        /// out of this method.
        /// </summary>
        public virtual void ProcessRequest(HttpContext context)
        {
            String applicationPath, physicalPath, absFilePath;
            int startPos;
            int actualPathLength;

            applicationPath = context.Request.PhysicalApplicationPath;
            // The +2 skips the '~' and the separator after it. With no '~', IndexOf gives -1 and
            // startPos is 1, which drops only the first character.
            startPos = context.Request.PhysicalPath.IndexOf("~") + 2;

            actualPathLength = context.Request.PhysicalPath.Length;

            physicalPath = context.Request.PhysicalPath.Substring(startPos, actualPathLength - startPos);
            absFilePath = applicationPath + physicalPath;
            // Removes every '.ashx' in the path, not only a trailing one; for example,
            // 'C:\app\css\site.css.ashx' becomes 'C:\app\css\site.css'.
            absFilePath = absFilePath.Replace(".ashx", "");

            if (File.Exists(absFilePath) == false)
            {
                context.Response.StatusCode = 404;
                return;
            }
            //The file Extension of the requested file.
            if (GetContentType(Path.GetExtension(absFilePath)).Contains("text"))
            {
                // Only css, htm, html, xml and js map to a text type here. png, gif, jpg, ico and
                // ocx fall through to ProcessRequestedImage with an empty folder name.
                ProcessRequestedText(context, absFilePath);
                return;
            }
            ProcessRequestedImage(context, "", absFilePath);
        }
        /// <summary>
        /// Read the file and build the cached item.
        /// </summary>
        /// <param name="absFilePath"></param>
        private void BuildFileCacheItem(String absFilePath)
        {
            // Adds an item for the path unless one is already present; this method takes no lock
            // itself.
            if (CachedObjectList.ContainsKey(absFilePath) == true)
                return;

            FileCacheItem item = new FileCacheItem(absFilePath);
            CachedObjectList.Add(absFilePath, item);
        }
        /// <summary>
        /// Returns the cached item for the path, building one through the application's
        /// BuildFileCacheItem on a miss. Items whose Content length exceeds m_CachedSmallFileOnly
        /// are returned without being stored, so those files are rebuilt on every request.
        /// Exceptions are swallowed, and the result may be null.
        /// </summary>
        public static FileCacheItem GetFileCacheItem(String absFilePath)
        {
            FileCacheItem item = null;

            try
            {
                lock (CachedObjectList)
                {
                    if (CachedObjectList.TryGetValue(absFilePath, out item))
                    {
                        return item;
                    }
                }
                // Built outside the lock, so a slow read does not block other lookups; two threads
                // that miss at the same time may both build the item.
                item = ActiveUserList.m_Application.BuildFileCacheItem(absFilePath);

                // Example: with m_CachedSmallFileOnly at 100000, a 250000-long Content is returned
                // to the caller but never stored.
                if (item.Content.Length > ActiveUserList.m_Application.m_CachedSmallFileOnly)
                {
                    return item;
                }
                lock (CachedObjectList)
                {
                    // Rechecks because another thread may have stored the path since the first
                    // lock. The losing thread returns its own copy, which is left without a
                    // CacheKey.
                    if (CachedObjectList.ContainsKey(absFilePath) == false)
                    {
                        CachedObjectList.Add(absFilePath, item);
                        item.CacheKey = absFilePath;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return (item);
        }

        /// <summary>
        /// Serves cached bytes as audio/mpeg3. The ProcessRequested senders share one order: fetch,
        /// If-Modified-Since check, headers, unbuffered write, then End. Response.End raises
        /// ThreadAbortException, so nothing after it in the call chain runs.
        /// </summary>
        public void ProcessRequestedSound(HttpContext context, string FolderName, String absFilePath)
        {
            FileCacheItem cachedObject = SiteAccessControl.GetFileCacheItem(absFilePath);

            // May end the request with 304. The ThreadAbortException from End passes through
            // CheckIfModifiedSince's empty catch, because the runtime re-raises it at the end of
            // that block, so the body below is not written.
            CheckIfModifiedSince(context.Request, context.Response, cachedObject);

            context.Response.ContentType = "audio/mpeg3";
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            // Last-Modified is set to the current time, not to the file's write time.
            context.Response.Cache.SetLastModified(DateTime.Now);
            // Output is unbuffered, so the bytes go to the client as they are written.
            context.Response.BufferOutput = false;
            context.Response.OutputStream.Write(cachedObject.Content, 0, cachedObject.Content.Length);
            context.Response.End();
        }
        /// <summary>
        /// Same steps as ProcessRequestedSound, with content type image/vnd.rn-realflash.
        /// </summary>
        public void ProcessRequestedFlash(HttpContext context, string FolderName, String absFilePath)
        {
            FileCacheItem cachedObject = SiteAccessControl.GetFileCacheItem(absFilePath);

            CheckIfModifiedSince(context.Request, context.Response, cachedObject);

            context.Response.ContentType = "image/vnd.rn-realflash";
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            context.Response.Cache.SetLastModified(DateTime.Now);
            context.Response.BufferOutput = false;
            context.Response.OutputStream.Write(cachedObject.Content, 0, cachedObject.Content.Length);
            context.Response.End();
        }

        /// <summary>
        /// Unlike the other senders, icons skip the If-Modified-Since check.
        /// </summary>
        public void ProcessRequestedIcon(HttpContext context, string FolderName, String absFilePath)
        {
            FileCacheItem cachedObject = SiteAccessControl.GetFileCacheItem(absFilePath);
            context.Response.ContentType = "image/x-icon";
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            context.Response.Cache.SetLastModified(DateTime.Now);
            context.Response.BufferOutput = false;
            context.Response.OutputStream.Write(cachedObject.Content, 0, cachedObject.Content.Length);
            context.Response.End();
        }
        /// <summary>
        /// Paths containing 'wimages/' are handed to OutputVirtualImage with the text after that
        /// marker. Everything else is served from the cache as image/jpeg, whatever the image's
        /// actual format.
        /// </summary>
        public void ProcessRequestedImage(HttpContext context, string FolderName, String absFilePath)
        {
            int pos = absFilePath.LastIndexOf("wimages/");
            if (pos >= 0)
            {
                // all wimages file references are re-directed to the primary folder only as if all images are identical
                absFilePath = absFilePath.Substring(pos + 8);
                // pos + 8 skips 'wimages/' itself, so 'lib1/wimages/top/logo.png' passes on
                // 'top/logo.png'. Only forward slashes match, so backslashed physical paths never
                // take this branch.
                ActiveUserList.m_Application.OutputVirtualImage(context.Request, context.Response, FolderName, "wimages", absFilePath);
                return;
            }
            FileCacheItem cachedObject = SiteAccessControl.GetFileCacheItem(absFilePath);

            CheckIfModifiedSince(context.Request, context.Response, cachedObject);

            context.Response.ContentType = "image/jpeg";
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            context.Response.Cache.SetLastModified(DateTime.Now);
            context.Response.BufferOutput = false;
            context.Response.OutputStream.Write(cachedObject.Content, 0, cachedObject.Content.Length);
            context.Response.End();
        }

        /// <summary>
        /// The content type comes from GetContentType, which throws for unlisted extensions before
        /// anything is written.
        /// </summary>
        public void ProcessRequestedText(HttpContext context, string absFilePath)
        {
            FileCacheItem cachedObject = SiteAccessControl.GetFileCacheItem(absFilePath);

            CheckIfModifiedSince(context.Request, context.Response, cachedObject);

            context.Response.ContentType = GetContentType(Path.GetExtension(absFilePath));
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            context.Response.Cache.SetLastModified(DateTime.Now);
            context.Response.BufferOutput = false;
            context.Response.OutputStream.Write(cachedObject.Content, 0, cachedObject.Content.Length);
            context.Response.End();
        }
        /// <summary>
        /// Makes app-relative links absolute: each '~/' becomes the application's virtual path with
        /// a trailing slash. For example, '~/css/a.css' becomes '/site/css/a.css' under '/site' and
        /// '/css/a.css' at the root. '.ashx' is then removed everywhere.
        /// </summary>
        string ParseData(string contentString)
        {
            string CurrentApplication = HttpRuntime.AppDomainAppVirtualPath;
            if (!CurrentApplication.EndsWith("/"))
                CurrentApplication = CurrentApplication + "/";

            contentString = contentString.Replace("~/", CurrentApplication);
            contentString = contentString.Replace(".ashx", ""); // to avoid double ashx adding while DLL loading.
            return contentString;
        }
        byte[] ParseData(byte[] contentBytes)
        {

            // The bytes round-trip through ASCII, so any byte above 127 comes back as '?'; the
            // input is expected to be ASCII text.
            string strContent = (new ASCIIEncoding()).GetString(contentBytes);
            strContent = ParseData(strContent);

            return new ASCIIEncoding().GetBytes(strContent);
        }
        /// <summary>
        /// Reads the whole file as text. StreamReader honours a byte order mark and otherwise
        /// decodes as UTF-8.
        /// </summary>
        string PullDataAsText(HttpContext context, String filePath)
        {
            string content;

            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (StreamReader reader = new StreamReader(stream))
            {
                content = reader.ReadToEnd();
            }

            return (content);
        }

        /// <summary>
        /// Reads the file into an array sized from the stream length.
        /// </summary>
        byte[] PullDataAsBinary(HttpContext context, String filePath)
        {
            byte[] data;

            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                stream.Close();
            }

            return data;
        }

        /// <summary>
        /// Lower-cases the extension (dot included) and maps it to a content type. Any extension
        /// not listed, including an empty one, throws NotSupportedException, which ProcessRequest
        /// and SendFile let propagate.
        /// </summary>
        string GetContentType(string ext)
        {
            switch (ext.ToLower())
            {
                case ".css":
                    return "text/css";
                case ".htm":
                    return "text/html";
                case ".html":
                    return "text/html";
                case ".xml":
                    return "text/xml";
                case ".js":
                    return "text/javascript";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".jpg":
                    return "image/jpeg";
                case ".ico":
                    return "image/x-icon";
                case ".ocx":
                    return "application/octet-stream";
                default:
                    throw new NotSupportedException("The File extension of [" + ext + "] is not supported.");
            }
        }
        public Boolean IsReusable
        {
            get
            {
                return (true);
            }
        }

        /// <summary>
        /// Both lookups lock the shared dictionary; a missing key gives null here and false in
        /// HasCacheItem.
        /// </summary>
        public static FileCacheItem GetCachedObject(string CacheKey)
        {
            FileCacheItem cachedObject = null;
            lock (SiteAccessControl.CachedObjectList)
                SiteAccessControl.CachedObjectList.TryGetValue(CacheKey, out cachedObject);
            return (cachedObject);
        }
        public static Boolean HasCacheItem(string CacheKey)
        {
            lock (SiteAccessControl.CachedObjectList)
                return SiteAccessControl.CachedObjectList.ContainsKey(CacheKey);
        }
 
        /// <summary>
        /// Backdates the cached item's LastWriteTime to 1 January 1900; the day/month order does
        /// not matter for that string. CheckIfModifiedSince answers 304 when the browser's date is
        /// later than LastWriteTime, so afterwards any such header yields 304 for this item. Absent
        /// keys are ignored.
        /// </summary>
        public static void ExpiredCacheItem(string CacheKey)
        {
            FileCacheItem cachedObject = SiteAccessControl.GetCachedObject(CacheKey);

            if (cachedObject != null)
                cachedObject.LastWriteTime = DateTime.Parse("01/01/1900");
        }
        public string ModuleName
        {
            get { return "URLChecking"; }
        }
        /// <summary>
        /// Hooks only BeginRequest; ApplicationEndRequest is not attached by Init.
        /// </summary>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new System.EventHandler(ApplicationBeginRequest);
        }
        /// <summary>
        /// Builds the reserved folder table with the categories 'system', 'folder' and 'internal'.
        /// IsNameReserved only checks whether a key exists.
        /// </summary>
        public static NameValueCollection BuildFolderList()
        {
            NameValueCollection virtualList = new NameValueCollection()
            {
                {"images", "system"},
                {"selfservices", "folder"},
                {"twentyfourhour", "folder"},
                {"ui", "folder"},
                {"data", "system"},
                {"home", "folder"},
                {"clients", "folder"},
                {"photos", "system"},
                {"management", "internal"},
                {"internal", "internal"},
                {"ads", "folder"},
                {"portal", "folder"},
                {"gms", "folder"},
                {"rating", "folder"},
                {"rda", "system"},
                {"reports", "folder"},
                {"rfid", "folder"},
                {"scripts", "folder"},
                {"styles", "folder"},
                {"js", "folder"},
                {"css", "folder"},
                {"plugin", "folder"},
                {"ueditor", "folder"},
                {"upload", "folder"},
                {"mp", "folder"},
                {"extra", "folder"},
                {"editor", "folder"}
             };
            return (virtualList);
        }
        /// <summary>
        /// A name is reserved if it is shorter than two characters or listed in SystemFolderList.
        /// For an unreserved name, the method also records it under Items['FolderName']; Add throws
        /// if that key is already set for this request.
        /// </summary>
        bool IsNameReserved(HttpContext context, string FolderName)
        {
            if (FolderName.Length < 2 || SiteAccessControl.SystemFolderList[FolderName] != null)
                return (true);

            context.Items.Add("FolderName", FolderName);
            return (false);
        }
        void ApplicationEndRequest(Object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs first for every request. It classifies the app-relative path by extension and by
        /// whether it contains a slash. It then ends, redirects or rewrites the request, passes it
        /// through unchanged, or calls URLRewrite.
        /// </summary>
        void ApplicationBeginRequest(Object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;

            try
            {
                Interlocked.Increment(ref SiteAccessControl.RequestCount);

                HttpRequest Request = context.Request;

                bool IsAspRequester = false;
                string FilePath = "", ext = "", strCurrentPage;
                int pos;

                // Strips the leading '~/': '~/lib1/index.aspx' gives 'lib1/index.aspx', and the
                // application root gives ''.
                string CurrentVirtualPath = Request.AppRelativeCurrentExecutionFilePath.Substring(2);
                ext = Path.GetExtension(Request.FilePath).ToLower();

                if (!String.IsNullOrEmpty(ext))
                {
                    // Requests for these three extensions are logged as illegal, recorded as a
                    // security event and ended with an empty response.
                    if (ext == ".mdb" || ext == ".aps" || ext == ".exe")
                    {
                        DataProcessorsBase.SaveIlegalRequests("FilePath", Request.FilePath, "");
                        ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.SECURITY, "SECURITY", 0, Request.FilePath, "");
                        context.Response.End();
                        return;
                    }
                   
                    if (ext == ".ashx")
                    {
                        // The only handler allowed through is a controller.ashx; any other .ashx
                        // is recorded and ended.
                        if (!Request.FilePath.EndsWith("/controller.ashx"))
                        {
                            ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.SECURITY, "SECURITY", 0, Request.FilePath, "");
                            context.Response.End();
                            return;
                        }
                    }
                    else if (ext == ".axd")
                    {
                        // Requests with the .axd extension are recorded and refused.
                        ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.SECURITY, "SECURITY", 0, Request.FilePath, "");
                        context.Response.End();
                        return;
                    }
                    else if (ext == ".aspx")
                    {
                        // Marks the request so that an .aspx under a library's upload folder can
                        // pass through later.
                        IsAspRequester = true;
                        strCurrentPage = Utils.GetWebPageName(CurrentVirtualPath);
                        PageProperties PageInfo = ActiveUserList.m_Application.m_ApplicationPages[strCurrentPage];

                        // Ends the request unless the page is registered with a file name or
                        // CheckAspFile accepts the lower-cased path. Accepted pages continue to
                        // the folder handling below.
                        if ((PageInfo == null || PageInfo.m_FileName.Length == 0) && !ActiveUserList.m_Application.m_ApplicationPages.CheckAspFile(CurrentVirtualPath.ToLower()))  // non admin pages
                        {
                            context.Response.End();
                            return;
                        }
                    }
                    else if (ext == ".ocx")
                    {
                        // Only the one named control file is served, rewritten to its copy under
                        // the application root; every other .ocx is ended.
                        if (CurrentVirtualPath.EndsWith("Data/Libs/PELNEDORMarcEditor.ocx"))
                        {
                            context.RewritePath(context.Request.ApplicationPath + "/Data/Libs/PELNEDORMarcEditor.ocx");
                            return;
                        }
                        else
                        {
                            context.Response.End();
                            return;
                        }
                    }
                }

                // empty extension
                FilePath = "";
                // pos < 0 means a single path segment, such as 'selfservices' or 'logo.png'.
                pos = CurrentVirtualPath.IndexOf("/");
                if (pos < 0)
                {
                    if (String.IsNullOrEmpty(ext))
                    {
                        // /selfservices, /import20120512
                        if (CurrentVirtualPath.StartsWith("!"))
                        {
                            // A bang-prefixed segment is parsed by PageAttribute. A negative
                            // AjaxIndex ends the request; otherwise ResponeType and LibraryID
                            // choose the target page.
                            PageAttribute Attribute = new PageAttribute(CurrentVirtualPath);
                            if (Attribute.AjaxIndex < 0)
                            {
                                context.Response.End();
                                return;
                            }
                            if (Attribute.ResponeType == 处理分类.下载)
                            {
                                // This is a redirect, not a rewrite: the browser is sent to
                                // DownloadData.aspx with the whole segment as PageID.
                                FilePath = "~/DownloadData.aspx?job=docsFile&PageID=" + CurrentVirtualPath;
                                context.Response.Redirect(FilePath);
                                return;
                            }
                            if (Attribute.ResponeType == 处理分类.图像)
                            {
                                context.Items.Add("FolderName", "");
                                context.RewritePath(context.Request.ApplicationPath + "/GetImage.aspx");
                                return;
                            }
                            if (Attribute.ResponeType == 处理分类.微信)
                            {
                                context.RewritePath(context.Request.ApplicationPath + "/WeChatAjax.aspx");
                                return;
                            }
                            // A positive LibraryID becomes both the folder name and a path
                            // segment; for example, LibraryID 12 rewrites to
                            // '<app>/12/AjaxPanel.aspx'.
                            if (Attribute.LibraryID > 0)
                            {
                                context.Items.Add("FolderName", Attribute.LibraryID.ToString());

                                context.RewritePath(context.Request.ApplicationPath + "/" + Attribute.LibraryID.ToString() + "/AjaxPanel.aspx");
                            }
                            else
                            {
                                context.RewritePath(context.Request.ApplicationPath + "/AjaxPanel.aspx");
                            }
                            return;
                        }

                        FilePath = CurrentVirtualPath;
                        if (string.IsNullOrEmpty(FilePath))
                        {
                            // An empty path is the application root itself.
                            context.Response.Redirect("default.aspx");
                            return;
                        }
                        else if (FilePath == "sip2ip") // used in Analyst
                        {
                            context.Response.Charset = "iso-8859-1";
                            context.Response.ContentType = "Text";
                            context.Response.Write(Utils.GetConfiguration("TCPServiceIP"));
                            context.Response.End();
                            return;
                        }
                        // Any other bare name is treated as a folder: 'home' redirects to
                        // 'home/default.aspx'.
                        context.Response.Redirect(FilePath + "/default.aspx");
                        return;
                    }
                    else if (ext == ".asmx")
                    {
                        // Web services at the root pass through untouched.
                        return;
                    }

                    // Holds only the lower-cased file name, not a full path.
                    string absFilePath = Path.GetFileName(Request.FilePath).ToLower();

                    // image key file names
                    if (absFilePath.Length == 30)
                    {
                        // A 30-character file name, extension included, is taken as an image key;
                        // for example, a 26-character key plus '.png' is rewritten to
                        // GetImage.aspx?ikey=<name>.
                        if (ext == ".jpg" || ext == ".gif" || ext == ".png")
                        {
                            context.RewritePath(context.Request.ApplicationPath + "/GetImage.aspx?ikey=" + absFilePath);
                            return;
                        }
                    }

                    // Everything else at the root goes to URLRewrite with an empty folder name and
                    // changed set to false.
                    URLRewrite(context, FilePath, ext, CurrentVirtualPath, false);
                    return;
                }
                // In paths over 40 characters, a '.net' or '.com' extension, or a file name over
                // 50 characters, counts as part of an argument rather than a file type. Such
                // requests take the extensionless branch below.
                if (CurrentVirtualPath.Length > 40)
                {
                    if (ext == ".net")
                    {
                        ext = "";
                    }
                    else if (ext == ".com")
                    {
                        ext = "";
                    }
                    else if (Path.GetFileName(Request.FilePath).ToLower().Length > 50)
                    {
                        ext = "";
                    }
                }
                // The first segment is the folder name, such as 'lib1' from 'lib1/search.aspx'.
                FilePath = CurrentVirtualPath.Substring(0, pos);

                if (String.IsNullOrEmpty(ext))
                {
                    Utils.GlobalErrorLog("SiteAccessControl 无后缀程序: {0}", CurrentVirtualPath);

                    // A trailing slash gets a relative redirect to default.aspx, which the browser
                    // resolves inside that folder.
                    if (CurrentVirtualPath.EndsWith("/"))
                    {
                        context.Response.Redirect("default.aspx");
                        return;
                    }
                    String arg = CurrentVirtualPath.Substring(pos + 1);
                    if (String.IsNullOrEmpty(arg))
                    {
                        context.Response.Redirect("~/" + FilePath + "/default.aspx");
                        return;
                    }

                    // These are passed through without rewriting.
                    if (arg == "undefined" || FilePath == "__browserLink")
                    {
                        return;
                    }

                    // Same bang routing as at the root, except that the folder is recorded and the
                    // argument is forwarded in the query string.
                    if (arg[0] == '!')
                    {
                        PageAttribute Attribute = new PageAttribute(arg);
                        if (Attribute.AjaxIndex < 0)
                        {
                            context.Response.End();
                            return;
                        }
                        if (Attribute.ResponeType == 处理分类.下载)
                        {
                            context.Items.Add("FolderName", FilePath);
                            context.RewritePath(context.Request.ApplicationPath + "/DownloadData.aspx?" + arg);
                            return;
                        }
                        if (Attribute.ResponeType == 处理分类.图像)
                        {
                            context.Items.Add("FolderName", FilePath);
                            context.RewritePath(context.Request.ApplicationPath + "/GetImage.aspx");
                            return;
                        }
                        if (Attribute.ResponeType == 处理分类.微信)
                        {
                            context.Items.Add("FolderName", FilePath);
                            context.RewritePath(context.Request.ApplicationPath + "/WeChatAjax.aspx?" + arg);
                            return;
                        }
                        context.Items.Add("FolderName", FilePath);
                        context.RewritePath(context.Request.ApplicationPath + "/AjaxPanel.aspx?" + arg);
                    }
                    else if (arg.StartsWith("up101"))
                    {
                        context.Items.Add("FolderName", FilePath);
                        // Substring(6) drops the five-character prefix and one separator:
                        // 'up101_abc' yields 'abc'.
                        context.Items.Add("up101", arg.Substring(6));
                        context.RewritePath(context.Request.ApplicationPath + "/ExternalRequest.aspx");
                    }
                    else if (arg.StartsWith("up102"))
                    {
                        context.Items.Add("FolderName", FilePath);
                        context.Items.Add("up102", arg.Substring(6));
                        context.RewritePath(context.Request.ApplicationPath + "/ExternalRequest.aspx");
                    }
                    else if (arg.StartsWith("gatway"))
                    {
                        context.Items.Add("FolderName", FilePath);
                        // Substring(7) drops 'gatway' and one separator.
                        context.Items.Add("gatway", arg.Substring(7));
                        context.RewritePath(context.Request.ApplicationPath + "/ExternalRequest.aspx");
                    }
                    else
                    {
                        // Only the last segment of a deeper argument is kept: 'a/b/dl001_42'
                        // becomes 'dl001_42'.
                        pos = arg.LastIndexOf("/");
                    
                        if (pos > 0)
                        {
                            arg = arg.Substring(pos + 1);
                        }
                        if (arg.StartsWith("dl001_"))
                        {
                            // Substring(6) removes 'dl001_', so 'dl001_42' sends PageID 42.
                            context.Response.Redirect("~/" + FilePath + "/DownloadData.aspx?job=docsFile&PageID=" + arg.Substring(6));
                        }
                        else if (arg.StartsWith("dl000_"))
                        {
                            context.Response.Redirect(context.Request.ApplicationPath + "/" + FilePath + "/AjaxPanel.aspx?PageID=" + arg.Substring(6));
                        }
                        else
                        {
                            // Any other argument goes to the folder's default page as LinkArg.
                            context.Response.Redirect("~/" + FilePath + "/default.aspx?LinkArg=" + arg);
                        }
                    }
                    return;
                }

                // Reserved names such as 'images' keep their full path, and changed is false.
                // Other names were stored as FolderName by IsNameReserved; their folder segment is
                // stripped before URLRewrite, and changed is true.
                if (IsNameReserved(context, FilePath))
                {
                    URLRewrite(context, FilePath, ext, CurrentVirtualPath, false);
                }
                else
                {
                    String ActualFilePath;
                    ActualFilePath = CurrentVirtualPath.Substring(pos + 1);

                    // An upload file requested as .aspx under a library folder is left to the
                    // normal pipeline.
                    if (IsAspRequester && ActualFilePath.ToLower().StartsWith("upload/"))
                    {
                        return;
                    }
                    if (ActualFilePath.StartsWith("dl002_"))
                    {
                        // File names starting with 'dl002_' redirect to the folder's image page,
                        // with the rest of the name as dkey.
                        context.Response.Redirect("~/" + FilePath + "/Getimage.aspx?dkey=" + ActualFilePath.Substring(6));
                    }
                    else
                        URLRewrite(context, FilePath, ext, ActualFilePath, true);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Cancels the abort raised by Response.End or Redirect so the thread survives,
                // then skips to the end of the pipeline. Other exceptions are swallowed, and the
                // request continues as it was.
                Thread.ResetAbort();
                context.ApplicationInstance.CompleteRequest();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Hook for subclasses. FolderName is the first path segment ('' at the root),
        /// ActualFilePath is the path to serve, and changed is true only when the folder segment
        /// was stripped from it. The base version does nothing, so the request continues unchanged.
        /// </summary>
        public virtual void URLRewrite(HttpContext context, String FolderName, String ext, String ActualFilePath, bool changed)
        {
        }
        /// <summary>
        /// Ends the response with 304 when the browser's If-Modified-Since is strictly later than
        /// the item's LastWriteTime, or, with no item, later than DefaultModifiedSince. Nothing
        /// happens unless IsCenterSystem is true and the header is present and parses; parse errors
        /// are swallowed.
        /// </summary>
        public static void CheckIfModifiedSince(HttpRequest Request, HttpResponse Response, FileCacheItem cachedObject)
        {
            try
            {
                if (!ActiveUserList.m_Application.IsCenterSystem())
                {
                    return;
                }
                string modHeader = Request.Headers["If-Modified-Since"];
                if (modHeader == null)
                    return;
                DateTime IfModifiedSince = DateTime.Parse(modHeader);
                if (cachedObject != null)
                {
                    if (IfModifiedSince > cachedObject.LastWriteTime)
                    {
                        Response.StatusCode = 304;
                        Response.StatusDescription = "Not Modified";
                        Response.End();
                    }
                }
                else if (IfModifiedSince > SiteAccessControl.DefaultModifiedSince)
                {
                    Response.StatusCode = 304;
                    Response.StatusDescription = "Not Modified";
                    Response.End();
                }
            }
            catch (System.Threading.ThreadAbortException tabor)
            {
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Applies the same 304 rule against the write time of the file under m_RootDir, with '/'
        /// turned into '\\'. This version has no IsCenterSystem check, and a null filename falls
        /// back to DefaultModifiedSince.
        /// </summary>
        public void CheckIfModifiedSince(HttpContext context, String filename)
        {
            try
            {
                string modHeader = context.Request.Headers["If-Modified-Since"];
                if (modHeader == null)
                    return;
                DateTime IfModifiedSince = DateTime.Parse(modHeader);

                if (filename != null)
                {
                    FileInfo fi = new FileInfo(ActiveUserList.m_Application.m_RootDir + filename.Replace("/", "\\"));

                    if (IfModifiedSince > fi.LastWriteTime)
                    {
                        context.Response.StatusCode = 304;
                        context.Response.StatusDescription = "Not Modified";
                        context.Response.End();
                    }
                }
                else if (IfModifiedSince > SiteAccessControl.DefaultModifiedSince)
                {
                    context.Response.StatusCode = 304;
                    context.Response.StatusDescription = "Not Modified";
                    context.Response.End();
                }
            }
            catch (System.Threading.ThreadAbortException tabor)
            {
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends the listed static types straight from disk through SendFile; for any other
        /// extension it returns without writing, so the caller's rewrite goes ahead. SendFile later
        /// sets ContentType from GetContentType, replacing the value set here, so '.jpg' reaches
        /// the client as image/jpeg.
        /// </summary>
        public void SendNoneProgramFile(HttpContext context, string ext, string newpath)
        {
            if (ext == ".html" || ext == ".htm")
            {
                SendFile(context, newpath);
                return;
            }
            if (ext == ".css" || ext == ".js")
            {
                SendFile(context, newpath);
                return;
            }
            if (ext == ".ico")
            {
                context.Response.ContentType = "image/x-icon";
                SendFile(context, newpath);
                return;
            }
            if (ext == ".gif")
            {
                context.Response.ContentType = "image/gif";
                SendFile(context, newpath);
                return;
            }
            if (ext == ".jpg")
            {
                context.Response.ContentType = "image/pjpeg";
                SendFile(context, newpath);
                return;
            }
            if (ext == ".png")
            {
                context.Response.ContentType = "image/png";
                SendFile(context, newpath);
                return;
            }
            if (ext == ".ocx")
            {
                context.Response.ContentType = "application/octet-stream";
                SendFile(context, newpath);
                return;
            }
        }
        /// <summary>
        /// The cached counterpart: html, htm, js and css go through ProcessRequestedText, and gif,
        /// png and jpg through ProcessRequestedImage. mp3 and swf go to their own senders, while
        /// ico and ocx are read uncached through SendFile. Unlisted extensions return without
        /// writing.
        /// </summary>
        public void SendNoneProgramFileCached(HttpContext context, String FolderName, string ext, string newpath)
        {
            if (ext == ".html" || ext == ".htm")
            {
                ProcessRequestedText(context, newpath);
                return;
            }
            if (ext == ".js")
            {
                ProcessRequestedText(context, newpath);
                return;
            }
            if (ext == ".css")
            {
                ProcessRequestedText(context, newpath);
                return;
            }
            if (ext == ".ico")
            {
                context.Response.ContentType = "image/x-icon";
                SendFile(context, newpath);
                return;
            }
            if (ext == ".gif")
            {
                ProcessRequestedImage(context, FolderName, newpath);
                return;
            }
            if (ext == ".png")
            {
                ProcessRequestedImage(context, FolderName, newpath);
                return;
            }
            if (ext == ".mp3")
            {
                ProcessRequestedSound(context, FolderName, newpath);
                return;
            }
            if (ext == ".jpg")
            {
                ProcessRequestedImage(context, FolderName, newpath);
                return;
            }

            if (ext == ".swf")
            {
                ProcessRequestedFlash(context, FolderName, newpath);
                return;
            }

            if (ext == ".ocx")
            {
                context.Response.ContentType = "application/octet-stream";
                SendFile(context, newpath);
                return;
            }
        }
        /// <summary>
        /// Runs the If-Modified-Since check, reads the file under m_RootDir into memory and writes
        /// it with a public cache header. An empty file or a FileNotFoundException returns without
        /// writing, so the request continues. Other errors, including NotSupportedException from
        /// GetContentType, propagate.
        /// </summary>
        void SendFile(HttpContext context, string filename)
        {
            this.CheckIfModifiedSince(context, filename);

            FileStream fileStream = null;
            BinaryReader r = null;
            Int64 length = 0;
            try
            {
                fileStream = new FileStream(ActiveUserList.m_Application.m_RootDir + filename.Replace("/", "\\"), FileMode.Open, FileAccess.Read, FileShare.Read);

                length = fileStream.Length;
                if (length < 1)
                {                    
                    return;
                }

                int count = (int)length;

                r = new BinaryReader(fileStream);

                byte[] binBytes = r.ReadBytes(count);

                if (binBytes.Length == 0)
                {                 
                    return;
                }
                context.Response.ContentType = GetContentType(Path.GetExtension(filename));
                context.Response.Cache.SetCacheability(HttpCacheability.Public);
                context.Response.Cache.SetLastModified(DateTime.Now);
                context.Response.BinaryWrite(binBytes);
                // End raises ThreadAbortException; the finally block still closes the reader and
                // the stream.
                context.Response.End();
                return;
            }
            catch (FileNotFoundException ex)
            {
                return;
            }
            finally
            {
                // Closing the reader also closes the underlying stream, so the second Close has
                // nothing left to do.
                if (r != null)
                    r.Close();

                if (fileStream != null)
                {
                    fileStream.Close();
                }                
            }
        }
    }
}
