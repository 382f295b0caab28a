using System;
using System.Linq;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using Newtonsoft.Json;

namespace GroundSchool.Core
{
    /// <summary>One asking of a question in the session's quiz.</summary>
    public class Quiz
    {
        readonly StudySession session;

        internal Quiz(StudySession session, QuizState state, int number)
        {
            this.session = session;
            State = state;
            Number = number;
            Question = session.Questions.First(q => q.Id == state.QuestionId);
        }

        internal QuizState State { get; }

        public string Id => Number.ToString();

        public int Number { get; }

        public int QuestionId => Question.Id;

        [JsonIgnore]
        public Question Question { get; }

        /// <summary>The position of the answer given (0 = A), -1 while unanswered.</summary>
        public int Answer => State.Answer;

        public bool IsSolved => State.Answer >= 0;

        [JsonIgnore]
        public bool IsCorrect => Question.Answers.Any(a => a.Position == State.Answer && a.IsCorrect);

        /// <summary>IsCorrect where the rules show it, else null.</summary>
        public bool? Correct => IsAnswerShown ? IsCorrect : (bool?)null;

        public bool IsFavorite => Favorite.IsFavorite(QuestionId);

        public bool IsMarked => Mark.IsMarked(QuestionId);

        public int StackNumber => Stack.ForQuestionId(QuestionId).StackNumber;

        internal bool IsAnswerShown => QuizService.IsAnswerShown(this, session.StudyMode, session.IsGraded);
    }

    /// <summary>A quiz as the session keeps it.</summary>
    public class QuizState
    {
        public int QuestionId { get; set; }

        public int Answer { get; set; } = -1;
    }

    public class QuizEventArgs : EventArgs
    {
        public string QuizId { get; set; }

        /// <summary>The quiz left the list (the adapter only adds quizzes, so it is always false).</summary>
        public bool Removed { get; set; }
    }

    public class TimeEventArgs : EventArgs
    {
        public string TimeText { get; set; }
    }
}
