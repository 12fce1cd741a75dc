using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    // base of every message sent to or received from the CommServ
    public class ProcessingInfoBase
    {
    }

    public enum ErrorCode
    {
        ErrorNone = 0
    }

    public static class XMLHelper
    {
        // encodes a message as its XML
        public static string Encode(object obj)
        {
            var writer = new StringWriter();
            using (var xml = XmlWriter.Create(writer, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(obj.GetType()).Serialize(xml, obj, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
            }
            return writer.ToString();
        }
    }

    public static class XMLDecoder
    {
        // decodes the xml into the type of the given instance, whatever its root element is called
        public static object ReadXml(string xml, object instance)
        {
            var type = instance.GetType();
            var root = XElement.Parse(xml);
            root.Name = new XmlReflectionImporter().ImportTypeMapping(type).ElementName;
            return new XmlSerializer(type).Deserialize(root.CreateReader());
        }
    }
}
