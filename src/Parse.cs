namespace MelraBex
{
    /// <summary>
    /// Character reader over a text (Source) with the attribute scanner of a tag; ParseHTML builds
    /// the tag reading on it.
    /// </summary>
    public class Parse : AttributeList
    {
        private string m_Source = "";
        private int m_Index;
        private bool m_HasValue;
        public string m_tag;
        public string ParseName;
        public string ParseValue;
        public char ParseDelim;

        public string Source
        {
            get { return m_Source; }
            set
            {
                m_Source = value ?? "";
                m_Index = 0;
            }
        }

        public bool Eof()
        {
            return m_Index >= m_Source.Length;
        }

        public void Advance()
        {
            m_Index++;
        }

        public char GetCurrentChar()
        {
            return GetCurrentChar(0);
        }

        public char GetCurrentChar(int peek)
        {
            return m_Index + peek < m_Source.Length ? m_Source[m_Index + peek] : '\0';
        }

        public char AdvanceCurrentChar()
        {
            return Eof() ? '\0' : m_Source[m_Index++];
        }

        public static bool IsWhiteSpace(char c)
        {
            return char.IsWhiteSpace(c);
        }

        public void EatWhiteSpace()
        {
            while (!Eof() && IsWhiteSpace(GetCurrentChar()))
            {
                Advance();
            }
        }

        // a name runs to whitespace, '=' or '>'; a quoted name keeps its quote in ParseDelim
        public void ParseAttributeName()
        {
            m_HasValue = false;
            EatWhiteSpace();
            char c = GetCurrentChar();
            if (c == '"' || c == '\'')
            {
                ParseDelim = c;
                Advance();
                while (!Eof() && GetCurrentChar() != c)
                {
                    ParseName += AdvanceCurrentChar();
                }
                Advance();
            }
            else
            {
                while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '=' && GetCurrentChar() != '>')
                {
                    ParseName += AdvanceCurrentChar();
                }
            }
            EatWhiteSpace();
        }

        // "=value", "='value'" or "=\"value\""; without '=' the attribute has no value
        public void ParseAttributeValue()
        {
            if (GetCurrentChar() != '=')
            {
                return;
            }
            Advance();
            EatWhiteSpace();
            m_HasValue = true;
            ParseDelim = '\0';
            char c = GetCurrentChar();
            if (c == '"' || c == '\'')
            {
                ParseDelim = c;
                Advance();
                while (!Eof() && GetCurrentChar() != c)
                {
                    ParseValue += AdvanceCurrentChar();
                }
                Advance();
            }
            else
            {
                while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '>')
                {
                    ParseValue += AdvanceCurrentChar();
                }
            }
            EatWhiteSpace();
        }

        public void AddAttribute()
        {
            Add(new Attribute(ParseName, m_HasValue ? ParseValue : null, ParseDelim));
        }
    }
}
