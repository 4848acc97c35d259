using System;
using System.IO;
using System.Linq;
using System.Text;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform.stream;
using Xunit;
using File = Saxon.Ejava.io.File;
using FileNotFoundException = Saxon.Ejava.io.FileNotFoundException;
using UnsupportedEncodingException = Saxon.Ejava.io.UnsupportedEncodingException;

namespace Saxon.Tests.Ejava.io
{
    public class FileTest : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("filetest").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private static string S(string unixPath) => unixPath.Replace('/', Path.DirectorySeparatorChar);

        private class SuffixFilter : Saxon.Ejava.io.FilenameFilter
        {
            public bool accept(File d, string name) => name.EndsWith(".xml");
        }

        [Fact]
        public void SplitsNormalizedPathIntoParentAndName()
        {
            File f = new File(S("a//b/c.xml/"));
            Assert.Equal(S("a/b/c.xml"), f.getPath());
            Assert.Equal("c.xml", f.getName());
            Assert.Equal(S("a/b"), f.getParent());
            Assert.Null(new File("a").getParent());
            Assert.False(f.isAbsolute());
            Assert.Equal(S("a/b/c.xml"), new File(new File(S("a/b/")), "c.xml").getPath());
            string root = Path.GetPathRoot(dir);
            Assert.Equal(root, new File(root + "x").getParent());
            Assert.Null(new File(root).getParent());
            Assert.Throws<IllegalArgumentException>(() => new File(new Uri("http://example.com/a")));
            Assert.Throws<IllegalArgumentException>(() => new File(new Uri(new File(dir).toURI() + "?q")));
        }

        [Fact]
        public void CreatesListsMovesAndDeletesInDirectory()
        {
            File d = new File(dir, S("x/y"));
            Assert.False(d.mkdir());
            Assert.True(d.mkdirs());
            Assert.False(d.mkdirs());
            Assert.True(new File(d, "z").mkdir());
            System.IO.File.WriteAllText(Path.Combine(d.getPath(), "a.xml"), "12345");
            Assert.Equal(new[] { "a.xml", "z" }, d.list().OrderBy(n => n));
            File[] xml = d.listFiles(new SuffixFilter());
            Assert.Equal(5, Assert.Single(xml).length());
            Assert.True(xml[0].isFile() && !xml[0].isDirectory());
            Assert.InRange(xml[0].lastModified(), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 60000, long.MaxValue);
            Assert.Null(xml[0].list());

            File moved = new File(dir, "b.xml");
            Assert.True(xml[0].renameTo(moved));
            Assert.False(xml[0].exists());
            Assert.True(moved.exists());
            Assert.False(new File(dir, "none").renameTo(moved));
            Assert.Equal(0, new File(dir, "none").lastModified());

            Assert.False(new File(dir, "x").delete());
            Assert.True(new File(d, "z").delete());
            Assert.True(d.delete());
            Assert.False(d.exists());
        }

        [Fact]
        public void CanonicalPathRemovesDotsAndFollowsLinks()
        {
            Directory.CreateDirectory(Path.Combine(dir, "real"));
            Directory.CreateSymbolicLink(Path.Combine(dir, "link"), Path.Combine(dir, "real"));
            string canonicalDir = new File(dir).getCanonicalPath();
            Assert.Equal(Path.Combine(canonicalDir, "real", "f"),
                new File(dir, S("link/../link/./f")).getCanonicalPath());
        }

        [Fact]
        public void TempFilesAreNewAndAppendStreamsAddToTheEnd()
        {
            File t1 = File.createTempFile("tmp", null, new File(dir));
            File t2 = File.createTempFile("tmp", ".txt", new File(dir));
            Assert.NotEqual(t1.getPath(), t2.getPath());
            Assert.EndsWith(".tmp", t1.getName());
            Assert.Equal(0, t2.length());
            Assert.Equal(dir, t2.getParent());
            Assert.Throws<DirectoryNotFoundException>(() => File.createTempFile("tmp", null, new File(dir, "missing")));

            for (int i = 0; i < 2; i++) {
                using (FileStream s = t2.makeAppendOutputStream()) {
                    s.Write(Encoding.ASCII.GetBytes("ab"));
                }
            }
            Assert.Equal("abab", System.IO.File.ReadAllText(t2.getPath()));
            Assert.Throws<FileNotFoundException>(() => new File(dir).makeAppendOutputStream());
        }

        [Fact]
        public void ReaderDecodesTheNamedEncodingWithOrWithoutFallback()
        {
            File f = new File(dir, "t.txt");
            System.IO.File.WriteAllBytes(f.getPath(), new byte[] { 0x00, 0x41, 0xE9, 0x0A });
            Assert.Throws<UnsupportedEncodingException>(() => f.getInputStreamReader("no-such-encoding", true));
            using (TextReader r = f.getInputStreamReader("UTF-16", false)) {
                Assert.Equal("A\uE90A", r.ReadToEnd());
            }
            using (TextReader r = f.getInputStreamReader("utf-8", true)) {
                Assert.Equal("\0A\uFFFD\n", r.ReadToEnd());
            }
            using (TextReader r = f.getInputStreamReader("utf-8", false)) {
                Assert.Throws<DecoderFallbackException>(() => r.ReadToEnd());
            }
        }

        [Fact]
        public void UriOfFileRoundTripsThroughStreamSource()
        {
            File d = new File(dir, "a b#c");
            d.mkdirs();
            Uri u = d.toURI();
            Assert.EndsWith("/a%20b%23c/", u.AbsoluteUri);
            Assert.Equal(d.getPath(), new File(u).getPath());
            File f = new File(d, "s.xsd");
            StreamSource source = new StreamSource(f);
            Assert.Equal(f.getPath(), new File(new Uri(source.getSystemId())).getPath());
            Assert.Null(source.getInputStream());
            Assert.Null(source.getReader());
        }
    }
}
