/*
 * Computes SHA-1 digests, either of one file or of the combined contents of a directory's files.
 * For a directory, the file paths are gathered from the top level or from every subdirectory and
 * sorted case-insensitively. The files are then streamed one after another into a single running
 * hash, and the salt bytes are added as the final block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace SELVEREN.Common.IO
{
    /// <summary>
    /// Helper class for determining file integrity.
    /// </summary>
    public static class FileIntegrity
    {
        /// <summary>
        /// Added as the final block of every directory hash, so changing these bytes changes every
        /// directory hash computed before.
        /// </summary>
        private static readonly Byte[] _salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Size of the chunk used to stream files into the directory hash; it affects memory use,
        /// not the resulting digest.
        /// </summary>
        private const Int32 BUFFER_LENGTH = 2000;

        /// <summary>
        /// Gets the hash of a directory.
        /// </summary>
        /// <param name="directoryName">The name of the directory to get the hash of.</param>
        /// <param name="recursive">true if recursive, otherwise false.</param>
        /// <returns>The hash of the files in the directory, or null when it holds no files.</returns>
        public static Byte[] GetDirectoryHash(String directoryName, Boolean recursive)
        {
            if (String.IsNullOrEmpty(directoryName))
            {
                throw new ArgumentNullException("directoryName");
            }

            if (!Directory.Exists(directoryName))
            {
                throw new ArgumentException("The file doesn't exist.", "directoryName");
            }

            var files = new List<string>();

            if (recursive)
            {
                GetAllFiles(directoryName, files);
            }
            else
            {
                String[] values = Directory.GetFiles(directoryName);
                files.AddRange(values.ToList());
            }

            // A directory, or a whole tree, with no files gives null rather than the hash of the
            // salt alone.
            if (files.Count == 0)
            {
                return null;
            }

            // Sorting makes the digest independent of the order in which the file system returns
            // paths. Paths that differ only by case have no guaranteed relative order, because
            // List.Sort is not stable.
            files.Sort(
                (a, b) => String.Compare(a, b, true)
            );

            return GetHashOfFiles(files);
        }

        /// <summary>
        /// Gets the hash of the file.
        /// </summary>
        public static Byte[] GetFileHash(String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (!File.Exists(fileName))
            {
                throw new ArgumentException("The file doesn't exist.", "fileName");
            }
            
            {
                // FileShare.Read lets other readers open the file while it is hashed, but refuses
                // writers until the stream is closed.
                using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var sha1 = new SHA1CryptoServiceProvider();
                    return sha1.ComputeHash(file);
                }
            }
        }

        private static Byte[] GetHashOfFiles(IEnumerable<string> files)
        {
            var sha1 = new SHA1CryptoServiceProvider();
            sha1.Initialize();

            var bytes = new Byte[BUFFER_LENGTH];
            foreach (string file in files)
            {
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Int32 amountRead;
                    // Only amountRead bytes are passed on, so a short final read doesn't pull
                    // leftover buffer bytes into the hash.
                    while ((amountRead = fs.Read(bytes, 0, BUFFER_LENGTH)) > 0)
                    {
                        sha1.TransformBlock(bytes, 0, amountRead, bytes, 0);
                    }
                }
            }

            // Hash can be read only after TransformFinalBlock has run, so this call must come
            // last.
            sha1.TransformFinalBlock(_salt, 0, _salt.Length);

            return sha1.Hash;
        }

        /// <summary>
        /// Collects files depth-first: a directory's own files come before those of its
        /// subdirectories, and the caller's sort later fixes the final order.
        /// </summary>
        private static void GetAllFiles(String directoryName, List<String> allFiles)
        {
            String[] files = Directory.GetFiles(directoryName);
            allFiles.AddRange(files);
            String[] dirs = Directory.GetDirectories(directoryName);
            foreach (String dir in dirs)
            {
                GetAllFiles(dir, allFiles);
            }
        }
    }
}
