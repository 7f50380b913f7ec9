/*
 * Holds a second folder-rewriting module and three small web types. URLCheckingModule lower-cases
 * the raw URL and takes the segment after the application path as a folder name. Unless that name
 * is reserved or shorter than two characters, it stores the name in Items['FolderName'] and
 * rewrites the request to the rest of the path, adding default.aspx to extensionless paths.
 * ImagesHandler reads ImagesHandler-prefixed appSettings; its ProcessRequest writes a fixed
 * greeting, while ProcessRequestxxx holds a similar folder rewrite. GroupAccessControl stamps each
 * response with begin and end times, and DirectPageHandler runs a page from
 * SiteAccessControl.GetPageObject or writes diagnostics.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Configuration;
using System.IO;
using System.ServiceModel;

namespace MelraBex
{
    public class URLCheckingModule : IHttpModule
    {
        #region  IHttpModule Members

        public String ModuleName
        {
            get { return "URLChecking"; }
        }

        /// <summary>
        /// Built by the first Init call that finds it null, then shared by every application
        /// instance; it is a shorter list than SiteAccessControl's, and lookups ignore case.
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection SystemFolderList;
        // In the Init function, register for HttpApplication 
        // events by adding your handlers.
        public void Init(HttpApplication context)
        {
            // Init runs once per HttpApplication instance, so the null check keeps the list from
            // being rebuilt each time.
            if (SystemFolderList == null)
            {
                SystemFolderList = new System.Collections.Specialized.NameValueCollection();
                SystemFolderList.Add("images", "system");
                SystemFolderList.Add("js", "folder");
                SystemFolderList.Add("data", "system");
                SystemFolderList.Add("home", "folder");
                SystemFolderList.Add("clients", "folder");
                SystemFolderList.Add("photos", "system");
                SystemFolderList.Add("management", "internal");
                SystemFolderList.Add("internal", "internal");
                SystemFolderList.Add("ads", "folder");
                SystemFolderList.Add("portal", "folder");
                SystemFolderList.Add("gms", "folder");
                SystemFolderList.Add("rating", "folder");
                SystemFolderList.Add("rda", "system");
                SystemFolderList.Add("reports", "folder");
                SystemFolderList.Add("rfid", "folder");
                SystemFolderList.Add("css", "folder");
                SystemFolderList.Add("scripts", "folder");
                SystemFolderList.Add("extra", "folder");
                SystemFolderList.Add("editor", "folder");
                SystemFolderList.Add("upload", "folder");
            }

            context.BeginRequest += new EventHandler(ApplicationBeginRequest);
        }

        // App paht is in request.ApplicationPath
        // URL is request.RawUrl
        private void ApplicationBeginRequest(Object sender, EventArgs e)
        {
            try
            {
                HttpApplication app = (HttpApplication)sender;
                HttpContext context = HttpContext.Current;
                HttpRequest request = context.Request;

                String rawurl = request.RawUrl.ToLower();
              
                String ext = Path.GetExtension(request.FilePath).ToLower();

                string dirname, newpath;
                // bindex is where the folder name starts: 1 at the site root, otherwise just past
                // the application path and its slash (6 for '/site').
                int bindex = 1;
                if (request.ApplicationPath.Length > 1)
                   bindex += request.ApplicationPath.Length;

                // Finds the slash that ends the folder name in the lower-cased URL.
                int n = rawurl.IndexOf("/", bindex);
                if (n < 0)
                {
                    // 無第二個slash，有副檔名則不處理
                    if (!String.IsNullOrEmpty(ext))
                    {
                        return;
                    }

                    // 第一個slash後是個目錄名
                    // ex: /debug
                    int qi = rawurl.IndexOf('?');
                    // The folder name runs up to the query string when a '?' lies after bindex. A
                    // missing '?' gives -1, which takes the whole rest; for example,
                    // '/site/debug?x=1' gives 'debug'.
                    dirname = (qi < bindex) ? rawurl.Substring(bindex) : rawurl.Substring(bindex, qi - bindex);
                    newpath = request.ApplicationPath + "/default.aspx";
                }
                else
                {
                    // ex: /debug/3022/exebarcode.rdo
                    dirname = rawurl.Substring(bindex, n - bindex);
                    // newpath keeps RawUrl's original casing even though dirname is lower-case;
                    // '/site/debug/3022/exebarcode.rdo' becomes '/site/3022/exebarcode.rdo'.
                    newpath = request.ApplicationPath + request.RawUrl.Substring(n);
                    if (String.IsNullOrEmpty(ext))
                    {
                        int q = newpath.IndexOf('?');
                        // Inserts default.aspx before any query string, adding a slash unless the
                        // path already ends in one: '/site/debug/3022?x=1' becomes
                        // '/site/3022/default.aspx?x=1'.
                        string page = (q < 0 ? newpath : newpath.Substring(0, q)).EndsWith("/") ? "default.aspx" : "/default.aspx";
                        if (q < 0)
                            newpath += page;
                        else
                            newpath = newpath.Insert(q, page);
                    }
                }

                // Reserved and very short names leave the request untouched.
                if(dirname.Length < 2 || SystemFolderList[dirname] != null)
                {
                    return;
                }

                // The folder name is recorded before the rewrite. Any exception here or above is
                // swallowed, and the URL stays as it was.
                app.Context.Items.Add("FolderName", dirname);
                context.RewritePath(newpath);
            }
            catch
            {
            }
        }

		public void Dispose()
		{
		}
		#endregion
    }

    /// <summary>
    /// Settings are read under keys of the form 'ImagesHandler.&lt;name&gt;'.
    /// </summary>
    public class ImagesHandler : IHttpHandler
    {

        private HttpContext _context;
        private string _cachePath;

        public ImagesHandler()
        {
            _cachePath = GetSetting("CachePath", null as string);
        }

        /// <summary>
        /// Returns def when the key is missing or when bool.Parse rejects the value, for example
        /// 'yes'.
        /// </summary>
        internal static bool GetSetting(string name, bool def)
        {
            string def2 = ConfigurationManager.AppSettings[typeof(ImagesHandler).Name + "." + name];
            if (def2 == null) return def;
            try
            {
                return bool.Parse(def2);
            }
            catch
            {
                return def;
            }
        }

        internal static string GetSetting(string name, string def)
        {
            string def3 = ConfigurationManager.AppSettings[typeof(ImagesHandler).Name + "." + name];
            if (def3 == null) return def;
            return def3;
        }

        public bool IsReusable
        {
            get { return true; }
        }

        /// <summary>
        /// Caching counts as on only when CachePath is configured and the request has no 'nocache'
        /// parameter. It reads _context, which ProcessRequestxxx sets.
        /// </summary>
        private bool IsCacheEnabled
        {
            get
            {
                if (_context.Request["nocache"] != null) return false;
                return _cachePath != null;
            }
        }

        /// <summary>
        /// Writes a fixed 'Hello!' body; the folder rewrite in ProcessRequestxxx is not reached
        /// from here.
        /// </summary>
        public void ProcessRequest(HttpContext ctxt)
        {
            ctxt.Response.Write("Hello!");
        }

        public void ProcessRequestxxx(HttpContext context)
        {
            _context = context;

            try
            {
                string rawurl = context.Request.RawUrl.ToLower();
                string ext = Path.GetExtension(context.Request.FilePath);

                // Example with application '/site': '/site/lib1/a.png' gives folder 'lib1' and new
                // path '/site/a.png'. A URL with no slash after the folder returns without
                // rewriting.
                int btidx = context.Request.ApplicationPath.Length + 1;
                int endidx = rawurl.IndexOf("/", btidx);
                if (endidx < 0)
                    return;
                string foldername = rawurl.Substring(btidx, endidx - btidx);
                string newpath = context.Request.ApplicationPath + context.Request.RawUrl.Substring(endidx);

                if (String.IsNullOrEmpty(ext))
                {
                    // Extensionless requests go to index.aspx, a relative path.
                    newpath = "index.aspx";
                }

                String s1 = context.Request.QueryString.ToString();
                String s2 = context.Request.FilePath + "?x=1";

                context.Items.Add("FolderName", foldername);
                context.RewritePath(newpath);
            }
            catch (Exception ex)
            {
                // Wraps any failure, so unlike the module above this method lets errors surface.
                throw new Exception("Error in application", ex);
            }
        }
    }

    /// <summary>
    /// Summary description for GroupAccessControl.
    /// </summary>
    public class GroupAccessControl : IHttpModule
    {
        /// <summary>
        /// Kept from Init so the event handlers can reach the response.
        /// </summary>
        private HttpApplication mApplication;
        public GroupAccessControl()
        {
        }

        #region IHttpModule Members

        public void Init(HttpApplication application)
        {
            application.BeginRequest += new System.EventHandler(this.BeginRequest);
            application.EndRequest   += new System.EventHandler(this.EndRequest);
            mApplication = application;
        }

        public String ModuleName
        {
            get { return "GroupAccessControl"; }
        }

        public void BeginRequest(Object sender, EventArgs e)
        {
            // Writes an HTML comment with the time to seven fractional digits, and EndRequest
            // writes the matching one; both go into every response, whatever its content type.
            mApplication.Response.Write("<!-- Begin Request Time: " + DateTime.Now.ToString("HH:mm:ss.fffffff") + " -->");
        }

        public void EndRequest(Object sender, EventArgs e)
        {
            mApplication.Response.Write("<!-- End Request Time: " + DateTime.Now.ToString("HH:mm:ss.fffffff") + " -->");
        }

        public void Dispose()
        {
        }
        #endregion
    }

    public class DirectPageHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Set on each request, which is why IsReusable is false.
        /// </summary>
        public System.Web.UI.Page PageObject;

        public DirectPageHandler()
        {
        }

        public bool IsReusable
        {
            get { return false; }
        }

        #region IHttpHandler Members

        /// <summary>
        /// Builds the page named by the request path through SiteAccessControl.GetPageObject, runs
        /// it, then ends the response. When no page comes back, it reports the page's registered
        /// file name and type and writes the same details into the response. Exceptions are
        /// swallowed, and the runtime re-raises the ThreadAbortException from End after its empty
        /// catch.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                string scriptname = Utils.GetWebPageName(context.Request.Path);
                PageObject = SiteAccessControl.GetPageObject(scriptname);
                if (PageObject != null)
                {
                    PageObject.ProcessRequest(context);
                    context.Response.End();
                    return;
                }

                PageProperties pp = ActiveUserList.m_Application.m_ApplicationPages[scriptname];

                RuntimeInfoWriter.RuntimeReport("Error!， ScriptName:{0}, FileName: {1}, AssemblyType: {2}",
                        scriptname, pp.m_FileName, (pp.m_AssemblyType != null)
                            ? pp.m_AssemblyType.FullName : "NULL");

                context.Response.Write("Error!<br>");
                context.Response.Write("ApplicationPages: " + ActiveUserList.m_Application.m_ApplicationPages.Count.ToString() + "<br>");
                context.Response.Write("ScriptName: " + scriptname + "<br>");
                context.Response.Write("FileName: " + pp.m_FileName + "<br>");
                if (pp.m_AssemblyType != null)
                {
                    context.Response.Write("AssemblyType: " + pp.m_AssemblyType.FullName + "<br>");
                }
                else
                {
                    context.Response.Write("AssemblyType:null<br>");
                }
                context.Response.End();
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
