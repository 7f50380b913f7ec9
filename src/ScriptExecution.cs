using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// Runs the ASPX-style tags of stored page text: "&lt;%=Name%&gt;" gives a property or field of
    /// the target (the page or a content object), "&lt;%=Method(a,b)%&gt;" calls a public method of
    /// it with string arguments.
    /// </summary>
    public class ScriptExecution
    {
        private object m_Target;

        public ScriptExecution(WebPageLib page)
        {
            m_Target = page;
        }

        public ScriptExecution(PageContentObject content)
        {
            m_Target = content;
        }

        public string Execute(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            StringBuilder sb = new StringBuilder();
            int pos = 0;
            int start;
            while ((start = text.IndexOf("<%=", pos)) >= 0)
            {
                int end = text.IndexOf("%>", start + 3);
                if (end < 0)
                {
                    break;
                }
                sb.Append(text, pos, start - pos);
                sb.Append(GetRegularExpressionsResult(text.Substring(start + 3, end - start - 3)));
                pos = end + 2;
            }
            sb.Append(text, pos, text.Length - pos);
            return sb.ToString();
        }

        public string GetRegularExpressionsResult(string expression)
        {
            try
            {
                string text = expression.Trim();
                Type type = m_Target.GetType();
                object result;
                int pos = text.IndexOf('(');
                if (pos > 0)
                {
                    int end = text.LastIndexOf(')');
                    List<object> args = end > pos ? Utils.GetArgList(text.Substring(pos + 1, end - pos - 1)) : new List<object>();
                    Type[] types = new Type[args.Count];
                    object[] values = new object[args.Count];
                    for (int i = 0; i < args.Count; i++)
                    {
                        types[i] = typeof(string);
                        values[i] = args[i].ToString();
                    }
                    MethodInfo method = type.GetMethod(text.Substring(0, pos).Trim(), types);
                    result = method == null ? null : method.Invoke(m_Target, values);
                }
                else
                {
                    PropertyInfo property = type.GetProperty(text);
                    FieldInfo field = type.GetField(text);
                    result = property != null ? property.GetValue(m_Target, null) : field != null ? field.GetValue(m_Target) : null;
                }
                return result == null ? "" : result.ToString();
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return "";
        }
    }
}
