/*
 * Renders question, figure and result pages to HTML files in the temporary folder and checks them
 * by counting text fragments. Quizzes come from QuizTests.Start and Answer, so each scenario runs
 * on a new data folder and session. Printing does not change the quiz, so the same adapter is
 * printed under several configurations before and after grading.
 */
using System;
using System.IO;
using GroundSchool.Core;
using GroundSchool.Core.Print;
using Xunit;
using static GroundSchool.Tests.Core.QuizTests;

namespace GroundSchool.Tests.Core
{
    public class PrintTests
    {
        /// <summary>
        /// Fragments of the texts of questions 101, 102 and 105, used to count how often each
        /// question is printed.
        /// </summary>
        const string Q101 = "The angle of attack at which", Q102 = "Which illustration shows", Q105 = "full flap operating range";

        /// <summary>
        /// Splitting on the fragment gives one more piece than there are non-overlapping matches:
        /// "x|y|z" split on "|" gives 3 pieces, so 2 matches.
        /// </summary>
        static int Count(string text, string part) => text.Split(new[] { part }, StringSplitOptions.None).Length - 1;

        static string Print(QuizAdapter a, QuestionPrintConfiguration c)
        {
            var path = new QuestionPrintRenderer(ApplicationData.Instance.TemporaryRootFolder, c, a).Render();
            Assert.EndsWith("Questions.html", path);
            return File.ReadAllText(path);
        }

        [Fact]
        public void QuestionsHonourTheConfiguration()
        {
            // 101 is answered wrong, 102 right, and 105 is never reached.
            var a = Start(Testing, 101, 102, 105);
            Answer(a, false);
            Answer(a, true);
            var c = new QuestionPrintConfiguration();
            var html = Print(a, c);
            Assert.True(Count(html, Q101) == 1 && Count(html, Q102) == 1 && Count(html, Q105) == 1);
            Assert.DoesNotContain("answer correct", html);
            Assert.DoesNotContain("<img", html);

            c.PrintVariant = QuestionVariant.QuestionsAndAnswers;
            html = Print(a, c);
            // One correct-answer mark per question gives 3.
            Assert.Equal(3, Count(html, "answer correct"));
            Assert.DoesNotContain("Illustration 3 shows", html);
            c.PrintVariant = QuestionVariant.QuestionsAnswersExplanations;
            c.PrintReferenceFigures = true;
            html = Print(a, c);
            Assert.Contains("Illustration 3 shows", html);
            Assert.Contains("src=\"file:///", html);
            // Only explanations with reference figures on produce images, linked by file URIs: two
            // in all.
            Assert.Equal(2, Count(html, "<img"));

            c = new QuestionPrintConfiguration { PrintIncorrectOnly = true };
            html = Print(a, c);
            // Before grading, only the unanswered 105 counts as incorrect. After Grade, the wrong
            // answer to 101 counts too.
            Assert.True(Count(html, Q101) == 0 && Count(html, Q102) == 0 && Count(html, Q105) == 1);
            a.Grade();
            html = Print(a, c);
            Assert.True(Count(html, Q101) == 1 && Count(html, Q102) == 0 && Count(html, Q105) == 1);

            var m = Learning;
            m.KeepAskingVariant = StudyMode.KeepAskingOption.ShowUntilCorrect;
            a = Start(m, 101, 102);
            Answer(a, false);
            // ShowUntilCorrect repeats 101 in the quiz list after the wrong answer, so it prints
            // twice unless SuppressDuplicates is set.
            Assert.Equal(2, Count(Print(a, new QuestionPrintConfiguration()), Q101));
            Assert.Equal(1, Count(Print(a, new QuestionPrintConfiguration { SuppressDuplicates = true }), Q101));
        }

        [Fact]
        public void FiguresAndResults()
        {
            var a = Start(Testing, 101, 102, 106);
            Answer(a, false);
            Answer(a, true);
            Answer(a, true);
            a.Grade();
            var folder = ApplicationData.Instance.TemporaryRootFolder;
            // Of the three figure ids only two produce an image. The page puts fig20.png before
            // fig2.png.
            var html = File.ReadAllText(new FiguresPrintRenderer(folder, new[] { 5, 1, 99 }).Render());
            Assert.Equal(2, Count(html, "<img"));
            Assert.True(html.IndexOf("fig20.png") < html.IndexOf("fig2.png"));

            var path = new ResultsPrintRenderer(folder, a.Result).Render();
            Assert.Equal(Path.Combine(folder, "Results.html"), path);
            html = File.ReadAllText(path);
            // 2 of 3 correct prints as 66%, not 67%. The row 1, 2, 50% is a study area with one of
            // its two questions right. Only the learning code of a missed question is listed.
            foreach (var part in new[] { "score 66%", "Failed", "Aerodynamics and Airplane Systems", "<td>1</td><td>2</td><td>50%</td>", "PLT168" })
                Assert.Contains(part, html);
            Assert.DoesNotContain("PLT059", html);
        }
    }
}
