/*
 * Turns quizzes, figure lists and graded results into stand-alone HTML pages written to a given
 * directory. Each renderer builds an HTML body from QuizHtml pieces and hands it to
 * PrintFile.Write. Write wraps the body in a page with a heading and a small style block, then
 * returns the written file's path. QuestionPrintRenderer filters the adapter's quizzes by its
 * configuration before rendering. ResultsPrintRenderer reads the current session's selection mode
 * to choose which study-area table to print. Each Render call writes its file again, replacing any
 * earlier file of the same name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GroundSchool.Core.DataModels;

namespace GroundSchool.Core.Print
{
    public enum Variant
    {
        Questions,
        Figures,
        QuizResult
    }

    /// <summary>
    /// Each level adds to the one before: QuestionsAndAnswers marks the correct answer, and
    /// QuestionsAnswersExplanations also appends the explanation and reference.
    /// </summary>
    public enum QuestionVariant
    {
        QuestionsOnly,
        QuestionsAndAnswers,
        QuestionsAnswersExplanations
    }

    public class QuestionPrintConfiguration
    {
        public QuestionVariant PrintVariant { get; set; }

        /// <summary>
        /// Adds the figures the printed questions refer to, once each, after all the questions.
        /// </summary>
        public bool PrintReferenceFigures { get; set; }

        /// <summary>Only unanswered quizzes and those shown (graded) incorrect.</summary>
        public bool PrintIncorrectOnly { get; set; }

        /// <summary>Each question once.</summary>
        public bool SuppressDuplicates { get; set; }
    }

    public class QuestionPrintRenderer
    {
        readonly string directory;
        readonly QuestionPrintConfiguration configuration;
        readonly QuizAdapter adapter;

        public QuestionPrintRenderer(string directory, QuestionPrintConfiguration configuration, QuizAdapter adapter)
        {
            this.directory = directory;
            this.configuration = configuration;
            this.adapter = adapter;
        }

        /// <summary>
        /// The incorrect-only filter runs before de-duplication, so with both set the first
        /// remaining quiz of each question is kept; numbering follows the filtered order and starts
        /// at 1.
        /// </summary>
        public string Render()
        {
            IEnumerable<Quiz> quizzes = adapter.Quizzes;
            // Keeps a quiz when it is unanswered, or when its answer is shown and wrong; an
            // answered quiz whose answer is not yet shown is dropped even if it is wrong.
            if (configuration.PrintIncorrectOnly)
                quizzes = quizzes.Where(q => !q.IsSolved || q.IsAnswerShown && !q.IsCorrect);
            // GroupBy keeps groups in the order each QuestionId first appears, so the printout
            // keeps the quiz order.
            if (configuration.SuppressDuplicates)
                quizzes = quizzes.GroupBy(q => q.QuestionId).Select(g => g.First());
            // Materialized because the filters above are deferred and the list is walked twice,
            // once for the body and once for the figures.
            var questions = quizzes.Select(q => q.Question).ToList();
            var variant = configuration.PrintVariant;
            // given is -1, so no answer is marked selected; with showCorrect only correct answers
            // get the "correct" class, which the page style bolds and marks. The third question
            // prints as "3." before its text.
            var body = string.Concat(questions.Select((q, i) => $"<div class=\"question\"><p><b>{i + 1}.</b> {q.Text}</p>" +
                QuizHtml.Answers(q, -1, variant != QuestionVariant.QuestionsOnly) +
                (variant == QuestionVariant.QuestionsAnswersExplanations ? QuizHtml.Explanation(q) : "") + "</div>"));
            if (configuration.PrintReferenceFigures)
                body += QuizHtml.Figures(questions.SelectMany(q => q.FigureIds).Distinct(), "file");
            return PrintFile.Write(directory, "Questions", "Questions", body);
        }
    }

    public class FiguresPrintRenderer
    {
        readonly string directory;
        readonly int[] figureIds;

        public FiguresPrintRenderer(string directory, int[] figureIds)
        {
            this.directory = directory;
            this.figureIds = figureIds;
        }

        public string Render() => PrintFile.Write(directory, "Figures", "Figures", QuizHtml.Figures(figureIds, "file"));
    }

    public class ResultsPrintRenderer
    {
        readonly string directory;
        readonly QuizResult result;

        public ResultsPrintRenderer(string directory, QuizResult result)
        {
            this.directory = directory;
            this.result = result;
        }

        /// <summary>The study areas are those ResultView shows: the chapters, or the ACS codes of a session by ACS codes.</summary>
        public string Render()
        {
            var byChapters = SessionManager.Current.QuestionSelectionMode == QuestionSelectionMode.Chapters;
            return PrintFile.Write(directory, "Results", "Test Results",
                $"<p>{QuizHtml.Encode(Test.GetById(result.TestId)?.FormattedNameAbbreviation)}, {result.Date:g}: score {result.Score}%</p>{result.HtmlDescription}" +
                "<h2>Study areas</h2>" + PrintFile.Table(new[] { byChapters ? "Chapter" : "ACS code", "Name", "Correct", "Total", "Percent" },
                    (byChapters ? result.StudyAreas : result.AcsCodes).Values.Select(a => new object[] { a.Code, a.Name, a.Correct, a.Total, a.Percent + "%" })) +
                "<h2>Learning codes of missed questions</h2>" + PrintFile.Table(new[] { "Code", "Description", "Missed" },
                    result.FAALearningCodes.Values.Select(c => new object[] { c.Code, c.Description, c.Missed })));
        }
    }

    static class PrintFile
    {
        /// <summary>Writes directory/name.html (UTF-8) and returns its path.</summary>
        public static string Write(string directory, string name, string title, string body)
        {
            var path = Path.Combine(directory, name + ".html");
            // The style makes answers with class "correct" bold with a mark after them, and
            // shrinks images to the page width.
            File.WriteAllText(path, $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><title>{title}</title>" +
                "<style>.correct{font-weight:bold}.correct::after{content:\" \\2714\"}img{max-width:100%}</style></head>" +
                $"<body><h1>{title}</h1>{body}</body></html>");
            return path;
        }

        /// <summary>
        /// Each row's cells are taken in order, so rows must follow the order of head. Cell values
        /// are turned into text with ToString and HTML-encoded; header texts are inserted as given.
        /// </summary>
        public static string Table(string[] head, IEnumerable<object[]> rows) => "<table><tr>" + string.Concat(head.Select(h => $"<th>{h}</th>")) + "</tr>" +
            string.Concat(rows.Select(r => "<tr>" + string.Concat(r.Select(c => $"<td>{QuizHtml.Encode(c.ToString())}</td>")) + "</tr>")) + "</table>";
    }
}
