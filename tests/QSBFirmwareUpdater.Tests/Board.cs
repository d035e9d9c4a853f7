using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace QSBFirmwareUpdater.Tests
{
    /// <summary>
    /// Starts the board stand-in (QSBDevice) on a link of its own, ends it with SIGINT on Dispose.
    /// </summary>
    internal sealed class Board : IDisposable
    {
        private readonly Process mProcess;
        private readonly string mDumpFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");

        public string Port { get; private set; }

        public Board(string port, string model, string serialProductVersion)
        {
            Port = port;
            string device = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QSBDevice.exe");
            mProcess = Process.Start(new ProcessStartInfo("mono", string.Join(" ", device, port, model, serialProductVersion, mDumpFile))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The device prints its first line once the link is made.
            Assert.StartsWith("QSBDevice:", mProcess.StandardOutput.ReadLine());
        }

        /// <summary>
        /// The flash as the device wrote it when the port was last closed.
        /// </summary>
        public byte[] Flash()
        {
            DateTime timeout = DateTime.Now.AddSeconds(10);
            while (!File.Exists(mDumpFile) && DateTime.Now < timeout)
            {
                Thread.Sleep(20);
            }
            byte[] flash = File.ReadAllBytes(mDumpFile);
            File.Delete(mDumpFile);
            return flash;
        }

        public void Dispose()
        {
            kill(mProcess.Id, 2);
            Assert.True(mProcess.WaitForExit(10000));
            File.Delete(mDumpFile);
        }

        [DllImport("libc")]
        private static extern int kill(int pid, int signal);
    }
}
