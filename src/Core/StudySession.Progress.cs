using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GroundSchool.Core.DataModels;

namespace GroundSchool.Core
{
    public partial class StudySession
    {
        Question[] quizzesMadeFor;

        /// <summary>The quizzes asked from Questions (a question asked again is added at the end).</summary>
        public List<QuizState> Quizzes { get; set; } = new List<QuizState>();

        /// <summary>The index of the current quiz, -1 before the first.</summary>
        public int QuizPosition { get; set; } = -1;

        public bool IsGraded { get; set; }

        public int ElapsedSeconds { get; set; }

        partial void OnReset()
        {
            Quizzes = new List<QuizState>();
            QuizPosition = -1;
            IsGraded = false;
            ElapsedSeconds = 0;
        }

        /// <summary>Starts a new quiz when Questions is a new list; a loaded session keeps its own.</summary>
        internal void EnsureQuizzes()
        {
            if (Quizzes.Count > 0 && quizzesMadeFor == Questions)
                return;
            Reset();
            Quizzes = Questions.Select(q => new QuizState { QuestionId = q.Id }).ToList();
            quizzesMadeFor = Questions;
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context) => quizzesMadeFor = Questions;
    }
}
