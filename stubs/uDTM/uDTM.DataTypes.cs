// Stand-in for the maker's DTM framework data types (uDTM.DataTypes): the list type of the data contracts and the XML serializer of DTM strings.
namespace uDTM.DataTypes
{
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;

    [CollectionDataContract]
    public class uDTMList<T> : List<T>
    {
    }

    /// <summary>XML (XmlSerializer) form of the DtmInfo and FDT user messages the DTM and the UI exchange as strings.</summary>
    public static class Serializer<T>
    {
        public static string Serialize(T value, XmlSerializerNamespaces namespaces, XmlWriterSettings settings)
        {
            using (var writer = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(writer, settings ?? new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(typeof(T)).Serialize(xmlWriter, value, namespaces);
                xmlWriter.Flush();
                return writer.ToString();
            }
        }

        public static T Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
