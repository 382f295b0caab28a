/*
 * Shows the outcome of a finished quiz and drives the follow-up actions started from the page. On
 * load it saves the quiz result once and sends the page a single initialization call. That call
 * carries session, result, study-area and progress-chart data; the view then plays a sound and may
 * upload the score. The page then calls the public handlers back by name. They reuse the session,
 * result and saved result id captured at load time, open other views, or push chart and
 * share-status updates back through named script methods. Uploads run on a background thread, and
 * progress data comes from the resolved progress service.
 */
using System;
using DSWebAppFramework.Common;
using CommonLibrary.Thread;
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels.UserDatabase;
using TinyIoC;
using GroundSchool.Core.Unlock;
using GroundSchool.Core.Ralrevia;
using CommonLibrary.Extensions;
using CommonLibrary.Runtime;
using CommonLibrary.Exceptions;
using GroundSchool.Core.AudioPlayer;

namespace GroundSchool.Views
{
    public class ResultView : DSView
    {
        // *** RESULTS PARAMS ***

        private StudySession session;
        /// <summary>
        /// Taken from the adapter on load; its IsSaved and IsShared flags gate saving and
        /// uploading, so a result is stored only while not marked saved and uploaded only while not
        /// marked shared.
        /// </summary>
        private QuizResult quizResult;
        private QuizAdapter quizAdapter;
        /// <summary>
        /// Id returned by SaveResult and later passed to ShareResult; it keeps its prior value (0
        /// in a new view) when the result was already marked saved at load.
        /// </summary>
        private long resultId;


        // *** PROGREES PARAMS ***

        IStudyProgressService studyProgressService;


        // *** SITE LICENSE ***

        ISiteLicenseService siteLicenseService;


        // *** COMMON ***

        public QuizAdapter QuizAdapter
        {
            // Must be assigned before the page raises the load event, since ResultView_Loaded
            // reads the result from this adapter; the print and review-incorrect handlers reuse it
            // as well.
            set
            {
                quizAdapter = value;
            }
        }


        // *** PUBLIC METHODS ***

        public ResultView(IDSWindowController viewManager) : base(viewManager)
        {
            // Both services come from the current TinyIoC container, so their registrations must
            // exist before this view is constructed.
            studyProgressService = TinyIoCContainer.Current.Resolve<IStudyProgressService>();
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }


        // *** EVENT HANDLERS ***

        public void ResultView_Loaded()
        {
            // Cached so that later handlers such as reset and the chart updates read the same
            // session object used to build the page.
            session = SessionManager.Current;
            quizResult = quizAdapter.Result;

            Test test = Test.GetById(session.TestId);
            // Saving runs before the page data is built, so resultId is already set when the
            // automatic upload at the end of this method needs it.
            SaveStudyResultIfNeeded();
            // Progress is keyed by the literal mode names "SIMULATEDTEST" or "ALLCHAPTERS"; the
            // chapter id 0 passed below matches what ResultView_ProgressVariantChanged uses for
            // any variant other than SINGLECHAPTER.
            string studyMode = (session.StudyMode.IsSimulatedTest) ? "SIMULATEDTEST" : "ALLCHAPTERS";

            DSCallConfig config = DSCallConfig.SetMethod("resultView_Initialize")
                                              .AddParam("session", SessionManager.Current.ToJson())
                                              .AddParam("testLabel", test.FormattedNameAbbreviation)
                                              .AddParam("result", quizResult.ToJson())
                                              .AddParam("description", quizResult.HtmlDescription)
                                              .AddParam("faaLearningCodes", quizResult.FAALearningCodes.Values.ToJson())
                                              .AddParam("statusShareVariant", (int)UserSetting.StatusShareVariant)
                                              .AddParam("isResultShared", quizResult.IsShared)
                                              .AddParam("isSignoffEnabled", session.IsSignoffEnabled)
                                              .AddParam("family", Setting.FamilyName)
                                              .AddParam("SCOREREPORTING_WHATISTHIS", RalreviaHelper.TextConstants.SCOREREPORTING_WHATISTHIS)
                                              .AddParam("progressSeriesDescriptor", studyProgressService.GetProgressSeriesDescriptor(studyMode, session.TestId).ToJson())
                                              .AddParam("progressResult", studyProgressService.GetStudyProgress(studyMode, session.TestId, 0).ToJson());

            // When questions were picked by chapter the study areas are the result's chapter
            // groupings; in any other selection mode the result's ACS code groupings are sent
            // under the same parameter name.
            if (SessionManager.Current.QuestionSelectionMode == QuestionSelectionMode.Chapters)
                config.AddParam("studyAreas", quizResult.StudyAreas.Values.ToJson());
            else
                config.AddParam("studyAreas", quizResult.AcsCodes.Values.ToJson());

            config.AddParam("isSiteLicense", UnlockManager.Instance.IsSiteLicense);
            config.AddParam("siteLicenseOwnerName", UnlockManager.User.FullName);

            // Run delivers every collected parameter to the page's resultView_Initialize in one
            // call; the sound and the upload check are started only after Run returns.
            config.Run(this);

            ResultService.PlaySoundIfNeeded(quizResult);

            SendScoreReportIfNeeded();
        }

