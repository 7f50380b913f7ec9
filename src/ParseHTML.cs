/*
 * Reads HTML from the character stream of the base Parse class. Parse returns plain characters one
 * at a time. When it meets '<' followed by a letter, '!' or '/', it reads the whole tag into m_tag
 * and the attribute list and returns '\0'. After that, GetTag hands out a separate copy of the tag
 * and BuildTag turns it back into text.
 */
namespace MelraBex
{
    using System;

    public class ParseHTML : Parse
    {
        public AttributeList GetTag()
        {
            // Attributes are cloned because the next ParseTag clears the shared list, which would
            // otherwise empty or change the returned tag.
            AttributeList tag = new AttributeList();
            tag.Name = (string)this.m_tag;

            foreach (Attribute item in base.List)
            {
                tag.Add((Attribute)item.Clone());
            }
            return tag;
        }

        public string BuildTag()
        {
            string output = "<";

            output += this.m_tag;

            // Walks the attributes until the indexer returns null. An attribute with no value is
            // written as its name inside its delimiter; others become name=value, with the
            // delimiter around the value. Tag a with href value x.htm and delimiter '"' gives <a
            // href="x.htm">.
            for (int i = 0; this[i] != null; i++)
            {
                output += " ";

                if (this[i].Value == null)
                {
                    if (this[i].Delim != 0)
                        output += this[i].Delim;

                    output += this[i].Name;

                    if (this[i].Delim != 0)
                        output += this[i].Delim;
                }
                else
                {
                    output += this[i].Name;

                    if (this[i].Value != null)
                    {
                        output += "=";

                        if (this[i].Delim != 0)
                            output += this[i].Delim;

                        output += this[i].Value;

                        if (this[i].Delim != 0)
                            output += this[i].Delim;
                    }
                }
            }

            output += ">";

            return output;
        }


        protected void ParseTag()
        {
            this.m_tag = "";
            Clear();


            // A comment is taken whole: every character up to "-->" is kept except '\r', then "--"
            // is appended and the three closing characters are skipped. "<!-- hi -->" gives m_tag
            // "!-- hi --", which BuildTag writes back as "<!-- hi -->".
            if (GetCurrentChar() == '!'
                && GetCurrentChar(1) == '-'
                && GetCurrentChar(2) == '-')
            {
                while (!Eof())
                {
                    if (GetCurrentChar() == '-'
                        && GetCurrentChar(1) == '-'
                        && GetCurrentChar(2) == '>')
                        break;

                    if (GetCurrentChar() != '\r')
                        this.m_tag += GetCurrentChar().ToString();

                    Advance();
                }

                m_tag += "--";
                Advance();
                Advance();
                Advance();
                ParseDelim = '\0';
                return;
            }
            

            // The tag name runs up to the first whitespace or '>', and includes a leading '/' for
            // a closing tag.
            while (!Eof())
            {
                if (IsWhiteSpace(GetCurrentChar()) || GetCurrentChar() == '>')
                    break;

                m_tag += GetCurrentChar().ToString();
                Advance();
            }

            EatWhiteSpace();

            // Reads attributes until '>'; a name followed directly by '>' is stored with no value.
            // The field resets stop one attribute's value or delimiter from carrying into the
            // next.
            while (!Eof() && GetCurrentChar() != '>')
            {
                this.ParseName = "";
                this.ParseValue = "";
                this.ParseDelim = '\0';
                ParseAttributeName();

                if (GetCurrentChar() == '>')
                {
                    AddAttribute();
                    break;
                }

                ParseAttributeValue();
                AddAttribute();

                continue;
            }

            // Consumes the closing '>' so the next Parse call starts on the text after the tag.
            Advance();
        }

        public char Parse()
        {
            if (GetCurrentChar() == '<')
            {
                this.Advance();
                // The character is upper-cased only for this test, so lowercase tag names are
                // recognised as well.
                char c = Char.ToUpper(this.GetCurrentChar());

                if ((c >= 'A' && c <= 'Z') || c == '!' || c == '/')
                {
                    ParseTag();
                    return '\0';
                }
                else
                    return '<';
            }

            return AdvanceCurrentChar();
        }
    }
}
