// Stand-in for the maker's UI framework (DSWebAppFramework): the host window. Instead of a browser it shows the
// log of what the pages receive and takes the pages' calls as commands (typed, from standard input or Execute).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CommonLibrary.Logger;
using DSWebAppFramework.Common;
using DSWebAppFramework.Win.Controllers;

namespace DSWebAppFramework.DSWindow
{
    public class HostWindow : Form
    {
        private static readonly object sync = new object();
        private static HostWindow current;
        private static bool reading;
        private readonly TextBox log = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both };
        private readonly TextBox command = new TextBox { Dock = DockStyle.Bottom };
        // Mono's TextBox is very slow with long text: the box shows the last 100 lines cut at 200 characters
        // (standard output gets them whole).
        private readonly Queue<string> shown = new Queue<string>();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
        private readonly Context context;
        private bool changed;

        public HostWindow()
        {
            ClientSize = new Size(1024, 768);
            Controls.Add(log);
            Controls.Add(command);
            command.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.SuppressKeyPress = true;
                    Execute(command.Text);
                    command.Clear();
                }
            };
            CreateHandle();
            context = new Context(this);
            SynchronizationContext.SetSynchronizationContext(context);
            Controller = new WindowController(Post);
            DSLog.LineWritten += Append;
            timer.Tick += (s, e) => ShowLog();
            timer.Start();
            lock (sync)
            {
                current = this;
                if (!reading && Console.IsInputRedirected)
                {
                    reading = true;
                    new Thread(ReadInput) { IsBackground = true }.Start();
                }
            }
        }

        public WindowController Controller { get; }

        public string Title
        {
            set
            {
                WindowController.Log("[title] " + value);
                InvokeOnMainThread(() => Text = value);
            }
        }

        public void InvokeOnMainThread(Action action)
        {
            if (InvokeRequired)
            {
                Post(action);
            }
            else
            {
                action();
            }
        }

        public void OpenSystemFeature(SystemFeature feature, string argument = null, bool flag = false)
        {
            var what = $"{feature} {argument}".TrimEnd();
            WindowController.Log("[open] " + what);
            try
            {
                Process.Start(new ProcessStartInfo(feature == SystemFeature.Calculator ? "calc.exe" : argument) { UseShellExecute = true })?.Dispose();
            }
            catch (Exception e)
            {
                WindowController.Log($"[open failed] {what}: {e.Message}");
            }
        }

        public void TerminateApplication()
        {
            WindowController.Log("[exit]");
            Post(Close);
        }

        /// <summary>Runs a command on the window's thread; callable from any thread.</summary>
        public void Execute(string command) => Post(() => Controller.Execute(command));

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            DSLog.LineWritten -= Append;
            timer.Dispose();
            lock (sync)
            {
                if (current == this)
                {
                    current = null;
                }
            }
            base.OnFormClosed(e);
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                lock (sync)
                {
                    current?.Execute(line);
                }
            }
        }

        private void Post(Action action)
        {
            try
            {
                BeginInvoke((Action)(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        WindowController.Log("[error] " + e);
                    }
                }));
            }
            catch (InvalidOperationException)
            {
                // the window is closed: nothing runs on its thread any more
            }
        }

        private void Append(string line)
        {
            lock (shown)
            {
                shown.Enqueue(line.Length > 200 ? line.Substring(0, 200) + "..." : line);
                if (shown.Count > 100)
                {
                    shown.Dequeue();
                }
                changed = true;
            }
        }

        private void ShowLog()
        {
            string text;
            lock (shown)
            {
                if (!changed)
                {
                    return;
                }
                changed = false;
                text = string.Join(Environment.NewLine, shown);
            }
            log.Text = text;
            log.SelectionStart = text.Length;
            log.ScrollToCaret();
        }

        /// <summary>
        /// Resumes awaits on this window's thread. Mono's WindowsFormsSynchronizationContext posts to a control made on
        /// the first UI thread of the process, so it fails for windows run later on other threads.
        /// </summary>
        private class Context : SynchronizationContext
        {
            private readonly HostWindow window;

            public Context(HostWindow window)
            {
                this.window = window;
            }

            public override void Post(SendOrPostCallback d, object state) => window.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => window.Invoke(d, state);

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
