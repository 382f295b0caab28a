using System.Collections.Generic;
using System.Linq;
using GroundSchool.Core.QuestionFilter;

namespace GroundSchool.Core.DataModels
{
    public partial class Question
    {
        public int Id { get; set; }

        /// <summary>HTML.</summary>
        public string Text { get; set; }

        public List<Answer> Answers { get; set; } = new List<Answer>();

        /// <summary>HTML.</summary>
        public string Explanation { get; set; }

        /// <summary>The FAA publication the question refers to.</summary>
        public string Reference { get; set; }

        public int ChapterId { get; set; }

        public int AcsCodeId { get; set; }

        /// <summary>The learning (subject matter) codes.</summary>
        public List<string> LearningCodes { get; set; } = new List<string>();

        public string FaaId { get; set; }

        public int CheckrideId { get; set; }

        public List<int> FigureIds { get; set; } = new List<int>();

        /// <summary>The figures show the answer options (else the question refers to them).</summary>
        public bool FiguresInOptions { get; set; }

        /// <summary>The audio file's name in the group's files folder, or null.</summary>
        public string AudioFile { get; set; }

        /// <summary>The questions of the session's test that pass every criterion.</summary>
        public static Question[] Filter(ICriteria criteria) => Filter(new List<ICriteria> { criteria });

        public static Question[] Filter(List<ICriteria> criteria) => Filter(criteria, SessionManager.Current.TestId);

        public static Question[] Filter(List<ICriteria> criteria, int testId) => Load(testId).Where(q => criteria.All(c => c.Matches(q))).ToArray();

        /// <summary>The questions of those ids (in that order) from the current group's content.</summary>
        public static Question[] GetList(int[] ids)
        {
            var all = Load(0).ToDictionary(q => q.Id);
            return ids.Where(all.ContainsKey).Select(id => all[id]).ToArray();
        }

        /// <summary>The questions of the test (of the whole content when testId is 0).</summary>
        internal static List<Question> Load(int testId)
        {
            var list = DataManager.QueryContent("SELECT id, text, explanation, reference, chapter_id, acs_code_id, faa_id, checkride_id, figures_in_options, audio FROM question" +
                (testId > 0 ? " WHERE id IN (SELECT question_id FROM question_test WHERE test_id = @p0)" : "") + " ORDER BY id",
                r => new Question
                {
                    Id = r.Int(0), Text = r.Str(1), Explanation = r.Str(2), Reference = r.Str(3), ChapterId = r.Int(4), AcsCodeId = r.Int(5),
                    FaaId = r.Str(6), CheckrideId = r.Int(7), FiguresInOptions = r.Int(8) != 0, AudioFile = r.Str(9)
                }, testId);
            if (list.Count == 0)
                return list;
            var byId = list.ToDictionary(q => q.Id);
            Attach(byId, "SELECT question_id, position, text, correct FROM answer ORDER BY question_id, position",
                (q, r) => q.Answers.Add(new Answer { Position = r.Int(1), Text = r.Str(2), IsCorrect = r.Int(3) != 0 }));
            Attach(byId, "SELECT question_id, figure_id FROM question_figure ORDER BY figure_id", (q, r) => q.FigureIds.Add(r.Int(1)));
            Attach(byId, "SELECT q.question_id, l.code FROM question_learning_code q JOIN learning_code l ON l.id = q.learning_code_id ORDER BY l.code",
                (q, r) => q.LearningCodes.Add(r.Str(1)));
            return list;
        }

        static void Attach(Dictionary<int, Question> byId, string sql, System.Action<Question, System.Data.IDataRecord> add)
        {
            DataManager.QueryContent(sql, r =>
            {
                if (byId.TryGetValue(r.Int(0), out var q))
                    add(q, r);
                return 0;
            });
        }
    }

    public class Answer
    {
        /// <summary>0 for A, 1 for B, ...</summary>
        public int Position { get; set; }

        public string Text { get; set; }

        public bool IsCorrect { get; set; }
    }
}
