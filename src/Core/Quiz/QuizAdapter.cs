using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using GroundSchool.Core.DataModels;

namespace GroundSchool.Core
{
    /// <summary>Runs the session's quiz: navigation, answers, timer and grading; the state is kept in the session.</summary>
    public class QuizAdapter
    {
        /// <summary>Seconds a question of a simulated test (the FAA's 2.5 minutes).</summary>
        const int SecondsPerQuestion = 150;

        readonly StudySession session;
        readonly List<QuizState> states;
        readonly List<Quiz> quizzes;
        Timer timer;
        QuizResult result;

        public event EventHandler<QuizEventArgs> QuizChanged;

        public event EventHandler<TimeEventArgs> TimeChanged;

        /// <summary>Starts before the session's current quiz: the first MoveNext returns it (the first quiz of a new session).</summary>
        public QuizAdapter(StudySession session)
        {
            this.session = session;
            session.EnsureQuizzes();
            // For example, a saved position 3 becomes 2, and MoveNext lands on 3 again. A new
            // session's 0 becomes -1, and the position never goes lower.
            session.QuizPosition = Math.Max(-1, session.QuizPosition - 1);
            // Kept so that Tick can compare it by reference with session.Quizzes. QuizSolved
            // appends repeats to this list.
            states = session.Quizzes;
            // Numbers are 1-based: the quiz at list index i has Number i + 1.
            quizzes = states.Select((s, i) => new Quiz(session, s, i + 1)).ToList();
            // The timer runs only while the session is ungraded. Its callback comes on a
            // thread-pool thread, so TimeChanged is raised off the UI thread.
            if (!IsGraded)
                timer = new Timer(_ => Tick(), null, 1000, 1000);
        }

        public IReadOnlyList<Quiz> Quizzes => quizzes;

        public bool IsGraded => session.IsGraded;

        /// <summary>
        /// Clamped, so before the first MoveNext (position -1) this is the first quiz. It is null
        /// only for an empty list.
        /// </summary>
        public Quiz CurrentQuiz => quizzes.Count == 0 ? null : quizzes[Math.Max(0, Math.Min(session.QuizPosition, quizzes.Count - 1))];

        /// <summary>
        /// Also true for an empty list.
        /// </summary>
        public bool IsLast => session.QuizPosition >= quizzes.Count - 1;

        /// <summary>The result of the first asking of each question (kept once graded).</summary>
        public QuizResult Result => result ?? (IsGraded ? result = Compute() : Compute());

        /// <summary>Elapsed time, or the time left of a simulated test, as mm:ss.</summary>
        public string TimeText
        {
            get
            {
                // For example, 60 questions give 9,000 s. After 8,950 s elapsed, 50 s are left and
                // show as "00:50". The count stops at 0, and minutes can exceed two digits, so
                // 9,000 s shows as "150:00".
                var s = session.StudyMode.IsSimulatedTest ? Math.Max(0, session.Questions.Length * SecondsPerQuestion - session.ElapsedSeconds) : session.ElapsedSeconds;
                return $"{s / 60:00}:{s % 60:00}";
            }
        }

        public bool HasNext() => session.QuizPosition < quizzes.Count - 1;

        public bool HasPrevious() => session.QuizPosition > 0;

        public Quiz MoveNext() => Move(session.QuizPosition + 1);

        public Quiz MovePrevious() => Move(session.QuizPosition - 1);

        /// <summary>Rewinds: the next MoveNext returns the first quiz.</summary>
        public void Reset() => session.QuizPosition = -1;

        public Quiz GetQuizById(string quizId) => quizzes.FirstOrDefault(q => q.Id == quizId);

        public Quiz GetQuizByQuestionId(int questionId) => quizzes.FirstOrDefault(q => q.QuestionId == questionId);

        /// <summary>Makes the next MoveNext return that quiz.</summary>
        public void SetQuizById(string quizId)
        {
            var quiz = GetQuizById(quizId);
            if (quiz != null)
                session.QuizPosition = quiz.Number - 2;
        }

