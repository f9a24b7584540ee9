using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RenvaVex
{
    /// <summary>
    /// Writes each item as an "Item" element with its type name, the layout Settings uses for
    /// list properties, so a list read back holds items of their saved types.
    /// </summary>
    public partial class SettingsList<T>
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Clear();

            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.Read();

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                Type type = ReflectionHelper.GetTypeFrom(reader.GetAttribute("type"), null);

                if (type == null || !typeof(T).IsAssignableFrom(type) || !typeof(IXmlSerializable).IsAssignableFrom(type))
                {
                    throw new XmlException(string.Format("Type '{0}' is not a valid settings type.", reader.GetAttribute("type")));
                }

                IXmlSerializable item = (IXmlSerializable)Activator.CreateInstance(type);

                // An empty item keeps the values of its constructor.
                if (reader.IsEmptyElement)
                    reader.Read();
                else
                    item.ReadXml(reader);

                Add((T)item);
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (T item in this)
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("type", item.GetType().FullName);
                ((IXmlSerializable)item).WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
