/*
 * Tests the content and user-data layer against sample content that TestData.Start installs into a
 * new temporary folder. The areas covered are group install and patching, question filtering by
 * chapters, ACS codes, stacks and images, stack moves, per-option counts, lookup, and session
 * persistence. The session options on SessionManager.Current feed the criteria that Pool builds,
 * so setting a property changes the next Pool result. Tests that reload data call
 * ResetMemoization, DataManager.Connect and SessionManager.LoadDefault in the same order Start
 * uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.DataModels.UserDatabase.SelectOptions;
using GroundSchool.Core.QuestionFilter;
using Xunit;

namespace GroundSchool.Tests.Core
{
    public class DataTests
    {
        /// <summary>
        /// Builds the criteria from the current session's selected options and keeps only the ids.
        /// Tests compare these arrays element by element, so the order Question.Filter returns
        /// matters.
        /// </summary>
        static int[] Pool() => Question.Filter(CriteriesHelper.GetCriteriaListForSelectedOptions()).Select(q => q.Id).ToArray();

        /// <summary>
        /// Inclusive at both ends: Range(106, 109) has to - from + 1 = 4 items, 106 through 109.
        /// </summary>
        static int[] Range(int from, int to) => Enumerable.Range(from, to - from + 1).ToArray();

        [Fact]
        public void GroupInstallAndPatch()
        {
            // With install: false no group is installed, so the group is not installed, no ids are
            // listed and an empty criteria list matches nothing. A review font size of 14 is
            // expected before anything is written.
            TestData.Start(install: false);
            var pvt = Group.GetById(1);
            Assert.False(pvt.IsInstalled);
            Assert.Empty(Group.GetInstalledIds());
            Assert.Empty(Question.Filter(new List<ICriteria>()));
            Assert.Equal(14, UserSetting.ReviewFontSize);
            UserSetting.ReviewFontSize = 16;
            Assert.Equal(16, UserSetting.ReviewFontSize);

            // Version 1 is installed as a replacement, then version 2 is applied over it with
            // replace: false. The recorded version becomes 2, and question 108 carries the
            // version-2 text.
            TestData.Install(pvt, 1);
            TestData.Install(pvt, 2, replace: false);
            Assert.Equal(2, ContentInstaller.InstalledVersion(pvt));
            Assert.Equal(new[] { 1 }, Group.GetInstalledIds());
            Assert.Contains("thunderstorms?", Question.GetList(new[] { 108 })[0].Text);
            // After the patch, 14 questions match: 101 through 114. Question 114 exists only in
            // version 2, as the reinstall of version 1 below shows.
            Assert.Equal(14, Question.Filter(new List<ICriteria>(), 1).Length);
            Assert.True(Setting.TimeWithoutUpdate < TimeSpan.FromMinutes(1));

            // The install script fails, and the recorded version must still be 2 afterwards.
            Assert.ThrowsAny<Exception>(() => ContentInstaller.Install(pvt, "NOT SQL;", 3, true));
            Assert.Equal(2, ContentInstaller.InstalledVersion(pvt));
            // Reinstalling version 1 with the default replace: true sets the version back to 1 and
            // drops question 114.
            TestData.Install(pvt, 1);
            Assert.Equal(1, ContentInstaller.InstalledVersion(pvt));
            Assert.Empty(Question.GetList(new[] { 114 }));

            // Audio paths resolve only for ids whose file was copied in; 102 has none and gets
            // null. Deleting the single file for 110 is enough to make IsAvailable false.
            Assert.EndsWith("pvt-aero.wav", Audio.PathForId(101));
            Assert.Null(Audio.PathForId(102));
            Assert.True(Audio.IsAvailable);
            File.Delete(Audio.PathForId(110));
            Assert.False(Audio.IsAvailable);
        }

        [Fact]
        public void FilterByTestChaptersAcsCodesStacksAndImages()
        {
            // The default session covers chapters 1–3 and stacks 1–5, so the pool is every
            // version-1 question, 101–113.
            TestData.Start();
            var s = SessionManager.Current;
            Assert.Equal(Range(101, 113), Pool());
            Assert.Equal(new[] { 101, 103, 104, 106, 107, 110, 113 }, Question.Filter(CriteriesHelper.GetCriteriaListForSelectedOptions(), 2).Select(q => q.Id));
            Assert.Equal(8, Question.Filter(new AudioCriteria()).Length);

            // Chapter 2 holds questions 106–109.
            s.ChapterIds = new List<int> { 2 };
            Assert.Equal(Range(106, 109), Pool());
            // In ACS-code mode the chapter selection no longer narrows the pool: 110, 111 and 113
            // all lie outside chapter 2.
            s.QuestionSelectionMode = QuestionSelectionMode.AcsCodes;
            s.AcsCodeIds = new List<int> { 1, 3 };
            Assert.Equal(new[] { 110, 111, 113 }, Pool());
            // 110 is moved to stack 2 while 111 and 113 stay in stack 1. Disabling stack 1
            // therefore leaves only 110.
            Stack.SetForQuestionId(2, 110);
            s.EnabledStacks.Remove(1);
            Assert.Equal(new[] { 110 }, Pool());

            s.QuestionSelectionMode = QuestionSelectionMode.Chapters;
            s.ChapterIds = new List<int> { 1, 2, 3 };
            // All five stacks are re-enabled so that 110's move to stack 2 hides nothing in the
            // image checks.
            s.EnabledStacks = Range(1, 5).ToList();
            // The image filter's starting variant matches 102, 105, 106, 111 and 112. AsOption
            // narrows this to 102, and ForQuestion gives the other four.
            s.OnlyImageRelatedQuestions = true;
            Assert.Equal(new[] { 102, 105, 106, 111, 112 }, Pool());
            s.ImageReferVariant = ImageReferOption.AsOption;
            Assert.Equal(new[] { 102 }, Pool());
            s.ImageReferVariant = ImageReferOption.ForQuestion;
            Assert.Equal(new[] { 105, 106, 111, 112 }, Pool());
        }

        [Fact]
        public void StackMovesStayWithinOneToFive()
        {
            // Every question starts in stack 1.
            TestData.Start();
            Assert.Equal(1, Stack.ForQuestionId(101).StackNumber);
            // Moving lower from stack 1 is clamped and stays at 1.
            Stack.MoveLower(101);
            Assert.Equal(1, Stack.ForQuestionId(101).StackNumber);
            // The array form moves each id up by one, so 102 goes from 1 to 2.
            Stack.MoveHigher(new[] { 101, 102 });
            Assert.Equal(2, Stack.ForQuestionId(102).StackNumber);
            // Populate puts 101 and 103 in stack 5, and moving higher from 5 is clamped.
            Stack.Populate(new[] { 101, 103 }, 5);
            Stack.MoveHigher(101);
            Assert.Equal(5, Stack.ForQuestionId(101).StackNumber);
            // Both ids move down by one: 101 goes 5 → 4 and 102 goes 2 → 1.
            Stack.MoveLower(new[] { 101, 102 });
            Assert.Equal(new[] { 4, 1 }, new[] { 101, 102 }.Select(id => Stack.ForQuestionId(id).StackNumber));
            Assert.Equal(new[] { 101 }, Stack.QuestionsFor(4).Select(q => q.Id));

            // The counts follow the chapter selection but not EnabledStacks. Chapter 1 is 101–105:
            // 102, 104 and 105 are in stack 1, 101 is in stack 4 and 103 is in stack 5, which
            // gives 3, 0, 0, 1, 1.
            SessionManager.Current.ChapterIds = new List<int> { 1 };
            SessionManager.Current.EnabledStacks = new List<int> { 1 };
            var counts = Stack.GetQuestionCountForStacks();
            Assert.Equal(new[] { 3, 0, 0, 1, 1 }, Range(1, 5).Select(n => counts[n]));
        }

        [Fact]
        public void SelectedOptionsListsCountThePoolWithoutTheirOwnCriterion()
        {
            TestData.Start();
            var s = SessionManager.Current;
            s.ChapterIds = new List<int> { 1 };
            s.AcsCodeIds = new List<int> { 1 };
            // Chapter 2's questions all go to stack 3, which is not among the enabled stacks 1 and
            // 2.
            Stack.Populate(Range(106, 109), 3);
            s.EnabledStacks = new List<int> { 1, 2 };
            // Each chapter is counted without the chapter criterion but with the stack criterion.
            // Chapter 1 (101–105) gives 5, chapter 2 gives 0 because all its questions are in
            // stack 3, and chapter 3 (110–113) gives 4. The ACS code selection plays no part
            // because the mode is still chapters.
            Assert.Equal(new[] { 5, 0, 4 }, Chapter.ListBySelectedOptions().Select(c => c.QuestionCount));
            // All three ids come back even though only chapter 1 is selected.
            Assert.Equal(new[] { 1, 2, 3 }, Chapter.GetIdsForSelectedOptions());
            Assert.Equal(new[] { 1, 2, 3 }, Chapter.ChaptersContainingQuestions().Select(c => c.Id));

            s.OnlyImageRelatedQuestions = true;
            s.ImageReferVariant = ImageReferOption.ForQuestion;
            // ForQuestion matches 105, 106, 111 and 112; 106 is in disabled stack 3. That leaves
            // chapter 1 with 105, chapter 2 with nothing, and chapter 3 with 111 and 112: 1, 0, 2.
            Assert.Equal(new[] { 1, 0, 2 }, Chapter.ListBySelectedOptions().Select(c => c.QuestionCount));
            // The ids are sorted before comparing because the test does not rely on the list's own
            // order. Turning on ShowUnpopulatedAcsCodes raises the listed count to 7.
            Assert.Equal(new[] { 3, 4, 5 }, AcsCode.ListBySelectedOptions().Select(a => a.Id).OrderBy(i => i));
            UserSetting.ShowUnpopulatedAcsCodes = true;
            Assert.Equal(7, AcsCode.ListBySelectedOptions().Count);
            Assert.Equal(new[] { 2, 3, 4, 5 }, AcsCode.GetIdsForSelectedOptions().OrderBy(i => i));
        }

        [Fact]
        public void LookupMatchesEveryGivenCriterion()
        {
            TestData.Start();
            // Splitting on ';' and dropping empty pieces turns "" into an empty code list. Chapter
            // 0 and null strings impose no condition, as the first check, which returns all 13
            // questions, shows.
            int[] Find(int chapter, string codes, string text, string faaId, int checkrideId) => LookupService.GetQuestionListForCriteria(
                chapter, codes.Split(';').Where(c => c != "").ToList(), text, faaId, checkrideId).Select(q => q.Id).ToArray();
            Assert.Equal(13, Find(0, "", null, null, 0).Length);
            Assert.Equal(Range(106, 109), Find(2, "", null, null, 0));
            // Two codes given together yield 108, 109 and 111.
            Assert.Equal(new[] { 108, 109, 111 }, Find(0, "plt495;PA.I.E.K1", null, null, 0));
            Assert.Equal(new[] { 104 }, Find(0, "", "MAGNETO", null, 0));
            Assert.Equal(new[] { 102 }, Find(0, "", "illustration 3", null, 0));
            // Chapter and text conditions combine: the text that finds 104 finds nothing inside
            // chapter 2.
            Assert.Empty(Find(2, "", "magneto", null, 0));
            Assert.Equal(new[] { 110 }, Find(0, "", null, "pvt-110", 0));
            // Empty strings for text and FAA id impose nothing here. Chapter 3, one code and
            // checkride id 1112 together leave only 112.
            Assert.Equal(new[] { 112 }, Find(3, "PLT005", "", "", 1112));
        }

        [Fact]
        public void DefaultSessionAndAutosaveSurviveARestart()
        {
            var data = TestData.Start();
            var s = SessionManager.Current;
            Assert.True(s.IsDefault);
            Assert.Equal(1, s.TestId);
            Assert.Equal(new[] { 1, 2, 3 }, s.ChapterIds);
            Assert.Equal(Range(1, 5), s.EnabledStacks);
            Assert.True(s.IsStackAutomove);
            // Switching to SimulatedTestMode turns automove off. Setting IsStackAutomove back to
            // true raises both the test and the learning flags.
            s.StudyMode = new SimulatedTestMode();
            Assert.False(s.IsStackAutomove);
            s.IsStackAutomove = true;
            Assert.True(s.AutoStackMoveTest && s.AutoStackMoveLearning);
            s.TestId = 2;
            s.EnabledStacks.Remove(3);
            // The second Autosave replaces the first, so the first id no longer loads after the
            // restart.
            SessionManager.SaveDefault();
            SessionManager.Autosave();
            var first = SessionManager.AutosaveSessionId;
            SessionManager.Autosave();

            // This imitates a restart by clearing memoized data and reconnecting before
            // LoadDefault. The result is a new session instance that carries the saved test id,
            // stacks and study mode.
            data.ResetMemoization();
            DataManager.Connect();
            SessionManager.LoadDefault();
            var d = SessionManager.Current;
            Assert.NotSame(s, d);
            Assert.Equal(2, d.TestId);
            Assert.Equal(new[] { 1, 2, 4, 5 }, d.EnabledStacks);
            Assert.IsType<SimulatedTestMode>(d.StudyMode);
            Assert.True(d.IsDefault && d.AutoStackMoveTest);
            var storage = new DbTableSessionStorage();
            Assert.Null(storage.Load(first));
            Assert.IsType<SimulatedTestMode>(storage.Load(SessionManager.AutosaveSessionId).StudyMode);
            // After ClearAutosave, no autosave is reported.
            SessionManager.ClearAutosave();
            Assert.False(SessionManager.IsAutosaveExists);

            // Start installed every group, so switching to IFR and reconnecting loads that group's
            // own default: group 2, test 3, chapters 11–13.
            data.Group = "IFR";
            data.ResetMemoization();
            DataManager.Connect();
            SessionManager.LoadDefault();
            Assert.Equal(new[] { 2, 3 }, new[] { Setting.GroupId, SessionManager.Current.TestId });
            Assert.Equal(new[] { 11, 12, 13 }, SessionManager.Current.ChapterIds);
        }

        [Fact]
        public void SavedSessionsAreListedRenamedAndDeleted()
        {
            TestData.Start();
            var storage = new DbTableSessionStorage();
            SessionManager.Current.Name = "Weather";
            // Save returns the new row id. SaveDefault afterwards adds nothing to List, which
            // keeps the single named session.
            var id = storage.Save(SessionManager.Current);
            SessionManager.SaveDefault();
            var item = Assert.Single(storage.List());
            Assert.Equal(new object[] { id, 1, "Weather", "Private Pilot Airplane" }, new object[] { item.Id, item.GroupId, item.Name, item.TestName });
            // Rename and Delete report success as true. A session loaded by id is not the default
            // one.
            Assert.True(storage.Rename(id, "Wx"));
            var loaded = storage.Load(id);
            Assert.Equal("Wx", loaded.Name);
            Assert.False(loaded.IsDefault);
            Assert.True(storage.Delete(id));
            Assert.Empty(storage.List());
        }
    }
}
