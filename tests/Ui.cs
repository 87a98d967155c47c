using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the base folder's files and one message loop per thread, so none run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyneVo.Tests
{
    /// <summary>
    /// Drives MainForm as a user does. Its controls and handlers are private, so they are reached
    /// by reflection here and nowhere else.
    /// </summary>
    static class Ui
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        // The form finds the miner, settings.ini and its own files in this folder.
        public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

        public static T Get<T>(MainForm f, string field)
        {
            return (T)typeof(MainForm).GetField(field, Private).GetValue(f);
        }

        public static void Call(MainForm f, string method, params object[] args)
        {
            typeof(MainForm).GetMethod(method, Private).Invoke(f, args);
        }

        public static string Log(MainForm f)
        {
            return Get<TextBox>(f, "txtLog").Text;
        }

        public static string Status(MainForm f)
        {
            return Get<Label>(f, "lblStatus").Text;
        }

        /// <summary>
        /// Deletes the base folder's files that a test relies on, so none is left from another test.
        /// </summary>
        public static void Clear(params string[] names)
        {
            foreach (string name in names) File.Delete(Path.Combine(BaseDir, name));
        }

        /// <summary>
        /// Runs the program in a headless mode and returns the file that the mode writes.
        /// </summary>
        public static string RunMode(string mode, string file)
        {
            Clear(file, "settings.ini");
            MainForm.Main(new string[] { mode });
            return File.ReadAllText(Path.Combine(BaseDir, file));
        }

        /// <summary>
        /// Shows a new form, as Application.Run does, so its handle exists and Click works.
        /// </summary>
        public static MainForm Open()
        {
            MainForm f = new MainForm();
            f.Show();
            Application.DoEvents();
            return f;
        }

        public static void Click(MainForm f, string button)
        {
            Get<Button>(f, button).PerformClick();
        }

        /// <summary>
        /// Clicks Start with this wallet, answering each message box, and returns their captions.
        /// </summary>
        public static List<string> StartWith(MainForm f, string wallet, DialogResult answer)
        {
            Get<TextBox>(f, "txtWallet").Text = wallet;
            return Answering(answer, delegate { Click(f, "btnStart"); });
        }

        /// <summary>
        /// Starts mining with a wallet that passes every check, and returns the miner's process.
        /// </summary>
        public static Process Start(MainForm f)
        {
            Get<TextBox>(f, "txtWallet").Text = "braverex1wallet";
            Click(f, "btnStart");
            return Process.GetProcessById(Get<Process>(f, "miner").Id);
        }

        /// <summary>
        /// Pumps this thread's queue until done is true or 20 seconds pass, and returns done.
        /// </summary>
        public static bool WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>
        /// Runs the action while the stand-in's device listing writes this many lines to stderr.
        /// The action runs on a thread of its own, so that a hang fails the test instead of
        /// stopping the run; the result is whether it ended within 20 seconds.
        /// </summary>
        public static bool EndsWithWarnings(int warnings, ThreadStart action)
        {
            Environment.SetEnvironmentVariable("MINER_STANDIN_WARNINGS", warnings.ToString());
            try
            {
                Thread thread = new Thread(action);
                thread.IsBackground = true;
                thread.Start();
                return thread.Join(20000);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MINER_STANDIN_WARNINGS", null);
            }
        }

        /// <summary>
        /// Runs the action and answers each message box that it shows, returning their captions.
        /// A box blocks this thread, so a timer on the same thread answers it from the box's loop.
        /// </summary>
        public static List<string> Answering(DialogResult answer, Action action)
        {
            List<string> captions = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                    {
                        Form box = Application.OpenForms[i];
                        if (box is MainForm || box.DialogResult != DialogResult.None) continue;
                        captions.Add(box.Text);
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                action();
            }
            return captions;
        }
    }
}
