/*
 * Runs the application's main window on its own STA thread with a message loop, and lets tests
 * drive it from the test thread. The constructor creates a symlink for a second port, starts that
 * thread and blocks until the form's Shown event fires. After that, every read or write of a
 * control goes through OnUi, which marshals the call onto the form's thread. Dispose closes the
 * form, joins the thread and removes the link. The assembly attribute runs tests one at a time,
 * because they share fixed port paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using QSBFirmwareUpdater;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QSBFirmwareUpdater.Tests
{
    /// <summary>
    /// Shows Form1 on a thread of its own with a message loop, as Program.Main does, and closes
    /// it on Dispose. A link to /dev/null stands as a second port beside any /dev/ttyS0, so that
    /// no single port is opened at start.
    /// </summary>
    internal sealed class FormRunner : IDisposable
    {
        public const string OtherPort = "/dev/ttyUSB90";

        private readonly Thread mThread;

        public Form1 Form { get; private set; }

        public FormRunner()
        {
            // The link is made before Form1 is built, so the port list the form sees at start
            // already holds it.
            MakeLink(OtherPort, "/dev/null");
            ManualResetEvent shown = new ManualResetEvent(false);
            mThread = new Thread(() =>
            {
                Form = new Form1();
                Form.Shown += (sender, e) => shown.Set();
                Application.Run(Form);
            });
            // Windows Forms needs a single-threaded apartment for its message loop.
            mThread.SetApartmentState(ApartmentState.STA);
            mThread.Start();
            Assert.True(shown.WaitOne(30000), "Form1 was not shown.");
        }

        public static void MakeLink(string link, string target)
        {
            // File.Delete does not throw when the path is missing. Removing a stale link first
            // keeps symlink from failing because the path already exists.
            File.Delete(link);
            // libc symlink returns 0 on success and -1 on failure.
            Assert.Equal(0, symlink(target, link));
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string link);

        public T OnUi<T>(Func<T> function)
        {
            // Invoke blocks until the function has run on the form's thread and hands back its
            // result boxed as object.
            return (T)Form.Invoke(function);
        }

        /// <summary>
        /// Answers the dialog titled caption once it shows, after fill has filled it in.
        /// </summary>
        public void Answer(string caption, DialogResult answer, Action<Form> fill = null)
        {
            DateTime timeout = DateTime.Now.AddSeconds(30);
            Form box = null;
            // Polls every 50 ms for up to 30 seconds, since the dialog opens asynchronously on the
            // form's thread.
            while (box == null && DateTime.Now < timeout)
            {
                Thread.Sleep(50);
                box = OnUi(() => Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == caption));
            }
            Assert.NotNull(box);
            if (fill != null)
            {
                // The lambda returns box only so that it fits OnUi's Func<T> signature.
                OnUi(() => { fill(box); return box; });
            }
            // Setting DialogResult on a modal dialog closes it with that result.
            OnUi(() => box.DialogResult = answer);
        }

        public T Find<T>(string name) where T : Control
        {
            // Single throws when no control, or more than one control, has the name.
            return OnUi(() => (T)Form.Controls.Find(name, true).Single());
        }

        public string[] Log()
        {
            ListBox log = Find<ListBox>("EventLogList");
            return OnUi(() => log.Items.Cast<object>().Select(item => item.ToString()).ToArray());
        }

        public bool WaitForLog(string message, int milliseconds = 10000)
        {
            DateTime timeout = DateTime.Now.AddMilliseconds(milliseconds);
            // The loop may end by timeout, so the final check decides the result.
            while (!Log().Contains(message) && DateTime.Now < timeout)
            {
                Thread.Sleep(50);
            }
            return Log().Contains(message);
        }

        public void Dispose()
        {
            // Skipped when the thread has already ended, because Invoke on a closed form would
            // fail.
            if (mThread.IsAlive)
            {
                Form.Invoke(new MethodInvoker(Form.Close));
                mThread.Join(30000);
            }
            File.Delete(OtherPort);
        }
    }
}
