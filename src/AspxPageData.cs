/*
 * Splits ASPX-style page text into an ordered list of AspxPageElement items. Plain text runs
 * become 文章 elements. `<%= ... %>` expressions become 函数 elements, parsed into a method name and
 * argument list. `<!--{ ... }-->` blocks become 模板 elements, parsed through TemplateSets.FromText.
 * The body open and close tags become 开始 and 结束. `<!-- #include file -->` comments are loaded and
 * parsed recursively into the same list. GetAspxPageData and GetAspxPageData2 load a file and
 * parse it; on production servers they cache the result per physical path in one shared static
 * dictionary, and otherwise they build a fresh object on every call.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Web.UI;

namespace MelraBex
{
    /// <summary>
    /// One parsed piece of a page. The constructor parses by type: 函数 text fills Method and 模板 text
    /// fills Template, while any other type keeps only Text.
    /// </summary>
    [DebuggerDisplay("Type={Type}, [{ElementInfo}]")]
    public class AspxPageElement
    {
        public PAGEELEMENTTYPE Type { get; set; }
        public string Text { get; set; }
        public TemplateSets Template { get; set; }
        public PELNEDORMethod Method { get; set; }

        public AspxPageElement(PAGEELEMENTTYPE t, string tx)
        {
            Type = t;
            Text = tx;
            if (t == PAGEELEMENTTYPE.函数)
            {
                ParseMethod();
            }
            else if (t == PAGEELEMENTTYPE.模板)
            {
                ParseTemplate();
            }
        }

        public void ParseTemplate()
        {
            Template = TemplateSets.FromText(Text);
        }

        /// <summary>
        /// Turns text such as `Foo(1,2)` into MethodName and Agrs. For that input, pos is 3, so
        /// MethodName is "Foo" and the argument text is Substring(4, 8-3-2) = "1,2". Backslashes
        /// are removed first, and that change is kept in Text. A "(" at index 0 or 1, or no "(" at
        /// all (IndexOf gives -1), leaves Method null, so a name needs at least two characters.
        /// </summary>
        public void ParseMethod()
        {
            Text = Text.Replace(@"\", "");
            int pos = Text.IndexOf("(", 0);
            if (pos < 2)
            {
                return;
            }

            Method = new PELNEDORMethod();
            Method.MethodName = Text.Substring(0, pos);
            try
            {
                // The last character is assumed to be the closing parenthesis and is dropped
                // whatever it is. If extracting or parsing the arguments throws (for example
                // "Foo(" gives a length of -1), Method keeps its name and Agrs stays null.
                string text = Text.Substring(pos + 1, Text.Length - pos - 2);
                Method.Agrs = Utils.GetArgList(text);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Debugger summary: the method name, followed by the first argument in parentheses when
        /// there is one. It is empty for elements that are not methods.
        /// </summary>
        public string ElementInfo
        {
            get
            {
                if (Method != null)
                {
                    if (Method.Agrs == null || Method.Agrs.Count == 0)
                    {
                        return Method.MethodName;
                    }
                    return Method.MethodName + " (" + Method.Agrs[0] + ")";
                }
                return string.Empty;
            }
        }
    }

    [DebuggerDisplay("Name={PageName}, Count={DataList.Count}")]
    public class AspxPageData
    {
        /// <summary>
        /// Keyed by physical file path, not by PageName. Only the two loader methods fill it, and
        /// only on production servers.
        /// </summary>
        private static readonly Dictionary<string, AspxPageData> _instance = new Dictionary<string, AspxPageData>();
        #region 属性
        public static Dictionary<string, AspxPageData> Cache
        {
            get { return _instance; }
        }

        public string PageName { get; set; }
        public string RawData { get; set; }
        /// <summary>
        /// Set by Add when a 文章 run contains "js/jquery-". Nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool JQuery { get; set; }
        public List<AspxPageElement> DataList { get; set; }
        public int RunCount { get; set; }
        #endregion

        #region 构造函数

        public AspxPageData(string name)
        {
            PageName = name;
            DataList = new List<AspxPageElement>();
        }

        /// <summary>
        /// Empty text is dropped, so two adjacent markers produce no empty 文章 element between them.
        /// </summary>
        public void Add(PAGEELEMENTTYPE t, string tx)
        {
            if (tx.Length == 0)
            {
                return;
            }
            DataList.Add(new AspxPageElement(t, tx));
            if (t == PAGEELEMENTTYPE.文章 && tx.Contains("js/jquery-"))
            {
                JQuery = true;
            }
        }

        /// <summary>
        /// articleStart marks where the pending literal text begins; termStart is the scan
        /// position. At each marker the pending text is flushed as a 文章 element and the marker is
        /// consumed. Any following characters &lt;= ' ' are then skipped, and articleStart moves
        /// past them. "&lt;!--{" must be tested before "&lt;!--", or template blocks would be
        /// handled as plain comments. An exception is logged, and the elements added before it stay
        /// in DataList.
        /// </summary>
        public void Parser(string textData)
        {
            if (textData == null || textData.Length < 1)
            {
                return;
            }
            try
            {
                textData = textData.TrimEnd();
                int articleStart = 0;
                int termStart = 0;
                int tend = textData.Length;
                while (termStart < tend)
                {
                    if (Utils.LeftCompare(textData, termStart, "<%") == true)
                    {
                        Add(PAGEELEMENTTYPE.文章, textData.Substring(articleStart, termStart - articleStart));
                        termStart += 2;
                        articleStart = termStart;
                        // With no closing "%>", both positions already sit past "<%". The marker
                        // is dropped and the text after it continues as literal text.
                        int eLen = textData.IndexOf("%>", termStart);
                        if (eLen >= 0)
                        {
                            // Only `<%= ... %>` produces an element; for example "<%=Foo(1)%>"
                            // yields 函数 text "Foo(1)". Other `<% ... %>` blocks, handled in the
                            // else branch, are discarded.
                            if (textData[termStart] == '=')
                            {
                                ++termStart;
                                string evalExe = textData.Substring(termStart, eLen - termStart);
                                termStart = eLen + 2;
                                // Expressions starting with GetEndingScripts or GetPageIDHTML are
                                // consumed without producing an element.
                                if (evalExe.StartsWith("GetEndingScripts") == true
                                    || evalExe.StartsWith("GetPageIDHTML") == true
                                    )
                                {
                                }
                                else
                                {
                                    Add(PAGEELEMENTTYPE.函数, evalExe);
                                }
                                while (termStart < textData.Length && textData[termStart] <= ' ')
                                {
                                    ++termStart;
                                }
                                articleStart = termStart;
                            }
                            else
                            {
                                termStart = eLen + 2;
                                while (termStart < textData.Length && textData[termStart] <= ' ')
                                {
                                    ++termStart;
                                }
                                articleStart = termStart;
                            }
                        }
                    }
                    else if (Utils.LeftCompare(textData, termStart, "<!--{") == true)
                    {
                        Add(PAGEELEMENTTYPE.文章, textData.Substring(articleStart, termStart - articleStart));
                        termStart += 5;
                        articleStart = termStart;
                        while (termStart < textData.Length && textData[termStart] <= ' ')
                        {
                            ++termStart;
                        }

                        // Leading whitespace inside the block is skipped, but trailing whitespace
                        // before "}-->" stays in the 模板 text. Without "}-->", the "<!--{" is
                        // dropped and the rest is read as literal text.
                        int eLen = textData.IndexOf("}-->", termStart);
                        if (eLen >= 0)
                        {
                            string kk = textData.Substring(termStart, eLen - termStart);
                            Add(PAGEELEMENTTYPE.模板, kk);
                            termStart = eLen + 4;
                            while (termStart < textData.Length && textData[termStart] <= ' ')
                            {
                                ++termStart;
                            }
                            articleStart = termStart;
                        }
                    }
                    else if (Utils.LeftCompare(textData, termStart, "<!--") == true)
                    {
                        Add(PAGEELEMENTTYPE.文章, textData.Substring(articleStart, termStart - articleStart));
                        termStart += 4;
                        articleStart = termStart;
                        int eLen = textData.IndexOf("-->", termStart);
                        if (eLen >= 0)
                        {
                            string kk = textData.Substring(termStart, eLen - termStart);
                            // The quoted file name taken by RetrieveQuotData is mapped through the
                            // current request's Server.MapPath. This needs HttpContext.Current.
                            // The file is then loaded and parsed recursively, so its elements are
                            // appended at this point in DataList. Other comments are removed from
                            // the output.
                            if (kk.Contains("#include file") == true)
                            {
                                string fileName = Utils.RetrieveQuotData(kk);
                                var includeFile = System.Web.HttpContext.Current.Server.MapPath(fileName);
                                string text = Utils.LoadDataFile(includeFile);
                                this.Parser(text);
                            }
                            termStart = eLen + 3;
                            while (termStart < textData.Length && textData[termStart] <= ' ')
                            {
                                ++termStart;
                            }
                            articleStart = termStart;
                        }
                    }
                    else if (Utils.LeftCompare(textData, termStart, "<body") == true)
                    {
                        // The whole tag up to the first ">" becomes the 开始 element, attributes
                        // included.
                        Add(PAGEELEMENTTYPE.文章, textData.Substring(articleStart, termStart - articleStart));
                        articleStart = termStart;
                        int eLen = textData.IndexOf(">", termStart);
                        if (eLen >= 0)
                        {
                            string str = textData.Substring(termStart, 1 + eLen - termStart);
                            Add(PAGEELEMENTTYPE.开始, str);
                            termStart = eLen + 1;
                            while (termStart < textData.Length && textData[termStart] <= ' ')
                            {
                                ++termStart;
                            }
                            articleStart = termStart;
                        }
                    }
                    else if (Utils.LeftCompare(textData, termStart, "</body>") == true)
                    {
                        // The literal "</body>" tag becomes the 结束 element.
                        Add(PAGEELEMENTTYPE.文章, textData.Substring(articleStart, termStart - articleStart));
                        string str = textData.Substring(termStart, "</body>".Length);
                        Add(PAGEELEMENTTYPE.结束, str);
                        termStart += "</body>".Length;
                        while (termStart < textData.Length && textData[termStart] <= ' ')
                        {
                            ++termStart;
                        }
                        articleStart = termStart;
                    }
                    else
                    {
                        // Not a marker, so the character stays in the pending literal text.
                        ++termStart;
                    }
                }
                // Flushes whatever literal text follows the last marker.
                Add(PAGEELEMENTTYPE.文章, textData.Substring(articleStart));
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// A synchronized static method locks on the type, so this method and GetAspxPageData2
        /// serialize against each other. On production, a cache hit returns the stored object
        /// without reloading. A miss registers the new object before it is loaded and parsed. Other
        /// server types reload and reparse the file on every call, so each call reflects the
        /// current file.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static AspxPageData GetAspxPageData(string name, string PhysicalPath)
        {
            AspxPageData objm = null;

            if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.PRODUCTION)
            {
                if (_instance.TryGetValue(PhysicalPath, out objm) == true)
                {
                    return objm;
                }
                objm = new AspxPageData(name);
                _instance.Add(PhysicalPath, objm);
            }
            else
            {
                objm = new AspxPageData(name);
            }

            objm.RawData = Utils.LoadDataFile(PhysicalPath);

            objm.Parser(objm.RawData);
            return objm;
        }

        /// <summary>
        /// Uses the same caching and the same dictionary as GetAspxPageData, so whichever method
        /// first loads a path decides what the other returns for it. Before parsing, RawData is cut
        /// down to the text after the first center-content div and before the next "&lt;!--
        /// #include" that follows it. RawData keeps only that cut text.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static AspxPageData GetAspxPageData2(string name, string PhysicalPath)
        {
            AspxPageData objm = null;
            if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.PRODUCTION)
            {
                if (_instance.TryGetValue(PhysicalPath, out objm) == true)
                {
                    return objm;
                }
                objm = new AspxPageData(name);
                _instance.Add(PhysicalPath, objm);
            }
            else
            {
                objm = new AspxPageData(name);
            }

            objm.RawData = Utils.LoadDataFile(PhysicalPath);
            string marker = "<div class=\"center-content\">";
            int markerStart = objm.RawData.IndexOf(marker);
            // A marker at index 0 or 1 counts as absent. Example: a marker at 100 whose length is
            // 28 gives a start of 128; an include at 500 then gives Substring(128, 372). If the
            // marker or the include is missing, the whole file is parsed.
            if (markerStart > 1)
            {
                markerStart += marker.Length;
                int headEnd = objm.RawData.IndexOf("<!-- #include", markerStart);
                if (headEnd > 0)
                {
                    objm.RawData = objm.RawData.Substring(markerStart, headEnd - markerStart);
                }
            }
            objm.Parser(objm.RawData);
            return objm;
        }
        #endregion
    }
}
