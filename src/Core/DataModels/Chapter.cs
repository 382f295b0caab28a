using System.Collections.Generic;
using System.Linq;
using GroundSchool.Core.QuestionFilter;

namespace GroundSchool.Core.DataModels
{
    public class Chapter
    {
        public int Id { get; set; }

        public int Number { get; set; }

        public string Name { get; set; }

        /// <summary>The count of questions the list was made for.</summary>
        public int QuestionCount { get; set; }

        /// <summary>The chapters of the session's test, counting the questions that pass the stack and image options.</summary>
        public static List<Chapter> ListBySelectedOptions() => Count(Question.Filter(CriteriesHelper.GetCriteriaList(false, true)));

        /// <summary>The chapters with questions that pass the image option (not the stacks: "select all" turns every stack on).</summary>
        public static IEnumerable<int> GetIdsForSelectedOptions() =>
            Count(Question.Filter(CriteriesHelper.GetCriteriaList(false, false))).Where(c => c.QuestionCount > 0).Select(c => c.Id);

        public static List<Chapter> GetList(int[] ids) => All().Where(c => ids.Contains(c.Id)).ToList();

        /// <summary>The chapters with questions in the session's test.</summary>
        public static IEnumerable<Chapter> ChaptersContainingQuestions() => Count(Question.Filter(new List<ICriteria>()));

        /// <summary>The chapters with questions in the test.</summary>
        internal static List<Chapter> ForTest(int testId)
        {
            var ids = Question.Load(testId).Select(q => q.ChapterId).ToList();
            return All().Where(c => ids.Contains(c.Id)).ToList();
        }

        static List<Chapter> Count(Question[] pool)
        {
            var chapters = ForTest(SessionManager.Current.TestId);
            chapters.ForEach(c => c.QuestionCount = pool.Count(q => q.ChapterId == c.Id));
            return chapters;
        }

        static List<Chapter> All() => DataManager.QueryContent("SELECT id, number, name FROM chapter ORDER BY number",
            r => new Chapter { Id = r.Int(0), Number = r.Int(1), Name = r.Str(2) });
    }
}
