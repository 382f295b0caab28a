using System.Linq;

namespace GroundSchool.Core.DataModels
{
    public static class Explanation
    {
        /// <summary>The question, the answer given and whether it was correct, the correct answer, the explanation, figures and reference.</summary>
        public static string GetQuestionReview(Quiz quiz, string scheme)
        {
            var q = quiz.Question;
            var correct = q.Answers.FirstOrDefault(a => a.IsCorrect);
            var given = quiz.IsSolved ? $"Your answer: {QuizHtml.Letter(quiz.Answer)}, {(quiz.IsCorrect ? "correct" : "incorrect")}." : "Not answered.";
            return $"<div class=\"question\">{q.Text}</div>{QuizHtml.Answers(q, quiz.Answer, true)}" +
                $"<p class=\"{(quiz.IsCorrect ? "correct" : "incorrect")}\">{given}</p>" +
                (correct == null ? "" : $"<p>Correct answer: {QuizHtml.Letter(correct.Position)}. {correct.Text}</p>") +
                QuizHtml.Explanation(q) + QuizHtml.Figures(q, scheme);
        }
    }
}
