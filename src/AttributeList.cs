using System.Collections.Generic;

namespace MelraBex
{
    /// <summary>
    /// A tag: its name and its attributes in the order written.
    /// </summary>
    public class AttributeList : Attribute
    {
        protected List<Attribute> m_List = new List<Attribute>();

        public List<Attribute> List
        {
            get { return m_List; }
        }

        // null past the end, so callers can walk the list until null
        public Attribute this[int index]
        {
            get { return index >= 0 && index < m_List.Count ? m_List[index] : null; }
        }

        public void Add(Attribute item)
        {
            m_List.Add(item);
        }

        public void Clear()
        {
            m_List.Clear();
        }
    }
}
