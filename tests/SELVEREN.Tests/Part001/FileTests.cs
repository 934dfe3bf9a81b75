/*
 * Builds small directory trees under a fresh temporary folder and checks the listing, copy, read
 * and touch helpers against them. It also checks a bridge that exposes a .NET stream as a COM
 * stream and wraps it back. xUnit creates a new instance for each test, so each test gets its own
 * root, which Dispose removes.
 */
extern alias lib;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using MobileDirectory = lib::System.IO.MobileDirectory;
using MobileFile = lib::System.IO.MobileFile;
using ComStream = lib::System.IO.ComStream;
using ComStreamWrapper = lib::System.IO.ComStreamWrapper;

namespace SELVEREN.Tests.Part001
{
    // Job 7: files and streams.
    public class FileTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests from sharing or clashing over folders.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "part001-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The folder is deleted recursively, and the existence check covers tests that never
            // created the root.
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        private static string[] Relative(string root, string[] paths)
        {
            // Strips the root and its separator, turns backslashes into slashes and sorts, so
            // results compare the same whatever order or separator the helpers return; for a root
            // ending in /a, the path .../a/b/c becomes "b/c".
            return paths.Select(p => p.Substring(root.Length + 1).Replace('\\', '/')).OrderBy(p => p).ToArray();
        }

        [Fact]
        public void TreesAreCreatedListedCopiedAndRead()
        {
            var source = Path.Combine(_root, "a");
            // Creates the whole a/b/c chain in one call.
            MobileDirectory.CreateDirectory(Path.Combine(source, "b", "c"), true);
            File.WriteAllText(Path.Combine(source, "top.txt"), "top");
            File.WriteAllBytes(Path.Combine(source, "b", "c", "deep.bin"), new byte[] { 1, 2, 3 });
            // Touch creates b/empty.txt with no content, which the empty-text read below relies
            // on.
            MobileFile.Touch(Path.Combine(source, "b", "empty.txt"));

            Assert.Equal(new[] { "b", "b/c" }, Relative(source, MobileDirectory.GetDirectories(source, true)));
            Assert.Equal(new[] { "b/c/deep.bin", "b/empty.txt", "top.txt" }, Relative(source, MobileDirectory.GetFiles(source, true)));
            // The *.txt pattern drops deep.bin at any depth.
            Assert.Equal(new[] { "b/empty.txt", "top.txt" }, Relative(source, MobileDirectory.GetFiles(source, "*.txt", true)));
            // Passing false limits the listing to files directly in source.
            Assert.Equal(new[] { "top.txt" }, Relative(source, MobileDirectory.GetFiles(source, false)));

            var copy = Path.Combine(_root, "copy");
            // The copy keeps the relative layout, including the empty file.
            MobileDirectory.CopyDirectory(source, copy);
            Assert.Equal(new byte[] { 1, 2, 3 }, MobileFile.ReadAllBytes(Path.Combine(copy, "b", "c", "deep.bin")));
            Assert.Equal("top", MobileFile.ReadAllText(Path.Combine(copy, "top.txt")));
            Assert.Equal("", MobileFile.ReadAllText(Path.Combine(copy, "b", "empty.txt"), Encoding.UTF8));

            // This changes the process-wide current directory.
            MobileDirectory.SetCurrentDirectory(copy);
            Assert.Equal(copy, MobileDirectory.GetCurrentDirectory());
        }

        [Fact]
        public void CopiesKeepOrReplaceExistingFilesAndAMissingSourceFails()
        {
            var source = Path.Combine(_root, "s");
            var target = Path.Combine(_root, "t");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(source, "f.txt"), "new");
            File.WriteAllText(Path.Combine(target, "f.txt"), "old");

            // Touch on an existing file leaves its content as "old".
            MobileFile.Touch(Path.Combine(target, "f.txt"));
            // Without the extra argument an existing target file is kept, while passing true
            // replaces it.
            MobileDirectory.CopyDirectory(source, target);
            Assert.Equal("old", MobileFile.ReadAllText(Path.Combine(target, "f.txt")));
            MobileDirectory.CopyDirectory(source, target, true);
            Assert.Equal("new", MobileFile.ReadAllText(Path.Combine(target, "f.txt")));

            // A missing source directory raises FileNotFoundException, not
            // DirectoryNotFoundException.
            Assert.Throws<FileNotFoundException>(() => MobileDirectory.CopyDirectory(Path.Combine(_root, "none"), target));
            Assert.Throws<FileNotFoundException>(() => MobileFile.ReadAllBytes(Path.Combine(_root, "none.bin")));
        }

        [Fact]
        public void AStreamPassesThroughTheComBridgeBothWays()
        {
            var backing = new MemoryStream();
            using (var com = new ComStream(backing))
            {
                var stream = new ComStreamWrapper(com);
                // Offset 1 and count 3 write 1, 2 and 3 and skip both 9s.
                stream.Write(new byte[] { 9, 1, 2, 3, 9 }, 1, 3);
                Assert.Equal(3, stream.Position);
                stream.Position = 1;
                var buffer = new byte[4];
                // From position 1 only 2 and 3 remain, so Read returns 2 and fills buffer[1] and
                // buffer[2], leaving the rest 0.
                Assert.Equal(2, stream.Read(buffer, 1, 4));
                Assert.Equal(new byte[] { 0, 2, 3, 0 }, buffer);
                Assert.Equal(new byte[] { 1, 2, 3 }, backing.ToArray());
            }
            // Disposing the ComStream also disposes the backing stream.
            Assert.False(backing.CanRead);
            Assert.Throws<ArgumentNullException>(() => new ComStream((Stream)null));
        }
    }
}