        /// <summary>
        /// Decides how the upload starts. An already shared result does nothing. Under a site
        /// license it uploads silently, whatever the user's setting. Otherwise the stored setting
        /// rules: Share uploads silently, Ask shows a Yes/No dialog, and any other value does
        /// nothing.
        /// </summary>
        private void SendScoreReportIfNeeded()
        {
            if (quizResult.IsShared)
                return;

            if (UnlockManager.Instance.IsSiteLicense)
            {
                SendReportSilent();
                return;
            }

            switch (UserSetting.StatusShareVariant)
            {
                case StudyStatus.ShareVariant.Share:
                    SendReportSilent();
                    break;
                case StudyStatus.ShareVariant.Ask:
                    ShowConfirmationDialog("Report Score",
                                            RalreviaHelper.TextConstants.REPORT_TEST_RESULT,
                                            ResultView_SendScoreConfirmationCallback,
                                            new[] { "Yes", "No" });
                    break;
            }
        }

        /// <summary>
        /// Index 0 is the first button, "Yes"; any other answer leaves the result unshared and
        /// uploads nothing.
        /// </summary>
        public void ResultView_SendScoreConfirmationCallback(int variant)
        {
            if (variant == 0)
                SendReport();
        }

        /// <summary>
        /// Guarded by IsSaved so that loading this view again for the same result object does not
        /// store it a second time or replace resultId.
        /// </summary>
        private void SaveStudyResultIfNeeded()
        {
            if (quizResult.IsSaved)
                return;

            resultId = studyProgressService.SaveResult(quizResult);
            quizResult.IsSaved = true;
        }

        /// <summary>
        /// Clears all stored progress, saves the default session, then requests fresh progress for
        /// the current mode so the page redraws its chart after the reset.
        /// </summary>
        private void ResetProgress()
        {
            studyProgressService.ResetAll();
            SessionManager.SaveDefault();

            string studyMode = (session.StudyMode.IsSimulatedTest) ? "SIMULATEDTEST" : "ALLCHAPTERS";

            DSCallConfig.SetMethod("resultView_UpdateProgressChart")
                        .AddParam("progressResult", studyProgressService.GetStudyProgress(studyMode, session.TestId, 0).ToJson())
                        .Run(this);
        }

        public void ResultView_ShowSignoffView()
        {
            // The score is handed over before showing so the signoff view can build its text when
            // it loads.
            new SignoffView(GSWindow.ViewManager) { Score = quizResult.Score }.ShowModal(1024, 768);
        }

        public void ResultView_Print()
        {
            new PrintView(GSWindow.ViewManager)
            {
                SelectedTab = PrintView.Tab.Results,
                QuizAdapter = quizAdapter
            }.ShowModal(1024, 768);
        }

