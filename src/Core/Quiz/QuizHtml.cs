/*
 * Builds the HTML pieces of questions for the study pages and printouts: lettered answer lists
 * with state classes, explanation blocks and figure markup. Question, answer and explanation texts
 * are inserted as HTML as they are. Names, references and image paths go through Encode.
 * HtmlQuizRenderer puts these pieces together for one quiz and asks QuizService whether the answer
 * may be marked yet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CommonLibrary.Extensions;
using GroundSchool.Core.DataModels;

namespace GroundSchool.Core
{
    /// <summary>HTML parts of questions (the content's texts are HTML already).</summary>
    internal static class QuizHtml
    {
        /// <summary>
        /// Position 0 gives "A" and 2 gives "C".
        /// </summary>
        public static string Letter(int position) => ((char)('A' + position)).ToString();

        /// <summary>The answers lettered A, B, ...: the given one "selected"; with showCorrect the correct one "correct", a wrong given one "incorrect".</summary>
        public static string Answers(Question q, int given, bool showCorrect) => "<ol class=\"answers\">" + string.Concat(q.Answers.Select(a =>
            $"<li class=\"answer{(a.Position == given ? " selected" : "")}{(showCorrect && a.IsCorrect ? " correct" : showCorrect && a.Position == given ? " incorrect" : "")}\" data-position=\"{a.Position}\">" +
            $"{Letter(a.Position)}. {a.Text}</li>")) + "</ol>";

        /// <summary>
        /// The reference line appears only when Reference is non-empty.
        /// </summary>
        public static string Explanation(Question q) => $"<div class=\"explanation\">{q.Explanation}</div>" +
            (string.IsNullOrEmpty(q.Reference) ? "" : $"<p class=\"reference\">Reference: {Encode(q.Reference)}</p>");

        public static string Figures(Question q, string scheme) => Figures(q.FigureIds, scheme);

        /// <summary>
        /// Markup follows the order of the images that Image.GetList returns.
        /// </summary>
        public static string Figures(IEnumerable<int> figureIds, string scheme) => string.Concat(Image.GetList(figureIds).Select(i => Figure(i, scheme)));

        public static string Figure(Image i, string scheme) =>
            $"<figure><img src=\"{Encode(i.FilePath.ToSchemeUrl(scheme))}\" alt=\"{Encode(i.Name)}\"/><figcaption>{Encode(i.Name)}</figcaption></figure>";

        public static string Encode(string text) => WebUtility.HtmlEncode(text);
    }

    public interface IQuizRenderer<T>
    {
        T RenderQuiz(Quiz quiz);
    }

    /// <summary>The quiz as the page shows it: question, figure references, answers (marked as the rules allow).</summary>
    public class HtmlQuizRenderer : IQuizRenderer<string>
    {
        readonly StudySession session;

        public HtmlQuizRenderer(StudySession session)
        {
            this.session = session;
        }

        public string RenderQuiz(Quiz quiz)
        {
            // Only the figure names are listed here, as encoded text; the images themselves come
            // with the explanation.
            var figures = ReferenceImagesCollection.Instance.ForQuiz(quiz).Select(i => QuizHtml.Encode(i.Name)).ToList();
            return $"<div class=\"question\">{quiz.Question.Text}</div>" +
                (figures.Count > 0 ? $"<p class=\"figures\">Refer to: {string.Join(", ", figures)}</p>" : "") +
                QuizHtml.Answers(quiz.Question, quiz.Answer, QuizService.IsAnswerShown(quiz, session.StudyMode, session.IsGraded));
        }
    }
}
