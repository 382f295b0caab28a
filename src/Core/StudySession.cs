/*
 * Defines the study session: its test, question list, study mode, selection filters and per-mode
 * options, plus question ordering and JSON storage. ShuffleQuestions rewrites Questions by
 * ordering them, dropping repeats by learning code, and limiting the count. Reset hands off to the
 * partial OnReset so other parts of the class can clear their own progress. Serialize and
 * Deserialize share settings that record StudyMode's runtime type, so a SimulatedTestMode survives
 * a round trip. A binder refuses any other type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.DataModels.UserDatabase.SelectOptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GroundSchool.Core
{
    public enum QuestionSelectionMode
    {
        Chapters,
        AcsCodes
    }

    public enum SessionSaveLocation
    {
        Local,
        Cloud
    }

    public partial class StudySession
    {
        /// <summary>
        /// TypeNameHandling.Auto writes $type only where the runtime type differs from the declared
        /// one, for example a SimulatedTestMode in StudyMode. Replace makes loaded lists such as
        /// EnabledStacks replace their defaults rather than being appended to them.
        /// </summary>
        static readonly JsonSerializerSettings storageSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            SerializationBinder = new StudyModeBinder()
        };

        /// <summary>
        /// One Random instance is shared by all sessions, which is why its use is locked.
        /// </summary>
        static readonly Random random = new Random();

        public int TestId { get; set; }

        public string TestName => Test.GetById(TestId)?.Name;

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public DateTime Timestamp { get; set; }

        public bool Synchronized { get; set; }

        public Question[] Questions { get; set; } = new Question[0];

        public StudyMode StudyMode { get; set; } = StudyMode.GetStudyMode(StudyMode.Variant.Learning);

        public QuestionSelectionMode QuestionSelectionMode { get; set; }

        public List<int> ChapterIds { get; set; } = new List<int>();

        public List<int> AcsCodeIds { get; set; } = new List<int>();

        public List<int> EnabledStacks { get; set; } = Stack.Numbers.ToList();

        public bool OnlyImageRelatedQuestions { get; set; }

        public ImageReferOption ImageReferVariant { get; set; }

        public bool SelectTestByDefault { get; set; }

        public bool IsSignoffEnabled { get; set; }

        public bool SoundOn { get; set; } = true;

        public bool AutoStackMoveTest { get; set; }

        public bool AutoStackMoveLearning { get; set; } = true;

        /// <summary>AutoStackMoveLearning or AutoStackMoveTest, by the study mode.</summary>
        [JsonIgnore]
        public bool IsStackAutomove
        {
            get => StudyMode.IsLearningMode ? AutoStackMoveLearning : AutoStackMoveTest;
            set
            {
                if (StudyMode.IsLearningMode)
                    AutoStackMoveLearning = value;
                else
                    AutoStackMoveTest = value;
            }
        }

        /// <summary>Orders Questions as ShuffleVariant says, drops similar ones when MinimizeSimilarQuestions, and keeps NumberOfQuestions of them for ChooseFromList.</summary>
        public void ShuffleQuestions()
        {
            IEnumerable<Question> list = Questions;
            // Both Random and RandomLearnMode shuffle the questions; only Straight keeps the
            // existing order.
            if (StudyMode.ShuffleVariant != StudyMode.ShuffleOption.Straight)
            {
                lock (random)
                    list = list.OrderBy(x => random.Next()).ToList();
            }
            if (StudyMode.MinimizeSimilarQuestions)
            {
                // Adds each question's learning codes; drops it when none of them is new.
                var codes = new HashSet<string>();
                // With codes {A,B}, {B} and {B,C} in that order, the first and third questions are
                // kept and the second is dropped. A question without codes is always kept.
                list = list.Where(q => q.LearningCodes.Count == 0 || q.LearningCodes.Count(codes.Add) > 0).ToList();
            }
            // The limit is applied after shuffling and dropping, so 60 taken from 200 shuffled
            // questions are a random 60.
            if (StudyMode.QuestionsToAskVariant == StudyMode.QuestionsToAskOption.ChooseFromList && StudyMode.NumberOfQuestions > 0)
                list = list.Take(StudyMode.NumberOfQuestions);
            Questions = list.ToArray();
        }

        /// <summary>Clears the quiz progress (each part that adds progress state clears it in OnReset).</summary>
        public void Reset() => OnReset();

        partial void OnReset();

        /// <summary>The JSON kept in storage (keeps the StudyMode subclass).</summary>
        public string Serialize() => JsonConvert.SerializeObject(this, storageSettings);

        public static StudySession Deserialize(string json) => JsonConvert.DeserializeObject<StudySession>(json, storageSettings);

        /// <summary>Lets stored JSON name StudyMode subclasses only.</summary>
        sealed class StudyModeBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the type name is used, and it is looked up in StudyMode's own assembly; the
                // assembly name passed in is ignored.
                var type = typeof(StudyMode).Assembly.GetType(typeName);
                if (type == null || !typeof(StudyMode).IsAssignableFrom(type))
                    throw new JsonSerializationException("Unexpected type " + typeName);
                return type;
            }
        }
    }
}
