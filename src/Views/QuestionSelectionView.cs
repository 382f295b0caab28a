/*
 * Runs a question-selection screen whose UI is driven through named script methods. On load, a
 * background task gathers chapters, selected chapters, the session, per-stack question counts and,
 * when enabled, ACS codes, and sends them in one questionSelectionView_Initialize call. The public
 * QuestionSelectionView_* handlers are invoked from the UI; most change SessionManager.Current and
 * then queue background refreshes that re-serialize the affected data and push it back. Every
 * refresh shares one static lock and is skipped once the view is no longer visible. Navigation
 * handlers close this view before opening the next modal view, and the two receiver interfaces let
 * child views call back into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLibrary.Extensions;
using CommonLibrary.Logger;
using CommonLibrary.Thread;
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.DataModels.UserDatabase.SelectOptions;
using GroundSchool.Core.Extensions;
using static GroundSchool.Core.Ralrevia.RalreviaHelper;
using GroundSchool.Core.QuestionFilter;
using GroundSchool.Core.Unlock;
using GroundSchool.Core.Utils;
using TinyIoC;

namespace GroundSchool.Views
{
    public class QuestionSelectionView : DSView, IStacksUpdatedReceiver, IViewUpdateReceiver
    {
        readonly ISiteLicenseService siteLicenseService;
        /// <summary>
        /// Static, so it is shared by every instance of this view: refresh tasks run one at a time
        /// and never interleave their session reads or their UI calls.
        /// </summary>
        static readonly object updateLock = new object();

        public QuestionSelectionView(IDSWindowController viewManager) : base(viewManager)
        {
            // Resolved once from the global container at construction; only MenuView_LogOut uses
            // it.
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }

        public void QuestionSelectionView_Loaded()
        {
            // The progress dialog is shown and hidden from inside the background task, so it
            // covers both the data queries and the initialize call.
            DSThread.RunInBackground(() =>
            {
                ShowProgressDialog("Please wait...");

                var chaptersList = GetChaptersListJson();
                var selectedChaptersList = GetSelectedChaptersListJson();
                var session = SessionManager.Current.ToJson();
                var stackQuestions = JavaScriptRoutines.DictionaryToJson( Stack.GetQuestionCountForStacks() );
                var callConfig = DSCallConfig.SetMethod("questionSelectionView_Initialize")
                              .AddParam("chapters", chaptersList)
                              .AddParam("selectedChapters", selectedChaptersList)
                              .AddParam("session", session)
                              .AddParam("stackQuestions", stackQuestions)
                              .AddParam("helpText", TextConstants.QUESTION_SELECTION_HELP_TEXT)
                              .AddParam("showUnpopulatedAcsCodes", UserSetting.ShowUnpopulatedAcsCodes)
                              .AddParam("family", Setting.FamilyName);

                // ACS codes are queried and sent only when the setting is on; otherwise the
                // acsCodes parameter is absent from the call.
                if (Setting.IsAcsCodesEnabled)
                {
                    var acsCodes = GetAcsCodesJson();
                    callConfig.AddParam("acsCodes", acsCodes);
                }

                callConfig.AddParam("DEMO_MODE_WARNING_2", TextConstants.DEMO_MODE_WARNING_2)
                    .AddParam("group", Group.GetById( Setting.GroupId ).ToJson());

                // Run comes last so that every parameter, including the conditional acsCodes, is
                // already attached.
                callConfig.Run(this);
                HideProgressDialog();
            });
        }

        string GetChaptersListJson()
        {
            Chapter.ListBySelectedOptions();
            return Chapter.ListBySelectedOptions().ToJson();
        }

        /// <summary>
        /// Looks up chapter records for the ids currently selected in the session; ToArray takes a
        /// snapshot of the id list before the lookup.
        /// </summary>
        string GetSelectedChaptersListJson() => Chapter.GetList(SessionManager.Current.ChapterIds.ToArray()).ToJson();

        string GetAcsCodesJson() => AcsCode.ListBySelectedOptions().ToJson();

        /// <summary>
        /// Pushes fresh chapter and selected-chapter lists to the UI. The IsVisible check inside
        /// the lock drops refreshes that run after the view has closed.
        /// </summary>
        void UpdateChapterList()
        {
            DSThread.RunInBackground(() =>
            {
                lock (updateLock)
                {
                    if (!IsVisible)
                        return;

                    DSCallConfig.SetMethod("questionSelectionView_UpdateChapterList")
                                .AddParam("chapters", GetChaptersListJson() )
                                .AddParam("selectedChapters", GetSelectedChaptersListJson())
                                .Run(this);
            }
            });
            
        }

        /// <summary>
        /// Pushes only the ACS code list for the current options, under the same lock and
        /// visibility check as the other refreshes.
        /// </summary>
        void UpdateAcsCodeList()
        {
            DSThread.RunInBackground(() =>
            {
                lock (updateLock)
                {
                    if (!IsVisible)
                        return;

                    DSCallConfig.SetMethod("questionSelectionView_UpdateAcsCodesList")
                                .AddParam("acsCodes", GetAcsCodesJson())
                                .Run(this);
                }
            });
        }

        /// <summary>
        /// Re-sends only the per-stack question counts. Chapter, ACS code and selection-mode
        /// changes call it.
        /// </summary>
        void UpdateStacks()
        {
            DSThread.RunInBackground(() =>
            {
                lock (updateLock)
                {
                    if (!IsVisible)
                        return;

                    var stackQuestions = JavaScriptRoutines.DictionaryToJson( Stack.GetQuestionCountForStacks() );

                    DSCallConfig.SetMethod("questionSelectionView_UpdateStacks")
                                .AddParam("stackQuestions", stackQuestions)
                                .Run(this);
                }
            });
        }

        /// <summary>
        /// Opens test selection unconditionally, unlike Back, which opens it only when
        /// Test.ShouldShowTestSelection is true.
        /// </summary>
        public void QuestionSelectionView_ChangeTest()
        {
            Close();
            ShowTestSelectionView();
        }

        public void QuestionSelectionView_Back()
        {
            Close();

            if (Test.ShouldShowTestSelection)
                ShowTestSelectionView();
        }

        void ShowTestSelectionView() => new TestSelectionView(GSWindow.ViewManager).ShowModal();

        public void QuestionSelectionView_Next()
        {
            // Counts the questions matching the criteria for the current selections. Only a
            // nonzero count proceeds to the test options view.
            var count = Question.Filter(CriteriesHelper.GetCriteriaListForSelectedOptions()).Length;

            if (count > 0)
            {
                Close();
                new TestOptionsView(GSWindow.ViewManager).ShowModal();
            }
            else
            {
                // Button order matters: index 0 is SELECT_ALL_AVAILABLE_QUESTIONS, which the
                // callback acts on, and index 1 returns to the selection screen, where the
                // callback does nothing.
                ShowConfirmationDialog(
                    "Ground School",
                    TextConstants.ANY_QUESTION_AVAILABLE_WARNING,
                    QuestionSelectionView_NextConfirmationCallback,
                    new []{ TextConstants.SELECT_ALL_AVAILABLE_QUESTIONS, TextConstants.RETURN_TO_SELECTION_SCREEN }
                );
            }
        }

        /// <summary>
        /// variant is the index of the pressed button. After selecting everything in the current
        /// mode and enabling every stack, Next runs again; if the filter still yields zero
        /// questions, the same dialog reappears.
        /// </summary>
        public void QuestionSelectionView_NextConfirmationCallback(int variant)
        {
            if (variant == 0)
            {
                if (SessionManager.Current.QuestionSelectionMode == QuestionSelectionMode.AcsCodes)
                {
                    QuestionSelectionView_SelectAllAcsCodes();
                }
                else
                {
                    QuestionSelectionView_SelectAllChapters();
                }

                // Every stack is re-enabled as well, so the retry is not limited by stacks the
                // user had switched off.
                SessionManager.Current.EnabledStacks = Stack.Numbers.ToList();
                QuestionSelectionView_Next();
            }
        }

        public void QuestionSelectionView_ChapterChanged(int chapterId, bool value)
        {
            // value carries the checkbox state from the UI; afterwards only the stack counts are
            // pushed back, not the chapter list.
            SessionManager.Current.ChapterIds.ToggleValue(chapterId, value);
            UpdateStacks();
        }

        public void QuestionSelectionView_SelectAllChapters()
        {
            // Replaces the whole list, so the session holds exactly the ids valid for the selected
            // options.
            SessionManager.Current.ChapterIds = Chapter.GetIdsForSelectedOptions().ToList();
            UpdateStacks();
        }

        public void QuestionSelectionView_SelectNoneChapters()
        {
            // Clears the existing list in place; only the stack counts are re-sent afterwards.
            SessionManager.Current.ChapterIds.Clear();
            UpdateStacks();
        }
        
        public void QuestionSelectionView_SelectAllAcsCodes()
        {
            SessionManager.Current.AcsCodeIds = AcsCode.GetIdsForSelectedOptions().ToList();
            UpdateStacks();
        }

        public void QuestionSelectionView_AcsCodeChanged(object[] acsIds)
        {
            // The UI passes ids as untyped objects, and Convert.ToInt32 turns each into an int.
            // The resulting list replaces the session's ACS selection as a whole rather than
            // toggling a single id.
            var acsCodeIds = acsIds.Select(x => Convert.ToInt32(x)).ToList();
            SessionManager.Current.AcsCodeIds = acsCodeIds;
            UpdateStacks();
        }

        public void QuestionSelectionView_ShowUnpopulatedACSCodesChanged()
        {
            // Flips the stored user setting, then rebuilds and re-sends the ACS code list.
            UserSetting.ShowUnpopulatedAcsCodes = !UserSetting.ShowUnpopulatedAcsCodes;
            UpdateAcsCodeList();
        }

        public void QuestionSelectionView_ResetAllFilters()
        {
            // Resets every session filter: all stacks, no ACS codes, no image filtering, chapter
            // mode, and all chapters valid for the selected options. This happens synchronously,
            // before the background push, so the push reads the reset values.
            SessionManager.Current.EnabledStacks = Stack.Numbers.ToList();
            SessionManager.Current.AcsCodeIds.Clear();
            SessionManager.Current.OnlyImageRelatedQuestions = false;
            SessionManager.Current.ImageReferVariant = ImageReferOption.All;
            SessionManager.Current.QuestionSelectionMode = QuestionSelectionMode.Chapters;
            SessionManager.Current.ChapterIds = Chapter.GetIdsForSelectedOptions().ToList();

            DSThread.RunInBackground(() =>
            {
                lock (updateLock)
                {
                    if (!IsVisible)
                        return;

                    var stackQuestions = JavaScriptRoutines.DictionaryToJson(Stack.GetQuestionCountForStacks());
                    // Builds the JSON array of stack numbers by hand: enabled stacks 1, 2 and 4
                    // give "[1,2,4]", and an empty list gives "[]".
                    var currentStacks = "[" + string.Join(",", SessionManager.Current.EnabledStacks) + "]";

                    DSCallConfig.SetMethod("questionSelectionView_ResetAllFilters")
                                .AddParam("chapters", GetChaptersListJson())
                                .AddParam("selectedChapters", GetSelectedChaptersListJson())
                                .AddParam("stackQuestions", stackQuestions)
                                .AddParam("enabledStacks", currentStacks)
                                .Run(this);
                }
            });
        }

        public void QuestionSelectionView_ShowQuestionLookup()
        {
            // The lookup view opens only when the current group is unlocked; otherwise one of two
            // demo messages appears.
            CheckForDemoAndApplyAction(
                ShowQuestionLookup,
                TextConstants.QUESTION_LOOKUP_DEMO_MESSAGE
            );
        }

        void ShowQuestionLookup()
        {
            Close();
            new QuestionLookupView(GSWindow.ViewManager).ShowModal();
        }

        public void QuestionSelectionView_ShowMyQuestions()
        {
            CheckForDemoAndApplyAction(
                ShowMyQuestions,
                TextConstants.MY_QUESTIONS_DEMO_MESSAGE
            );
        }

        void ShowMyQuestions()
        {
            Close();
            new MyQuestionsView(GSWindow.ViewManager).ShowModal();
        }

        public void QuestionSelectionView_ImageRelatedChanged()
        {
            // After the flip, stacks, chapters and, when enabled, ACS codes are each refreshed as
            // a separate background task, serialized by the shared lock.
            SessionManager.Current.OnlyImageRelatedQuestions = !SessionManager.Current.OnlyImageRelatedQuestions;
            UpdateStacks();
            UpdateChapterList();
            if (Setting.IsAcsCodesEnabled)
                UpdateAcsCodeList();
        }

        public void QuestionSelectionView_ReferOptionChanged(int value)
        {
            // The int from the UI is cast without validation. Any value other than AsOption or
            // ForQuestion, including All or an undefined number, turns image filtering off and
            // leaves ImageReferVariant as it was.
            var referOption = (ImageReferOption)value;

            switch (referOption)
            {
                case ImageReferOption.AsOption:
                case ImageReferOption.ForQuestion:
                {
                    SessionManager.Current.ImageReferVariant = referOption;
                    SessionManager.Current.OnlyImageRelatedQuestions = true;
                    break;
                }
                default:
                    SessionManager.Current.OnlyImageRelatedQuestions = false;
                    break;
            }

            UpdateStacks();
            UpdateChapterList();
            if (Setting.IsAcsCodesEnabled)
                UpdateAcsCodeList();
        }

        public void QuestionSelectionView_ShowStackOptions()
        {
            // Setting StacksUpdatedReceiver to this registers the view for the StacksUpdated
            // callback.
            new StackOptionsView(GSWindow.ViewManager){ StacksUpdatedReceiver = this }.ShowModal();
        }

        public void QuestionSelectionView_ShowStackHelp()
        {
            new HelpView(GSWindow.ViewManager)
            {
                HelpTitle = TextConstants.QUESTION_STACKS_HELP_TITLE,
                HelpText = TextConstants.QUESTION_STACKS_HELP_TEXT,
            }.ShowModal();
        }

        public void QuestionSelectionView_StackOnOff(int stackNumber)
        {
            // Toggles the stack in or out of the enabled list. Only the chapter and ACS lists are
            // refreshed here, not the stack counts.
            if (SessionManager.Current.EnabledStacks.Contains(stackNumber))
            {
                SessionManager.Current.EnabledStacks.Remove(stackNumber);
            }
            else
            {
                SessionManager.Current.EnabledStacks.Add(stackNumber);
            }

            UpdateChapterList();
            if (Setting.IsAcsCodesEnabled)
                UpdateAcsCodeList();
        }

        public void QuestionSelectionView_ShowProgressHelp()
        {
            new HelpView(GSWindow.ViewManager)
            {
                HelpTitle = "Progress",
                HelpText = TextConstants.PROGRESS_CHAPTER_HELP_TEXT
            }.ShowModal();
        }

        public void QuestionSelectionView_SelectionModeChanged(int selectionMode)
        {
            // The int from the UI is cast straight to the enum without a range check.
            SessionManager.Current.QuestionSelectionMode = (QuestionSelectionMode)selectionMode;
            UpdateStacks();
        }

        public void QuestionSelectionView_Close() => Close();

        public void MenuView_ShowUnlockView()
        {
            // Setting ViewUpdateReceiver to this registers the view for the ViewUpdated callback.
            new UnlockView(GSWindow.ViewManager){ ViewUpdateReceiver = this }.ShowModal();
        }

        /// <summary>
        /// The view closes first, then the progress dialog stays up until LogOutAsync completes,
        /// and only after that does the menu open fullscreen.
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
        /// Receiver callback for stack changes; it refreshes counts, chapters and, when enabled,
        /// ACS codes.
        /// </summary>
        public void StacksUpdated()
        {
            UpdateStacks();

            UpdateChapterList();
            if (Setting.IsAcsCodesEnabled)
                UpdateAcsCodeList();
        }

        /// <summary>
        /// Receiver callback for view updates. The list refreshes are queued in the background, but
        /// the group, demo-warning and ticker call runs directly on the caller's thread, outside
        /// the lock and without a visibility check.
        /// </summary>
        public void ViewUpdated()
        {
            UpdateChapterList();
            if (Setting.IsAcsCodesEnabled)
                UpdateAcsCodeList();

            var callConfig = DSCallConfig.SetMethod("questionSelectionView_ViewUpdated");

            callConfig.AddParam("group", Group.GetById(Setting.GroupId).ToJson())
                      .AddParam("DEMO_MODE_WARNING_2", TextConstants.DEMO_MODE_WARNING_2)
                      .AddParam("TICKER_TEXT", TextConstants.TICKER_TEXT);

            callConfig.Run(this);
        }
        
        /// <summary>
        /// Three outcomes: if the current group is unlocked, the action runs. If another group is
        /// unlocked, a fixed different-test message appears. If no group is unlocked, the caller's
        /// own message appears.
        /// </summary>
        void CheckForDemoAndApplyAction(Action action, string message)
        {
            if (UnlockManager.Instance.IsCurrentGroupUnlocked)
            {
                action.Invoke();
                return;
            }

            if (UnlockManager.Instance.IsAtLeastOneGroupUnlocked)
            {
                ShowMessage("Ground School", TextConstants.DIFFERENT_TEST_DEMO_MESSAGE, "Close");
                return;
            }

            ShowMessage("Ground School", message, "Close");
        }
    }
}
