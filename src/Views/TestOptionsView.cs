/*
 * Backs the study-options page: the JavaScript page calls the tagged methods, each changes the
 * StudyMode on the session taken in TestOptionsView_Loaded, and most then send the whole session
 * back through UpdateAdvancedMode. Loaded must run first, because it assigns the session field
 * that every other handler reads. Several handlers force combinations of options, for example
 * ShowUntilCorrect turns answer display to Never. Go checks the audio preconditions, then filters
 * questions in the background into SessionManager.Current and opens the quiz. Enabling sign-off
 * replaces the study mode with a 100-question SimulatedTestMode.
 */
using System.Collections.Generic;
using CommonLibrary.Exceptions;
using CommonLibrary.Extensions;
using CommonLibrary.Thread;
using DSWebAppFramework.Common;
using DSWebAppFramework.DSWindow;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Ralrevia;
using GroundSchool.Core.QuestionFilter;
using TinyIoC;

namespace GroundSchool.Views
{
    /// <summary>
    /// Registers itself as ViewUpdateReceiver on the buy-audio and unlock views it opens, so those
    /// views can call ViewUpdated to refresh the purchase flags on this page.
    /// </summary>
    public class TestOptionsView : DSView, IViewUpdateReceiver
    {
        /// <summary>
        /// Assigned only in TestOptionsView_Loaded; every other handler dereferences it, so they
        /// depend on the page having raised StudyMode.Loaded first.
        /// </summary>
        private StudySession session;
        private readonly ISignoffService signoffService;
        private readonly ISiteLicenseService siteLicenseService;

        /// <summary>
        /// Services come from the TinyIoC container, so both must be registered before this view is
        /// constructed.
        /// </summary>
        public TestOptionsView(IDSWindowController viewManager)
            : base(viewManager)
        {
            this.signoffService = TinyIoCContainer.Current.Resolve<ISignoffService>();
            this.siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }

        #region JavaScript Methods

        [DSJavascriptMethod("StudyMode.Loaded")]
        public void TestOptionsView_Loaded()
        {
            session = SessionManager.Current;

            // Decides only whether the page offers the full simulated test;
            // TestOptionsView_EnableSignoffMode asks CanEnable again before actually switching
            // modes.
            Result canEnable = signoffService.CanEnable(session);

            var call = DSCallConfig.SetMethod("testOptionsView_Initialize")
                .AddParam("session", session.ToJson())
                .AddParam("helpText", RalreviaHelper.TextConstants.TEST_STUDY_MODE_HELP_TEXT)
                .AddParam("isAudioPurchased", ApplicationData.Instance.IsAudioPurchased())
                .AddParam("isAudioFree", Audio.IsAudioFree())
                .AddParam("isSimilarQuestionsEnabled", Setting.IsSimilarQuestionsEnabled)
                .AddParam("isFullSimulatedTest", canEnable.IsSuccess)
                .AddParam("family", Setting.FamilyName)
                .AddParam("group", Group.GetById(Setting.GroupId).ToJson());

            call.Run(this);
        }

        /// <summary>
        /// Any manual option change by default clears IsSignoffEnabled, because the edited options
        /// no longer match the simulated test setup; TestOptionsView_EnableSignoffMode passes false
        /// so the flag it just set survives. The full session JSON is sent so the page can redraw
        /// every control from one state.
        /// </summary>
        private void UpdateAdvancedMode(bool affectOther = true)
        {
            if (affectOther)
            {
                session.IsSignoffEnabled = false;
            }

            var call = DSCallConfig.SetMethod("updateAdvancedMode")
                .AddParam("session", session.ToJson());

            call.Run(this);
        }
        
        [DSJavascriptMethod("StudyMode.StudyModeChanged")]
        public void TestOptionsView_StudyModeChanged(int variant)
        {
            // Replaces the whole StudyMode object, so sub-options chosen earlier are replaced by
            // whatever the mode returned by GetStudyMode carries.
            session.StudyMode = StudyMode.GetStudyMode((StudyMode.Variant) variant);
            UpdateAdvancedMode();
        }
        
        [DSJavascriptMethod("StudyMode.QuestionToAskChanged")]
        public void TestOptionsView_QuestionToAskChanged(int variant)
        {
            session.StudyMode.QuestionsToAskVariant = (StudyMode.QuestionsToAskOption) variant;
            UpdateAdvancedMode();
        }

