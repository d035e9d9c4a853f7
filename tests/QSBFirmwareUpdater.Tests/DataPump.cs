using System;
using System.Reflection;
using System.Threading;

namespace QSBFirmwareUpdater.Tests
{
    /// <summary>
    /// Mono never raises SerialPort.DataReceived. This hands the bytes that arrive on the current
    /// QSB's port to QSB's own OnDataReceived handler, from a thread of its own, as Windows does.
    /// </summary>
    internal sealed class DataPump : IDisposable
    {
        private static readonly MethodInfo OnDataReceived =
            typeof(QSB).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

        private readonly Func<QSB> mCurrent;
        private readonly Thread mThread;
        private volatile bool mStop;

        public DataPump(Func<QSB> current)
        {
            mCurrent = current;
            mThread = new Thread(Run) { IsBackground = true };
            mThread.Start();
        }

        private void Run()
        {
            while (!mStop)
            {
                try
                {
                    QSB qsb = mCurrent();
                    if (qsb != null && qsb.IsOpen && qsb.BytesToRead > 0)
                    {
                        OnDataReceived.Invoke(qsb, new object[] { qsb, null });
                    }
                }
                catch (Exception)
                {
                    // The port was closed under us; the next pass takes the current one.
                }
                Thread.Sleep(2);
            }
        }

        public void Dispose()
        {
            mStop = true;
            mThread.Join();
        }
    }
}
