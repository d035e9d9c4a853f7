/*
 * Checks Loader.Download against a Board opened on a fixed port path. Each test builds a TI-Text
 * image (lines starting with @ give an address, the other lines hold hex bytes, and q ends the
 * file) and writes it to a temporary file. The test then downloads it, and asserts on either the
 * board's flash or the messages Loader logged. The failure cases cover a port with nothing
 * answering, a malformed data line and a missing file. A failure must show both as a non-zero
 * return and as a specific log message.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TALNOVIO;
using Xunit;

namespace QSBFirmwareUpdater.Tests
{
    public class LoaderTests
    {
        private const string Port = "/dev/ttyUSB93";

        /// <summary>
        /// xUnit creates a new instance for each test, so the list only holds messages from the
        /// current test.
        /// </summary>
        private readonly List<string> mLog = new List<string>();

        private int Download(string fileName)
        {
            Loader loader = new Loader();
            loader.OnLogEvent += e => mLog.Add(e.Message);
            // The tests treat 0 as success and any other value as failure.
            return loader.Download(Port, fileName);
        }

        private static string Image(string text)
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, text);
            return fileName;
        }

        [Fact]
        public void DownloadWritesEverySectionInBlocks()
        {
            // 300 bytes, each value*7 truncated to a byte, so neighbouring bytes differ and any
            // misplaced block shows up.
            byte[] large = Enumerable.Range(0, 300).Select(value => (byte)(value * 7)).ToArray();
            StringBuilder text = new StringBuilder("@1000\n01 02 03 04\n@F000\n");
            // The image lists 16 bytes per line, so 300 bytes take 19 lines, the last holding 12.
            for (int line = 0; line < large.Length; line += 16)
            {
                text.AppendLine(string.Join(" ", large.Skip(line).Take(16).Select(value => value.ToString("X2"))));
            }
            text.Append("q\n");

            using (Board board = new Board(Port, "QSB-M", "0007B40B"))
            {
                Assert.Equal(0, Download(Image(text.ToString())));
                byte[] flash = board.Flash();
                // Bytes past the 4 written at 0x1000 must still read 0xFF, the erased state.
                Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF }, flash.Skip(0x1000).Take(5));
                Assert.Equal(large, flash.Skip(0xF000).Take(large.Length));
                // The byte right after the 300-byte section must still be erased.
                Assert.Equal(0xFF, flash[0xF000 + large.Length]);
            }
            Assert.Contains("Mass Erase...", mLog);
            // The 300 bytes go out as one 240-byte block at F000 and then a 60-byte block at F0F0
            // (F000 + 0xF0).
            Assert.Contains("Program starting at F000, 240 bytes... Error: 0", mLog);
            Assert.Contains("Program starting at F0F0, 60 bytes... Error: 0", mLog);
        }

        [Fact]
        public void DownloadToAnOddAddressPadsTheWordBefore()
        {
            using (Board board = new Board(Port, "QSB-M", "0007B40B"))
            {
                // Data at 0x1001 starts mid-word, so 0x1000 is written as 0xFF, and the three
                // bytes follow at 0x1001 to 0x1003.
                Assert.Equal(0, Download(Image("@1001\n11 22 33\nq\n")));
                Assert.Equal(new byte[] { 0xFF, 0x11, 0x22, 0x33, 0xFF }, board.Flash().Skip(0x1000).Take(5));
            }
        }

        [Fact]
        public void DownloadWithNothingAnsweringFails()
        {
            // A pseudo-terminal master opens as a port, and nothing is on its other side.
            FormRunner.MakeLink(Port, "/dev/ptmx");
            // The finally block removes the link even when the assertion throws, so later tests
            // can use the path.
            try
            {
                Assert.NotEqual(0, Download(Image("@F000\n0E\nq\n")));
            }
            finally
            {
                File.Delete(Port);
            }
            Assert.Contains("ERROR: Synchronization failed!", mLog);
        }

        [Fact]
        public void DownloadOfAMalformedLineFails()
        {
            using (new Board(Port, "QSB-M", "0007B40B"))
            {
                // ZZ is not hex, so parsing of the second line fails.
                Assert.NotEqual(0, Download(Image("@F000\n0E ZZ\nq\n")));
            }
            Assert.Contains(mLog, message => message.StartsWith("Error in programTIText(): "));
        }

        [Fact]
        public void DownloadOfAMissingFileFails()
        {
            // Nothing creates this file, so opening it fails before the port is used.
            string fileName = Path.Combine(Path.GetTempPath(), "missing-firmware.txt");
            using (new Board(Port, "QSB-M", "0007B40B"))
            {
                Assert.NotEqual(0, Download(fileName));
            }
            Assert.Contains("ERROR: Unable to open input file " + fileName + "!", mLog);
        }
    }
}
