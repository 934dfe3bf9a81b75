/*
 * Extends ISerializer with overloads shaped like System.Xml.Serialization.XmlSerializer. They
 * cover text and XML readers and writers, explicit namespace prefixes through
 * XmlSerializerNamespaces, and an encoding style for SOAP-encoded content.
 */
namespace SELVEREN.Common.Serialization
{
	using System.IO;
	using SELVEREN.Common.Csv;
	using SELVEREN.Common.Data;
	using SELVEREN.Common.Logging;
	using System.Xml.Serialization;
	using System.Xml;

	public interface IXmlSerializer<T> : ISerializer<T>
	{
		/// <summary>
		/// Lets a caller test an XmlReader before handing it to Deserialize.
		/// </summary>
		bool CanDeserialize(XmlReader xmlReader);
		T Deserialize(TextReader textReader);
		T Deserialize(XmlReader xmlReader);
		T Deserialize(XmlReader xmlReader, string encodingStyle);
		void Serialize(TextWriter textWriter, T objectToSerialize);
		void Serialize(XmlWriter xmlWriter, T objectToSerialize);
		void Serialize(string filePath, T objectToSerialize, XmlSerializerNamespaces namespaces);
		void Serialize(Stream stream, T objectToSerialize, XmlSerializerNamespaces namespaces);
		void Serialize(TextWriter textWriter, T objectToSerialize, XmlSerializerNamespaces namespaces);
		void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces);
		void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces, string encodingStyle);
	}
}
