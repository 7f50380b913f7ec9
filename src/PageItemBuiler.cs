/*
 * Collects page markup in a StringBuilder and passes Ajax-related work to the AjaxContentBuiler of
 * its WebPage. Text methods, including the AjaxFormat overloads, write into ContentData, while
 * FormatAjaxCmd, GotoUrl and FormatNotifyMessage hand their data to AjaxContent instead. WebPage
 * is read on every use, so reassigning it redirects the forwarded calls.
 */
using System.Linq;
using System.Text;

namespace MelraBex
{
    public class PageItemBuiler : iPageBuiler
    {
        public WebPageLib WebPage { get; set; }

        public PageAttribute CSLNPageState => WebPage.CSLNPageState;

        public string AjaxRequest(PageAttribute tempPageId)
        {
            return AjaxContent.AjaxRequest(tempPageId);
        }

        public string AjaxRequest(PageAttribute tempPageId, string format, params object[] args)
        {
            return AjaxContent.AjaxRequest(tempPageId, format, args);
        }

        public string FormatNavigator(string CacheKey, int Offset, int total, int pagelength)
        {
            return AjaxContent.FormatNavigator(CacheKey, Offset, total, pagelength);
        }

        public string HTMLHolder => AjaxContent.HTMLHolder;

        /// <summary>
        /// Receives all appended text; the constructor creates it empty, and ToString returns its
        /// contents.
        /// </summary>
        public StringBuilder ContentData;

        public void Append(StringBuilder LinkString)
        {
            ContentData.Append(LinkString);
        }

        public void Append(char c)
        {
            ContentData.Append(c);
        }

        public void Append(string text)
        {
            ContentData.Append(text);
        }

        public void AppendFormat(string format, params object[] args)
        {
            ContentData.AppendFormat(format, args);
        }

        /// <summary>
        /// Same effect as AppendFormat: the text goes into ContentData, not to AjaxContent.
        /// </summary>
        public void AjaxFormat(string format, params object[] args)
        {
            ContentData.AppendFormat(format, args);
        }

        public void AjaxFormat(string format, object arg0, object arg1)
        {
            ContentData.AppendFormat(format, arg0, arg1);
        }

        public void AjaxFormat(string format, object arg0, object arg1, object arg2)
        {
            ContentData.AppendFormat(format, arg0, arg1, arg2);
        }

        public void FormatAjaxCmd(string itemName, string itemValue)
        {
            AjaxContent.FormatAjaxCmd(itemName, itemValue);
        }

        public string AjaxCmdUserFormat(AJAXJOB AjaxJob, string Format, params object[] Args)
        {
            return AjaxContent.AjaxCmdUserFormat(AjaxJob, Format, Args);
        }

        public void FormatNotifyMessage(string format, params object[] args)
        {
            // The message is formatted here with string.Format rules and then sent as a command
            // named NOTIFYMESSAGE.
            AjaxContent.FormatAjaxCmd("NOTIFYMESSAGE", string.Format(format, args));
        }

        public string AjaxCmdUser(AJAXJOB AjaxJob)
        {
            // Sets JobID on a new PageAttribute made from the page's current state, then builds a
            // javascript: link calling AjaxRequest with its PageGUID, the builder's PageFlags, an
            // empty string and HTMLHolder.
            PageAttribute cmd = new PageAttribute(WebPage.CSLNPageState);
            cmd.JobID = AjaxJob;

            return string.Format("javascript:AjaxRequest('{0}', '{1}', '', '{2}');", cmd.PageGUID, AjaxContent.PageFlags, AjaxContent.HTMLHolder);
        }

        public string AjaxCmdUser(PageAttribute PageId, AJAXJOB AjaxJob)
        {
            return AjaxContent.AjaxCmdUser(PageId, AjaxJob);
        }

        public string BuildTreeView(string TreeData, int actionidx, int option, int Recid, string Args)
        {
            return AjaxContent.BuildTreeView(TreeData, actionidx, option, Recid,Args);
        }

        public void GotoUrl(string format, params object[] args)
        {
            AjaxContent.GotoUrl(format, args);
        }

        public AjaxContentBuiler AjaxContent => WebPage.AjaxContent;

        public PageItemBuiler(WebPageLib page)
        {
            WebPage = page;
            ContentData = new StringBuilder();
        }

        /// <summary>
        /// Declared without override, so it hides Object.ToString and runs only when called through
        /// a PageItemBuiler-typed reference; it returns everything appended so far.
        /// </summary>
        public string ToString()
        {
            return ContentData.ToString();
        }
    }
}
