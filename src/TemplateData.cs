/*
 * TemplateElement is one piece of a parsed template, and TemplateInfo is the ordered list of these
 * pieces that TemplateSets fills and renders. Placeholder (模板) text of the form "name:opt:opt" is
 * split into the field name, kept in Text, and a TemplateItem holding the options.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using System.Collections.Generic;

namespace MelraBex
{
    [DebuggerDisplay("Type={Type}, [{Text}]")]
    public class TemplateElement
    {
        public PAGEELEMENTTYPE Type { get; set; }
        public string Text { get; set; }
        public TemplateItem Template { get; set; }

        public TemplateElement(PAGEELEMENTTYPE t, string tx)
        {
            Type = t;
            Text = tx;
            if (t == PAGEELEMENTTYPE.模板)
            {
                ParseTemplate();
            }
        }

        /// <summary>
        /// Example: "Title:L20:N" leaves Text as "Title", sets MaxLength from "20" and sets
        /// DisableLink to true. Only the first character of each option counts: "L" and "N" are
        /// recognised, while empty segments and other letters are ignored. Text is overwritten, so
        /// renderers look up values by the bare name.
        /// </summary>
        public void ParseTemplate()
        {
            string[] val = Text.Split(new char[] { ':' });
            Text = val[0];
            Template = new TemplateItem(Text);
            if (val.Length > 1)
            {
                for (int ix = 1; ix < val.Length; ++ix)
                {
                    string xx = val[ix];
                    if (xx.Length > 0)
                    {
                        if (xx[0] == 'L')
                        {
                            Template.MaxLength = Utils.GetObjectIntegerValue(xx.Substring(1));
                        }
                        else if (xx[0] == 'N')
                        {
                            Template.DisableLink = true;
                        }
                    }
                }
            }
        }

        public string ElementInfo
        {
            get { return string.Empty; }
        }
    }

    [DebuggerDisplay("Count={DataList.Count}")]
    public class TemplateInfo
    {
        #region 属性
        public List<TemplateElement> DataList { get; set; }

        #endregion

        #region 构造函数
        public TemplateInfo()
        {
            DataList = new List<TemplateElement>();
        }

        /// <summary>
        /// Empty text is dropped, so no empty elements reach rendering.
        /// </summary>
        public void Add(PAGEELEMENTTYPE t, string tx)
        {
            if (tx.Length == 0)
            {
                return;
            }
            DataList.Add(new TemplateElement(t, tx));
        }

        #endregion
    }
}
