/*
 * Runs the built console program as a separate process in a fresh temporary folder, with a
 * Checksum.txt that lists file names, and then checks the files and the console output. Each test
 * writes its input files, runs the program with standard input already closed, requires exit code
 * 0, and then checks that each listed file now holds a four-byte CRC at offset 392.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ConsoleChecksum.Tests
{
    public class ProgramTests
    {
        // Expected CRCs worked out beforehand with zlib's crc32.
        static readonly byte[] Rising = Enumerable.Range(0, 400).Select(i => (byte)(i % 256)).ToArray();
        static readonly byte[] RisingCrc = { 0xc2, 0x9c, 0xba, 0x22 };
        static readonly byte[] Falling = Enumerable.Range(0, 1000).Select(i => (byte)(255 - i % 256)).ToArray();
        static readonly byte[] FallingCrc = { 0x1a, 0x50, 0x26, 0x56 };

        // Runs the built program in a new folder holding the given files, with empty standard input.
        static string Run(string dir, params (string Name, byte[] Data)[] files)
        {
            foreach (var f in files) File.WriteAllBytes(Path.Combine(dir, f.Name), f.Data);
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Multi_checksum.dll"))
            {
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var p = Process.Start(start))
            {
                // Closing input at once means any read the program makes gets end of stream
                // instead of blocking.
                p.StandardInput.Close();
                // Output is read in full before WaitForExit, so a full output pipe cannot stall
                // both processes.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }

        static string NewDir() => Directory.CreateTempSubdirectory("multi_checksum").FullName;

        static void AssertMended(string file, byte[] original, byte[] crc)
        {
            byte[] expected = (byte[])original.Clone();
            // Bytes 392 to 395 become the CRC, and the rest stays as it was. For example, the
            // 400-byte Rising keeps bytes 396 to 399.
            crc.CopyTo(expected, 392);
            Assert.Equal(expected, File.ReadAllBytes(file));
        }

        [Fact]
        public void MendsEveryListedFile()
        {
            string dir = NewDir();
            Run(dir, ("Checksum.txt", "a.bin\nb.bin\n"u8.ToArray()), ("a.bin", Rising), ("b.bin", Falling));
            AssertMended(Path.Combine(dir, "a.bin"), Rising, RisingCrc);
            AssertMended(Path.Combine(dir, "b.bin"), Falling, FallingCrc);
            // The program must not leave this scratch file behind.
            Assert.False(File.Exists(Path.Combine(dir, "CheckTemp.bin")));
        }

        [Fact]
        public void ReportsMissingPathAndGoesOn()
        {
            string dir = NewDir();
            // The missing name sits between two real files, so a mended b.bin shows that the run
            // carried on after the error.
            string output = Run(dir, ("Checksum.txt", "a.bin\nmissing.bin\nb.bin\n"u8.ToArray()), ("a.bin", Rising), ("b.bin", Falling));
            Assert.Contains("missing.bin not found!", output);
            AssertMended(Path.Combine(dir, "b.bin"), Falling, FallingCrc);
        }

        [Fact]
        public void ReportsMissingChecksumTxt()
        {
            Assert.Contains("Checksum.txt not found!", Run(NewDir()));
        }
    }
}
