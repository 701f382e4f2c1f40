using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MelriZa;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NommoV2ProCustomerFWUpdater.Tests
{
    /// <summary>
    /// Runs the program's own start (appContextDevice) on a UI thread of its own, with the stand-in
    /// devices of a device file, and lets a test press its buttons and answer its message boxes.
    /// </summary>
    internal sealed class Wizard : IDisposable
    {
        public const string Ota = "0000ff00-0000-1000-8000-00805f9b34fb 0000ff01-0000-1000-8000-00805f9b34fb";
        public const string Dfu = "0000fe59-0000-1000-8000-00805f9b34fb 8ec90001-f315-4f60-9fb8-838830daea50 8ec90002-f315-4f60-9fb8-838830daea50";

        // Windows Forms on Mono serves one UI thread in a process, so every run takes its turn on it.
        private static Thread uiThread;
        private static readonly BlockingCollection<Action> Runs = StartUiThread();
        private volatile bool ended;

        /// <summary>
        /// deviceLines: the device file less its output line, which points into Folder.
        /// </summary>
        public Wizard(string deviceLines)
        {
            Folder = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string file = Path.Combine(Folder, "devices.txt");
            if (deviceLines != null)
            {
                File.WriteAllText(file, deviceLines + "\noutput " + Folder + "\n");
            }
            Environment.SetEnvironmentVariable("STANDIN_DEVICE_FILE", file);
            // The last page of an earlier run leaves its scan handler on the shared manager.
            bleInterface.BleManager.Instance.StopScan();
            typeof(bleInterface.BleManager).GetField("FoundDevice", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bleInterface.BleManager.Instance, null);

            Runs.Add(() =>
            {
                Application.Run(new appContextDevice());
                ended = true;
            });
        }

        public string Folder { get; }

        private static BlockingCollection<Action> StartUiThread()
        {
            var runs = new BlockingCollection<Action>();
            var ui = new Thread(() =>
            {
                foreach (Action run in runs.GetConsumingEnumerable())
                {
                    run();
                }
            });
            uiThread = ui;
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            return runs;
        }

        public bool Ended => ended;

        /// <summary>
        /// Runs work on the UI thread, where every form of the process must live.
        /// </summary>
        public static void OnUiThread(Action work)
        {
            Exception failure = null;
            var done = new ManualResetEventSlim();
            Runs.Add(() =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                done.Set();
            });
            done.Wait();
            if (failure != null)
            {
                throw failure;
            }
        }

        public static string Versions(string speaker, string subwoofer, string pod)
        {
            return "usb 1A1A 055A\nspeaker " + speaker + "\nsubwoofer " + subwoofer + "\npod " + pod + "\n";
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The page of type T that is open now.
        /// </summary>
        public T Page<T>() where T : Form
        {
            T page = null;
            WaitUntil(() => (page = Open().OfType<T>().FirstOrDefault()) != null);
            return page;
        }

        public static TValue Field<TValue>(Form page, string name)
        {
            return (TValue)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
        }

        public static string Text(Form page, string control)
        {
            return (string)page.Invoke(new Func<string>(() => Field<Control>(page, control).Text));
        }

        public static bool Shows(Form page, string control)
        {
            return (bool)page.Invoke(new Func<bool>(() => Field<Control>(page, control).Visible));
        }

        /// <summary>
        /// Presses a button once it is enabled and reads text, as a user does.
        /// </summary>
        public static void Click(Form page, string button, string text)
        {
            WaitUntil(() => (bool)page.Invoke(new Func<bool>(() => Field<Button>(page, button).Visible && Field<Button>(page, button).Enabled && Field<Button>(page, button).Text == text)));
            IAsyncResult click = page.BeginInvoke(new Action(() => Field<Button>(page, button).PerformClick()));
            // Handled, or waiting on a message box it opened.
            WaitUntil(() => click.IsCompleted || Open().Any(IsMessageBox));
        }

        /// <summary>
        /// Waits for a message box, which must run on the UI thread, then answers it; returns its text.
        /// </summary>
        public string Answer(DialogResult answer)
        {
            Form box = null;
            WaitUntil(() => (box = Open().FirstOrDefault(IsMessageBox)) != null, 60);
            Assert.Same(uiThread, box.Invoke(new Func<Thread>(() => Thread.CurrentThread)));
            // The message is drawn by the box, not held by a control.
            string text = string.Join(" ", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
            box.BeginInvoke(new Action(() => box.DialogResult = answer));
            return text;
        }

        public void WaitEnd(int seconds = 30)
        {
            WaitUntil(() => ended, seconds);
        }

        public void Dispose()
        {
            if (!ended)
            {
                Common.NextPage = PageIndex.Close;
                foreach (Form page in Open())
                {
                    page.BeginInvoke(new Action(page.Close));
                }
            }
            // Without an assertion of its own, so that a test's failure is the one reported.
            SpinWait.SpinUntil(() => ended, 10000);
            Directory.Delete(Folder, true);
        }

        public static bool MessageBoxOpen => Open().Any(IsMessageBox);

        private static bool IsMessageBox(Form form) => form.GetType().Name == "MessageBoxForm";

        private static Form[] Open()
        {
            try
            {
                return Application.OpenForms.Cast<Form>().Where(f => !f.IsDisposed && f.Visible).ToArray();
            }
            catch (InvalidOperationException)
            {
                // The list changed while it was read; the caller asks again.
                return new Form[0];
            }
        }
    }
}
