/*
 * A generic contract for reading and writing a T, either from a file path or from a stream.
 */
namespace SELVEREN.Common.Serialization
{
	using System.IO;
	using SELVEREN.Common.Csv;
	using SELVEREN.Common.Data;
	using SELVEREN.Common.Logging;
	using System.Xml.Serialization;

	public interface ISerializer<T>
	{
		T Deserialize(string filePath);
		T Deserialize(Stream stream);
		void Serialize(Stream stream, T objectToSerialize);
		void Serialize(string filePath, T objectToSerialize);
	}
}
