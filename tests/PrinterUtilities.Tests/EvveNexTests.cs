using System.IO;
using System.Text;
using EvveNex;
using Xunit;

namespace PrinterUtilities.Tests
{
    public class EvveNexTests
    {
        private static string NewFolder()
        {
            // The trailing separator is needed because the log and file helpers append file names
            // straight onto the folder.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void LogWritesOnlyEnabledLevels()
        {
            string folder = NewFolder();
            // Only the GenError and Info flags are set, so the Debug and CrtErr calls below write
            // nothing.
            var log = new ZALDEFENLog("app", folder, 3, Level.GenError | Level.Info);

            log.GenErr(7, Sign.SignGenError, "written error");
            log.Info(8, Sign.Other, "written info");
            log.Debug(9, Sign.Other, "dropped debug");
            log.CrtErr(10, Sign.SignCrtError, "dropped critical");

            string[] lines = File.ReadAllLines(folder + "app.log");
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("[G_E007xx] written error", lines[0]);
            Assert.EndsWith("[INF008  ] written info", lines[1]);
        }

        [Fact]
        public void LogStartsNewFilePastItsSize()
        {
            string folder = NewFolder();
            var log = new ZALDEFENLog("app", folder, 3, Level.AllEnable);
            string message = new string('x', 300000);

            // Four lines of 300000 characters go past the file size. The full file rolls over to
            // app_01.log, and app.log starts again holding only the last line.
            for (int i = 0; i < 4; i++)
            {
                log.Trace(1, Sign.ExtFuncStart, message);
            }
            log.Trace(1, Sign.ExtFuncEnd, "last");

            Assert.True(File.Exists(folder + "app_01.log"));
            Assert.Single(File.ReadAllLines(folder + "app.log"));
        }

        [Fact]
        public void FileWritesAndReadsBack()
        {
            string folder = NewFolder();

            // WriteBinary returns the file length after the write: 3, then 4 once one byte is
            // appended.
            Assert.Equal(3, ZALDEFENFile.WriteBinary(folder + "data.bin", new byte[] { 1, 2, 3 }, false));
            Assert.Equal(4, ZALDEFENFile.WriteBinary(folder + "data.bin", new byte[] { 4 }, true));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, ZALDEFENFile.ReadBinary(folder + "data.bin"));
            // Reads 2 bytes starting at offset 1.
            Assert.Equal(new byte[] { 2, 3 }, ZALDEFENFile.ReadBinary(folder + "data.bin", 1, 2));

            ZALDEFENFile.WriteString(folder + "text.txt", "ab", false);
            ZALDEFENFile.WriteString(folder + "text.txt", "cd", true);
            Assert.Equal("abcd", ZALDEFENFile.ReadString(folder + "text.txt", Encoding.UTF8));
        }
    }
}