        [DSJavascriptMethod("StudyMode.AskingVariantChanged")]
        public void TestOptionsView_AskingVariantChanged(int variant)
        {
            session.StudyMode.KeepAskingVariant = (StudyMode.KeepAskingOption) variant;

            // ShowUntilCorrect cannot be combined with RandomLearnMode or with showing answers:
            // choosing it while shuffle is RandomLearnMode turns shuffle to Straight, and answers
            // to Never in every case.
            if (session.StudyMode.KeepAskingVariant == StudyMode.KeepAskingOption.ShowUntilCorrect)
            {
                if (session.StudyMode.ShuffleVariant == StudyMode.ShuffleOption.RandomLearnMode)
                {
                    session.StudyMode.ShuffleVariant = StudyMode.ShuffleOption.Straight;
                }
                session.StudyMode.ShowAnswersVariant = StudyMode.ShowAnswersOption.Never;
            }

            UpdateAdvancedMode();
        }
        
        [DSJavascriptMethod("StudyMode.SpecificNumberChanged")]
        public void TestOptionsView_SpecificNumberChanged(int value)
        {
            // The value is stored as given, with no range check here.
            session.StudyMode.NumberOfQuestions = value;
            UpdateAdvancedMode();
        }
        
        [DSJavascriptMethod("StudyMode.ShowQuestionOnceChanged")]
        public void TestOptionsView_ShowQuestionOnceChanged()
        {
            // Toggles instead of taking a value, so each page event must match exactly one
            // checkbox change or the session and page disagree.
            session.StudyMode.ShowQuestionOnce = !session.StudyMode.ShowQuestionOnce;
            UpdateAdvancedMode();
        }

        [DSJavascriptMethod("StudyMode.MinimizeSimilarQuestionsChanged")]
        public void TestOptionsView_MinimizeSimilarQuestionsChanged()
        {
            // Unlike most handlers this one does not call UpdateAdvancedMode, so the sign-off flag
            // is kept and the page is not redrawn.
            session.StudyMode.MinimizeSimilarQuestions = !session.StudyMode.MinimizeSimilarQuestions;
        }
        
        [DSJavascriptMethod("StudyMode.ShuffleOptionChanged")]
        public void TestOptionsView_ShuffleOptionChanged(int variant)
        {
            session.StudyMode.ShuffleVariant = (StudyMode.ShuffleOption)variant;

            // RandomLearnMode forces answer display to Never; other shuffle choices leave it as it
            // was.
            if (session.StudyMode.ShuffleVariant == StudyMode.ShuffleOption.RandomLearnMode)
            {
                session.StudyMode.ShowAnswersVariant = StudyMode.ShowAnswersOption.Never;
            }

            UpdateAdvancedMode();
        }

        [DSJavascriptMethod("StudyMode.ShowAnswerOptionChanged")]
        public void TestOptionsView_ShowAnswerOptionChanged(int variant)
        {
            session.StudyMode.ShowAnswersVariant = (StudyMode.ShowAnswersOption) variant;
            UpdateAdvancedMode();
        }
        
        [DSJavascriptMethod("StudyMode.ShowExplanationImmediatelyChanged")]
        public void TestOptionsView_ShowExplanationImmediatelyChanged()
        {
            session.StudyMode.ShowExplanationImmediately = !session.StudyMode.ShowExplanationImmediately;
            UpdateAdvancedMode();
        }
        
        [DSJavascriptMethod("StudyMode.LearningByListeningChanged")]
        public void TestOptionsView_LearningByListeningChanged()
        {
            session.StudyMode.LearningByListening = !session.StudyMode.LearningByListening;
            
            // The lines below run whether listening was switched on or off: ShowUntilCorrect drops
            // to AskEachQuestionOnce, shuffle becomes RandomLearnMode and answers Never.
            if (session.StudyMode.KeepAskingVariant == StudyMode.KeepAskingOption.ShowUntilCorrect)
            {
                session.StudyMode.KeepAskingVariant = StudyMode.KeepAskingOption.AskEachQuestionOnce;
            }
            session.StudyMode.ShuffleVariant = StudyMode.ShuffleOption.RandomLearnMode;
            session.StudyMode.ShowAnswersVariant = StudyMode.ShowAnswersOption.Never;
            
            UpdateAdvancedMode();
        }

        [DSJavascriptMethod("StudyMode.ShowExplanationChanged")]
        public void TestOptionsView_ShowExplanationChanged(int variant)
        {
            // Like the similar-questions toggle, this stores the choice without redrawing the page
            // or clearing sign-off.
            session.StudyMode.ShowExplanationVariant = (StudyMode.ShowExplanationOption)variant;
        }

