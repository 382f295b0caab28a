/*
 * Holds the options that decide how a session asks questions, with a nested enum for each choice.
 * GetStudyMode builds the two presets. Learning asks all questions, shows answers after submit and
 * shows explanations at once; test chooses from a list and never shows answers. SimulatedTestMode
 * is a subclass that reports IsSimulatedTest and chooses from a list, and sessions keep that
 * concrete subclass in their stored JSON.
 */
using Newtonsoft.Json;

namespace GroundSchool.Core
{
    public class StudyMode
    {
        public enum Variant
        {
            Learning,
            Test
        }

        public enum QuestionsToAskOption
        {
            ChooseFromList,
            All
        }

        public enum KeepAskingOption
        {
            ShowUntilCorrect,
            AskEachQuestionOnce
        }

        public enum ShuffleOption
        {
            RandomLearnMode,
            Straight,
            Random
        }

        public enum ShowAnswersOption
        {
            Never,
            AfterSubmit
        }

        public enum ShowExplanationOption
        {
            Always,
            IfIncorrect,
            IfCorrect
        }

        public QuestionsToAskOption QuestionsToAskVariant { get; set; }

        public KeepAskingOption KeepAskingVariant { get; set; } = KeepAskingOption.AskEachQuestionOnce;

        public ShuffleOption ShuffleVariant { get; set; } = ShuffleOption.Random;

        public ShowAnswersOption ShowAnswersVariant { get; set; }

        public ShowExplanationOption ShowExplanationVariant { get; set; }

        /// <summary>How many questions ChooseFromList asks (all when 0).</summary>
        public int NumberOfQuestions { get; set; } = 60;

        public bool ShowQuestionOnce { get; set; }

        public bool MinimizeSimilarQuestions { get; set; }

        public bool ShowExplanationImmediately { get; set; }

        public bool LearningByListening { get; set; }

        /// <summary>
        /// JsonProperty lets Json.NET use the private setter on load, so a restored mode keeps its
        /// learning flag.
        /// </summary>
        [JsonProperty]
        public bool IsLearningMode { get; private set; }

        public virtual bool IsSimulatedTest => false;

        public static StudyMode GetStudyMode(Variant variant)
        {
            // Any variant other than Learning yields the test preset. Options not set here keep
            // their property defaults, for example 60 questions, random order and each question
            // asked once.
            var learning = variant == Variant.Learning;
            return new StudyMode
            {
                IsLearningMode = learning,
                QuestionsToAskVariant = learning ? QuestionsToAskOption.All : QuestionsToAskOption.ChooseFromList,
                ShowAnswersVariant = learning ? ShowAnswersOption.AfterSubmit : ShowAnswersOption.Never,
                ShowExplanationImmediately = learning
            };
        }
    }

    public class SimulatedTestMode : StudyMode
    {
        public override bool IsSimulatedTest => true;

        public SimulatedTestMode()
        {
            QuestionsToAskVariant = QuestionsToAskOption.ChooseFromList;
        }
    }
}
