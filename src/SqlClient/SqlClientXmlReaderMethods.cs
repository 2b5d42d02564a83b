/*
 * Supplies a Func that reads every top-level node of an XmlReader and joins their outer XML.
 */
#region Solution DbIdiom,Version=2,0|DbIdiom.SqlClient,Version=2,0

using System;
using System.Text;
using System.Xml;

namespace DbIdiom.SqlClient
{
    public static class SqlClientXmlReaderMethods
    {
        #region [ XmlReader Helper ]

        public static Func<XmlReader, string> ReadAllOuterXml()
        {
            return reader =>
            {
                var builder = new StringBuilder();
                // Moves the reader onto its first node, since ReadOuterXml works from the current
                // node.
                reader.Read();
                // ReadOuterXml consumes the current node and moves past it, so the loop ends at
                // EndOfFile; two top-level elements give two lines of text.
                while (reader.ReadState != ReadState.EndOfFile)
                { builder.AppendLine(reader.ReadOuterXml()); }
                return builder.ToString();
            };
        }
        #endregion
    }
}
#endregion
