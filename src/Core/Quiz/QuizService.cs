/*
 * Holds the study-mode rules the quiz screens and QuizHtml consult. They decide when an answer may
 * be marked, and when explanations, reviews, the next question and the result view appear. They
 * also decide when sounds play. Each method is a stateless check of a StudyMode, session or
 * adapter, and IsAnswerShown is the shared rule for showing answers.
 */
using System.Linq;
using CommonLibrary.Media;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Ralrevia;
using static GroundSchool.Core.StudyMode;

namespace GroundSchool.Core
{
    /// <summary>The quiz rules of the study mode: answers and explanations are shown after each answer only with
    /// ShowAnswersOption.AfterSubmit (learning), else once graded (test).</summary>
    public static class QuizService
    {
        public static bool ShouldShowResultView(StudyMode mode) => !mode.IsLearningMode;

        public static bool ShouldPlayFavoriteSound(int questionId, StudySession session) => session.SoundOn && Favorite.IsFavorite(questionId);

        public static string GetSectionReferenceLabel(Quiz quiz) => ChapterOf(quiz) is Chapter c ? "Chapter " + c.Number : string.Empty;

        public static string GetSectionTitleLabel(Quiz quiz) => ChapterOf(quiz)?.Name ?? string.Empty;

        public static void PlaySoundIfNeeded(bool isCorrect, StudySession session)
        {
            // Sounds play only when answers are shown after each submit, so the sound matches the
            // visible mark.
            if (session.SoundOn && session.StudyMode.ShowAnswersVariant == ShowAnswersOption.AfterSubmit)
                DSSound.Play(isCorrect ? RalreviaHelper.Sounds.CORRECT : RalreviaHelper.Sounds.INCORRECT);
        }

        public static bool ShouldShowQuestionReview(Quiz quiz, bool isCorrect, bool isLastQuestion, StudyMode mode) =>
            mode.ShowExplanationImmediately && IsAnswerShown(quiz, mode, false) &&
            (mode.ShowExplanationVariant == ShowExplanationOption.Always || mode.ShowExplanationVariant == (isCorrect ? ShowExplanationOption.IfCorrect : ShowExplanationOption.IfIncorrect));

        /// <summary>Moves on after an answer, except after a wrong one whose correct answer is shown.</summary>
        public static bool ShouldShowNext(bool isCorrect, StudyMode mode) => isCorrect || mode.ShowAnswersVariant == ShowAnswersOption.Never;

        /// <summary>
        /// True only before grading, in a mode that can be graded, while at least one quiz is
        /// unanswered.
        /// </summary>
        public static bool IsLeftUnanswered(QuizAdapter adapter, StudyMode mode) => !adapter.IsGraded && !IsGradeDisabled(mode) && adapter.Quizzes.Any(q => !q.IsSolved);

        public static bool IsGradeDisabled(StudyMode mode) => mode.LearningByListening;

        public static bool ShouldAllowSetQuiz(QuizAdapter adapter, StudyMode mode) => adapter.IsGraded || !mode.ShowQuestionOnce;

        public static string GetExplanation(Quiz quiz, StudyMode mode, QuizAdapter adapter, string urlScheme) =>
            IsAnswerShown(quiz, mode, adapter.IsGraded) ? QuizHtml.Explanation(quiz.Question) + QuizHtml.Figures(quiz.Question, urlScheme) : string.Empty;

        /// <summary>
        /// After grading every quiz is shown; before grading, only answered quizzes are shown, and
        /// only under AfterSubmit.
        /// </summary>
        internal static bool IsAnswerShown(Quiz quiz, StudyMode mode, bool graded) => graded || quiz.IsSolved && mode.ShowAnswersVariant == ShowAnswersOption.AfterSubmit;

        /// <summary>
        /// Null when the chapter is not found, which the label methods turn into empty strings.
        /// </summary>
        static Chapter ChapterOf(Quiz quiz) => Chapter.GetList(new[] { quiz.Question.ChapterId }).FirstOrDefault();
    }
}
