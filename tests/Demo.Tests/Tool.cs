/*
 * Drives one of two builds of a WinForms program from tests: each Tool shows a Form1 taken from
 * the assembly aliased v001 or v002. It can start a Python device script on COM7 first. A static
 * constructor makes a per-process temp folder the working directory and starts one background STA
 * thread running a message loop. Every form lives on that thread, and its hidden control marshals
 * UI work there. Tests read private members by reflection, click buttons, inject reply frames and
 * window messages, and poll for text, message boxes and file dialogs. Dispose closes boxes, port
 * and form, waits for the log queue to drain, and stops the device.
 */
extern alias v001;
extern alias v002;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Demo.Tests
{
    /// <summary>
    /// One of the two programs, started as Program starts it: its Form1 shown on the tests' UI
    /// thread, in the tests' working folder, with the device stand-in on COM7 when asked for.
    /// </summary>
    public sealed class Tool : IDisposable
    {
        /// <summary>
        /// Public is included, so a field is found whatever its visibility, but only on the
        /// instance.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// Hidden control created on the UI thread; Invoke and BeginInvoke on it run delegates on
        /// the thread that owns every form made here.
        /// </summary>
        private static readonly Control ui;
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "demo-tests-" + Process.GetCurrentProcess().Id);

        /// <summary>
        /// Relative, so it resolves against the working folder when it is used; the date is fixed
        /// once, when the type is initialized.
        /// </summary>
        private static readonly string LogPath = "log/com" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
        /// <summary>
        /// Instance field initializers run before the constructor body, so this offset is taken
        /// before the device or form can write anything.
        /// </summary>
        private readonly long logStart = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;
        private Process device;

        public Form Form { get; private set; }
        public string Program { get; }

        /// <summary>Where each program shows its connection, firmware, progress and file size.</summary>
        public string Status => Program == "001" ? "toolStripStatusLabel4" : "label_connected";
        public string Firmware => Program == "001" ? "toolStripStatusLabel6" : "label_FW_ver";
        public string Progress => Program == "001" ? "toolStripStatusLabel2" : "label1_process_persent";
        public string FileSize => Program == "001" ? "toolStripStatusLabel5" : "label_file_persent";

        /// <summary>
        /// Runs once for all tools, so every test shares the folder and the UI thread.
        /// </summary>
        static Tool()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            // Mono's file dialog opens in the folder it used last, and stops on one that is gone.
            typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig")
                .GetMethod("SetValue", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)
                .Invoke(null, new object[] { "FileDialog", "LastFolder", Folder });
            // The handle must exist before ui is published; otherwise Invoke on it would fail.
            var ready = new ManualResetEvent(false);
            Control host = null;
            var thread = new Thread(() =>
            {
                host = new Control();
                host.CreateControl();
                ready.Set();
                // Runs with no main form, so the loop lasts until the process ends; being a
                // background thread, it does not keep the process alive.
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            ui = host;
        }

        public Tool(string program, string device = null)
        {
            Program = program;
            if (device != null)
                StartDevice(device);
            Start();
        }

        private void Start()
        {
            Type type = Program == "001" ? typeof(v001::Demo.Form1) : typeof(v002::Demo.Form1);
            bool shown = false;
            // BeginInvoke plus polling, rather than Invoke, turns a form that never finishes
            // opening into a TimeoutException after 10 s.
            ui.BeginInvoke(new Action(() =>
            {
                Form = (Form)Activator.CreateInstance(type);
                Form.Show();
                shown = true;
            }));
            WaitFor(() => shown, "the window to open");
        }

        /// <summary>Starts the device stand-in on COM7 with the program's PID and the given options.</summary>
        public void StartDevice(string options = "")
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "governor.py");
            // Each program gets its own PID argument.
            string pid = Program == "001" ? "0x5740" : "0x5750";
            device = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" COM7 {pid} {options}")
            {
                UseShellExecute = false,
                WorkingDirectory = Folder
            });
            // Ready once the script lists COM7 in ports.txt and a file named COM7 exists; a read
            // that hits an IOException counts as not yet.
            WaitFor(() => File.Exists("ports.txt") && File.ReadAllText("ports.txt").Contains("COM7") && File.Exists("COM7"), "the device stand-in");
        }

        /// <summary>Stops or resumes the device stand-in, so that it leaves requests unanswered.</summary>
        public void PauseDevice(bool pause) => Process.Start("kill", (pause ? "-STOP " : "-CONT ") + device.Id).WaitForExit();

        public void StopDevice()
        {
            if (device == null)
                return;
            // A stopped process acts on TERM only after it is continued.
            PauseDevice(false);
            Process.Start("kill", "-TERM " + device.Id).WaitForExit();
            // Waits at most 5 s; nothing further is done if it is still running.
            device.WaitForExit(5000);
            device = null;
        }

        public static void Do(Action action) => ui.Invoke(action);

        public static T Do<T>(Func<T> func) => (T)ui.Invoke(func);

        /// <summary>
        /// Reads on the calling thread. A misspelled name makes GetField return null, so GetValue
        /// throws a NullReferenceException.
        /// </summary>
        public T Get<T>(string field) => (T)Form.GetType().GetField(field, Private).GetValue(Form);

        public string Text(string field)
        {
            // Works for any member with a Text property, such as a ToolStripStatusLabel as well as
            // a Label; only the property read is marshalled.
            object item = Get<object>(field);
            return Do(() => (string)item.GetType().GetProperty("Text").GetValue(item));
        }

        /// <summary>Clicks a button as a user would, without waiting for what the click does.</summary>
        public void Click(string button)
        {
            var target = Get<Button>(button);
            // Queued, so a modal box or dialog the click opens does not block the test.
            ui.BeginInvoke(new Action(target.PerformClick));
        }

        public bool PortOpen => Get<KoboldCom.Communicator>("communicator").Com.IsOpen;

        /// <summary>Hands the form's frame analyzer a reply, as the port hands it what it receives.</summary>
        public void Receive(byte command, params byte[] payload)
        {
            // Frame: 0xAA, command, 0, payload length as one byte, payload, check byte. Payload
            // {1,2} with command 5 gives AA 05 00 02 01 02 and then the check.
            var frame = new List<byte> { 0xAA, command, 0, (byte)payload.Length };
            frame.AddRange(payload);
            // For either program the check comes from v002's XorCheck, and it is computed before
            // it is appended.
            frame.Add(v002::Demo.Form1.XorCheck(frame.ToArray(), 1, frame.Count - 1));
            // The analyzer is fed on the test thread, not the UI thread.
            object protocols = Get<KoboldCom.Communicator>("communicator").Analyzers;
            ((KoboldCom.IAnalyzer)protocols.GetType().GetProperty("ProtocolBinary").GetValue(protocols)).Append(frame.ToArray());
        }

        /// <summary>Hands the form a message as Windows would.</summary>
        public void Send(int msg, int wParam)
        {
            Do(() =>
            {
                var m = System.Windows.Forms.Message.Create(Form.Handle, msg, (IntPtr)wParam, IntPtr.Zero);
                // Calls WndProc directly, bypassing the message queue, so handling has finished
                // when Send returns.
                Form.GetType().GetMethod("WndProc", Private).Invoke(Form, new object[] { m });
            });
        }

        /// <summary>What the log got since this tool was made.</summary>
        public string Log()
        {
            // Shares read and write access so the program can keep logging; a missing log is
            // created empty.
            using (var stream = new FileStream(LogPath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                // If the file is now shorter than at start, reading begins at its end and returns
                // nothing.
                stream.Position = Math.Min(logStart, stream.Length);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// Polls every 50 ms; a timeout is thrown only after an attempt has failed.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!Try(condition))
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    throw new TimeoutException("waited in vain for " + what);
                Thread.Sleep(50);
            }
        }

        public void WaitForText(string field, string part, int milliseconds = 10000)
        {
            // The description is built once, before waiting, so it quotes the text shown when the
            // wait began, not at the timeout.
            WaitFor(() => Text(field).Contains(part), $"{field} to show \"{part}\" (it shows \"{Text(field)}\")", milliseconds);
        }

        /// <summary>
        /// Only IOException counts as false; any other exception ends the wait.
        /// </summary>
        private static bool Try(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static List<Form> MessageBoxes()
        {
            while (true)
            {
                try
                {
                    // OpenForms is read from the test thread while the UI thread may change it,
                    // hence the retry.
                    return Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList();
                }
                catch (InvalidOperationException)
                {
                    // the list changed while it was read
                }
            }
        }

        /// <summary>Waits for a message box, closes it and returns its text.</summary>
        public static string Message(int milliseconds = 10000)
        {
            Form box = null;
            WaitFor(() => (box = MessageBoxes().FirstOrDefault()) != null, "a message box", milliseconds);
            // The text comes from the box's private msgbox_text field.
            string text = (string)box.GetType().GetField("msgbox_text", Private).GetValue(box);
            box.BeginInvoke(new Action(box.Close));
            WaitFor(() => !MessageBoxes().Contains(box), "the message box to close");
            return text;
        }

        /// <summary>Waits for the file dialog that a click opened, picks the file and presses Open.</summary>
        public static void PickFile(string path)
        {
            Form dialog = null;
            WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible)) != null, "the file dialog");
            // owner is the FileDialog behind the form; its private combo box and button are
            // reached through it.
            object owner = dialog.GetType().GetField("owner", Private).GetValue(dialog);
            dialog.Invoke(new Action(() =>
            {
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(owner)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", Private).GetValue(owner)).PerformClick();
            }));
        }

        public void Dispose()
        {
            // These closes are queued on the UI thread ahead of the form's close.
            foreach (Form box in MessageBoxes())
                box.BeginInvoke(new Action(box.Close));
            if (Form != null)
            {
                // The port is closed before the form.
                Get<KoboldCom.Communicator>("communicator").Com.Close();
                Do(() => Form.Close());
                // Draining the queue lets the next tool's log offset start after this test's
                // entries.
                WaitFor(() => Get<ConcurrentQueue<string>>("logMessageQueue").IsEmpty, "the log to be written");
            }
            // Last, so the form never sees the device vanish while it is still open.
            StopDevice();
        }
    }
}