        /// <summary>The latest quiz up to the current one whose answer may be shown, or null.</summary>
        public Quiz GetPreviousQuiz() => quizzes.Take(session.QuizPosition + 1).LastOrDefault(q => q.IsAnswerShown);

        /// <summary>Records the answer (its position, 0 = A, as a number or string) to the current quiz and tells whether it is correct.
        /// An answer can be changed only while answers are never shown and each question is asked once;
        /// ShowUntilCorrect asks a wrongly answered question again at the end.</summary>
        public bool QuizSolved(object answer)
        {
            var quiz = CurrentQuiz;
            // A graded session accepts no answers.
            if (quiz == null || IsGraded)
                return false;
            var mode = session.StudyMode;
            var untilCorrect = mode.KeepAskingVariant == StudyMode.KeepAskingOption.ShowUntilCorrect;
            // A solved quiz keeps its first answer when repeats are on or answers can be shown.
            // Otherwise a new answer overwrites it.
            if (quiz.IsSolved && (untilCorrect || mode.ShowAnswersVariant != StudyMode.ShowAnswersOption.Never))
                return quiz.IsCorrect;
            // A non-numeric string throws FormatException here, before anything is recorded.
            quiz.State.Answer = Convert.ToInt32(answer, CultureInfo.InvariantCulture);
            // Every wrong answer appends one more asking at the end with the next Number, e.g. an
            // 11th after 10. A repeat answered wrongly appends again, without limit.
            if (untilCorrect && !quiz.IsCorrect)
            {
                var again = new QuizState { QuestionId = quiz.QuestionId };
                states.Add(again);
                quizzes.Add(new Quiz(session, again, quizzes.Count + 1));
                // The event for the new asking is raised before the one for the answered quiz.
                Raise(quizzes.Last());
            }
            Raise(quiz);
            return quiz.IsCorrect;
        }

        public void Grade()
        {
            // The timer is stopped even when the session was already graded.
            StopTimer();
            if (IsGraded)
                return;
            session.IsGraded = true;
            result = Compute();
            Raise(CurrentQuiz);
        }

        public string GetQuizListJson() => quizzes.ToJson();

        /// <summary>The questions whose first asking is unanswered or incorrect.</summary>
        public Question[] GetUnsolvedOrIncorrectQuestions() => FirstAskings().Where(q => !q.IsCorrect).Select(q => q.Question).ToArray();

        /// <summary>
        /// Takes the first asking of each question in list order, so repeats added by QuizSolved
        /// never count.
        /// </summary>
        IEnumerable<Quiz> FirstAskings() => quizzes.GroupBy(q => q.QuestionId).Select(g => g.First());

        QuizResult Compute() => new QuizResult(session.TestId, FirstAskings());

        Quiz Move(int position)
        {
            // Clamped, so MoveNext on the last quiz returns it again and raises the event again.
            // With no quizzes the position becomes 0 and nothing is raised.
            session.QuizPosition = Math.Max(0, Math.Min(position, quizzes.Count - 1));
            var quiz = CurrentQuiz;
            Raise(quiz);
            return quiz;
        }

        void Raise(Quiz quiz)
        {
            if (quiz != null)
                QuizChanged?.Invoke(this, new QuizEventArgs { QuizId = quiz.Id });
        }

        void StopTimer()
        {
            timer?.Dispose();
            timer = null;
        }

        /// <summary>Counts a second, unless the session has started another quiz since or is no longer the current one (the quiz was left).</summary>
        void Tick()
        {
            // If the Quizzes list was replaced or another session is current, the timer is
            // disposed for good, and this adapter never counts again.
            if (session.Quizzes != states || SessionManager.Current != session)
            {
                StopTimer();
                return;
            }
            session.ElapsedSeconds++;
            TimeChanged?.Invoke(this, new TimeEventArgs { TimeText = TimeText });
        }
    }
}
