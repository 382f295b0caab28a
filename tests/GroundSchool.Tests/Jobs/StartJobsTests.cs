/*
 * Drives the running app end to end. It waits for the main menu and message views, turns on
 * auto-sync with credentials, and uploads a newer stack record to the sync server as if from
 * another device. It then logs out and waits for that record to reach the local store, and grades
 * a quiz and opens its results while telemetry records are pending. A second run on the same data
 * folder expects the resume-quiz prompt and waits for the telemetry records to clear.
 */
using System;
using System.Net;
using System.Threading;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels.UserDatabase;
using TinyIoC;
using Xunit;

namespace GroundSchool.Tests.Jobs
{
    public class StartJobsTests
    {
        [Fact]
        public void StartAndMainMenu()
        {
            // Carries the first run's data folder out of its using block so the second run starts
            // from the same saved state.
            string data;
            using (var program = new RunningProgram())
            {
                var menu = program.WaitFor("^MenuView <- menuView_Initialize");
                Assert.Contains("\"Action\":0", menu);
                Assert.Contains("TICKER_TEXT=Ground School: Private Pilot", menu);
                Assert.Contains("family=FAA", menu);
                program.WaitFor(@"^\[open\] DemoView 756x550");
                program.WaitFor("^MessageView <- messageView_Initialize.*#d0021b");

                program.Send("MenuView_ShowRaldaviaCloudView");
                program.Send("UserCredentialsView_AutoSyncChanged");
                program.Call("UserCredentialsView_Save a@b.cc secret", @"^\[close\] UserCredentialsView");
                // Another device's newer stack record; the start-up sync is still due (auto-sync was off at the start).
                new WebClient().UploadString(Environment.GetEnvironmentVariable("GROUNDSCHOOL_SERVER") + "cloud/sync",
                    "{email:'a@b.cc',password:'secret',group:'PVT',records:[{key:'stack:101',value:'4',modified:'2100-01-01T00:00:00Z'}]}");
                program.Call("MenuView_LogOut", "menuView_Initialize");
                // Stack number 4 is the value in the uploaded record, so reaching it shows the
                // sync pulled the newer record into the local store.
                Until(() => Stack.ForQuestionId(101).StackNumber == 4);

                program.ToTestOptions();
                program.Call("StudyMode.Go", "quizView_RenderQuiz");
                program.Call("QuizView_QuestionAnswered 0", "quizView_UpdateQuizList");
                program.Call("QuizView_Grade", @"^\[dialog\]");
                program.Call("answer 0", "quizView_GradeSession");
                program.Call("QuizView_ShowResultView", "resultView_Initialize");
                Assert.True(Telemetry.HasRecords);
                data = program.DataFolder;
            }
            using (var program = new RunningProgram(dataFolder: data))
            {
                // The first run was disposed with a quiz still open, which leads to this prompt;
                // answering 0 picks Yes and reopens the quiz fullscreen.
                program.WaitFor(@"^\[dialog\] Ground School: Ground School was closed during a quiz. Continue where you left off\? \[0\] Yes \[1\] No");
                Until(() => !Telemetry.HasRecords);
                program.Call("answer 0", @"^\[open\] QuizView fullscreen");
            }
        }

        static ITelemetryService Telemetry => TinyIoCContainer.Current.Resolve<ITelemetryService>();

        /// <summary>
        /// Checks the condition every 100 ms and fails the test once 100 checks have failed, about
        /// ten seconds.
        /// </summary>
        static void Until(Func<bool> condition)
        {
            for (var i = 0; !condition(); i++)
            {
                Assert.True(i < 100);
                Thread.Sleep(100);
            }
        }
    }
}
