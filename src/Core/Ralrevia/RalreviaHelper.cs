/*
 * Maps names to the program's user-facing texts and to the file paths of its images and sounds.
 * TextConstants holds the texts as static string properties, and its ForName looks a text up by
 * property name at run time. TICKER_TEXT is computed on each read from the current group setting.
 * Images and Sounds build their paths under ApplicationData.Instance.AssetsFolder. Image lookups
 * check that the file exists and give "" when it does not, while sound paths are returned without
 * any check.
 */
using System.IO;
using System.Reflection;
using GroundSchool.Core.DataModels;

namespace GroundSchool.Core.Ralrevia
{
    /// <summary>The program's texts, images and sounds, by name.</summary>
    public static class RalreviaHelper
    {
        /// <summary>
        /// ForName finds a text only through reflection, by the exact, case-sensitive property
        /// name, and only among public static properties of this class. Renaming a property
        /// therefore silently breaks every lookup by its old name, which then gets "".
        /// GetTickerText is a method, not a property, so ForName("GetTickerText") also gives "". A
        /// property whose value is not a string would give "" through the as-cast.
        /// </summary>
        public static class TextConstants
        {
            /// <summary>The text constant of that name, "" when there is none.</summary>
            public static string ForName(string name) =>
                typeof(TextConstants).GetProperty(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string ?? "";

            /// <summary>
            /// Builds the ticker line for a group id. Without a usable group name only the plain
            /// prefix is used. For a group named "Instrument" the result is "Ground School:
            /// Instrument - study every question, take simulated tests and pass your knowledge
            /// test."
            /// </summary>
            public static string GetTickerText(int groupId)
            {
                // The null-conditional access lets an unknown group id, or a lookup that yields no
                // group, fall back to the plain "Ground School" prefix instead of throwing.
                var name = Group.GetById(groupId)?.Name;
                return (string.IsNullOrEmpty(name) ? "Ground School" : "Ground School: " + name) + " - study every question, take simulated tests and pass your knowledge test.";
            }

            /// <summary>
            /// The text is recomputed on every read, so it follows changes to Setting.GroupId. A
            /// lookup through ForName("TICKER_TEXT") also evaluates it at that moment.
            /// </summary>
            public static string TICKER_TEXT => GetTickerText(Setting.GroupId);

            /// <summary>
            /// These are get-only auto-properties, set once when the class is initialized and fixed
            /// afterwards. Their names are the keys that ForName matches, so they are part of the
            /// lookup contract, not just identifiers.
            /// </summary>
            public static string ACCESS_AUDIO_MESSAGE { get; } = "This test group has audio: every question and explanation can be read aloud to you. Unlock the audio to use learning by listening.";
            public static string ACTIVATE_SOFTWARE_TITLE { get; } = "Activate Ground School";
            public static string ALTERNATIVE_DOWNLOAD_CHECKBOX { get; } = "Use the alternative download server";
            public static string ALTERNATIVE_DOWNLOAD_CLOUD { get; } = "If the download does not start or stops, try the alternative download server.";
            public static string ANY_QUESTION_AVAILABLE_WARNING { get; } = "No question matches the chapters, codes and stacks you selected.";
            public static string AT_LEAST_ONE_QUESTION_UNANSWERED_WARNING { get; } = "At least one question is unanswered and will be graded as incorrect. Grade the test now?";
            public static string AUTOMATIC_UNLOCK_ERROR_TEXT { get; } = "The unlock server could not be reached. Check your internet connection and try again, or activate manually with the unlock code from your purchase e-mail.";
            public static string AUTOMATIC_UNLOCK_ERROR_TITLE { get; } = "Automatic unlock failed";
            public static string BACKUP_UNLOCK_CODE_TEXT { get; } = "Keep a copy of your unlock code in a safe place: you need it to unlock Ground School again on a new computer.";
            public static string BUY_NOW_TITLE { get; } = "Buy now";
            /// <summary>
            /// The URLs are ordinary string properties like the texts, so ForName can fetch them by
            /// name as well.
            /// </summary>
            public static string BUY_NOW_URL { get; } = "http://www.vendor-site.example/buy";
            public static string CATS_HELP_TEXT { get; } = "This screen mode looks and works like the testing computers at CATS testing centers, so nothing on test day is new to you. It is available when the test is unlocked and not yet graded.";
            public static string CATS_HELP_TITLE { get; } = "CATS testing center emulation";
            public static string CHECK_CREDENTIALS_WARNING { get; } = "To report your score, log in to your cloud account first (Main menu, Cloud).";
            public static string CLASSIFICATION_CODE_HELP_TEXT { get; } = "ACS codes come from the FAA Airman Certification Standards. Each code names the area of operation, task and element a question tests; your knowledge test report lists the codes of the questions you missed.";
            public static string CLASSIFICATION_CODE_NAME { get; } = "ACS code";
            public static string CONTENT_UPDATES_AVAILABLE_MESSAGE { get; } = "Your learning content has not been updated for more than 30 days. Check for updates now?";
            public static string DATA_IS_UPTODATE { get; } = "Your learning content is up to date.";
            public static string DELETE_ACCOUNT_CONFIRMATION { get; } = "Deleting your cloud account removes your saved sessions, progress and results from the cloud. The data on this computer stays.";
            /// <summary>
            /// The text carries a [%email%] token and &lt;b&gt; markup. Nothing in this class
            /// replaces the token or strips the markup, so whoever displays it has to do both.
            /// </summary>
            public static string DELETE_ACCOUNT_CONFIRMATION2ND { get; } = "The cloud account <b>[%email%]</b> and all of its data will be deleted. This cannot be undone.";
            public static string DELETE_ACCOUNT_CONFIRMATIONCHECKED { get; } = "I understand that my cloud data will be deleted for good.";
            public static string DELETE_ACCOUNT_SUCCESSFULL { get; } = "Your cloud account has been deleted.";
            public static string DELETE_SESSION_CONFIRMATION { get; } = "Delete the selected session?";
            public static string DEMO_MODE_TEXT { get; } = "Ground School runs in demo mode: you can study a sample of the questions of each test. Unlock it to study every question and use all features.";
            public static string DEMO_MODE_TITLE { get; } = "Demo mode";
            public static string DEMO_MODE_WARNING_2 { get; } = "Demo mode: only some of the questions are available. Unlock Ground School to study all of them.";
            public static string DIFFERENT_TEST_DEMO_MESSAGE { get; } = "This feature is not unlocked for the current test. Select the test you unlocked, or unlock this one.";
            public static string EMULATION_MODES_NOT_AVAILABLE_IN_DEMO_WARNING { get; } = "The testing center screen modes are not available in demo mode. Unlock Ground School to use them.";
            public static string EMULATION_MODES_NOT_AVAILABLE_IN_REVIEW_WARNING { get; } = "The testing center screen modes are not available while you review a graded test.";
            public static string EXPLANATION_TITLE { get; } = "Explanation";
            public static string FIGURE_MANIPULATION_HELP_TEXT { get; } = "Zoom with the mouse wheel or the zoom buttons, drag the figure to move it, and use full screen for a closer look. Click a figure in the list to show it.";
            public static string FIGURE_MANIPULATION_HELP_TITLE { get; } = "Working with figures";
            public static string HELPDESK_URL { get; } = "http://www.vendor-site.example/helpdesk";
            public static string LASERGRADE_HELP_TEXT { get; } = "This screen mode looks and works like the testing computers at PSI/Lasergrade testing centers, so nothing on test day is new to you. It is available when the test is unlocked and not yet graded.";
            public static string LASERGRADE_HELP_TITLE { get; } = "PSI/Lasergrade testing center emulation";
            public static string LEARNING_BY_LISTENING_FREE_MESSAGE { get; } = "Learning by listening is free for this test group. Install its audio from the update screen, then start again.";
            public static string LEARNING_CONTENT_FOR_GROUP_IS_INSTALLED { get; } = "The learning content of this test group is installed. Select a test and click Next.";
            /// <summary>
            /// The &lt;%GROUP_NAME%&gt; token uses angle brackets and percent signs, unlike the
            /// square-bracket [%email%] form above. Any replacement has to match each form exactly.
            /// </summary>
            public static string LEARNING_CONTENT_FOR_GROUP_IS_NOT_INSTALLED { get; } = "The learning content for <%GROUP_NAME%> is not installed yet. Install it to start studying.";
            /// <summary>
            /// The same &lt;%GROUP_NAME%&gt; token as the previous text; it is left unreplaced here
            /// too.
            /// </summary>
            public static string LEARNING_CONTENT_FOR_GROUP_IS_NOT_INSTALLED2 { get; } = "The learning content for <%GROUP_NAME%> is not installed. Install it now?";
            public static string LEARNING_CONTENT_IS_NOT_INSTALLED { get; } = "The learning content of this session's test is not installed. Install it from the update screen, then load the session again.";
            public static string LICENCE_INFO_TEXT { get; } = "One licence is for one person, who may install Ground School on his or her own computers. Please do not share your unlock code.";
            public static string LICENCE_INFO_TITLE { get; } = "Licence";
            public static string LOAD_AUTOSAVED_SESSION_CONFIRMATION { get; } = "Ground School was closed during a quiz. Continue where you left off?";
            public static string LOGOUT_SUCCESSFULL { get; } = "You are logged out of your cloud account.";
            public static string LOST_CODE_TITLE { get; } = "Lost your code?";
            public static string LOST_UNLOCK_CODE_TEXT { get; } = "Contact the help desk with the e-mail address of your purchase and we will send your unlock code again.";
            public static string LOST_UNLOCK_CODE_TITLE { get; } = "Lost unlock code";
            public static string MANUAL_ACTIVATION_TEXT { get; } = "Enter or paste the unlock code from your purchase e-mail exactly as written, then click Unlock.";
            public static string MANUAL_ACTIVATION_TITLE { get; } = "Manual activation";
            public static string MY_QUESTIONS_DEMO_MESSAGE { get; } = "My Questions, your own list of favourite questions, is available when Ground School is unlocked.";
            /// <summary>
            /// The &lt;%VERSION%&gt; token is left in place by this class; it is meant to be filled
            /// in before display.
            /// </summary>
            public static string NEW_VERSION_AVAILABLE_MESSAGE { get; } = "A new version of Ground School (<%VERSION%>) is available. Download it now?";
            public static string NOT_VALID_CONFETTI_ALERT { get; } = "This unlock code is not valid. Check it against your purchase e-mail and try again.";
            public static string NO_QUESTIONS_FOR_CURRENT_SETTINGS { get; } = "No question matches the current study options. Change the options or the question selection.";
            public static string PERFORM_UPDATE_BEFORE_LISTENING { get; } = "The audio of this test is missing or out of date. Update the learning content before you use learning by listening.";
            public static string PRINT_EMPTY_FIGURES_LIST_WARNING { get; } = "Select at least one figure to print.";
            public static string PROGRESS_CHAPTER_HELP_TEXT { get; } = "The bar beside each chapter shows how its questions are spread over the five stacks, from stack 1 (new or missed) to stack 5 (learned).";
            public static string PROGRESS_GRAPH_HELP_TEXT { get; } = "The chart shows how your questions are spread over the five stacks. Your goal is to move every question up to stack 5.";
            public static string QUESTION_LOOKUP_DEMO_MESSAGE { get; } = "Question lookup is available when Ground School is unlocked.";
            public static string QUESTION_SELECTION_HELP_TEXT { get; } = "Choose the chapters (or ACS codes) and the stacks to study. Only questions that match every choice are asked; the counts show how many remain.";
            public static string QUESTION_STACKS_HELP_TEXT { get; } = "Every question sits in one of five stacks. New questions start in stack 1. With automatic moves on, a correct answer moves a question one stack up and a wrong one moves it down, so stack 5 holds what you know well. You can also move questions yourself. Study the lower stacks first.";
            public static string QUESTION_STACKS_HELP_TITLE { get; } = "Question stacks";
            public static string QUIZ_FEATURES_HELP_TEXT { get; } = "Answer with the mouse or the keys A-E or 1-5. Move between questions with the arrows or the question list, mark a question to come back to it, and star it to add it to My Questions. Figures and the explanation open beside the question. Grade the test when you are done.";
            public static string REDOWNLOAD_ALL { get; } = "All learning content of this test group will be downloaded again. This can take several minutes. Continue?";
            public static string REDUCE_SIMILAR_QUESTIONS_TEXT { get; } = "Many questions differ only in their numbers or figures. With this option on, only one of each set of similar questions is asked, so you cover more topics in less time.";
            public static string REDUCE_SIMILAR_QUESTIONS_TITLE { get; } = "Reduce similar questions";
            public static string REPORT_TEST_RESULT { get; } = "Report this score to your study status in the cloud, where your instructor can see it?";
            public static string RESET_PROGRESS_CONFIRMATION { get; } = "Reset your progress? The saved results of every test of this group are deleted; your question stacks stay as they are. This cannot be undone.";
            public static string RESULTS_SUCCESSFULLY_UPLOADED { get; } = "Your score has been reported.";
            public static string RESULTS_UNKNOWN_ERROR { get; } = "Your score could not be reported. Please try again later.";
            public static string RETURN_TO_SELECTION_SCREEN { get; } = "Return to the selection screen";
            public static string SCOREREPORTING_WHATISTHIS { get; } = "Score reporting sends your test results to the study status of your cloud account, where you and your instructor can follow your progress.";
            public static string SELECT_ALL_AVAILABLE_QUESTIONS { get; } = "Select all available questions";
            public static string SESSION_SUCCESSFULLY_SAVED { get; } = "Your session has been saved.";
            public static string SHOW_ANSWERS_HELP_TEXT { get; } = "Choose when Ground School shows whether your answer is correct, and its explanation: right after each answer, or only after you grade the test.";
            public static string SHOW_ANSWERS_HELP_TITLE { get; } = "Show answers";
            public static string SHOW_EXPLANATION_HELP_TEXT { get; } = "Choose whether the explanation opens by itself as soon as the answer is shown: after every answer, only after an incorrect one, or only after a correct one.";
            public static string SHOW_EXPLANATION_HELP_TITLE { get; } = "Show explanation";
            public static string SHUFFLE_ANSWERS_HELP_TEXT { get; } = "Ask the questions, and list their answers, in a random order, so that you learn the content and not the position of the correct answer.";
            public static string SHUFFLE_ANSWERS_HELP_TITLE { get; } = "Shuffle";
            public static string SIGNOFF_MODE_ENABLED_MESSAGE { get; } = "Signoff mode is on: take the 100-question simulated test. With a passing score you can print the instructor signoff.";
            public static string SIMULATED_TEST_MODE_HELP_TEXT { get; } = "A simulated test works like the real knowledge test: the same number of questions and time limit, no answers until you grade, and a score that tells you whether you would pass.";
            public static string SIMULATED_TEST_MODE_HELP_TITLE { get; } = "Simulated test";
            public static string SINGNOFF_URL { get; } = "http://www.vendor-site.example/signoff";
            public static string SUBJECT_AREAS_HELP_TEXT { get; } = "The questions of a simulated test are drawn from every subject area in the proportions of the real test.";
            public static string SUBJECT_AREAS_HELP_TITLE { get; } = "Subject areas";
            public static string SUPPRESS_DUPLICATES_HELP_TEXT { get; } = "Print each question and figure only once, even when it appears more than once in the session.";
            public static string SUPPRESS_DUPLICATES_HELP_TITLE { get; } = "Suppress duplicates";
            public static string SYNC_SESSIONS_HELP_TEXT { get; } = "Sessions saved in the cloud are available on every computer where you log in to your cloud account. Sessions saved locally stay on this computer.";
            public static string TAKING { get; } = "Read each question carefully and choose the best answer. A question that refers to a figure shows it beside the question. When you are done, grade the test to see your score and the areas to study.";
            public static string TEST_GROUP_SUCCESFULLY_INSTALLED { get; } = "The learning content has been installed. You can start studying.";
            public static string TEST_STUDY_MODE_HELP_TEXT { get; } = "In learning mode you study at your own pace, with answers and explanations as you go. A simulated test works like the real knowledge test. The options below shape your session.";
            public static string TEST_TIMER_HELP_TEXT { get; } = "The timer shows the time left in a simulated test, or how long you have studied. Hide it if it distracts you; the time still counts.";
            public static string TEST_TIMER_HELP_TITLE { get; } = "Test timer";
            public static string TRY_NOT_TO_PRESENT_HELP_TEXT { get; } = "With this option on, questions you have already answered correctly are asked last, so new and missed questions come first.";
            public static string TRY_NOT_TO_PRESENT_HELP_TITLE { get; } = "Questions you know";
            public static string UNLOCK_ANOTHER_TEST_TEXT { get; } = "Each test is unlocked with its own code. Enter the code of the other test you bought to unlock it too.";
            public static string UNLOCK_ANOTHER_TEST_TITLE { get; } = "Unlock another test";
            public static string UNLOCK_AUDIO_REMINDER { get; } = "Audio is available for this test group: unlock it to listen to every question and explanation.";
            public static string UNLOCK_SUCCESS_TEXT { get; } = "Thank you! Ground School is unlocked: every question and feature is now available.";
            public static string UNLOCK_SUCCESS_TITLE { get; } = "Unlocked";
            public static string UPDATE_CONFIRMATION_MESSAGE { get; } = "Updates are available for these test groups. Install them now?";
            public static string UPDATE_INSTRUCTIONS { get; } = "Select the test groups to install or update and click Update. Keep Ground School open until the download is finished.";
            public static string UPDATE_SUCCESSFULL { get; } = "The learning content has been updated.";
            public static string WHY_DISABLED_HELP_TEXT { get; } = "Some options do not apply to the current study mode or selection; a simulated test, for example, hides the answers until you grade. Change the mode or the selection to enable them.";
            public static string WHY_DISABLED_HELP_TITLE { get; } = "Why is this disabled?";
        }

