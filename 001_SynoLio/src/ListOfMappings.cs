/*
 * Makes a list of interface-typed entity-type mappings XML-serializable. Each item is wrapped in
 * an IEntityTypeMapping element whose AssemblyQualifiedName attribute names its concrete class:
 * WriteXml records that name, and ReadXml resolves it to build a matching XmlSerializer. ReadXml
 * consumes the enclosing Mappings element itself, while WriteXml writes only the items inside it.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SynoLio.Utils;

namespace SynoLio
{
  [Serializable]
  public class ListOfMappings : UniqueItemsList<IEntityTypeMapping>, IXmlSerializable
  {
    public ListOfMappings() { }

    #region IXmlSerializable Members

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // An empty list is written as <Mappings />, which has no end tag to read.
      var isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement("Mappings");
      if (isEmpty) return;
      while (reader.IsStartElement("IEntityTypeMapping"))
      {
        var mappingType = Type.GetType(reader.GetAttribute("AssemblyQualifiedName"));
        // Rejects types that do not resolve or are not concrete IEntityTypeMapping
        // implementations before anything is deserialized.
        if (mappingType == null || !typeof(IEntityTypeMapping).IsAssignableFrom(mappingType) || mappingType.IsAbstract || mappingType.IsInterface)
          throw new XmlException("The type '" + reader.GetAttribute("AssemblyQualifiedName") + "' is not an entity type mapping.");
        var serializer = new XmlSerializer(mappingType);
        reader.ReadStartElement("IEntityTypeMapping");
        // Each item is read by a fresh serializer for its own type, between the wrapper's start
        // and end tags.
        Add((IEntityTypeMapping) serializer.Deserialize(reader));
        reader.ReadEndElement();
      }
      reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer)
    {
      foreach (var mapping in this)
      {
        writer.WriteStartElement("IEntityTypeMapping");
        writer.WriteAttributeString("AssemblyQualifiedName", mapping.GetType().AssemblyQualifiedName);
        // A serializer is created for each item because items in the same list may have different
        // concrete types.
        var serializer = new XmlSerializer(mapping.GetType());
        serializer.Serialize(writer, mapping);
        writer.WriteEndElement();
      }
    }

    #endregion
  }
}
