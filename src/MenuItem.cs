/*
 * Holds one menu entry's text, link, width and selected state, set once in the constructor.
 */
using System;

namespace MelraBex
{
    [Serializable]
    public class MenuItem
    {
        public string m_Text;
        public string m_Link;
        public int m_Width;
        public bool m_Selected;

        public MenuItem(string text, string link, int width, bool selected)
        {
            m_Text = text;
            m_Link = link;
            m_Width = width;
            m_Selected = selected;
        }
    }

}
