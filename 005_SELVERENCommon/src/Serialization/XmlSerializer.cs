/*
 * ISerializer and IXmlSerializer over System.Xml.Serialization.XmlSerializer for one type T.
 */
namespace SELVEREN.Common.Serialization
{
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    public class XmlSerializer<T> : IXmlSerializer<T>
    {
        /// <summary>
        /// Built once per wrapper for typeof(T) and shared by every overload below, so an exception
        /// for a type XmlSerializer cannot handle surfaces when the wrapper is constructed.
        /// </summary>
        private readonly System.Xml.Serialization.XmlSerializer _serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

        public bool CanDeserialize(XmlReader xmlReader) { return _serializer.CanDeserialize(xmlReader); }

        /// <summary>
        /// Opens the file for reading and closes it after the stream overload returns, even when
        /// deserializing throws.
        /// </summary>
        public T Deserialize(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return Deserialize(stream);
            }
        }

        /// <summary>
        /// Reads from the stream's current position and leaves the stream open for the caller to
        /// dispose.
        /// </summary>
        public T Deserialize(Stream stream) { return (T)_serializer.Deserialize(stream); }

        public T Deserialize(TextReader textReader) { return (T)_serializer.Deserialize(textReader); }

        public T Deserialize(XmlReader xmlReader) { return (T)_serializer.Deserialize(xmlReader); }

        public T Deserialize(XmlReader xmlReader, string encodingStyle) { return (T)_serializer.Deserialize(xmlReader, encodingStyle); }

        public void Serialize(Stream stream, T objectToSerialize) { _serializer.Serialize(stream, objectToSerialize); }

        /// <summary>
        /// Passes null namespaces, so the written file carries the serializer's default namespace
        /// declarations.
        /// </summary>
        public void Serialize(string filePath, T objectToSerialize) { Serialize(filePath, objectToSerialize, null); }

        public void Serialize(TextWriter textWriter, T objectToSerialize) { _serializer.Serialize(textWriter, objectToSerialize); }

        public void Serialize(XmlWriter xmlWriter, T objectToSerialize) { _serializer.Serialize(xmlWriter, objectToSerialize); }

        /// <summary>
        /// Replaces the file; null namespaces let the serializer choose its own.
        /// </summary>
        public void Serialize(string filePath, T objectToSerialize, XmlSerializerNamespaces namespaces)
        {
            // File.Create makes the file or empties an existing one before writing, and the using
            // block closes it whether or not serialization throws.
            using (var stream = File.Create(filePath))
            {
                Serialize(stream, objectToSerialize, namespaces);
            }
        }

        /// <summary>
        /// Like the other stream overload, this leaves the stream open; the given namespaces decide
        /// which prefix declarations the serializer writes.
        /// </summary>
        public void Serialize(Stream stream, T objectToSerialize, XmlSerializerNamespaces namespaces) { _serializer.Serialize(stream, objectToSerialize, namespaces); }

        public void Serialize(TextWriter textWriter, T objectToSerialize, XmlSerializerNamespaces namespaces) { _serializer.Serialize(textWriter, objectToSerialize, namespaces); }

        public void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces) { _serializer.Serialize(xmlWriter, objectToSerialize, namespaces); }

        public void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces, string encodingStyle) { _serializer.Serialize(xmlWriter, objectToSerialize, namespaces, encodingStyle); }
    }
}
