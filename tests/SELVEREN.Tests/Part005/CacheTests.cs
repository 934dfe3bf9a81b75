/*
 * Checks a size-bounded cache that computes missing values through a supplied function, here file
 * SHA-1 hashes, and drops the least recently read entry when it is full. Also checks a concurrent
 * variant whose entries can be overridden or invalidated by a predicate. The recorded list of
 * computed keys shows which reads hit the cache and which recomputed.
 */
extern alias lib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using lib::SELVEREN.Common.Caching;
using lib::SELVEREN.Common.IO;
using Xunit;

namespace SELVEREN.Tests.Part005
{
    // Job 8: least-recently-used caches and file hashes, as a track caches its files by hash.
    public class CacheTests
    {
        [Fact]
        public void CachesFileHashesAndEvictsTheLeastRecentlyUsed()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p005-hash-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                var files = Enumerable.Range(0, 3).Select(i => Path.Combine(dir, i + ".txt")).ToList();
                // Each file holds its own path, so its expected hash can be computed from that
                // string.
                files.ForEach(f => File.WriteAllText(f, f));
                var computed = new List<string>();
                var cache = new LruCache<string, byte[]>(f => { computed.Add(f); return FileIntegrity.GetFileHash(f); }, 2);

                using (var sha1 = SHA1.Create())
                {
                    Assert.Equal(sha1.ComputeHash(Encoding.UTF8.GetBytes(files[0])), cache.Get(files[0]));
                }

                // With capacity 2, files 0 and 1 are cached first. Reading file 0 again makes file
                // 1 the oldest, so loading file 2 evicts file 1 and keeps file 0.
                cache.Get(files[1]);
                cache.Get(files[0]);
                cache.Get(files[2]);
                byte[] hash;
                Assert.False(cache.TryGetValue(files[1], out hash));
                Assert.True(cache.TryGetValue(files[0], out hash));
                // Each file was hashed exactly once, which proves the second read of file 0 came
                // from the cache.
                Assert.Equal(new[] { files[0], files[1], files[2] }, computed);
                // Twenty bytes is the length of a SHA-1 hash.
                Assert.Equal(20, FileIntegrity.GetDirectoryHash(dir, false).Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ConcurrentCacheInvalidatesAndOverrides()
        {
            int created = 0;
            var cache = new ConcurrentLruCache<int, string>(k => { created++; return "v" + k; }, 3);
            cache.Get(1);
            cache.Get(2);
            cache.Override(2, "changed");
            // Key 1 is dropped and recomputed on its next read, while the overridden key 2 is
            // served as set. The factory therefore runs three times: for 1, for 2, then for 1
            // again.
            cache.Invalidate(k => k == 1);

            Assert.Equal("changed", cache.Get(2));
            Assert.Equal("v1", cache.Get(1));
            Assert.Equal(3, created);
        }
    }
}
