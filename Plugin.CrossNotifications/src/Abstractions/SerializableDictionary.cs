/*
 * Dictionary that XmlSerializer can read and write through IXmlSerializable. All pairs go inside
 * one item element, each as a key element followed by a value element, with keys and values
 * written by their own XmlSerializer; ReadXml expects exactly that layout.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Plugin.CrossNotifications.Abstractions
{
    [XmlRootAttribute("dictionary")]
    public class SerializableDictionary<TKey, TValue>
    : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty outer element means no pairs; after stepping past it nothing is added.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;

            bool itemWasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("item");
            // Reads pairs until the item element closes; Add throws if the input repeats a key.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);
                // Skips whitespace so the loop test sees either the next key or the closing tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
            if (!itemWasEmpty)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the xml
        /// </summary>
        /// <param name="writer">The serialized XmlStore file</param>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new System.Xml.Serialization.XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // The item wrapper is written even when the dictionary is empty.
            writer.WriteStartElement("item");
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
