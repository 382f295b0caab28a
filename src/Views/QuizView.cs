/*
 * Runs a quiz screen whose interface is an HTML page chosen by ViewPath; the class sends updates
 * to that page by naming page functions through DSCallConfig and running them against this view.
 * QuizView_Loaded builds a QuizAdapter over the current session, subscribes to its quiz and time
 * events, sends the whole starting state in one quizView_Initialize call, and then shows the first
 * quiz. Navigation goes through DisplayNextQuiz, which picks either a listening path that plays
 * audio and can loop, or a normal path that grades once no quiz is left. Answering, grading, stack
 * moves and the exit flows all use the adapter, session and study mode fields set during loading,
 * so every handler depends on QuizView_Loaded having run first. Confirmation dialogs report the
 * pressed button's index to a named callback method, which maps that index back to an action.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CommonLibrary;
using CommonLibrary.Extensions;
using CommonLibrary.Media;
using CommonLibrary.Thread;
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Ralrevia;
using GroundSchool.Core.Unlock;
using TinyIoC;
using static GroundSchool.Core.Ralrevia.RalreviaHelper;

namespace GroundSchool.Views
{
    /// <summary>
    /// Implements IViewUpdateReceiver so that an UnlockView opened from this screen can call
    /// ViewUpdated and refresh the group and ticker shown on the page.
    /// </summary>
    public class QuizView : DSView, IViewUpdateReceiver
    {
        /// <summary>
        /// Set in QuizView_Loaded on a background thread and null before that; every later handler
        /// reads it.
        /// </summary>
        private QuizAdapter quizAdapter;
        /// <summary>
        /// Turns a quiz into the HTML content that RenderQuiz passes to the page.
        /// </summary>
        private IQuizRenderer<string> quizRenderer;
        /// <summary>
        /// Taken from SessionManager.Current during loading, so it stays the session object that
        /// was current at that moment.
        /// </summary>
        private StudySession session;
        /// <summary>
        /// Shared by reference with the session; QuizView_ReviewVariantChanged changes it in place
        /// before saving.
        /// </summary>
        private StudyMode studyMode;

        /// <summary>
        /// Only flipped by QuizView_ToggleExplanationMode; nothing in this class reads it.
        /// </summary>
        public bool IsFullscreenExplanation;
        /// <summary>
        /// Only flipped by QuizView_ToogleFigureMode; nothing in this class reads it.
        /// </summary>
        public bool IsFullscreenFigure;
        private readonly ISiteLicenseService siteLicenseService;
        private readonly ISettingCloudService settingCloudService;
        private readonly ILanguageService languageService;

        /// <summary>
        /// Reads SessionManager.Current and not the studyMode field, because the page path can be
        /// needed before QuizView_Loaded has set that field; listening mode gets its own page.
        /// </summary>
        public override string ViewPath { get { return SessionManager.Current.StudyMode.LearningByListening ? Path.Combine(DSResources.ResourcesPath, "Assets", "dauntless", "Views", "QuizView", "LearningByListening.html")
            : Path.Combine(DSResources.ResourcesPath, "Assets", "dauntless", "Views", "QuizView", "QuizView.html"); } }

        /// <summary>
        /// The three services come from the TinyIoC container when the view is built, so they must
        /// be registered before any QuizView is created.
        /// </summary>
        public QuizView(IDSWindowController viewManager) : base(viewManager)
        {
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
            settingCloudService = TinyIoCContainer.Current.Resolve<ISettingCloudService>();
            languageService = TinyIoCContainer.Current.Resolve<ILanguageService>();
        }

        public void QuizView_Loaded()
        {
            // The window title is changed on the main thread, while the rest of loading runs in
            // the background.
            GSWindow.Instance.InvokeOnMainThread(() =>
            {
                GSWindow.Instance.Title = UserSetting.ApplicationTitle;
            });

            // All setup runs off the main thread between a progress dialog being shown and hidden,
            // so the dialog covers the building of the quiz list and the first render.
            DSThread.RunInBackground(() =>
            {
                ShowProgressDialog("Please wait...");

                session = SessionManager.Current;
                studyMode = session.StudyMode;
                quizAdapter = new QuizAdapter(session);
                // Both handlers are attached before the first MoveNext in DisplayNextQuiz, so
                // changes made while the first quiz is shown already reach the page.
                quizAdapter.QuizChanged += QuizAdapter_QuizChanged;
                quizAdapter.TimeChanged += QuizAdapter_TimeChanged;
                quizRenderer = new HtmlQuizRenderer(session);

                // This runs before DisplayNextQuiz, so the page already holds the quiz list,
                // figures, configuration and screen mode when the first quiz is rendered;
                // EnsureQuizScreenMode may reset the stored mode as a side effect.
                DSCallConfig.SetMethod("quizView_Initialize")
                    .AddParam("session", SessionManager.Current.ToJson())
                    .AddParam("viewConfiguration", GetViewConfigurationJson())
                    .AddParam("quizList", quizAdapter.GetQuizListJson())
                    .AddParam("figuresList", ReferenceImagesCollection.Instance.ToJson())
                    .AddParam("showTimer", UserSetting.ShowTimer)
                    .AddParam("quizScreenMode", EnsureQuizScreenMode())
                    .AddParam("isSiteLicense", UnlockManager.Instance.IsSiteLicense)
                    .AddParam("isSiteLicenseLoggedIn", siteLicenseService.IsLoggedIn)
                    .AddParam("userEmail", GetInitialEmailValue())
                    .AddParam("family", Setting.FamilyName)
                    .AddParam("TICKER_TEXT", TextConstants.TICKER_TEXT)
                    .AddParam("testName", SessionManager.Current.TestName)
                    .Run(this);

                // In listening mode this also starts audio for the first question, subject to the
                // checks in PlayQuestionIfNeeded.
                DisplayNextQuiz();
                // The listening controls are set up after the first quiz is shown and get the
                // auto-advance and loop settings as they are stored right now.
                if (studyMode.LearningByListening)
                {
                    DSCallConfig.SetMethod("learningByListening_Initialize")
                        .AddParam("autoAdvanceMode", UserSetting.AudioAutoAdvance)
                        .AddParam("loopToBeginning", UserSetting.AudioLoopToBeginning)
                        .Run(this);
                }

                HideProgressDialog();
            });
        }

        /// <summary>
        /// Builds one JSON object with three members: explanation (visible, title, font size),
        /// about (visible, title, content) and question (font size only), with both font sizes read
        /// from user settings at call time.
        /// </summary>
        public string GetViewConfigurationJson()
        {
            var builder = new JsonBuilder();
            builder.WriteObject(jb => jb.WriteObject("explanation", explanation => explanation
                    .WriteProperty("visible", true)
                    .WriteProperty("title", TextConstants.EXPLANATION_TITLE)
                    .WriteProperty("fontSize", UserSetting.QuizExplanationFontSize))
                .WriteObject("about", about => about
                    .WriteProperty("visible", true)
                    .WriteProperty("title", "The Test")
                    .WriteProperty("content", TextConstants.TAKING))
                .WriteObject("question", question => question.WriteProperty("fontSize", UserSetting.QuizQuestionFontSize)));
            return builder.ToString();
        }

        /// <summary>
        /// The event carries only a quiz id, so the quiz is looked up again; ids the adapter no
        /// longer resolves are ignored.
        /// </summary>
        private void QuizAdapter_QuizChanged(object sender, QuizEventArgs e)
        {
            var quiz = quizAdapter.GetQuizById(e.QuizId);
            if (quiz != null) QuizChanged(quiz, e.Removed);
        }

        /// <summary>
        /// Refreshes every panel for one quiz in a fixed order and then autosaves the session, so
        /// each change reported by the adapter or made by QuizView_SelectQuiz is saved.
        /// </summary>
        private void QuizChanged(Quiz quiz, bool removed = false)
        {
            UpdateQuizList(quiz, removed);
            UpdateExplanation(quiz);
            UpdateReferenceFigures(quiz);
            UpdateSectionLabels(quiz);
            UpdateNavigationControls(quiz);
            UpdateLanguageControls(quiz);

            // Audio controls exist only on the listening page, so they are updated only in that
            // mode.
            if (studyMode.LearningByListening)
            {
                UpdateAudioControls();
            }

            SessionManager.Autosave();
        }

        /// <summary>
        /// Each timer tick is passed to the page from a background thread, so the adapter's event
        /// thread does not wait on the page call.
        /// </summary>
        private void QuizAdapter_TimeChanged(object sender, TimeEventArgs e)
        {
            DSThread.RunInBackground(() => DSCallConfig.SetMethod("quizView_UpdateTimeLabel").AddParam("timeText", e.TimeText).Run(this));
        }

        /// <summary>
        /// Single entry point for "next": the buttons, answering, audio auto-advance, quiz
        /// selection and dialog callbacks all come here, and the study mode decides which path
        /// runs.
        /// </summary>
        public void DisplayNextQuiz()
        {
            if (studyMode.LearningByListening)
            {
                DisplayNextQuizListening();
                return;
            }

            DisplayNextQuizNormal();
        }

        /// <summary>
        /// Moves forward unless the adapter is on the last quiz and auto-advance is on. Example:
        /// last quiz with auto-advance off still calls MoveNext; last quiz with auto-advance on
        /// resets the adapter and then either starts over or asks the user what to do.
        /// </summary>
        private void DisplayNextQuizListening()
        {
            if (!quizAdapter.IsLast || !UserSetting.AudioAutoAdvance)
            {
                var quiz = quizAdapter.MoveNext();
                RenderQuiz(quiz);
                PlayQuestionIfNeeded(quiz);
            }
            else
            {
                // The reset happens before the dialog, so choosing "Start again" in
                // QuizView_QuestionReachedEndCallback continues from the reset position.
                quizAdapter.Reset();
                if (UserSetting.AudioAutoAdvance && UserSetting.AudioLoopToBeginning)
                {
                    // Recursion after Reset; with both auto-advance and loop on this starts again
                    // from the beginning.
                    DisplayNextQuiz();
                }
                else
                {
                    ShowConfirmationDialog("Ground School", 
                        "You have now reached the end of this question set.", 
                        QuizView_QuestionReachedEndCallback,
                        new[] { "Return to Main Menu", "Start again at first Question" });
                }
            }
        }

        /// <summary>
        /// Button index from the end-of-set dialog: 0 goes to the menu flow (which may ask for
        /// confirmation), 1 continues from the position set by the earlier Reset, and any other
        /// index does nothing.
        /// </summary>
        public void QuizView_QuestionReachedEndCallback(int variant)
        {
            switch (variant)
            {
                case 0:
                    QuizView_Menu();
                    break;
                case 1:
                    DisplayNextQuiz();
                    break;
            }
        }

        /// <summary>
        /// When no quiz is left the session is graded, and QuizService decides whether the page
        /// should open the result view afterwards.
        /// </summary>
        private void DisplayNextQuizNormal()
        {
            if (quizAdapter.HasNext())
            {
                var quiz = quizAdapter.MoveNext();
                RenderQuiz(quiz);
            }
            else
            {
                var showResultView = QuizService.ShouldShowResultView(studyMode);
                GradeSession(showResultView);
            }
        }

        /// <summary>
        /// On the first quiz this does nothing; otherwise it renders the previous quiz and replays
        /// its audio, which PlayQuestionIfNeeded skips outside listening mode.
        /// </summary>
        public void DisplayPreviousQuiz()
        {
            if (quizAdapter.HasPrevious())
            {
                var quiz = quizAdapter.MovePrevious();
                RenderQuiz(quiz);
                PlayQuestionIfNeeded(quiz);
            }
        }

        /// <summary>
        /// disabled is true only when QuizView_SelectQuiz shows a quiz the user may not move to, so
        /// the page renders it without accepting answers.
        /// </summary>
        private void RenderQuiz(Quiz quiz, bool disabled = false)
        {
            var content = quizRenderer.RenderQuiz(quiz);

            var call = DSCallConfig.SetMethod("quizView_RenderQuiz")
                .AddParam("quizContent", content)
                .AddParam("quiz", quiz.ToJson())
                .AddParam("isGraded", quizAdapter.IsGraded)
                .AddParam("disabled", disabled)
                .AddParam("fontSize", UserSetting.QuizQuestionFontSize);

            // Stack number and group are added after the call is built because both need lookups:
            // the stack by question id and the group by the configured group id.
            var stack = Stack.ForQuestionId(quiz.Question.Id);
            call.AddParam("stackNumber", stack.StackNumber);
            call.AddParam("group", Group.GetById(Setting.GroupId).ToJson());
            call.Run(this);

            // The favorite sound plays after the page call, and only when QuizService allows it
            // for this question in this session.
            if (QuizService.ShouldPlayFavoriteSound(quiz.Question.Id, session))
            {
                DSSound.Play(RalreviaHelper.Sounds.FAVORITE);
            }
        }

        /// <summary>
        /// Runs on the main thread and returns early at each check: the view was left, the mode is
        /// not listening, audio was not bought, or the question has no audio file. Only when all
        /// checks pass is the page told playback started and the file played with PlaybackStopped
        /// as its end callback.
        /// </summary>
        private void PlayQuestionIfNeeded(Quiz quiz)
        {
            GSWindow.Instance.InvokeOnMainThread(() =>
            {
                if (!IsVisible) return; // the quiz was left (Menu, Exit) before the previous audio ended
                if (!studyMode.LearningByListening) return;
                if (!ApplicationData.Instance.IsAudioPurchased()) return;
                var audioPath = Audio.PathForId(quiz.Question.Id);
                if (string.IsNullOrEmpty(audioPath)) return;
                DSCallConfig.SetMethod("quizView_PlaybackStarted").Run(this);
                DSSound.Play(audioPath, PlaybackStopped);
            });
        }

        /// <summary>
        /// With auto-advance on this closes a loop: DisplayNextQuiz leads to PlayQuestionIfNeeded,
        /// whose playback ends here again, until the end of the set is reached or the view is no
        /// longer visible.
        /// </summary>
        private void PlaybackStopped()
        {
            DSCallConfig.SetMethod("quizView_PlaybackStopped").Run(this);

            if (UserSetting.AudioAutoAdvance)
            {
                DisplayNextQuiz();
            }
        }

        /// <summary>
        /// The adapter is graded first, so the re-render that follows passes isGraded as true and
        /// the page shows the graded state of the current quiz.
        /// </summary>
        private void GradeSession(bool showResultViewAfterGrade = false)
        {
            quizAdapter.Grade();

            DSCallConfig.SetMethod("quizView_GradeSession").AddParam("showResultView", showResultViewAfterGrade).Run(this);
            var quiz = quizAdapter.CurrentQuiz;
            RenderQuiz(quiz);
        }

        /// <summary>
        /// The result view gets this same adapter, so it reads the graded answers of this session.
        /// </summary>
        public void QuizView_ShowResultView()
        {
            new ResultView(GSWindow.ViewManager){QuizAdapter = quizAdapter}.ShowModal(1024, 768);
        }

        private void UpdateNavigationControls(Quiz quiz)
        {
            DSCallConfig.SetMethod("quizView_UpdateNavigationControls").AddParam("quizId", quiz.Id).Run(this);
        }

        /// <summary>
        /// In ACS code mode only the title is filled in from the question's code description and
        /// the reference stays empty; otherwise both labels come from QuizService.
        /// </summary>
        public void UpdateSectionLabels(Quiz quiz)
        {
            var reference = string.Empty;
            var title = string.Empty;

            if (session.QuestionSelectionMode == QuestionSelectionMode.AcsCodes)
            {
                title = AcsCode.GetByQuestionId(quiz.Question.Id).FormattedCodeDescription;
            }
            else
            {
                reference = QuizService.GetSectionReferenceLabel(quiz);
                title = QuizService.GetSectionTitleLabel(quiz);
            }
            DSCallConfig.SetMethod("quizView_UpdateSectionLabels").AddParam("reference", reference).AddParam("title", title).Run(this);
        }

        /// <summary>
        /// hasPrevious lets the page enable or disable the listening page's back control.
        /// </summary>
        public void UpdateAudioControls()
        {
            DSCallConfig.SetMethod("quizView_UpdateAudioControls").AddParam("hasPrevious", quizAdapter.HasPrevious()).Run(this);
        }

        public void UpdateLanguageControls(Quiz quiz)
        {
            // Single-language builds skip this call, so the page's language controls are never
            // updated there.
            if (!languageService.IsMultiLanguage) return;
            DSCallConfig.SetMethod("quizView_UpdateLanguageControls")
                .AddParam("questionLanguages", languageService.GetLanguagesForQuestionId(quiz.Question.Id).ToJson())
                .AddParam("currentQuestionLanguage", UserSetting.CurrentQuestionLanguage)
                .Run(this);
        }

        /// <summary>
        /// Before grading, the answer is recorded and scored, whether it was the last question is
        /// noted, the sound is played and stacks are moved at once; the list refresh and the choice
        /// between review and next wait for a background task. After grading, an answer only moves
        /// on to the next quiz.
        /// </summary>
        public void QuizView_QuestionAnswered(object answer)
        {
            if (!quizAdapter.IsGraded)
            {
                var isCorrect = quizAdapter.QuizSolved(answer);
                // Read right after QuizSolved and captured for the background task, so it reflects
                // the position at the moment of answering.
                var isLastQuestion = !quizAdapter.HasNext();
                var quiz = quizAdapter.CurrentQuiz;

                QuizService.PlaySoundIfNeeded(isCorrect, session);
                UpdateStack(quiz);

                DSThread.RunInBackground(() =>
                {
                    // Outside learning mode there is a 700 ms pause before moving on; it blocks
                    // only the background task, not the main thread.
                    if (!studyMode.IsLearningMode)
                    {
                        System.Threading.Tasks.Task.Delay(700).Wait();
                    }
                    UpdateQuizList(quiz, false);
                    // If a review is shown, moving on is put off until the review window closes
                    // and its CloseReceiver runs; otherwise the same ShouldShowNext check runs
                    // straight away.
                    if (QuizService.ShouldShowQuestionReview(quiz, isCorrect, isLastQuestion, studyMode))
                    {
                        new QuestionReviewView(GSWindow.ViewManager)
                        {
                            Quiz = quiz,
                            CloseReceiver = () =>
                            {
                                if (QuizService.ShouldShowNext(isCorrect, studyMode))
                                {
                                    DisplayNextQuiz();
                                }
                            }
                        }.ShowModal(UserSetting.ReviewWindowWidth, UserSetting.ReviewWindowHeight);   
                    }
                    else
                    {
                        if (QuizService.ShouldShowNext(isCorrect, studyMode))
                        {
                            DisplayNextQuiz();
                        }
                    }
                });
            }
            else
            {
                DisplayNextQuiz();
            }
        }

        #region 'Next / Previous Quiz'

        public void QuizView_ShowNextQuiz()
        {
            DisplayNextQuiz();
        }

        public void QuizView_ShowPreviousQuiz()
        {
            DisplayPreviousQuiz();
        }

        #endregion

        #region 'Audio'

        public void QuizView_PauseAudio()
        {
            DSSound.Pause();
        }

        public void QuizView_PlayAudio()
        {
            DSSound.Resume();
        }

        public void QuizView_ReplayCurrentQuiz()
        {
            PlayQuestionIfNeeded(quizAdapter.CurrentQuiz);
        }

        #endregion

        #region 'Review'

        /// <summary>
        /// -1 turns the immediate explanation off; 0, 1 and 2 turn it on and are cast to the
        /// matching ShowExplanationOption; any other value changes nothing, but the default session
        /// is still saved.
        /// </summary>
        public void QuizView_ReviewVariantChanged(int reviewVariant)
        {
            switch (reviewVariant)
            {
                case -1:
                    studyMode.ShowExplanationImmediately = false;
                    break;

                case 0:
                case 1:
                case 2:
                    studyMode.ShowExplanationImmediately = true;
                    studyMode.ShowExplanationVariant = (StudyMode.ShowExplanationOption) reviewVariant;
                    break;
            }

            SessionManager.SaveDefault();
        }

        /// <summary>
        /// Reviews the quiz before the current one, since answering has usually moved on already;
        /// if there is none, nothing opens.
        /// </summary>
        public void QuizView_ShowQuestionReview()
        {
            var previousQuiz = quizAdapter.GetPreviousQuiz();
            if (previousQuiz != null)
            {
                new QuestionReviewView(GSWindow.ViewManager) { Quiz = previousQuiz }.ShowModal(UserSetting.ReviewWindowWidth, UserSetting.ReviewWindowHeight);
            }
        }

        #endregion

        public void QuizView_Save()
        {
            new SaveSessionView(GSWindow.ViewManager).ShowModal(700, 370);
        }

        /// <summary>
        /// The page's variant index is cast straight to PrintView.Tab, so the two orders must
        /// match.
        /// </summary>
        public void QuizView_Print(int variant)
        {
            new PrintView(GSWindow.ViewManager) { SelectedTab = (PrintView.Tab) variant, QuizAdapter = quizAdapter }.ShowModal(1024, 768);
        }

        #region 'Grade Session'

        /// <summary>
        /// If QuizService finds unanswered questions, the user must confirm with "OK" (index 0)
        /// before grading; otherwise grading starts at once.
        /// </summary>
        public void QuizView_Grade()
        {
            if (QuizService.IsLeftUnanswered(quizAdapter, studyMode))
            {
                ShowConfirmationDialog("Ground School", TextConstants.AT_LEAST_ONE_QUESTION_UNANSWERED_WARNING, QuizView_GradeConfirmationCallback, new [] {"OK", "Cancel"});
                return;
            }

            GradeAndShowResultView();
        }

        public void QuizView_GradeConfirmationCallback(int variant)
        {
            if (variant == 0)
            {
                // "OK":
                GradeAndShowResultView();
            }
        }

        /// <summary>
        /// Grading runs in the background behind a progress dialog and always asks the page to show
        /// the result view afterwards.
        /// </summary>
        private void GradeAndShowResultView()
        {
            DSThread.RunInBackground(() =>
            {
                ShowProgressDialog("Please wait...");
                GradeSession(true);
                HideProgressDialog();
            });
        }

        #endregion

        #region 'Menu'

        /// <summary>
        /// Asks for confirmation only while the session is ungraded and not in learning mode. The
        /// dialog has three buttons when grading is possible and two when it is disabled, and both
        /// versions go to the same callback.
        /// </summary>
        public void QuizView_Menu()
        {
            // If current session has not been graded yet
            if (!quizAdapter.IsGraded && !studyMode.IsLearningMode)
            {
                var message = "Are you sure you want to exit this session and return to the main menu?";
                if (QuizService.IsGradeDisabled(studyMode))
                {
                    ShowConfirmationDialog("Ground School", message, QuizView_ShowMenuConfirmationCallback, new[] { "Yes - Return to Menu", "No - Cancel" });
                }
                else
                {
                    message += "<br/><br/>(You have not yet clicked on 'Grade' to see your results)";
                    ShowConfirmationDialog("Ground School", message, QuizView_ShowMenuConfirmationCallback, new[] { "Yes - Return to Menu", "Grade Now", "No - Cancel" });
                }
                return;
            }

            ShowMenuView();
        }

        /// <summary>
        /// In the two-button dialog index 1 is "No - Cancel", so the IsGradeDisabled check turns
        /// that index into a cancel instead of grading; index 2 and any other index do nothing.
        /// </summary>
        public void QuizView_ShowMenuConfirmationCallback(int variant)
        {
            switch (variant)
            {
                case 0:
                    ShowMenuView();
                    break;

                case 1:
                    // "Grade Now":
                    if (!QuizService.IsGradeDisabled(studyMode))
                    {
                        GradeAndShowResultView();
                    }
                    break;
            }
        }

        /// <summary>
        /// Audio is stopped first so listening playback does not go on over the menu; the adapter
        /// is graded even when leaving, and the autosave is cleared so the abandoned session is not
        /// kept.
        /// </summary>
        private void ShowMenuView()
        {
            if (studyMode.LearningByListening)
            {
                DSSound.Stop();
            }

            quizAdapter.Grade();
            SessionManager.ClearAutosave();
            new MenuView(GSWindow.ViewManager).ShowFullscreen();
        }

        #endregion

        /// <summary>
        /// If QuizService allows jumping, the adapter moves to the chosen quiz and it is shown
        /// through DisplayNextQuiz; otherwise the panels are refreshed (which also autosaves) and
        /// the quiz is rendered disabled, without moving the current position.
        /// </summary>
        public void QuizView_SelectQuiz(string quizId)
        {
            if (QuizService.ShouldAllowSetQuiz(quizAdapter, studyMode))
            {
                quizAdapter.SetQuizById(quizId);
                DisplayNextQuiz();
            }
            else
            {
                var quiz = quizAdapter.GetQuizById(quizId);
                if (quiz != null)
                {
                    QuizChanged(quiz);
                    RenderQuiz(quiz, true);
                }
            }
        }

        public void QuizView_SelectCurrentQuiz()
        {
            // Reuses the selection path for the current quiz, so the same allow-or-show-disabled
            // rules apply.
            QuizView_SelectQuiz(quizAdapter.CurrentQuiz.Id);
        }

        /// <summary>
        /// The toggle happens even if the question is not in this session; the list entry is
        /// refreshed only when the adapter has a quiz for it.
        /// </summary>
        public void QuizView_FavoriteChanged(int questionId)
        {
            Favorite.Toggle(questionId);
            var quiz = quizAdapter.GetQuizByQuestionId(questionId);
            if (quiz != null)
            {
                UpdateQuizList(quiz, false);
            }
        }

        public void QuizView_MarkChanged(int questionId)
        {
            Mark.Toggle(questionId);
            var quiz = quizAdapter.GetQuizByQuestionId(questionId);
            if (quiz != null)
            {
                UpdateQuizList(quiz, false);
            }
        }

        public void QuizView_SoundChanged()
        {
            // The sound switch lives on the session and is saved through SaveDefault straight
            // away.
            session.SoundOn = !session.SoundOn;
            SessionManager.SaveDefault();
        }

        public void QuizView_ShowStackHelp()
        {
            new HelpView(GSWindow.ViewManager){ HelpTitle = TextConstants.QUESTION_STACKS_HELP_TITLE, HelpText = TextConstants.QUESTION_STACKS_HELP_TEXT }.ShowModal(1024, 768);
        }

        public void QuizView_ShowTimerHelp()
        {
            new HelpView(GSWindow.ViewManager){ HelpTitle = TextConstants.TEST_TIMER_HELP_TITLE, HelpText = TextConstants.TEST_TIMER_HELP_TEXT }.ShowModal(1024, 768);
        }
        public void QuizView_ShowQuizFeaturesHelp()
        {
            new HelpView(GSWindow.ViewManager){ HelpTitle = string.Empty, HelpText = TextConstants.QUIZ_FEATURES_HELP_TEXT }.ShowModal(1024, 768);
        }

        public void QuizView_ShowCatsHelp()
        {
            new HelpView(GSWindow.ViewManager){ HelpTitle = TextConstants.CATS_HELP_TITLE, HelpText = TextConstants.CATS_HELP_TEXT }.ShowModal(1024, 768);
        }

        public void QuizView_ShowLasergradeHelp()
        {
            new HelpView(GSWindow.ViewManager){ HelpTitle = TextConstants.LASERGRADE_HELP_TITLE, HelpText = TextConstants.LASERGRADE_HELP_TEXT }.ShowModal(1024, 768);
        }

        /// <summary>
        /// Sets the stack by hand without the automove logic in UpdateStack and without refreshing
        /// the page.
        /// </summary>
        public void QuizView_SetStack(int stackNumber, int questionId)
        {
            Stack.SetForQuestionId(stackNumber, questionId);
        }

        public void QuizView_StackAutoMoveChanged()
        {
            session.IsStackAutomove = !session.IsStackAutomove;
        }

        public void QuizView_ShowCalculator()
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.Calculator);
        }

        public void QuizView_ShowE6bCalculator()
        {
            new E6bCalculatorView(GSWindow.ViewManager).ShowModal(700, 580);
        }

        public void QuizView_OpenInDefaultBrowser(string url)
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.WebBrowser, url);
        }

        /// <summary>
        /// isChanged is worked out before the switch and cleared when a request is refused. Modes 0
        /// and 1 are always accepted; 2 and 3 only before grading and with the current group
        /// unlocked. Any other value stores 0. Example: stored 0 and variant 3 in a locked group
        /// shows the demo warning, isChanged becomes false and nothing is re-rendered.
        /// </summary>
        public void QuizView_ScreenModeChanged(int variant)
        {
            var isChanged = UserSetting.QuizScreenMode != variant;
            switch (variant)
            {
                case 0:
                case 1:
                    UserSetting.QuizScreenMode = variant;
                    break;

                case 2:
                case 3:
                    if (quizAdapter.IsGraded)
                    {
                        isChanged = false;
                        ShowMessage("Ground School", TextConstants.EMULATION_MODES_NOT_AVAILABLE_IN_REVIEW_WARNING, "Close");
                    }
                    else if (UnlockManager.Instance.IsCurrentGroupUnlocked)
                    {
                        UserSetting.QuizScreenMode = variant;
                    }
                    else
                    {
                        isChanged = false;
                        ShowMessage("Ground School", TextConstants.EMULATION_MODES_NOT_AVAILABLE_IN_DEMO_WARNING, "Close");
                    }
                    break;

                default:
                    UserSetting.QuizScreenMode = 0;
                    break;
            }
            // Only a real change re-sends the whole quiz list and re-renders the current quiz in
            // the new mode.
            if (isChanged)
            {
                UpdateQuizListMode();
                RenderQuiz(quizAdapter.CurrentQuiz);
            }
        }

        #region 'Audio'

        public void QuizView_AudioAutoAdvanceChanged()
        {
            UserSetting.AudioAutoAdvance = !UserSetting.AudioAutoAdvance;
        }

        public void QuizView_LoopToBeginningChanged()
        {
            UserSetting.AudioLoopToBeginning = !UserSetting.AudioLoopToBeginning;
        }

        #endregion

        public void QuizView_ShowFigureView(int figureId)
        {
            new FigureView(GSWindow.ViewManager){ FigureId = figureId }.ShowModal(1024, 768);
        }

        public void QuizView_OpenCheckride()
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.WebBrowser, "http://oral-exam-prep.example/");
        }

        #region 'Fonts'

        /// <summary>
        /// Increase has no upper bound; the new size is stored first and then pushed to the page.
        /// </summary>
        public void QuizView_IncreaseQuizFontSize()
        {
            var fontSize = UserSetting.QuizQuestionFontSize + 1;
            UserSetting.QuizQuestionFontSize = fontSize;
            UpdateQuizFontSize(fontSize);
        }

        public void QuizView_DecreaseQuizFontSize()
        {
            // The question font cannot go below 8: at 9 one click gives 8, and at 8 further clicks
            // do nothing.
            if (UserSetting.QuizQuestionFontSize > 8)
            {
                var fontSize = UserSetting.QuizQuestionFontSize - 1;
                UserSetting.QuizQuestionFontSize = fontSize;
                UpdateQuizFontSize(fontSize);
            }
        }

        #endregion

        #region 'Explanation Mode'

        public void QuizView_ToggleExplanationMode()
        {
            IsFullscreenExplanation = !IsFullscreenExplanation;
        }

        public void ExplanationExitFullscreen()
        {
            DSCallConfig.SetMethod("quizView_ExplanationExitFullscreen").Run(this);
        }

        #endregion

        #region 'Figure Mode'

        public void QuizView_ToogleFigureMode()
        {
            IsFullscreenFigure = !IsFullscreenFigure;
        }

        public void FigureExitFullscreen()
        {
            DSCallConfig.SetMethod("quizView_FigureExitFullscreen").Run(this);
        }

        #endregion

        private void UpdateQuizFontSize(int fontSize)
        {
            DSCallConfig.SetMethod("quizView_UpdateQuizFontSize").AddParam("fontSize", fontSize).Run(this);
        }

        #region 'Explanation Fonts'

        public void QuizView_IncreaseExplanationFontSize()
        {
            var fontSize = UserSetting.QuizExplanationFontSize + 1;
            UserSetting.QuizExplanationFontSize = fontSize;
            UpdateExplanationFontSize(fontSize);
        }

        public void QuizView_DecreaseExplanationFontSize()
        {
            // Same floor of 8 as the question font; increases have no upper bound.
            if (UserSetting.QuizExplanationFontSize > 8)
            {
                var fontSize = UserSetting.QuizExplanationFontSize - 1;
                UserSetting.QuizExplanationFontSize = fontSize;
                UpdateExplanationFontSize(fontSize);
            }
        }

        private void UpdateExplanationFontSize(int fontSize)
        {
            DSCallConfig.SetMethod("quizView_UpdateExplanationFontSize").AddParam("fontSize", fontSize).Run(this);
        }

        #endregion

        public void QuizView_TimerVisibilityChanged()
        {
            UserSetting.ShowTimer = !UserSetting.ShowTimer;
        }

        /// <summary>
        /// Question and explanation languages are always set together to the same value, then the
        /// quiz, explanation and list are rebuilt in that language.
        /// </summary>
        public void QuizView_QuestionLanguageChange(string languageVariant)
        {
            UserSetting.CurrentQuestionLanguage = languageVariant;
            UserSetting.CurrentExplanationLanguage = languageVariant;

            RenderQuiz(quizAdapter.CurrentQuiz);
            UpdateExplanation(quizAdapter.CurrentQuiz);
            UpdateQuizListMode();
        }

        /// <summary>
        /// Letters A to E and digits 1 to 5 map to answer indexes 0 to 4; the page does the
        /// selecting, and every other key is ignored.
        /// </summary>
        public override void KeyDown(int keyCode)
        {
            switch ((Keys)keyCode)
            {
                case Keys.A:
                case Keys.D1:
                    SelectAnswerKeyPress(0);
                    break;

                case Keys.B:
                case Keys.D2:
                    SelectAnswerKeyPress(1);
                    break;

                case Keys.C:
                case Keys.D3:
                    SelectAnswerKeyPress(2);
                    break;

                case Keys.D:
                case Keys.D4:
                    SelectAnswerKeyPress(3);
                    break;

                case Keys.E:
                case Keys.D5:
                    SelectAnswerKeyPress(4);
                    break;
            }
        }

        private void SelectAnswerKeyPress(int answerNumber)
        {
            DSCallConfig.SetMethod("quizView_SelectAnswerKeyPress").AddParam("answerNumber", answerNumber).Run(this);
        }

        /// <summary>
        /// At load time only modes 0 and 1 are kept; an emulation mode saved earlier (2 or 3) or
        /// any other value is stored back as 0. Example: stored 3 returns 0 and UserSetting now
        /// holds 0.
        /// </summary>
        private int EnsureQuizScreenMode()
        {
            var quizScreenMode = UserSetting.QuizScreenMode;
            if (quizScreenMode < 0 || quizScreenMode > 1)
            {
                UserSetting.QuizScreenMode = 0;
            }
            return UserSetting.QuizScreenMode;
        }

        #region 'Quiz List'

        /// <summary>
        /// Sends one quiz's JSON so the page can update or, when removed is true, drop that entry
        /// in its list.
        /// </summary>
        public void UpdateQuizList(Quiz quiz, bool removed)
        {
            DSCallConfig.SetMethod("quizView_UpdateQuizList").AddParam("quiz", quiz.ToJson()).AddParam("removed", removed).Run(this);
        }

        /// <summary>
        /// Re-sends the full list and the current quiz in the background behind a progress dialog,
        /// because the list can be large; used after screen mode or language changes.
        /// </summary>
        public void UpdateQuizListMode()
        {
            DSThread.RunInBackground(() =>
            {
                ShowProgressDialog("Please wait...");

                DSCallConfig.SetMethod("quizView_UpdateQuizListMode")
                    .AddParam("mode", UserSetting.QuizScreenMode)
                    .AddParam("quizList", quizAdapter.GetQuizListJson())
                    .AddParam("quiz", quizAdapter.CurrentQuiz.ToJson())
                    .Run(this);

                HideProgressDialog();
            });
        }

        #endregion

        /// <summary>
        /// The explanation text comes from QuizService, which also gets the study mode and adapter;
        /// the quiz JSON, font size and fit-image setting are sent along with it.
        /// </summary>
        private void UpdateExplanation(Quiz quiz)
        {
            var content = QuizService.GetExplanation(quiz, studyMode, quizAdapter, "dswebapp");

            DSCallConfig.SetMethod("quizView_UpdateExplanation")
                .AddParam("explanation", content)
                .AddParam("quiz", quiz.ToJson())
                .AddParam("fontSize", UserSetting.QuizExplanationFontSize)
                .AddParam("fitImage", UserSetting.FitExplanationImage)
                .Run(this);
        }

        /// <summary>
        /// Sends the figures linked to the quiz; the string overload further down does the page
        /// call.
        /// </summary>
        private void UpdateReferenceFigures(Quiz quiz)
        {
            var figures = ReferenceImagesCollection.Instance.ForQuiz(quiz);
            UpdateReferenceFigures(Image.GetReferenceImageListJson(figures, "dswebapp"));
        }

        /// <summary>
        /// Wraps a single figure's JSON in brackets so the page gets a one-element array, the same
        /// shape as the per-quiz list.
        /// </summary>
        public void QuizView_FigureItemClicked(int figureId)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            var image = Image.GetById(figureId);
            sb.Append(Image.GetReferenceImageJson(image, "dswebapp"));
            sb.Append("]");

            UpdateReferenceFigures(sb.ToString());
        }

        private void UpdateReferenceFigures(string figuresJson)
        {
            DSCallConfig.SetMethod("quizView_UpdateFigures").AddParam("figures", figuresJson).Run(this);
        }

        public void QuizView_ShowFigureHelp()
        {
            new HelpView(GSWindow.ViewManager) { HelpTitle = TextConstants.FIGURE_MANIPULATION_HELP_TITLE, HelpText = TextConstants.FIGURE_MANIPULATION_HELP_TEXT }.ShowModal(1024, 768);
        }

        public void QuizView_DownloadFiguresPdf()
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.WebBrowser, Setting.AllFiguresPdfUrl);
        }

        /// <summary>
        /// The grade or results option is added first and only when grading is allowed, which
        /// shifts the indexes of all other buttons by one.
        /// </summary>
        public void ShowExitDialog()
        {
            var options = new System.Collections.Generic.List<string>();
            if (!QuizService.IsGradeDisabled(studyMode))
            {
                options.Add(quizAdapter.IsGraded ? "See Results" : "Grade (See Results)");
            }
            options.Add("Exit to Main Menu");
            options.Add("Exit App Completely");
            options.Add("Cancel");

            ShowConfirmationDialog("Ground School", "Do you want to exit this session?", QuizView_ExitDialogCallback, options.ToArray());
        }

        /// <summary>
        /// When the grade option is missing, the index is raised by one so both layouts share the
        /// same cases. Example: with grading disabled, "Exit to Main Menu" is index 0, becomes 1
        /// and opens the menu flow; "Cancel" becomes 3 and matches no case.
        /// </summary>
        public async void QuizView_ExitDialogCallback(int variant)
        {
            if (QuizService.IsGradeDisabled(studyMode))
            {
                variant++;
            }
            switch (variant)
            {
                case 0:
                    QuizView_Grade();
                    break;

                case 1:
                    QuizView_Menu();
                    break;

                // Exiting the app clears the autosave and waits for the settings upload before the
                // application is ended.
                case 2:
                    ShowProgressDialog("Please wait...");
                    SessionManager.ClearAutosave();
                    await settingCloudService.SendSettingsAsync();
                    HideProgressDialog();
                    GSWindow.Instance.TerminateApplication();
                    break;
            }
        }

        public void QuizView_FitImageChanged()
        {
            UserSetting.FitExplanationImage = !UserSetting.FitExplanationImage;
        }

        /// <summary>
        /// Passing this view as the receiver lets the unlock view call ViewUpdated after it
        /// finishes.
        /// </summary>
        public void MenuView_ShowUnlockView()
        {
            new UnlockView(GSWindow.ViewManager) { ViewUpdateReceiver = this }.ShowModal(1024, 768);
        }

        /// <summary>
        /// This view is closed before logging out and a new fullscreen menu is shown after the
        /// await, so nothing returns to the quiz.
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
        /// Works only when automove is on and the quiz is solved: a correct answer moves the
        /// question to a higher stack and a wrong one to a lower stack. The page animates the move
        /// only when answers are shown after submit.
        /// </summary>
        private void UpdateStack(Quiz quiz)
        {
            if (session.IsStackAutomove && quiz.IsSolved)
            {
                // The stack number is read before the move so both old and new numbers can be sent
                // to the page.
                var oldStackNumber = Stack.ForQuestionId(quiz.Question.Id).StackNumber;
                if (quiz.IsCorrect)
                {
                    Stack.MoveHigher(quiz.Question.Id);
                }
                else
                {
                    Stack.MoveLower(quiz.Question.Id);
                }

                var newStackNumber = Stack.ForQuestionId(quiz.Question.Id).StackNumber;
                if (studyMode.ShowAnswersVariant == StudyMode.ShowAnswersOption.AfterSubmit)
                {
                    DSCallConfig.SetMethod("quizView_StackMovement")
                        .AddParam("prevStackNumber", oldStackNumber)
                        .AddParam("currentStackNumber", newStackNumber)
                        .Run(this);
                }
            }
        }

        #region 'View Update Receiver'

        /// <summary>
        /// Called back by the unlock view; re-sends the group and ticker text, which can change
        /// after unlocking.
        /// </summary>
        public void ViewUpdated()
        {
            var call = DSCallConfig.SetMethod("quizView_ViewUpdated");
            call.AddParam("group", Group.GetById(Setting.GroupId).ToJson())
                .AddParam("TICKER_TEXT", TextConstants.TICKER_TEXT);
            call.Run(this);
        }

        #endregion

        /// <summary>
        /// Falls back to the unlock user's email only when the stored email is exactly the empty
        /// string.
        /// </summary>
        private string GetInitialEmailValue() =>
            UserSetting.Email == string.Empty ? UnlockManager.User.Email : UserSetting.Email;
    }
}