        [DSJavascriptMethod("StudyMode.ShowHelp")]
        public void TestOptionsView_ShowHelp(string helpTopic)
        {
            // Trimmed and upper-cased so the page's topic keys match whatever their case or
            // surrounding spaces; e.g. " shuffleOptions" becomes SHUFFLEOPTIONS.
            helpTopic = helpTopic.Trim().ToUpperInvariant();

            string helpTitle = string.Empty;
            string helpText = string.Empty;

            switch (helpTopic)
            {
                case "TESTMODESELECTION":
                    helpTitle = RalreviaHelper.TextConstants.SUBJECT_AREAS_HELP_TITLE;
                    helpText = RalreviaHelper.TextConstants.SUBJECT_AREAS_HELP_TEXT;
                    break;
                case "WHYSOMEOPTIONSDISABLED":
                    helpTitle = RalreviaHelper.TextConstants.WHY_DISABLED_HELP_TITLE;
                    helpText = RalreviaHelper.TextConstants.WHY_DISABLED_HELP_TEXT;
                    break;
                case "TRYNOTTOPRESENTSAMEQUESTION":
                    helpTitle = RalreviaHelper.TextConstants.TRY_NOT_TO_PRESENT_HELP_TITLE;
                    helpText = RalreviaHelper.TextConstants.TRY_NOT_TO_PRESENT_HELP_TEXT;
                    break;
                case "TRYTOMININIMIZESIMILARQUESTION":
                    helpTitle = RalreviaHelper.TextConstants.REDUCE_SIMILAR_QUESTIONS_TITLE;
                    helpText = RalreviaHelper.TextConstants.REDUCE_SIMILAR_QUESTIONS_TEXT;
                    break;
                case "SHUFFLEOPTIONS":
                    helpTitle = RalreviaHelper.TextConstants.SHUFFLE_ANSWERS_HELP_TITLE;
                    helpText = RalreviaHelper.TextConstants.SHUFFLE_ANSWERS_HELP_TEXT;
                    break;
                case "SHOWANSWERSOPTION":
                    helpTitle = RalreviaHelper.TextConstants.SHOW_ANSWERS_HELP_TITLE;
                    helpText = RalreviaHelper.TextConstants.SHOW_ANSWERS_HELP_TEXT;
                    break;
                case "SHOWEXPLANATIONOPTION":
                    helpTitle = RalreviaHelper.TextConstants.SHOW_EXPLANATION_HELP_TITLE;
                    helpText = RalreviaHelper.TextConstants.SHOW_EXPLANATION_HELP_TEXT;
                    break;
                case "SIMULATETTESTMODE":
                    helpTitle = RalreviaHelper.TextConstants.SIMULATED_TEST_MODE_HELP_TITLE;
                    helpText = RalreviaHelper.TextConstants.SIMULATED_TEST_MODE_HELP_TEXT;
                    break;
                // Unknown topics still open the help window, with a not-found title and text.
                default:
                    helpTitle = "Help Topic Not Found";
                    helpText = "The help topic you selected was not found";
                    break;
            }

            var helpView = new HelpView(GSWindow.ViewManager)
            {
                HelpTitle = helpTitle,
                HelpText = helpText
            };

            helpView.ShowModal(1024, 768);
        }

        [DSJavascriptMethod("StudyMode.Back")]
        public void TestOptionsView_Back()
        {
            Close();
            // Sign-off is cleared on leaving, so the question selection view and any later visit
            // start from a normal study mode.
            session.IsSignoffEnabled = false;

            var questionSelectionView = new QuestionSelectionView(GSWindow.ViewManager);
            questionSelectionView.ShowModal(1024, 768);
        }

        [DSJavascriptMethod("StudyMode.Go")]
        public void TestOptionsView_Go()
        {
            // Checks run only when LearningByListening is on: purchase first, then whether audio
            // is available; either one stops Go before any filtering.
            if (ShouldPurchaseAudio())
            {
                // When audio is free there is nothing to buy, so a message replaces the buy view.
                if (Audio.IsAudioFree())
                {
                    ShowMessage("Ground School", RalreviaHelper.TextConstants.LEARNING_BY_LISTENING_FREE_MESSAGE, "Close");
                }
                else
                {
                    TestOptionsView_ShowAudioBuyView();
                }
                
                return;
            }

            if (ShouldUpdateAudio())
            {
                ShowMessage("Ground School", RalreviaHelper.TextConstants.PERFORM_UPDATE_BEFORE_LISTENING, "Close");
                return;
            }

            // Filtering runs off the calling thread with the progress dialog shown inside the
            // background work.
            DSThread.RunInBackground(() =>
            {
                ShowProgressDialog("Please wait...");

                List<ICriteria> criteriaList = CriteriesHelper.GetCriteriaListForSelectedOptions();

                // Reads the listening flag from SessionManager.Current rather than from the
                // session field.
                if (SessionManager.Current.StudyMode.LearningByListening)
                {
                    // audio must play along with asking the question so
                    // filter questions by only those with audio
                    var audioCriteria = new AudioCriteria();
                    criteriaList.Add(audioCriteria);

                    // Sound is switched off for listening mode, where the question audio plays
                    // anyway.
                    SessionManager.Current.SoundOn = false;
                }

                SessionManager.Current.Questions = Question.Filter(criteriaList, SessionManager.Current.TestId);
                // Shuffling happens after filtering, so it orders only the questions that passed
                // every criterion.
                SessionManager.Current.ShuffleQuestions();

                // An empty result leaves this view open with a message and saves nothing.
                if (SessionManager.Current.Questions.Length > 0)
                {
                    // Saved as the default before the view closes, so the chosen options persist
                    // for the next session.
                    SessionManager.SaveDefault();

                    Close();

                    var quizView = new QuizView(GSWindow.ViewManager);
                    quizView.ShowFullscreen();
                }
                else
                {
                    ShowMessage("Ground School", RalreviaHelper.TextConstants.NO_QUESTIONS_FOR_CURRENT_SETTINGS, "Close");
                }

                // Reached on both branches, so the dialog is hidden whether the quiz opened or
                // not.
                HideProgressDialog();
            });
        }