        public void ResultView_ReviewIncorrect()
        {
            SessionManager.Current.Reset();
            SessionManager.Current.Questions = quizAdapter.GetUnsolvedOrIncorrectQuestions();
            // Reset runs before the new questions are assigned; if nothing was unsolved or wrong
            // the method returns here with this view still open and no quiz started.
            if (SessionManager.Current.Questions.Length == 0)
                return;

            Close();

            // The question variant becomes ChooseFromList and the count is set to the length of
            // the list just assigned, then the quiz opens full screen.
            SessionManager.Current.StudyMode.QuestionsToAskVariant = StudyMode.QuestionsToAskOption.ChooseFromList;
            SessionManager.Current.StudyMode.NumberOfQuestions = SessionManager.Current.Questions.Length;

            new QuizView(GSWindow.ViewManager).ShowFullscreen();
        }

        public void ResultView_SendReport()
        {
            SendReport();
        }

        private void SendReportSilent()
        {
            SendReport(true);
        }

        /// <summary>
        /// With silent set, the missing-credentials warning and the success or error messages are
        /// suppressed, but the progress dialog still appears; the upload itself runs on a
        /// background thread so the caller returns at once.
        /// </summary>
        private void SendReport(bool silent = false)
        {
            // Without credentials nothing is uploaded and IsShared stays false, so the page's
            // share state is left unchanged.
            if (!StudyStatus.IsCredentialsAvailable)
            {
                if (!silent)
                    ShowMessage("Ground School", RalreviaHelper.TextConstants.CHECK_CREDENTIALS_WARNING, "Close");
                return;
            }

            DSThread.RunInBackground(() =>
            {
                try
                {
                    ShowProgressDialog();
                    StudyStatus.ShareResult(resultId, quizResult);
                    HideProgressDialog();
                    if (!silent)
                        ShowMessage("Ground School", RalreviaHelper.TextConstants.RESULTS_SUCCESSFULLY_UPLOADED, "Close");

                    // IsShared is set only after ShareResult returns without throwing; the page is
                    // then sent the new flag through resultView_UpdateShareResult.
                    quizResult.IsShared = true;
                    DSCallConfig.SetMethod("resultView_UpdateShareResult")
                        .AddParam("isResultShared", quizResult.IsShared)
                        .Run(this);
                }
                catch(Exception)
                {
                    // Any exception hides the progress dialog and leaves IsShared false; the error
                    // message is shown only for a non-silent send.
                    HideProgressDialog();
                    if (!silent)
                        ShowMessage("Ground School", RalreviaHelper.TextConstants.RESULTS_UNKNOWN_ERROR, "Close");
                }
            });
        }

        /// <summary>
        /// Opens one of the study-status web pages in the browser. Credentials are checked first; a
        /// variant matching none of the four cases leaves url empty, so nothing opens.
        /// </summary>
        public void ResultView_ShowStudyStatus(string variant)
        {
            if (!StudyStatus.IsCredentialsAvailable)
            {
                ShowMessage("Ground School", RalreviaHelper.TextConstants.CHECK_CREDENTIALS_WARNING, "Close");
                return;
            }

            var url = string.Empty;

            switch(variant)
            {
                case "INVITE_INSTRUCTOR":
                    url = StudyStatus.InviteInstructorUrl;
                    break;
                case "MANAGE_INSTRUCTORS_LIST":
                    url = StudyStatus.ManageListOfInstructorsUrl;
                    break;
                case "INVITE_STUDENT":
                    url = StudyStatus.InviteStudentUrl;
                    break;
                case "MY_STUDY_STATUS":
                    url = StudyStatus.MyStudyStatusUrl;
                    break;
            }

            if (!string.IsNullOrEmpty(url))
                GSWindow.Instance.OpenSystemFeature(SystemFeature.Browser, url);
        }

