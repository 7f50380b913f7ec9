using System;

namespace MelraBex
{
    /// <summary>
    /// One attribute of an HTML tag: name, value (null when written without one) and the quote
    /// character that surrounded it ('\0' for none).
    /// </summary>
    public class Attribute : ICloneable
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public char Delim { get; set; }

        public Attribute()
        {
        }

        public Attribute(string name, string value, char delim)
        {
            Name = name;
            Value = value;
            Delim = delim;
        }

        public object Clone()
        {
            return new Attribute(Name, Value, Delim);
        }
    }
}
