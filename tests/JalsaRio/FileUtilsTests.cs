/*
 * Checks FileUtils against fixed values and real temporary folders: three hashes of one nine-byte
 * ASCII file, then a recursive directory copy and its error when the source is missing.
 */
using System.IO;
using System.Text;
using JalsaRio;
using Xunit;

namespace VentityTests.JalsaRio
{
    public class FileUtilsTests
    {
        [Fact]
        public void HashesOfAFileGiveTheKnownValues()
        {
            var path = Path.GetTempFileName();
            // ASCII keeps the file to exactly these nine bytes with no byte-order mark; any other
            // encoding would change every expected hash.
            File.WriteAllText(path, "123456789", Encoding.ASCII);

            Assert.Equal("15e2b0d3c33891ebb0f1ef609ec419420c20e320ce94c65fbc8c3312448eb225", FileUtils.GetSha256(path));
            // The CRC is expected as eight lowercase hex digits of the 32-bit value.
            Assert.Equal("cbf43926", FileUtils.GetCrcHash(path));
            // XXH64 with seed 0 is 0x8cb841db40e6ae83; the bytes come little-endian first.
            Assert.Equal("83aee640db41b88c", FileUtils.GetXxHash(path));
        }

        [Fact]
        public void DirectoryCopyCopiesFilesAndSubfoldersAndRefusesAMissingSource()
        {
            var source = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            // The target sits beside the source and does not exist yet, so the copy has to create
            // it and its subfolder.
            var target = source + "_copy";

            FileUtils.DirectoryCopy(source, target, true);

            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            // A source path that was never created must throw DirectoryNotFoundException rather
            // than quietly copy nothing.
            Assert.Throws<DirectoryNotFoundException>(() => FileUtils.DirectoryCopy(source + "_none", target, true));
        }
    }
}
