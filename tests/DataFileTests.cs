/*
 * Tests the algo's .mic file handling: detection, translation back to the raw bytes, and the
 * user-image count that translation sets. Also tests the reasons given for missing or malformed
 * files, and two AlgoIRPS5401Data helpers that split hex lines and compute a checksum. Each test
 * instance gets its own temporary folder, which Dispose deletes along with its files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlgoInfIRPS5401;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace AlgoIRPS5401Tests
{
    public class DataFileTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so no two tests share a folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("mic").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        private string WriteMic(string name, string text)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A .mic file of 2 user images: 32 bytes a line, CR LF line ends.
        /// </summary>
        private string GoodMic(out byte[] image)
        {
            // The file holds 4 + 3 * 0x1800 = 18436 bytes. Seed 5 makes the same bytes on every
            // run.
            image = new byte[4 + 3 * 0x1800];
            new Random(5).NextBytes(image);
            // Each 32-byte chunk becomes one upper-case hex line. 18436 / 32 leaves a final line
            // of 4 bytes.
            var lines = image.Chunk(32).Select(Convert.ToHexString);
            return WriteMic("good.mic", string.Join("\r\n", lines) + "\r\n");
        }

        [Fact]
        public void TranslatesAGoodMicFile()
        {
            var algo = new AlgoIRPS5401();
            string path = GoodMic(out var image);
            string translated = Path.Combine(_folder, "translated.bin");

            Assert.Equal(new[] { "*.mic" }, algo.GetFileExtensions());
            Assert.Equal(Tuple.Create(true, "MIC file found."), algo.DetectTranslatedImage(path));
            using (var stream = new FileStream(translated, FileMode.Create))
                algo.TranslateImage(path, stream);

            // The translated output is exactly the original random bytes, without the hex text or
            // the line ends.
            Assert.Equal(image, File.ReadAllBytes(translated));
            // The configuration and mask bytes count as one image of the 0x1800-byte division.
            Assert.Equal(3u, algo.UserImageNumber);
        }

        [Theory]
        [InlineData(null, "not found")]
        [InlineData("00\n0G\n", "'G' is not a hexadecimal digit")]
        [InlineData("00\n123\n", "odd number")]
        [InlineData("0011\n", "2 bytes do not fit the .mic layout")]
        public void RefusesABadMicFileThenJudgesTheNextOnItsOwn(string text, string reason)
        {
            var algo = new AlgoIRPS5401();
            // A null text stands for a path that is never written, giving the "not found" case.
            string path = text == null ? Path.Combine(_folder, "missing.mic") : WriteMic("bad.mic", text);

            var refused = algo.DetectTranslatedImage(path);

            Assert.False(refused.Item1);
            Assert.Contains(reason, refused.Item2);
            // After a refusal the same algo still accepts a good file, so a refused file leaves
            // nothing behind that blocks the next detection.
            Assert.True(algo.DetectTranslatedImage(GoodMic(out _)).Item1);
        }

        [Fact]
        public void DataHelpersSplitHexLinesAndSumTheChecksum()
        {
            var data = new AlgoIRPS5401Data();
            var lines = new List<byte[]>();
            var range = new MemoryRange { UserDataStream = new MemoryStream("3F0A\r\n"u8.ToArray()), SubRangeIndexes = new List<MemorySubRange>() };

            // An empty range list adds nothing, which leaves lines empty for the next call.
            data.GetDataBuffers(ref lines, new List<MemoryRange>());
            data.GetDataBuffers(ref lines, new[] { range });

            // The line "3F0A\r\n" gives one buffer of two bytes; the line end adds no bytes.
            Assert.Equal(new byte[] { 0x3F, 0x0A }, Assert.Single(lines));
            var words = new List<ushort[]> { Enumerable.Repeat((ushort)1, 1024).ToArray(), new ushort[] { 1, 2, 3, 4 } };
            // The checksum is fixed for one full block of 1024 ones followed by a short block of
            // four words.
            Assert.Equal("00001634", data.CalculateChecksum(ref words, false));
        }
    }
}