        /// <summary>
        /// Image lookup, unlike Sounds, confirms that the file exists before returning its path.
        /// </summary>
        public static class Images
        {
            /// <summary>The full path of Assets/Images/&lt;name&gt;.png, "" when there is no such file.</summary>
            public static string ForName(string imageName)
            {
                // ".png" is always appended, so callers pass the bare name. "logo" resolves to
                // <AssetsFolder>/Images/logo.png. Passing "logo.png" looks for logo.png.png, which
                // fails the existence check and yields "".
                var path = Path.Combine(ApplicationData.Instance.AssetsFolder, "Images", imageName + ".png");
                // The file system is checked on every call, with no caching, so a file added or
                // removed later is seen on the next call. Returning "" rather than null lets
                // callers test the result with string.IsNullOrEmpty.
                return File.Exists(path) ? path : "";
            }
        }

        /// <summary>
        /// Sound paths are built without checking that the file exists, so a missing .wav still
        /// yields a full path. Whatever plays the sound meets the missing file only then.
        /// </summary>
        public static class Sounds
        {
            /// <summary>
            /// Each sound property builds its path again on every read, so it reflects the assets
            /// folder at that time. The five names map to files of the same lowercase name in the
            /// Sounds folder.
            /// </summary>
            public static string FAVORITE => Sound("favorite");
            public static string CORRECT => Sound("correct");
            public static string INCORRECT => Sound("incorrect");
            public static string PASSED => Sound("passed");
            public static string FAILED => Sound("failed");

            /// <summary>
            /// ".wav" is appended to the bare name, so "correct" becomes
            /// &lt;AssetsFolder&gt;/Sounds/correct.wav.
            /// </summary>
            private static string Sound(string name) => Path.Combine(ApplicationData.Instance.AssetsFolder, "Sounds", name + ".wav");
        }
    }
}