        public void ResultView_ReportScoreVariantChanged(int variant)
        {
            // The page sends the chosen option's index, which is cast straight to ShareVariant and
            // stored as the user setting that SendScoreReportIfNeeded reads for later results.
            UserSetting.StatusShareVariant = (StudyStatus.ShareVariant)variant;
        }

        public void ResultView_ShowCloudCredentialsView()
        {
            new UserCredentialsView(GSWindow.ViewManager) { FromView = UserCredentialsView.View.TrackProgress }.ShowModal(800, 540);
        }

        /// <summary>
        /// Fetches study status results once per user. The loaded flag is set only inside the
        /// success callback, so after a failure the next call fetches again. On success the chart
        /// is redrawn for the current mode; the dialog is hidden once the awaited call returns.
        /// </summary>
        public async void ResultView_LoadStudyStatusResults()
        {
            if (UserSetting.StudyStatusResultsLoaded)
                return;

            ShowProgressDialog();

            (await studyProgressService.GetStudyStatusResultsAsync())
                                      .OnSuccess(() =>
                                      {
                                          UserSetting.StudyStatusResultsLoaded = true;
                                          string studyMode = (session.StudyMode.IsSimulatedTest) ? "SIMULATEDTEST" : "ALLCHAPTERS";

                                          DSCallConfig.SetMethod("resultView_UpdateProgressChart")
                                                      .AddParam("progressResult", studyProgressService.GetStudyProgress(studyMode, session.TestId, 0).ToJson())
                                                      .Run(this);
                                      });

            HideProgressDialog();
        }

        public void ResultView_ProgressVariantChanged(string variant, string attr)
        {
            // Normalized so that page values differing only in case or surrounding spaces, such as
            // " singleChapter", still match the comparison below.
            variant = variant.Trim().ToUpperInvariant();

            int chapterId = 0;

            // attr is parsed only for SINGLECHAPTER, for example "12" gives chapter 12;
            // Convert.ToInt32 throws on non-numeric text. Every other variant keeps chapter 0.
            if (variant == "SINGLECHAPTER")
                chapterId = Convert.ToInt32(attr);

            // The normalized variant itself is passed as the study mode, for example "ALLCHAPTERS"
            // with chapter 0, and the query runs on a background thread.
            DSThread.RunInBackground(() =>
            {
                ShowProgressDialog();

                DSCallConfig.SetMethod("resultView_UpdateProgressChart")
                            .AddParam("progressResult", studyProgressService.GetStudyProgress(variant, session.TestId, chapterId).ToJson())
                            .Run(this);

                HideProgressDialog();
            });
        }

        public void ResultView_ShowProgressChartHelp()
        {
            new HelpView(GSWindow.ViewManager) { HelpTitle = "Progress chart", HelpText = RalreviaHelper.TextConstants.PROGRESS_GRAPH_HELP_TEXT }.ShowModal(1024, 768);
        }

        public void ResultView_ResetProgress()
        {
            // Progress is reset only through ResultView_ResetProgressConfirmationCallback when the
            // first button, "Yes" at index 0, is chosen.
            ShowConfirmationDialog("Ground School",
                                   RalreviaHelper.TextConstants.RESET_PROGRESS_CONFIRMATION,
                                   ResultView_ResetProgressConfirmationCallback,
                                   new[] { "Yes", "No" });
        }

        public void ResultView_ResetProgressConfirmationCallback(int variant)
        {
            if (variant == 0)
                ResetProgress();
        }

        public void ResultView_Close()
        {
            Close();
        }


        // *** MENU EVENT HANDLERS ***

        public void MenuView_ShowUnlockView()
        {
            new UnlockView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

        /// <summary>
        /// This view closes before the logout is awaited, and the menu opens full screen only after
        /// logout completes.
        /// </summary>
        public async void MenuView_LogOut()
        {
            Close();
            ShowProgressDialog();
            await siteLicenseService.LogOutAsync();
            HideProgressDialog();

            new MenuView(GSWindow.ViewManager).ShowFullscreen();
        }
    }
}
