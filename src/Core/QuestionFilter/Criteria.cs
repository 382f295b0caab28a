/*
 * Decides which questions belong to a study session using small predicate objects, each testing
 * one property of a Question. CriteriesHelper reads SessionManager.Current and builds the list.
 * The list holds a chapter or ACS-code filter, a stack filter, and an image filter when the
 * session asks only for image questions. AudioCriteria is a separate test for questions with
 * audio.
 */
using System.Collections.Generic;
using System.Linq;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.DataModels.UserDatabase.SelectOptions;

namespace GroundSchool.Core.QuestionFilter
{
    public interface ICriteria
    {
        bool Matches(Question question);
    }

    public static class CriteriesHelper
    {
        /// <summary>The criteria of the current session: its chapters or ACS codes, its stacks and its image option.</summary>
        public static List<ICriteria> GetCriteriaListForSelectedOptions() => GetCriteriaList(true, true);

        /// <summary>
        /// selection and stacks let callers leave out the chapter/ACS and stack filters, but the
        /// image filter depends only on the session. With both false and the image option off, the
        /// list is empty.
        /// </summary>
        internal static List<ICriteria> GetCriteriaList(bool selection, bool stacks)
        {
            var session = SessionManager.Current;
            var list = new List<ICriteria>();
            if (selection)
            {
                // Any mode other than AcsCodes falls back to chapters. The cast gives both
                // branches of the conditional one type.
                list.Add(session.QuestionSelectionMode == QuestionSelectionMode.AcsCodes
                    ? (ICriteria)new AcsCodesCriteria(session.AcsCodeIds)
                    : new ChaptersCriteria(session.ChapterIds));
            }
            if (stacks)
                list.Add(new StacksCriteria(session.EnabledStacks));
            if (session.OnlyImageRelatedQuestions)
                list.Add(new ImageCriteria(session.ImageReferVariant));
            return list;
        }
    }

    public class ChaptersCriteria : ICriteria
    {
        /// <summary>
        /// A set gives constant-time lookups, and duplicate ids in the input collapse to one.
        /// </summary>
        readonly HashSet<int> ids;

        public ChaptersCriteria(int chapterId) : this(new[] { chapterId })
        {
        }

        public ChaptersCriteria(IEnumerable<int> chapterIds)
        {
            ids = new HashSet<int>(chapterIds);
        }

        public bool Matches(Question question) => ids.Contains(question.ChapterId);
    }

    public class AcsCodesCriteria : ICriteria
    {
        readonly HashSet<int> ids;

        public AcsCodesCriteria(IEnumerable<int> acsCodeIds)
        {
            ids = new HashSet<int>(acsCodeIds);
        }

        public bool Matches(Question question) => ids.Contains(question.AcsCodeId);
    }

    public class StacksCriteria : ICriteria
    {
        readonly HashSet<int> stacks;
        /// <summary>
        /// Loaded once when the criteria object is built; Matches finds each question's stack
        /// number through it.
        /// </summary>
        readonly Dictionary<int, int> numbers = Stack.GetNumbers();

        public StacksCriteria(IEnumerable<int> stackNumbers)
        {
            stacks = new HashSet<int>(stackNumbers);
        }

        /// <summary>
        /// A question whose stack number is not among the enabled stacks is excluded.
        /// </summary>
        public bool Matches(Question question) => stacks.Contains(Stack.Number(numbers, question.Id));
    }

    /// <summary>Questions with figures: in the answer options (AsOption), referred to by the question (ForQuestion), or any (All).</summary>
    public class ImageCriteria : ICriteria
    {
        readonly ImageReferOption option;

        public ImageCriteria(ImageReferOption option)
        {
            this.option = option;
        }

        /// <summary>
        /// A question without figures never matches. All accepts any question with figures,
        /// AsOption requires FiguresInOptions to be true, and any other option requires it to be
        /// false.
        /// </summary>
        public bool Matches(Question question) => question.FigureIds.Count > 0 &&
            (option == ImageReferOption.All || question.FiguresInOptions == (option == ImageReferOption.AsOption));
    }

    /// <summary>Questions that have audio.</summary>
    public class AudioCriteria : ICriteria
    {
        /// <summary>
        /// Null and empty AudioFile both count as no audio.
        /// </summary>
        public bool Matches(Question question) => !string.IsNullOrEmpty(question.AudioFile);
    }
}
