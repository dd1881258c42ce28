// Stand-in for the OPC DA server's export of a branch to XML (IOPCRuntime.SaveToXML1): writes the
// branch in the .lib.xml layout the configuration tools read (OPCBranchData / Object / Property).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace OPC
{
    public static class OpcDaXml
    {
        public static void Save(OpcDaObject root, string fileName)
        {
            var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true };
            using (var writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartElement("OPCBranchData");
                lock (OpcDaSpace.Sync)
                    WriteObject(writer, root);
                writer.WriteEndElement();
            }
        }

        static void WriteObject(XmlWriter writer, OpcDaObject o)
        {
            writer.WriteStartElement("Object");
            writer.WriteAttributeString("Name", o.Name);
            writer.WriteAttributeString("DicParentID", o.Type.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("DicUserID", o.UserId.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Number", o.Number.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ID", o.Id.ToString(CultureInfo.InvariantCulture));
            foreach (var p in o.Properties.OrderBy(p => p.Key))
            {
                writer.WriteStartElement("Property");
                writer.WriteAttributeString("DicID", p.Key.ToString(CultureInfo.InvariantCulture));
                // The readers take the value escaped once more than the writer does.
                var doc = new XmlDocument();
                var node = doc.CreateElement("root");
                node.InnerText = Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? string.Empty;
                writer.WriteAttributeString("Value", node.InnerXml);
                writer.WriteAttributeString("TimeStamp", DateTime.Now.ToString("dd'.'MM'.'yyyy H':'mm':'ss", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Quality", "192");
                writer.WriteEndElement();
            }
            foreach (var c in o.Children)
                WriteObject(writer, c);
            writer.WriteEndElement();
        }
    }
}
