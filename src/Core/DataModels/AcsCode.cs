using System.Collections.Generic;
using System.Linq;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.QuestionFilter;

namespace GroundSchool.Core.DataModels
{
    /// <summary>An Airman Certification Standards code.</summary>
    public class AcsCode
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string FormattedCodeDescription => Code + " " + Description;

        /// <summary>The count of questions the list was made for.</summary>
        public int QuestionCount { get; set; }

        /// <summary>The codes with their count of the session test's questions that pass the stack and image options
        /// (codes without such questions only when UserSetting.ShowUnpopulatedAcsCodes).</summary>
        public static List<AcsCode> ListBySelectedOptions()
        {
            var pool = Question.Filter(CriteriesHelper.GetCriteriaList(false, true));
            var all = All();
            all.ForEach(a => a.QuestionCount = pool.Count(q => q.AcsCodeId == a.Id));
            return UserSetting.ShowUnpopulatedAcsCodes ? all : all.Where(a => a.QuestionCount > 0).ToList();
        }

        /// <summary>The codes with questions that pass the image option (not the stacks: "select all" turns every stack on).</summary>
        public static IEnumerable<int> GetIdsForSelectedOptions()
        {
            var pool = Question.Filter(CriteriesHelper.GetCriteriaList(false, false));
            return All().Where(a => pool.Any(q => q.AcsCodeId == a.Id)).Select(a => a.Id);
        }

        /// <summary>The codes of the session test's questions.</summary>
        public static List<AcsCode> GetAvailableList()
        {
            var ids = Question.Filter(new List<ICriteria>()).Select(q => q.AcsCodeId).ToList();
            return All().Where(a => ids.Contains(a.Id)).ToList();
        }

        public static AcsCode GetById(int id) => All().FirstOrDefault(a => a.Id == id);

        public static AcsCode GetByQuestionId(int questionId) =>
            DataManager.QueryContent("SELECT a.id, a.code, a.description FROM acs_code a JOIN question q ON q.acs_code_id = a.id WHERE q.id = @p0", Map, questionId).FirstOrDefault();

        internal static List<AcsCode> All() => DataManager.QueryContent("SELECT id, code, description FROM acs_code ORDER BY code", Map);

        static AcsCode Map(System.Data.IDataRecord r) => new AcsCode { Id = r.Int(0), Code = r.Str(1), Description = r.Str(2) };
    }

    /// <summary>An FAA learning (subject matter) code.</summary>
    public class SubjectMatterCode
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        /// <summary>The codes of the session test's questions.</summary>
        public static List<SubjectMatterCode> GetAvailableList()
        {
            var codes = Question.Filter(new List<ICriteria>()).SelectMany(q => q.LearningCodes).ToList();
            return All().Where(c => codes.Contains(c.Code)).ToList();
        }

        public static SubjectMatterCode GetById(int id) => All().FirstOrDefault(c => c.Id == id);

        internal static List<SubjectMatterCode> All() => DataManager.QueryContent("SELECT id, code, description FROM learning_code ORDER BY code",
            r => new SubjectMatterCode { Id = r.Int(0), Code = r.Str(1), Description = r.Str(2) });
    }
}
