/*
 * Splits a web or e-mail address into user name, domain, domain type, country code and page name
 * by cutting a lower-cased copy of the text step by step. It also scans a line of text for
 * embedded http and https links. The constructor works left to right: it drops the user or scheme
 * prefix, takes the host up to the first slash, takes the last path segment as the page, then
 * removes known suffixes from the right end of the host. GetURLList returns an empty collection
 * for empty input and logs, rather than throws, errors raised while scanning.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web.UI;

namespace MelraBex
{
    public class URLInfo
    {
        /// <summary>
        /// Every part starts empty, so null or empty input leaves an object whose fields are all
        /// empty strings.
        /// </summary>
        public string UserName = "";
        public string DomainName = "";
        public string DomainType = "";
        public string CountryCode = "";
        public string PageName = "";

        public URLInfo(string _text)
        {
            if (_text == null || _text.Length == 0)
            {
                return;
            }
            string lstrtext = _text.ToLower();

            // A '@' at position 0 is not treated as a separator; otherwise everything before the
            // first '@' becomes UserName and the rest is parsed further.
            int pos = lstrtext.IndexOf("@");
            if (pos > 0)
            {
                UserName = lstrtext.Substring(0, pos);
                lstrtext = lstrtext.Substring(pos + 1);
            }
            else
            {
                // With no '@', a scheme is removed by cutting after the first '//'; pos must be
                // positive, so text that begins with '//' keeps it.
                pos = lstrtext.IndexOf("//");
                if (pos > 0)
                {
                    lstrtext = lstrtext.Substring(pos + 2);
                }
            }
            pos = lstrtext.IndexOf("/");
            if (pos > 0)
            {
                DomainName = lstrtext.Substring(0, pos);
                // The part before the first slash counts as a domain only if it has a dot after
                // its first character; otherwise DomainName is cleared and the text keeps that
                // part, so 'docs/page' gives no domain and PageName 'page'.
                if (DomainName.IndexOf(".") > 0)
                {
                    lstrtext = lstrtext.Substring(pos + 1);
                }
                else
                {
                    DomainName = "";
                }
            }
            else
            {
                // With no slash, the whole remaining text is the domain when it holds a dot, as in
                // 'x.y.com'.
                if (lstrtext.IndexOf(".") > 0)
                {
                    DomainName = lstrtext;
                }
            }
            // The page is whatever follows the last slash; with no slash the whole remaining text
            // is used, so a bare host such as 'x.y.com' also becomes PageName, and a trailing
            // slash leaves PageName empty.
            pos = lstrtext.LastIndexOf("/");
            if (pos > 0)
            {
                PageName = lstrtext.Substring(pos + 1);
            }
            else
            {
                PageName = lstrtext;
            }
            // Suffixes are checked from the right: a recognised country code is taken first, then
            // the next label is tested against the generic types, and on a match DomainName
            // shrinks to the label just before it, so 'a.b.com.cn' gives CountryCode 'cn',
            // DomainType 'com' and DomainName 'b'.
            string[] parts = DomainName.Split('.');
            if (parts.Length > 1)
            {
                int i = parts.Length - 1;
                string model = parts[i];
                if (model.Length > 0)
                {
                    if (model == "cn" || model == "ca" || model == "cn")
                    {
                        this.CountryCode = model;
                        if (parts.Length > 2)
                        {
                            i--;
                            model = parts[i];
                        }
                        else
                        {
                            // With only two labels, as in 'x.cn', nothing is left to test as a
                            // type, so DomainType stays empty and DomainName keeps the full host.
                            model = "";
                        }
                    }
                }
                if (model.Length > 0)
                {
                    if (model == "com" || model == "net" || model == "org" ||
                        model == "gov" || model == "edu" || model == "us" ||
                        model == "biz" || model == "ws" || model == "info" ||
                        model == "ac" || model == "cn" || model == "de")
                    {
                        // i never drops below 0 here, because a type is tested only at index 1 or
                        // higher, e.g. 'x.com' gives DomainType 'com' and DomainName 'x'.
                        this.DomainType = model;
                        i--;
                        this.DomainName = parts[i];
                    }
                }
            }
        }
        public static URLInfo FromURL(string text)
        {
            return new URLInfo(text);
        }
        public static StringCollection GetURLList(string strLine)
        {
            StringCollection RetDataList = new StringCollection();
            if (strLine == null || strLine.Length < 1)
            {
                return RetDataList;
            }
            try
            {
                // Walks the trimmed line one character at a time; where a link prefix starts, it
                // copies characters until a double quote, an apostrophe, a '>' or any character
                // with code 32 or below, which ends links inside HTML attributes or plain text.
                strLine = strLine.TrimEnd();
                int len = strLine.Length;
                int i=0;
                while (i < len)
                {
                    if (Utils.LeftCompare(strLine, i, "http://"))
                    {
                        // The scan resumes at the stop character, so a second prefix inside a
                        // captured link becomes part of that entry rather than a new one.
                        i += 7;
                        StringBuilder strbuf = new StringBuilder("http://");
                        while (i < len)
                        {
                            if (strLine[i] == '"' || strLine[i] == '\'' || strLine[i] <= 32 || strLine[i] == '>')
                            {
                                break;
                            }
                            strbuf.Append(strLine[i]);
                            i++;
                        }
                        // A prefix followed directly by a stop character still adds the bare
                        // prefix as an entry.
                        RetDataList.Add(strbuf.ToString());
                    }
                    else if (Utils.LeftCompare(strLine, i, "https://"))
                    {
                        i += 8;
                        StringBuilder strbuf = new StringBuilder("https://");
                        while (i < len)
                        {
                            if (strLine[i] == '"' || strLine[i] == '\'' || strLine[i] <= 32 || strLine[i] == '>')
                            {
                                break;
                            }
                            strbuf.Append(strLine[i]);
                            i++;
                        }
                        RetDataList.Add(strbuf.ToString());
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged with this method and the application's default process
                // handle, and the links collected so far are still returned.
                DataProcessorsBase.DumpError(e, System.Reflection.MethodBase.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());
            }
            return RetDataList;
        }
    }
}
