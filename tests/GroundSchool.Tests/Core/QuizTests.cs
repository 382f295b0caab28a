/*
 * Drives QuizAdapter through navigation, answering, grading, repeated questions, study-mode
 * display rules, reference figures, the timer, and a session round-trip, all over the sample
 * questions. Start reloads all data, sets the current session's study mode and questions, and
 * wraps that session in a new adapter. Answer then advances one quiz and answers it. Several tests
 * mutate a StudyMode before passing it to Start, and QuizService decisions are checked against
 * that same instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonLibrary.Logger;
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using Newtonsoft.Json.Linq;
using Xunit;
using static GroundSchool.Core.StudyMode;

namespace GroundSchool.Tests.Core
{
    public class QuizTests
    {
        internal static StudyMode Learning => GetStudyMode(Variant.Learning);

        internal static StudyMode Testing => GetStudyMode(Variant.Test);

        /// <summary>
        /// TestData.Start gives each call a new data folder, so an adapter from an earlier call no
        /// longer matches the current session.
        /// </summary>
        internal static QuizAdapter Start(StudyMode mode, params int[] ids)
        {
            TestData.Start();
            SessionManager.Current.StudyMode = mode;
            SessionManager.Current.Questions = Question.GetList(ids);
            return new QuizAdapter(SessionManager.Current);
        }

        /// <summary>Moves on and answers right or wrong.</summary>
        internal static bool Answer(QuizAdapter a, bool right)
        {
            // The wrong pick is (c + 1) % 3, which assumes three answers at positions 0–2: c = 2
            // gives 0. The method returns whatever QuizSolved reports.
            var c = a.MoveNext().Question.Answers.First(x => x.IsCorrect).Position;
            return a.QuizSolved(right ? c : (c + 1) % 3);
        }

        /// <summary>
        /// Reads the Correct field of quiz i from the adapter's JSON list. It is null while
        /// correctness is still hidden.
        /// </summary>
        static JToken Correct(QuizAdapter a, int i) => JArray.Parse(a.GetQuizListJson())[i]["Correct"];

        [Fact]
        public void NavigationAnswersAndGrading()
        {
            var a = Start(Learning, 101, 102, 103, 105);
            var changed = new List<string>();
            a.QuizChanged += (s, e) => changed.Add(e.QuizId);
            Assert.True(a.HasNext());
            Assert.False(a.HasPrevious());
            var q = a.MoveNext();
            Assert.Equal(101, q.QuestionId);
            Assert.True(a.QuizSolved("2"));
            Assert.True(a.QuizSolved(0));
            Assert.Equal(2, q.Answer);
            // SetQuizById does not itself produce quiz 3; the following MoveNext does.
            a.SetQuizById("3");
            Assert.Equal("3", a.MoveNext().Id);
            Assert.Equal("4", a.MoveNext().Id);
            Assert.True(a.IsLast);
            Assert.False(a.HasNext());
            Assert.False(a.QuizSolved(1L));
            Assert.Equal("3", a.MovePrevious().Id);
            // The handler records the quiz id for every change event raised by the moves and
            // answers above, in order.
            Assert.Equal(new[] { "1", "1", "3", "4", "4", "3" }, changed);
            Assert.Equal("1", a.GetPreviousQuiz().Id);

            Assert.True(QuizService.IsLeftUnanswered(a, Learning));
            a.Grade();
            Assert.True(a.IsGraded);
            Assert.False(QuizService.IsLeftUnanswered(a, Learning));
            // After grading, an answer is refused. One correct answer out of four gives 25.
            Assert.False(a.QuizSolved(2));
            Assert.Equal(25, a.Result.Score);
            Assert.Contains("Failed", a.Result.HtmlDescription);
            // 103 was shown but never answered, so it counts as unsolved along with 102 and 105.
            Assert.Equal(new[] { 102, 103, 105 }, a.GetUnsolvedOrIncorrectQuestions().Select(x => x.Id));
        }

        [Fact]
        public void ResultFigures()
        {
            // Ten questions, 101–110, with 101, 102 and 106 wrong: 7/10 = 70, a pass.
            var a = Start(Testing, Enumerable.Range(101, 10).ToArray());
            foreach (var id in a.Quizzes.Select(x => x.QuestionId).ToList())
                Answer(a, id != 101 && id != 102 && id != 106);
            a.Grade();
            var r = a.Result;
            Assert.Equal((70, 7, 10, 1), (r.Score, r.CorrectCount, r.TotalCount, r.TestId));
            Assert.Contains("Passed", r.HtmlDescription);
            // Chapter 1 (101–105) has 3/5 = 60, chapter 2 (106–109) has 3/4 = 75, and chapter 3
            // (110) has 1/1 = 100.
            Assert.Equal(new[] { "1:3/5=60", "2:3/4=75", "3:1/1=100" }, r.StudyAreas.Values.Select(x => $"{x.Code}:{x.Correct}/{x.Total}={x.Percent}"));
            Assert.Equal("PA.VII.B.K1", r.AcsCodes[6].Code);
            Assert.Equal(0, r.AcsCodes[6].Percent);
            Assert.Equal(new[] { "PLT059:1", "PLT168:2" }, r.FAALearningCodes.Values.Select(x => $"{x.Code}:{x.Missed}"));
            // Result is computed once and then the same instance is returned.
            Assert.Same(r, a.Result);
        }

        [Fact]
        public void KeepAskingAndShowAnswers()
        {
            var m = Learning;
            m.KeepAskingVariant = KeepAskingOption.ShowUntilCorrect;
            m.ShowAnswersVariant = ShowAnswersOption.Never;
            var a = Start(m, 101, 102);
            // The wrong answer appends a second copy of 101, giving the list 101, 102, 101.
            Assert.False(Answer(a, false));
            Assert.Equal(new[] { 101, 102, 101 }, a.Quizzes.Select(x => x.QuestionId));
            Assert.True(Answer(a, true));
            Assert.True(Answer(a, true));
            Assert.False(a.HasNext());
            a.SetQuizById("1");
            // An answered quiz reached again through SetQuizById can't be changed. With
            // ShowAnswers set to Never, correctness stays hidden.
            Assert.False(a.QuizSolved(2));
            Assert.Equal(JTokenType.Null, Correct(a, 0).Type);
            a.Grade();
            // The first, wrong attempt at 101 is what counts: 1 of 2 correct gives 50.
            Assert.Equal(50, a.Result.Score);
            Assert.Equal(new[] { 101 }, a.GetUnsolvedOrIncorrectQuestions().Select(x => x.Id));

            a = Start(Testing, 101, 102);
            // In test mode a wrong answer adds no repeat and can still be changed. Correctness
            // stays hidden until Grade, and the changed answer is the one graded.
            Assert.False(Answer(a, false));
            Assert.True(a.QuizSolved(2));
            Assert.Equal(2, a.Quizzes.Count);
            Assert.Equal(JTokenType.Null, Correct(a, 0).Type);
            a.Grade();
            Assert.True((bool)Correct(a, 0));

            a = Start(Learning, 101, 102);
            // In learning mode correctness is hidden before answering and shown right after a
            // wrong answer.
            Assert.Equal(JTokenType.Null, Correct(a, 0).Type);
            Answer(a, false);
            Assert.False((bool)Correct(a, 0));
        }

        [Fact]
        public void StudyModeRules()
        {
            var sounds = new List<string>();
            // LineWritten is subscribed through the type name, so it outlives the test. The
            // handler is removed before the last sound check.
            DSLog.LineWritten += sounds.Add;
            var m = Learning;
            var a = Start(m, 101, 102);
            var s = SessionManager.Current;
            var q = a.MoveNext();
            // In learning mode the explanation stays empty until the question is answered.
            Assert.Equal("", QuizService.GetExplanation(q, m, a, "dswebapp"));
            Assert.False(QuizService.ShouldShowQuestionReview(q, false, false, m));
            a.QuizSolved(0);
            Assert.Contains("critical angle of attack", QuizService.GetExplanation(q, m, a, "dswebapp"));
            Assert.True(QuizService.ShouldShowQuestionReview(q, false, false, m));
            // With IfCorrect, the review is shown only when the second argument is true.
            // IfIncorrect shows it when that argument is false.
            m.ShowExplanationVariant = ShowExplanationOption.IfCorrect;
            Assert.False(QuizService.ShouldShowQuestionReview(q, false, false, m));
            Assert.True(QuizService.ShouldShowQuestionReview(q, true, false, m));
            m.ShowExplanationVariant = ShowExplanationOption.IfIncorrect;
            Assert.True(QuizService.ShouldShowQuestionReview(q, false, false, m));
            // Turning off ShowExplanationImmediately hides the review even for IfIncorrect.
            m.ShowExplanationImmediately = false;
            Assert.False(QuizService.ShouldShowQuestionReview(q, false, false, m));
            Assert.False(QuizService.ShouldShowNext(false, m));
            Assert.True(QuizService.ShouldShowNext(true, m));
            Assert.False(QuizService.ShouldShowResultView(m));
            QuizService.PlaySoundIfNeeded(true, s);
            Assert.Contains(sounds, l => l.EndsWith("Sounds/correct.wav"));
            Assert.Contains("Your answer: A, incorrect.", Explanation.GetQuestionReview(q, "dswebapp"));

            var t = Testing;
            t.ShowExplanationImmediately = true;
            t.ShowQuestionOnce = true;
            a = Start(t, 101, 102);
            q = a.MoveNext();
            a.QuizSolved(0);
            sounds.Clear();
            QuizService.PlaySoundIfNeeded(false, SessionManager.Current);
            DSLog.LineWritten -= sounds.Add;
            Assert.Empty(sounds);
            Assert.False(QuizService.ShouldShowQuestionReview(q, false, false, t));
            Assert.True(QuizService.ShouldShowNext(false, t));
            Assert.Equal("", QuizService.GetExplanation(q, t, a, "dswebapp"));
            // Removing the selected-answer class means any "correct" still in the HTML would
            // reveal correctness before grading.
            Assert.DoesNotContain("correct", new HtmlQuizRenderer(SessionManager.Current).RenderQuiz(q).Replace("class=\"answer selected\"", ""));
            Assert.Null(a.GetPreviousQuiz());
            // This test mode gives no way back and allows no jumping between quizzes until the
            // quiz is graded.
            Assert.False(QuizService.ShouldAllowSetQuiz(a, t));
            Assert.True(QuizService.ShouldShowResultView(t));
            a.Grade();
            Assert.True(QuizService.ShouldAllowSetQuiz(a, t));
            Assert.NotEmpty(QuizService.GetExplanation(q, t, a, "dswebapp"));
            Assert.Contains("answer selected incorrect", new HtmlQuizRenderer(SessionManager.Current).RenderQuiz(q));
        }

        [Fact]
        public void FiguresTimerAndResume()
        {
            var a = Start(Learning, 102, 103, 104);
            var q = a.MoveNext();
            Assert.Equal(new[] { "Figure 5" }, ReferenceImagesCollection.Instance.ForQuiz(q).Select(i => i.Name));
            // The URL scheme is whatever the caller passes.
            var url = (string)JArray.Parse(Image.GetReferenceImageListJson(ReferenceImagesCollection.Instance.ForQuiz(q), "dswebapp"))[0]["Url"];
            Assert.True(url.StartsWith("dswebapp:///") && url.EndsWith("/fig5.png"), url);
            Assert.Contains("Refer to: Figure 5", new HtmlQuizRenderer(SessionManager.Current).RenderQuiz(q));

            var tick = new ManualResetEventSlim();
            var text = "";
            a.TimeChanged += (s, e) => { text = e.TimeText; tick.Set(); };
            // The timer must tick within 3 s, and its text is then between 00:01 and 00:09.
            Assert.True(tick.Wait(3000));
            Assert.Matches("^00:0[1-9]$", text);
            a.QuizSolved(2);
            a.MoveNext();
            // A serialized and deserialized session keeps its answers and position, so the next
            // quiz is "2".
            var copy = StudySession.Deserialize(SessionManager.Current.Serialize());
            var b = new QuizAdapter(copy);
            Assert.True(b.Quizzes[0].IsCorrect);
            Assert.Equal("2", b.MoveNext().Id);

            // Assigning a new question list rebuilds the quizzes, which start unsolved from quiz
            // "1".
            copy.Questions = Question.GetList(new[] { 102, 103, 104 });
            b = new QuizAdapter(copy);
            Assert.False(b.Quizzes[0].IsSolved);
            Assert.Equal("1", b.MoveNext().Id);
            b.Grade();
            // Reset clears the graded state.
            copy.Reset();
            Assert.False(new QuizAdapter(copy).IsGraded);
            a.Grade();

            var sim = Start(new SimulatedTestMode(), 101, 102);
            // A simulated test of two questions starts its clock at 05:00.
            Assert.Equal("05:00", sim.TimeText);
            sim.Grade();
        }
    }
}
