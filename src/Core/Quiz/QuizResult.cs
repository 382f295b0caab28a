/*
 * Grades a finished quiz once, at construction, into totals, a percentage score and per-area
 * breakdowns. Chapters and ACS codes are grouped by the same Areas helper, and each id is
 * described from a list loaded up front. Learning codes are counted only over quizzes answered
 * wrong. The results are stored in settable properties, so they stay plain data and do not follow
 * later changes to the quizzes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GroundSchool.Core.DataModels;

namespace GroundSchool.Core
{
    /// <summary>The figures of a graded quiz, one per question.</summary>
    public class QuizResult
    {
        public const int PassingScore = 70;

        internal QuizResult(int testId, IEnumerable<Quiz> quizzes)
        {
            // Materialized so the quizzes are enumerated once for all the counts below.
            var list = quizzes.ToList();
            TestId = testId;
            Date = DateTime.Now;
            TotalCount = list.Count;
            // A quiz counts as correct only when an answer at its given position is marked
            // correct.
            CorrectCount = list.Count(q => q.IsCorrect);
            // Integer division truncates: 17 of 23 gives 1700 / 23 = 73. An empty quiz scores 0
            // rather than dividing by zero.
            Score = TotalCount == 0 ? 0 : CorrectCount * 100 / TotalCount;
            var chapters = Chapter.GetList(list.Select(q => q.Question.ChapterId).Distinct().ToArray());
            // A chapter id that is not found gets an empty code and name instead of failing.
            StudyAreas = Areas(list, q => q.ChapterId, id => chapters.FirstOrDefault(c => c.Id == id) is Chapter ch ? (ch.Number.ToString(), ch.Name) : ("", ""));
            var acsCodes = AcsCode.All();
            AcsCodes = Areas(list, q => q.AcsCodeId, id => acsCodes.FirstOrDefault(c => c.Id == id) is AcsCode a ? (a.Code, a.Description) : ("", ""));
            var descriptions = SubjectMatterCode.All().ToDictionary(c => c.Code, c => c.Description);
            // A code on two missed questions gets Missed = 2. A code listed twice in one question
            // counts twice. Codes without a SubjectMatterCode entry get an empty description.
            FAALearningCodes = list.Where(q => !q.IsCorrect).SelectMany(q => q.Question.LearningCodes).GroupBy(c => c).OrderBy(g => g.Key).ToDictionary(g => g.Key,
                g => new LearningCodeResult { Code = g.Key, Description = descriptions.TryGetValue(g.Key, out var d) ? d : "", Missed = g.Count() });
        }

        public int TestId { get; set; }

        public DateTime Date { get; set; }

        public int Score { get; set; }

        public int CorrectCount { get; set; }

        public int TotalCount { get; set; }

        /// <summary>
        /// A score of exactly 70 passes.
        /// </summary>
        public bool IsPassed => Score >= PassingScore;

        public string HtmlDescription => $"<p><b>{(IsPassed ? "Passed" : "Failed")}</b>: {CorrectCount} of {TotalCount} questions answered correctly ({Score}%).</p>" +
            $"<p>The FAA's passing score is {PassingScore}%.</p>";

        /// <summary>Chapter id to its figures.</summary>
        public Dictionary<int, AreaResult> StudyAreas { get; set; }

        /// <summary>ACS code id to its figures.</summary>
        public Dictionary<int, AreaResult> AcsCodes { get; set; }

        /// <summary>The learning codes of the questions missed.</summary>
        public Dictionary<string, LearningCodeResult> FAALearningCodes { get; set; }

        public bool IsShared { get; set; }

        public bool IsSaved { get; set; }

        /// <summary>
        /// Groups by the key taken from each question, in ascending id order, and calls describe
        /// once per group.
        /// </summary>
        static Dictionary<int, AreaResult> Areas(List<Quiz> list, Func<Question, int> key, Func<int, (string, string)> describe) =>
            list.GroupBy(q => key(q.Question)).OrderBy(g => g.Key).ToDictionary(g => g.Key, g =>
            {
                var (code, name) = describe(g.Key);
                return new AreaResult { Id = g.Key, Code = code, Name = name, Correct = g.Count(q => q.IsCorrect), Total = g.Count() };
            });
    }

    /// <summary>A chapter's or ACS code's figures.</summary>
    public class AreaResult
    {
        public int Id { get; set; }

        /// <summary>The chapter number or the ACS code.</summary>
        public string Code { get; set; }

        public string Name { get; set; }

        public int Correct { get; set; }

        public int Total { get; set; }

        /// <summary>
        /// Truncated: 2 of 3 gives 66. Zero total gives 0.
        /// </summary>
        public int Percent => Total == 0 ? 0 : Correct * 100 / Total;
    }

    public class LearningCodeResult
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public int Missed { get; set; }
    }
}