        [DSJavascriptMethod("StudyMode.ShowAudioBuyView")]
        public void TestOptionsView_ShowAudioBuyView()
        {
            var buyAudioView = new BuyAudioView(GSWindow.ViewManager);
            buyAudioView.ViewUpdateReceiver = this;
            buyAudioView.ShowModal(1030, 826);
        }

        private bool ShouldUpdateAudio()
        {
            return session.StudyMode.LearningByListening && !Audio.IsAvailable;
        }

        private bool ShouldPurchaseAudio()
        {
            // Returns false when listening is off, so no purchase is demanded for plain study.
            return session.StudyMode.LearningByListening ? !ApplicationData.Instance.IsAudioPurchased() : false;
        }

        [DSJavascriptMethod("StudyMode.ShowSignoffInfo")]
        public void TestOptionsView_ShowSignoffInfo()
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.OpenWithAssociatedProgram, RalreviaHelper.TextConstants.SINGNOFF_URL);
        }

        [DSJavascriptMethod("StudyMode.EnableSignoffMode")]
        public void TestOptionsView_EnableSignoffMode()
        {
            DSThread.RunInBackground(() =>
            {
                ShowProgressDialog("Please wait...");

                Result canEnable = signoffService.CanEnable(session);

                // On failure nothing in the session changes and the service's error text is shown
                // instead.
                if (canEnable.IsSuccess)
                {
                    session.IsSignoffEnabled = true;
                    session.StudyMode = new SimulatedTestMode();
                    // Sets 100 questions on the new SimulatedTestMode.
                    session.StudyMode.NumberOfQuestions = 100;
                    // false keeps the IsSignoffEnabled set two lines above.
                    UpdateAdvancedMode(false);
                }

                ShowMessage("Ground School",
                    canEnable.IsSuccess ? RalreviaHelper.TextConstants.SIGNOFF_MODE_ENABLED_MESSAGE : canEnable.Error, "Close");
                HideProgressDialog();
            });
        }

        [DSJavascriptMethod("StudyMode.Close")]
        public void TestOptionsView_Close()
        {
            Close();
        }

        /// <summary>
        /// Not tagged for JavaScript; reached from the menu, and registers this view so a completed
        /// unlock refreshes the page through ViewUpdated.
        /// </summary>
        public void MenuView_ShowUnlockView()
        {
            var unlockView = new UnlockView(GSWindow.ViewManager);
            unlockView.ViewUpdateReceiver = this;
            unlockView.ShowModal(1024, 768);
        }

        /// <summary>
        /// async void: the view closes and the progress dialog shows before logout is awaited, then
        /// the main menu opens full screen.
        /// </summary>
        public async void MenuView_LogOut()
        {
            Close();

            ShowProgressDialog("Please wait...");
            await siteLicenseService.LogOutAsync();
            HideProgressDialog();

            new MenuView(GSWindow.ViewManager).ShowFullscreen();
        }

        /// <summary>
        /// Refreshes only the audio purchase flags, the group and the ticker text; the session and
        /// study options are not resent.
        /// </summary>
        public void ViewUpdated()
        {
            var call = DSCallConfig.SetMethod("testOptionsView_ViewUpdated")
                .AddParam("isAudioPurchased", ApplicationData.Instance.IsAudioPurchased())
                .AddParam("isAudioFree", Audio.IsAudioFree());

            call.AddParam("group", Group.GetById(Setting.GroupId).ToJson())
                .AddParam("TICKER_TEXT", RalreviaHelper.TextConstants.TICKER_TEXT);

            call.Run(this);
        }

        #endregion
    }
}
