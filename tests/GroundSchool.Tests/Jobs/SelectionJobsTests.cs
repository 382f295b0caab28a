/*
 * Tests of choosing a test and group, installing content, selecting questions, moving them between
 * stacks, setting study options and prompting for a program update. Each test runs on its own
 * RunningProgram, and AtQuestionSelection brings one to the first test's question selection.
 * Patterns that begin with ^ must match a logged line from its first character, such as a dialog's
 * line.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CommonLibrary.Logger;
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using Xunit;

namespace GroundSchool.Tests.Jobs
{
    public class SelectionJobsTests
    {
        static RunningProgram AtQuestionSelection()
        {
            var p = new RunningProgram();
            p.ToQuestionSelection();
            return p;
        }

        [Fact]
        public void ChooseATest()
        {
            using (var p = new RunningProgram())
            {
                // Deleting group 2's content database makes test selection list IFR as not
                // installed.
                File.Delete(Group.GetById(2).ContentDbName);
                Assert.Matches("tests=.*RPA.*groups=.*\"IFR\".*\"IsInstalled\":false", p.Call("MenuView_PrepareForTest", "testSelectionView_Initialize"));
                p.Call("Main.GroupChanged 2", "UpdateTestList.*IRH");
                // Going on with an uninstalled group asks to install it first. Option [0] is Yes,
                // so answer 1 turns the offer down.
                p.Call("Main.Next", @"^\[dialog\] Ground School: .*Instrument Rating is not installed. Install it now\? \[0\] Yes");
                p.Call("answer 1", "answer");
                p.Call("Main.GroupChanged 1", "UpdateTestList");
                // SelectTest 2 sets the session's TestId, which the assertion reads back.
                p.Call("Main.SelectTest 2", "questionSelectionView_Initialize.*\"TestId\":2");
                Assert.Equal(2, SessionManager.Current.TestId);
            }
        }

        [Fact]
        public void InstallOrUpdateContent()
        {
            // Passing false skips installing the groups, so group 1 starts out not installed.
            using (var p = new RunningProgram(false))
            {
                p.Call("MenuView_ShowUpdateView", "dialog");
                p.Call("answer 0", "answer");
                // Send does not wait. The three WaitFor calls that follow all search from its
                // mark: download progress, the group list marked installed and up to date, and the
                // closing dialog.
                p.Send("GroupView_CheckForUpdateOrInstallGroup 2");
                p.WaitFor("SetProgress.*Downloading fig81.png");
                p.WaitFor("UpdateGroupsList.*\"IFR\".*\"IsInstalled\":true,\"IsUpToDate\":true");
                p.WaitFor(@"^\[dialog\] Update complete!");
                Assert.True(File.Exists(Path.Combine(Group.GetById(2).FilesFolder, "fig81.png")));
                p.Call("answer 0", "answer");
                // A group id that is not found is passed over.
                p.Call("GroupView_MultipleUpdateOrInstallGroup 99,2", @"^\[dialog\] Up to date!");
                p.Call("answer 0", "answer");
                // Cancel as soon as the task reports its start (from that report: the task cannot finish first).
                Action<string> cancel = line =>
                {
                    if (line.Contains("Checking the learning content of Private Pilot"))
                        GSWindow.Instance.Controller.Execute("GroupView_Cancel");
                };
                // The handler is attached only around this Call, so lines logged later do not
                // cancel anything.
                DSLog.LineWritten += cancel;
                p.Call("GroupView_CheckForUpdateOrInstallGroup 1", "UpdateGroupsList");
                DSLog.LineWritten -= cancel;
                // The pause lets the cancelled task stop before the check that group 1 is still
                // not installed.
                Thread.Sleep(1000);
                Assert.False(Group.GetById(1).IsInstalled);
            }
        }

        [Fact]
        public void SelectQuestions()
        {
            using (var p = AtQuestionSelection())
            {
                // Turning chapter 1 off leaves 9 of the 14 questions in stack 1, so chapter 1
                // holds 5.
                p.Call("QuestionSelectionView_ChapterChanged 1 false", "UpdateStacks.*\"1\":9,");
                p.Call("QuestionSelectionView_SelectionModeChanged 1", "UpdateStacks");
                p.Call("QuestionSelectionView_AcsCodeChanged 1,2", "UpdateStacks.*\"1\":6,");
                p.Call("QuestionSelectionView_ReferOptionChanged 2", "UpdateStacks.*\"1\":1,");
                // Resetting filters brings back all 14 questions and all five stacks.
                p.Call("QuestionSelectionView_ResetAllFilters", "ResetAllFilters.*\"1\":14,.*enabledStacks=\\[1,2,3,4,5\\]");
                // Every question sits in stack 1, so turning it off leaves every chapter with 0
                // questions.
                p.Call("QuestionSelectionView_StackOnOff 1", "UpdateChapterList.*\"QuestionCount\":0.*\"QuestionCount\":0.*\"QuestionCount\":0");
                p.Call("QuestionSelectionView_Next", @"^\[dialog\] Ground School: No question matches");
                // Going on past the no-match dialog reaches the test options with all five stacks
                // enabled again.
                p.Call("answer 0", "testOptionsView_Initialize");
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, SessionManager.Current.EnabledStacks);
            }
        }

        [Fact]
        public void MoveQuestionsBetweenStacks()
        {
            using (var p = AtQuestionSelection())
            {
                // Each move opens stack options and always sends StackOfSeveralChanged first, then
                // the given steps separated by semicolons. It then presses Ok and waits for the
                // expected stack counts.
                Action<string, string> move = (commands, counts) =>
                {
                    p.Call("QuestionSelectionView_ShowStackOptions", "stackOptionsView_Initialize");
                    foreach (var c in ("StackOfSeveralChanged;" + commands).Split(';'))
                        p.Send("StackOptionsView_" + c);
                    p.Call("StackOptionsView_Ok", "UpdateStacks.*" + counts);
                };
                // Chapter 1's 5 questions go from stack 1 to stack 3, giving counts of 9, 0 and 5.
                move("ChapterChanged 1;ToStackNumberChanged 3", "\"1\":9,\"2\":0,\"3\":5,");
                // The counts show those 5 moving from stack 3 to stack 4; the next move brings
                // them back to stack 3, where 101 ends up.
                move("FromStackChanged 2;FromStackNumberChanged 3;ToStackChanged 1", "\"1\":9,\"2\":0,\"3\":0,\"4\":5,");
                move("FromStackChanged 1;ToStackChanged 2", "\"1\":9,\"2\":0,\"3\":5,\"4\":0,");
                Assert.Equal(3, Stack.ForQuestionId(101).StackNumber);
            }
        }

        [Fact]
        public void StudyOptions()
        {
            using (var p = AtQuestionSelection())
            {
                // With stack 5 off, sign-off is refused. Turning stack 5 back on lets sign-off
                // take 100 questions.
                p.Send("QuestionSelectionView_StackOnOff 5");
                p.Call("QuestionSelectionView_Next", "testOptionsView_Initialize");
                p.Call("StudyMode.EnableSignoffMode", @"^\[message\] .*Turn on every question stack");
                p.Call("StudyMode.Back", "questionSelectionView_Initialize");
                p.Send("QuestionSelectionView_StackOnOff 5");
                p.Call("QuestionSelectionView_Next", "testOptionsView_Initialize");
                p.Call("StudyMode.EnableSignoffMode", "updateAdvancedMode.*\"NumberOfQuestions\":100.*\"IsSignoffEnabled\":true");
                // Switching to learning mode turns sign-off off.
                p.Call("StudyMode.StudyModeChanged 0", "updateAdvancedMode.*\"IsLearningMode\":true.*\"IsSignoffEnabled\":false");
                p.Call("StudyMode.ShuffleOptionChanged 0", "updateAdvancedMode");
                p.Call("StudyMode.ShowAnswerOptionChanged 1", "updateAdvancedMode");
                p.Call("StudyMode.AskingVariantChanged 0", "\"KeepAskingVariant\":0,\"ShuffleVariant\":1,\"ShowAnswersVariant\":0");
                p.Call("StudyMode.ShowHelp shuffleOptions", "helpView_Initialize\\(title=Shuffle, text=Ask");
                p.Send("HelpView_Close");
                // With a specific number of 3 and question option 0, the session asks exactly 3
                // questions.
                p.Call("StudyMode.SpecificNumberChanged 3", "updateAdvancedMode");
                p.Call("StudyMode.QuestionToAskChanged 0", "updateAdvancedMode");
                p.Call("StudyMode.Go", "quizView_Initialize");
                Assert.Equal(3, SessionManager.Current.Questions.Length);
                p.Call("QuizView_Menu", "menuView_Initialize");
                p.ToTestOptions();
                p.Call("StudyMode.QuestionToAskChanged 1", "updateAdvancedMode");
                p.Send("StudyMode.MinimizeSimilarQuestionsChanged");
                p.Call("StudyMode.Go", "quizView_Initialize");
                // Of the 14 questions, 101 and 102 share a learning code, and 108 and 109.
                var codes = SessionManager.Current.Questions.Select(q => string.Join(",", q.LearningCodes)).ToList();
                // Keeping just one question from each of the two pairs leaves 12 questions, and no
                // two share learning codes.
                Assert.Equal(12, codes.Distinct().Count());
                Assert.Equal(12, codes.Count);
            }
        }

        [Fact]
        public void ProgramUpdate()
        {
            using (var p = new RunningProgram())
            {
                p.Call("MenuView_ShowUpdateView", @"^\[dialog\] Ground School: A new version of Ground School +is available. Download it now\? \[0\] No \[1\] Yes");
                // The dialog lists [1] as Yes, so answer 1 opens the browser on the download.
                p.Call("answer 1", @"^\[open\] Browser http://www.vendor-site.example/download/groundschool-2.0.0.exe");
            }
        }
    }
}
