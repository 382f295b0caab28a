using System;
using System.Collections.Generic;
using System.Linq;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.QuestionFilter;

namespace GroundSchool.Core
{
    public static class LookupService
    {
        /// <summary>
        /// The session test's questions that match every given criterion: the chapter (0: any), one of the learning or
        /// ACS codes (empty: any), the text in the question or its answers, the FAA id, the checkride id (0: any).
        /// </summary>
        public static Question[] GetQuestionListForCriteria(int studyAreaId, List<string> learningCodes, string containingText, string faaQuestionId, int checkrideQuestionId)
        {
            var codes = new HashSet<string>(learningCodes ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            var acsCodes = codes.Count > 0 ? AcsCode.GetAvailableList().ToDictionary(a => a.Id, a => a.Code) : null;
            var text = containingText?.Trim();
            var faaId = faaQuestionId?.Trim();
            return Question.Filter(new List<ICriteria>()).Where(q =>
                (studyAreaId == 0 || q.ChapterId == studyAreaId) &&
                (codes.Count == 0 || q.LearningCodes.Any(codes.Contains) || (acsCodes.TryGetValue(q.AcsCodeId, out var code) && codes.Contains(code))) &&
                (string.IsNullOrEmpty(text) || Contains(q.Text, text) || q.Answers.Any(a => Contains(a.Text, text))) &&
                (string.IsNullOrEmpty(faaId) || string.Equals(q.FaaId, faaId, StringComparison.OrdinalIgnoreCase)) &&
                (checkrideQuestionId == 0 || q.CheckrideId == checkrideQuestionId)).ToArray();
        }

        static bool Contains(string value, string text) => value?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
