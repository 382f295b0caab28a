using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Group = GroundSchool.Core.DataModels.Group;
using System.Threading;
using CommonLibrary.Logger;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Helpers;
using GroundSchool.Tests.Core;

namespace GroundSchool.Tests.Jobs
{
    /// <summary>
    /// The program started as Program.Main joins it, on its own UI thread, with the server replacement on a free loopback
    /// port and its data in a new temporary folder; commands go in as a page would send them, the log comes back.
    /// </summary>
    public sealed class RunningProgram : IDisposable
    {
        private readonly List<string> lines = new List<string>();
        private readonly IDisposable server;
        private readonly Thread thread;
        private int mark;

        /// <param name="dataFolder">the data folder of an earlier run, to start again on its data</param>
        public RunningProgram(bool install = true, string dataFolder = null)
        {
            // The server address and data folder go into the environment before StartUp and
            // Program.Main run, so the program reads them at start. The server is kept so Dispose
            // can stop it.
            Environment.SetEnvironmentVariable("GROUNDSCHOOL_SERVER", TestData.StartServer(out server));
            DataFolder = dataFolder ?? TestData.NewFolder();
            Environment.SetEnvironmentVariable("GROUNDSCHOOL_DATA", DataFolder);

            // What a new process starts with.
            UserSetting.IsStartup = true;
            UserSetting.SyncOnStartup = true;
            ApplicationHelper.StartUp();
            GroupHelper.ChangeGroup(Group.GetById(1));
            // Content is installed only into a new folder; an earlier run's folder already holds
            // what that run left.
            if (install && dataFolder == null)
            {
                foreach (var group in Group.GetList())
                {
                    // Each task is started and not waited for here; its log lines may come after
                    // the menu has appeared.
                    GroupHelper.GetUpdateTaskAndInstallUserDb(group, null, false).Start();
                }
            }

            // The handler is attached before the thread starts, so no start-up line is lost; the
            // WaitFor below needs the menu's line.
            DSLog.LineWritten += Add;
            thread = new Thread(Program.Main);
            // The UI thread has to be a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            WaitFor("menuView_Initialize");
        }

        public string DataFolder { get; }

        /// <summary>
        /// Each read blocks for up to ten seconds, and is true only if the thread has finished by
        /// then.
        /// </summary>
        public bool HasEnded => thread.Join(TimeSpan.FromSeconds(10));

        /// <summary>Sends a command; the next WaitFor looks only at what is logged after it.</summary>
        public void Send(string command)
        {
            lock (lines)
            {
                // The mark is set before the command runs, so every line the command logs lands at
                // or after it.
                mark = lines.Count;
            }
            GSWindow.Instance.Execute(command);
        }

        /// <summary>The first line since the last command that matches the pattern (a regular expression).</summary>
        public string WaitFor(string pattern, int seconds = 20)
        {
            var regex = new Regex(pattern);
            var until = DateTime.UtcNow.AddSeconds(seconds);
            lock (lines)
            {
                while (true)
                {
                    // Lines before the last command never match. Until the first Send the mark is
                    // 0, so the constructor's wait sees every line.
                    var line = lines.Skip(mark).FirstOrDefault(regex.IsMatch);
                    if (line != null)
                    {
                        return line;
                    }
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException($"No line matches {pattern}; since the command:\n" + string.Join("\n", lines.Skip(mark)));
                    }
                    // Wait releases the lock so Add can append, and wakes on its pulse or at the
                    // deadline; the loop then checks again.
                    Monitor.Wait(lines, left);
                }
            }
        }

        /// <summary>From the main menu to the question selection of the first test (every chapter).</summary>
        public void ToQuestionSelection()
        {
            Call("MenuView_PrepareForTest", "testSelectionView_Initialize");
            Call("Main.Next", "questionSelectionView_Initialize");
        }

        /// <summary>From the main menu on to the test options.</summary>
        public void ToTestOptions()
        {
            ToQuestionSelection();
            Call("QuestionSelectionView_Next", "testOptionsView_Initialize");
        }

        /// <summary>Sends a command and waits for a line that matches the pattern.</summary>
        public string Call(string command, string pattern, int seconds = 20)
        {
            Send(command);
            return WaitFor(pattern, seconds);
        }

        public void Dispose()
        {
            // The program may already have ended, for example after a command that closes it.
            if (thread.IsAlive)
            {
                GSWindow.Instance.TerminateApplication();
            }
            thread.Join(TimeSpan.FromSeconds(10));
            // The program's work still under way (server replies, sounds) ends before the next test points the data folder
            // elsewhere: wait until nothing but a quiz's timer has been logged for half a second (at most ten seconds).
            lock (lines)
            {
                var until = DateTime.UtcNow.AddSeconds(10);
                var quiet = DateTime.UtcNow.AddMilliseconds(500);
                // A line other than the timer's pushes the end of the quiet window out by 500 ms.
                // For example, a line at 300 ms moves it to 800 ms. The ten-second limit ends the
                // wait in any case.
                for (var seen = lines.Count; DateTime.UtcNow < quiet && DateTime.UtcNow < until; seen = lines.Count)
                {
                    Monitor.Wait(lines, 100);
                    if (lines.Skip(seen).Any(l => !l.Contains("quizView_UpdateTimeLabel")))
                    {
                        quiet = DateTime.UtcNow.AddMilliseconds(500);
                    }
                }
            }
            // The handler is detached only now, because the quiet wait above depends on Add still
            // filling the list.
            DSLog.LineWritten -= Add;
            server.Dispose();
        }

        private void Add(string line)
        {
            lock (lines)
            {
                lines.Add(line);
                // PulseAll wakes both WaitFor and the quiet wait in Dispose.
                Monitor.PulseAll(lines);
            }
        }
    }
}
