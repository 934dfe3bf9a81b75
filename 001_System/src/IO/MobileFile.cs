using System.IO;
using System.Text;
namespace System.IO
{
    public static class MobileFile
    {
        /// <summary>
        ///   Opens a binary file, reads the contents of the file into a byte array.
        ///   Closes the file.
        /// </summary>
        /// <param name="path">The file to open for reading</param>
        /// <returns>The contents of the file</returns>
        public static byte[] ReadAllBytes(string path)
        {
            using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                using (BinaryReader binaryReader = new BinaryReader(stream)) {
                    return binaryReader.ReadBytes((int)stream.Length);
                }
            }
        }

        /// <summary>
        ///   Opens a text file, reads all text in the file and closes the file.
        /// </summary>
        /// <param name="path">The file to open for reading</param>
        /// <returns>The contents of the file</returns>
        public static string ReadAllText(string path)
        {
            using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                using (StreamReader streamReader = new StreamReader(stream)) {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        ///   Opens a file, reads all the text in the file with the specified
        ///   encoding and closes the file.
        /// </summary>
        /// <param name="path">The file to open for reading</param>
        /// <param name="encoding">The encoding applied to the contents of the file</param>
        /// <returns>The contents of the file</returns>
        public static string ReadAllText(string path, Encoding encoding)
        {
            using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                using (StreamReader sr = new StreamReader(stream, encoding)) {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        ///   Creates an empty file if no file exists at the given path.
        /// </summary>
        /// <param name="path">The path of the file to create.</param>
        public static void Touch(string path)
        {
            if (File.Exists(path) == false) {
                var fileStream = File.Create(path);
                fileStream.Dispose();
            }
        }
    }
}
