/*
 * A text reader that reports an empty namespace URI for every node and resolves no external
 * resources, and a text writer that indents output and emits no XML declaration because
 * WriteStartDocument does nothing.
 */
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Schema;
using System.Data.OleDb;

namespace MelraBex
{
    public class NamespaceIgnorantXmlTextReader : System.Xml.XmlTextReader
    {
        public NamespaceIgnorantXmlTextReader(System.IO.TextReader reader)
            : base(reader)
        {
            XmlResolver = null;
        }

        public override string NamespaceURI
        {
            get { return ""; }
        }
    }

    public class XTWFND : System.Xml.XmlTextWriter
    {
        public XTWFND(System.IO.TextWriter w)
            : base(w)
        {
            Formatting = System.Xml.Formatting.Indented;
        }
        public override void WriteStartDocument()
        { }
    }
}
