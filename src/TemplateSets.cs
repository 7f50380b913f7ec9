/*
 * Parses template text into TemplateInfo components and renders them into an iPageBuiler. The text
 * may start with a "{CONTENTID:...}" header of comma-separated key:value settings, followed by
 * literal text mixed with "{name}" placeholders. GetTemplateInfo loads a file and caches it per
 * physical path on production servers. FromText parses inline text with 自动生成列表 turned off before
 * parsing. The Rendering overloads write literal text directly. They resolve placeholders through
 * a callback, through object members via ObjectHelper, or through FormDataRow columns, falling
 * back to the callback when the value is null. PELNEDORMethod holds a parsed call and gives typed
 * access to its arguments.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MelraBex
{
    public class TemplateSets
    {
        /// <summary>
        /// Keyed by physical file path and filled only on production servers.
        /// </summary>
        private static readonly Dictionary<string, TemplateSets> _instance = new Dictionary<string, TemplateSets>();
        #region 属性
        public static Dictionary<string, TemplateSets> Cache
        {
            get { return _instance; }
        }
        public 内容选择 内容选择 { get; set; }
        public string ContentID { get; set; }
        public string ClassName { get; set; }
        public bool 自动生成列表 { get; set; }
        public bool 生成外框 { get; set; }
        public string Viewer { get; set; }
        /// <summary>
        /// Incremented on each production cache hit in GetTemplateInfo.
        /// </summary>
        public int RunCount { get; set; }
        public TemplateInfo Components { get; set; }
        #endregion

        #region 构造函数
        /// <summary>
        /// 自动生成列表 defaults to true here; FromText sets it to false before parsing.
        /// </summary>
        public TemplateSets()
        {
            自动生成列表 = true;
            Components = new TemplateInfo();
        }

        /// <summary>
        /// Locks on the TemplateSets type. On production, a hit increments RunCount and returns the
        /// stored object, and a miss registers the new object before parsing it. Other server types
        /// parse the file again on every call.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static TemplateSets GetTemplateInfo(string PhysicalPath)
        {
            TemplateSets stp = null;
            if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.PRODUCTION)
            {
                if (_instance.TryGetValue(PhysicalPath, out stp) == true)
                {
                    ++stp.RunCount;
                    return stp;
                }
                stp = new TemplateSets();
                _instance.Add(PhysicalPath, stp);
            }
            else
            {
                stp = new TemplateSets();
            }

            string textData = Utils.LoadDataFile(PhysicalPath);

            stp.ParseTemplate(textData);
            return stp;
        }

        /// <summary>
        /// Appends to Components and only sets header fields, never resets them. Calling it twice
        /// on one object therefore adds a second copy of every component. Errors are logged, and
        /// the components added so far remain.
        /// </summary>
        public void ParseTemplate(string textData)
        {
            if (textData == null || textData.Length < 1)
            {
                return;
            }

            try
            {
                textData = textData.TrimEnd();
                int tend = textData.Length;
                int termStart = 0;
                while (termStart < textData.Length && textData[termStart] <= ' ')
                {
                    ++termStart;
                }

                // The header is recognised only when the text, after leading whitespace, starts
                // with "{CONTENTID:". Example: "{CONTENTID:12,VIEWER:List}" gives props
                // "CONTENTID:12,VIEWER:List". This sets ContentID to "12" and Viewer to "List".
                // Keys are upper-cased before comparison. A 最新 key sets 内容选择 even without a value.
                // Other keys need a non-empty value, and unknown keys are ignored.
                if (Utils.LeftCompare(textData, termStart, "{CONTENTID:") == true)
                {
                    ++termStart;
                    int idEnd = textData.IndexOf('}', termStart);
                    // Without a closing '}', the header is not applied and body parsing starts one
                    // character past the opening brace.
                    if (idEnd > 0)
                    {
                        var props = textData.Substring(termStart, idEnd - termStart);
                        idEnd += 1;
                        while (idEnd < textData.Length && textData[idEnd] <= ' ')
                        {
                            ++idEnd;
                        }

                        foreach (string elementItem in props.Split(','))
                        {
                            var pair = DataPair.Parse(elementItem, ':');
                            var key = pair.Key.ToUpper();
                            if (key == "最新")
                            {
                                this.内容选择 = 内容选择.最新;
                            }
                            else if (string.IsNullOrEmpty(pair.Value) == false)
                            {
                                if (key == "CONTENTID")
                                {
                                    ContentID = pair.Value;
                                }
                                else if (key == "VIEWER")
                                {
                                    Viewer = pair.Value;
                                }
                                else if (key == "CLASS")
                                {
                                    ClassName = pair.Value;
                                }
                                else if (key == "AUTOLIST")
                                {
                                    自动生成列表 = Utils.GetObjectStringBooleanValue(pair.Value);
                                }
                            }
                        }

                        termStart = idEnd;
                    }
                }

                int startPos = termStart;
                char c;
                // Each '{' flushes the text before it (through Utils.TrimEnd) as 文章. The
                // characters up to the next '}' become a 模板 element, and whitespace after the '}'
                // is skipped. Example: "Hi {Name} !" gives 文章 "Hi ", trimmed by Utils.TrimEnd,
                // then 模板 "Name", then 文章 "!". Braces do not nest: "{a{b}" gives placeholder
                // "a{b".
                while (termStart < tend)
                {
                    c = textData[termStart++];
                    if (c == '{')
                    {
                        var sx = Utils.TrimEnd(textData.Substring(startPos, termStart - startPos - 1));
                        Components.Add(PAGEELEMENTTYPE.文章, sx);
                        // startPos points at the '{'. If no '}' follows, the inner loop reaches
                        // the end, and the final flush emits everything from the '{' onward as
                        // literal text.
                        startPos = termStart - 1;
                        var tmp = new System.Text.StringBuilder();
                        while (termStart < tend)
                        {
                            c = textData[termStart++];
                            if (c == '}')
                            {
                                Components.Add(PAGEELEMENTTYPE.模板, tmp.ToString());
                                while (termStart < textData.Length && textData[termStart] <= ' ')
                                {
                                    ++termStart;
                                }
                                startPos = termStart;
                                break;
                            }
                            tmp.Append(c);
                        }
                    }
                }
                // Flushes the text after the last placeholder; Add drops it if empty.
                Components.Add(PAGEELEMENTTYPE.文章, textData.Substring(startPos, termStart - startPos));
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Not cached: each call builds and parses a new object.
        /// </summary>
        public static TemplateSets FromText(string RawData)
        {
            TemplateSets stp = new TemplateSets();
            stp.自动生成列表 = false;
            stp.ParseTemplate(RawData);
            return stp;
        }

        public delegate void RenderingCallBack(iPageBuiler Builder, TemplateItem ele);

        /// <summary>
        /// Literal elements are appended as they are, and each placeholder is passed to callback
        /// with its TemplateItem, so callback must be non-null. An exception is logged and output
        /// stops at the failing element, leaving partial output in the builder.
        /// </summary>
        public void Rendering(iPageBuiler AjaxBilder, RenderingCallBack callback)
        {
            if (Components.DataList == null || Components.DataList.Count == 0)
            {
                return;
            }

            try
            {
                foreach (TemplateElement eachArticle in Components.DataList)
                {
                    if (eachArticle.Type == PAGEELEMENTTYPE.文章)
                    {
                        AjaxBilder.Append(eachArticle.Text);
                    }
                    else if (eachArticle.Type == PAGEELEMENTTYPE.模板)
                    {
                        callback(AjaxBilder, eachArticle.Template);
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Placeholders are looked up by their bare name through ObjectHelper, and a non-null value
        /// is appended with ToString. MaxLength and DisableLink reach only the callback. The
        /// callback is called only when the value is null, and nothing is written if it is also
        /// null.
        /// </summary>
        public void Rendering<T>(iPageBuiler AjaxBilder, T objCache, RenderingCallBack callback)
        {
            if (Components.DataList == null || Components.DataList.Count == 0)
            {
                return;
            }
            try
            {
                ObjectHelper<T> h = new ObjectHelper<T>(objCache);
                foreach (TemplateElement eachArticle in Components.DataList)
                {
                    if (eachArticle.Type == PAGEELEMENTTYPE.文章)
                    {
                        AjaxBilder.Append(eachArticle.Text);
                    }
                    else if (eachArticle.Type == PAGEELEMENTTYPE.模板)
                    {
                        object obj = h.GetValue(eachArticle.Text);

                        if (obj != null)
                        {
                            AjaxBilder.Append(obj.ToString());
                        }
                        else if (callback != null)
                        {
                            callback(AjaxBilder, eachArticle.Template);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Same flow as the generic overload, but values come from the row through
        /// FormDataRow.GetObject by placeholder name.
        /// </summary>
        public void Rendering(iPageBuiler AjaxBilder, FormDataRow objRow, RenderingCallBack callback)
        {
            if (Components.DataList == null || Components.DataList.Count == 0)
            {
                return;
            }
            try
            {
                foreach (TemplateElement eachArticle in Components.DataList)
                {
                    if (eachArticle.Type == PAGEELEMENTTYPE.文章)
                    {
                        AjaxBilder.Append(eachArticle.Text);
                    }
                    else if (eachArticle.Type == PAGEELEMENTTYPE.模板)
                    {
                        object obj = objRow.GetObject(eachArticle.Text);

                        if (obj != null)
                        {
                            AjaxBilder.Append(obj.ToString());
                        }
                        else if (callback != null)
                        {
                            callback(AjaxBilder, eachArticle.Template);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// A method call parsed by AspxPageElement.ParseMethod: the name plus the arguments returned by
    /// Utils.GetArgList.
    /// </summary>
    public class PELNEDORMethod
    {
        public string MethodName { get; set; }
        public List<object> Agrs { get; set; }

        public int AgrsCount
        {
            get
            {
                if (Agrs == null)
                {
                    return 0;
                }
                return Agrs.Count;
            }
        }

        /// <summary>
        /// An index past the end gives 0. Otherwise the argument is unboxed directly, so it must be
        /// a boxed int, and Agrs must be non-null (AgrsCount guards against null, this method does
        /// not).
        /// </summary>
        public int GetInt(int idx)
        {
            if (Agrs.Count <= idx)
            {
                return 0;
            }
            return (int)Agrs[idx];
        }

        /// <summary>
        /// Out-of-range, int and null arguments all give an empty string. Any other non-string type
        /// throws on the cast.
        /// </summary>
        public string GetString(int idx)
        {
            if (Agrs.Count <= idx)
            {
                return string.Empty;
            }
            if (Agrs[idx] is int)
            {
                return string.Empty;
            }
            if (Agrs[idx] == null)
            {
                return string.Empty;
            }
            return (string)Agrs[idx];
        }

        /// <summary>
        /// Out-of-range or null arguments give false; other values are converted by
        /// Utils.GetObjectBooleanValue.
        /// </summary>
        public bool GetBool(int idx)
        {
            if (Agrs.Count <= idx)
            {
                return false;
            }
            if (Agrs[idx] == null)
            {
                return false;
            }
            return Utils.GetObjectBooleanValue(Agrs[idx]);
        }
    }
}
