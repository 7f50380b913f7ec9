/*
 * Variants of SiteAccessControl that differ only in URLRewrite, which the base BeginRequest calls
 * with the folder name, extension, path and whether the folder segment was stripped. Each variant
 * either serves known static types itself, cached or straight from disk, or only rewrites the
 * path. The DirectPage variant also sends registered pages to an '.iwp' path.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.UI.WebControls;

namespace MelraBex
{
    public class URLCheckingModuleDirectPage: SiteAccessControl
    {
        public override void URLRewrite(HttpContext context, String FolderName, String ext, String ActualFilePath, bool changed)
        {
            // Serving a static file ends the response; for other extensions, execution continues
            // to the rewrites below.
            SendNoneProgramFileCached(context, FolderName, ext, ActualFilePath);
            // cause library id is always lowercase
            string strCurrentPage = Utils.GetWebPageName(ActualFilePath).ToLower();
            if (ext == ".asmx")
            {
                return;
            }
            // Names starting with these prefixes skip the page lookup and are rewritten as they
            // are.
            if (strCurrentPage.StartsWith("cslntouch") || strCurrentPage.StartsWith("selfservice"))
            {
                context.RewritePath(context.Request.ApplicationPath + "/" + ActualFilePath);
                return;
            }
            PageProperties PageInfo = ActiveUserList.m_Application.m_ApplicationPages[strCurrentPage]; // non admin pages
            // An 'index' page in the AdminDefaultPortal category is rewritten without the '.iwp'
            // suffix.
            if (PageInfo != null && PageInfo.m_Category == (int)LibraryFunctionality.AdminDefaultPortal && strCurrentPage == "index")
            {
                context.RewritePath(context.Request.ApplicationPath + "/" + ActualFilePath);
                return;
            }
            // Registered pages get '.iwp' appended, so 'search.aspx' becomes 'search.aspx.iwp';
            // unregistered paths are rewritten unchanged. Unlike the other variants, this one
            // rewrites even when changed is false.
            if (PageInfo != null && PageInfo.m_FileName.Length > 0)  // non admin pages
            {
                ActualFilePath += ".iwp";
            }
            if (Utils.IsDevelopmentSite)
            {
                Utils.WriteToLogFile("URLRewrite ActualFilePath:{0}", ActualFilePath);
            }
            context.RewritePath(context.Request.ApplicationPath + "/" + ActualFilePath);
        }
    }

    public class URLCheckingModuleFast : SiteAccessControl
    {
        public override void URLRewrite(HttpContext context, String FolderName, String ext, String ActualFilePath, bool changed)
        {
            // Cached static serving comes first; the path is rewritten only when the folder
            // segment was stripped.
            SendNoneProgramFileCached(context, FolderName, ext, ActualFilePath);

            if (changed)
                context.RewritePath(context.Request.ApplicationPath + "/" + ActualFilePath);
        }
    }
    public class URLCheckingModuleFull : SiteAccessControl
    {
        public override void URLRewrite(HttpContext context, String FolderName, String ext, String ActualFilePath, bool changed)
        {
            // Same as the fast variant, except that static files are read from disk on each
            // request.
            SendNoneProgramFile(context, ext, ActualFilePath);

            if (changed)
                context.RewritePath(context.Request.ApplicationPath + "/" + ActualFilePath);
        }
    }
    public class URLCheckingModuleXP : SiteAccessControl
    {
        /// <summary>
        /// Only rewrites, and leaves unchanged paths alone.
        /// </summary>
        public override void URLRewrite(HttpContext context, String FolderName, String ext, String ActualFilePath, bool changed)
        {
            // internal files
            if (changed)
                context.RewritePath(context.Request.ApplicationPath + "/" + ActualFilePath);
        }
    }

    public class URLCheckingModuleXPExt : SiteAccessControl
    {
        /// <summary>
        /// Also rewrites unchanged paths, passing rebaseClientPath as true explicitly.
        /// </summary>
        public override void URLRewrite(HttpContext context, String FolderName, String ext, String ActualFilePath, bool changed)
        {
            // internal files
            if (changed)
                context.RewritePath(context.Request.ApplicationPath + "/" + ActualFilePath);
            else
                context.RewritePath(context.Request.ApplicationPath + "/" + ActualFilePath, true);
        }
    }
}
