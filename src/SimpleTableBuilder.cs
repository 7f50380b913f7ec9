namespace MelraBex
{
    /// <summary>
    /// One-row table of option items (radio buttons, check boxes, marks); each StartNewItem opens
    /// a cell. A value-list entry written as an HTML tag, e.g. "&lt;br&gt;", is layout: it ends the
    /// row and the next item starts a new one.
    /// </summary>
    public class SimpleTableBuilder : HTMLBuilderBase
    {
        private string m_Name;
        private bool m_RowOpen;

        public SimpleTableBuilder(string name, int width, string styleclass)
            : base(null)
        {
            m_Name = name;
            m_Width = width;
            m_TableStyle = styleclass;
        }

        public void Append(string text)
        {
            m_HTMLString.Append(text);
        }

        public bool IsControlItem(string item)
        {
            string text = item == null ? "" : item.Trim();
            if (!(text.StartsWith("<") && text.EndsWith(">")))
            {
                return false;
            }
            EndRow();
            return true;
        }

        public void StartNewItem()
        {
            if (!m_TableStart)
            {
                m_HTMLString.Append("<table border='0'");
                if (!string.IsNullOrEmpty(m_Name))
                {
                    m_HTMLString.AppendFormat(" id='{0}'", m_Name);
                }
                if (!string.IsNullOrEmpty(m_TableStyle))
                {
                    m_HTMLString.AppendFormat(" class='{0}'", m_TableStyle);
                }
                m_HTMLString.AppendFormat(" width='{0}%'>", m_Width);
                m_TableStart = true;
            }
            m_HTMLString.Append(m_RowOpen ? "</td><td nowrap>" : "<tr><td nowrap>");
            m_RowOpen = true;
        }

        private void EndRow()
        {
            if (m_RowOpen)
            {
                m_HTMLString.Append("</td></tr>");
                m_RowOpen = false;
            }
        }

        public override string GetHTMLString()
        {
            EndRow();
            if (m_TableStart)
            {
                m_HTMLString.Append("</table>");
                m_TableStart = false;
            }
            return base.GetHTMLString();
        }
    }
}
