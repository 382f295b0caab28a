/*
 * Drives the test-selection page: it loads tests and groups, lets the user switch group, pick a
 * test and go on to question selection, and offers to install a group's content when it is
 * missing. The groupId field holds the group on screen; it starts from Setting.GroupId and
 * TestSelectionView_GroupChanged replaces it. Selecting a test and going Next both pass through
 * ChangeGroupAndSelectTest, which proceeds only for an installed group and otherwise asks to
 * install. A prompt about content updates appears at most once per group while the process runs,
 * and views opened from here report back through ViewUpdated, which reloads the current group.
 */
using System;
using System.Collections.Generic;
using CommonLibrary.Extensions;
using CommonLibrary.Thread;
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Ralrevia;
using GroundSchool.Core.Unlock;
using GroundSchool.Helpers;
using TinyIoC;

namespace GroundSchool.Views
{
    public class TestSelectionView : DSView, IViewUpdateReceiver
    {
        /// <summary>
        /// The group shown on the page; ChangeGroupAndSelectTest and the install and unlock actions
        /// all use this field, not a group passed by the page.
        /// </summary>
        private int groupId;

        /// <summary>
        /// Static, so it is shared by every instance: a group prompted once is not prompted again
        /// by any later TestSelectionView while the process runs.
        /// </summary>
        private static HashSet<int> contentUpdateShowed = new HashSet<int>();

        private readonly ISiteLicenseService siteLicenseService;
        private readonly ISettingCloudService settingCloudService;
        private readonly ISyncCloudService syncCloudService;

        public TestSelectionView(IDSWindowController viewManager)
            : base(viewManager)
        {
            groupId = Setting.GroupId;
            this.siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
            this.settingCloudService = TinyIoCContainer.Current.Resolve<ISettingCloudService>();
            this.syncCloudService = TinyIoCContainer.Current.Resolve<ISyncCloudService>();
        }

        #region JavaScript Methods

        [DSJavascriptMethod("Main.Loaded")]
        public void TestSelectionView_Loaded()
        {
            // All page data is gathered in the background behind the progress dialog; the
            // content-update check runs after the dialog is hidden.
            DSThread.RunInBackground(() =>
            {
                ShowProgressDialog("Please wait...");

                var call = DSCallConfig.SetMethod("testSelectionView_Initialize")
                    .AddParam("tests", Test.GetListByGroupId(Setting.GroupId).ToJson())
                    .AddParam("groups", Group.GetList().ToJson())
                    .AddParam("group", Group.GetById(Setting.GroupId).ToJson())
                    .AddParam("isAtLeastOneGroupUnlocked", UnlockManager.Instance.IsAtLeastOneGroupUnlocked)
                    .AddParam("showAudioReminder", UserSetting.ShowAudioReminder)
                    .AddParam("user", UnlockManager.User.ToJson())
                    .AddParam("familyName", Setting.FamilyName);

                call.AddParam("session", SessionManager.Current.ToJson())
                    .Run(this);

                HideProgressDialog();

                ShowContentUpdateDialogIfNeeded();
            });
        }

        [DSJavascriptMethod("Main.SelectTest")]
        public void TestSelectionView_SelectTest(int testId)
        {
            // The test is applied to the group in the groupId field, so a GroupChanged must
            // already have set the matching group.
            ChangeGroupAndSelectTest(testId);
        }

        private void SelectTest(int testId)
        {
            SessionManager.Current.TestId = testId;

            // The window title is changed through InvokeOnMainThread because callers can be on a
            // background thread, as in TestSelectionView_GroupChanged.
            GSWindow.Instance.InvokeOnMainThread(() =>
            {
                GSWindow.Instance.Title = UserSetting.ApplicationTitle;
            });
        }

        [DSJavascriptMethod("Main.SelectTestByDefaultChanged")]
        public void TestSelectionView_SelectTestByDefaultChanged()
        {
            // Toggled and saved at once, so the choice persists even if the user never presses
            // Next.
            SessionManager.Current.SelectTestByDefault = !SessionManager.Current.SelectTestByDefault;
            SessionManager.SaveDefault();
        }

        [DSJavascriptMethod("Main.Next")]
        public void TestSelectionView_Next()
        {
            // Next reuses the TestId already stored in the session, set by an earlier selection or
            // restored from saved defaults.
            ChangeGroupAndSelectTest(SessionManager.Current.TestId);
        }

        public void ShowQuestionSelectionView()
        {
            Close();

            var questionSelectionView = new QuestionSelectionView(GSWindow.ViewManager);
            questionSelectionView.ShowModal(1024, 768);
        }

        [DSJavascriptMethod("Main.Close")]
        public void TestSelectionView_Close()
        {
            Close();
        }

        [DSJavascriptMethod("Main.GroupChanged")]
        public void TestSelectionView_GroupChanged(int groupId)
        {
            // Set before the background work starts, so UpdateTestList and
            // ChangeGroupAndSelectTest inside it already see the new group.
            this.groupId = groupId;

            DSThread.RunInBackground(async () =>
            {
                ShowProgressDialog("Please wait...");

                var group = Group.GetById(groupId);
                // Cloud work needs both a login and installed content: settings are sent before
                // the switch and user data synced after it.
                if (siteLicenseService.IsLoggedIn && group.IsInstalled)
                {
                    await settingCloudService.SendSettingsAsync();
                }

                UpdateTestList(group);

                if (siteLicenseService.IsLoggedIn && group.IsInstalled)
                {
                    await syncCloudService.SyncUserDataAsync();
                }

                HideProgressDialog();
            });
        }

        private void UpdateTestList(Group group)
        {
            // Passing false selects the first test without leaving this view; for an installed
            // group, the content-update prompt is checked instead.
            int firstTestId = Test.GetFirstTestId(group.Id);
            ChangeGroupAndSelectTest(firstTestId, false);

            DSCallConfig.SetMethod("testSelectionView_UpdateTestList")
                .AddParam("tests", Test.GetListByGroupId(groupId).ToJson())
                .AddParam("selectedTestId", firstTestId)
                .AddParam("group", group.ToJson())
                .AddParam("isAtLeastOneGroupUnlocked", UnlockManager.Instance.IsAtLeastOneGroupUnlocked)
                .AddParam("user", UnlockManager.User.ToJson())
                .AddParam("TICKER_TEXT", RalreviaHelper.TextConstants.GetTickerText(groupId))
                .AddParam("familyName", Setting.FamilyName)
                .Run(this);
        }

        private void ChangeGroupAndSelectTest(int testId, bool showQuestionsSelectionView = true)
        {
            string infoText = string.Empty;

            var group = Group.GetById(groupId);

            // A null group or one without installed content takes the else branch.
            if (group?.IsInstalled == true)
            {
                GroupHelper.ChangeGroup(group);
                SelectTest(testId);

                if (showQuestionsSelectionView)
                {
                    ShowQuestionSelectionView();
                }
                else
                {
                    ShowContentUpdateDialogIfNeeded();
                }

                // The reminder replaces the installed message only when the user setting asks for
                // it and the group has no audio access.
                var showAudioReminder = UserSetting.ShowAudioReminder && !group.HasAudioAccess;
                infoText = showAudioReminder ? RalreviaHelper.TextConstants.UNLOCK_AUDIO_REMINDER : RalreviaHelper.TextConstants.LEARNING_CONTENT_FOR_GROUP_IS_INSTALLED;
            }
            else
            {
                // The group name is substituted into the <%GROUP_NAME%> placeholder of the message
                // text.
                infoText = RalreviaHelper.TextConstants.LEARNING_CONTENT_FOR_GROUP_IS_NOT_INSTALLED.Replace("<%GROUP_NAME%>", group.Name);

                // The install prompt appears only when the user tried to proceed, not when the
                // list merely refreshed after a group change.
                if (showQuestionsSelectionView)
                {
                    string installMessage = RalreviaHelper.TextConstants.LEARNING_CONTENT_FOR_GROUP_IS_NOT_INSTALLED2.Replace("<%GROUP_NAME%>", group.Name);

                    ShowConfirmationDialog("Ground School", installMessage, variant => InstallNowConfirmation(variant), "Yes", "No");
                }
            }

            UpdateInfoBox(infoText);
        }

        public void InstallNowConfirmation(int variant)
        {
            // Index 0 is the "Yes" button; any other answer does nothing.
            if (variant == 0)
            {
                TestSelectionView_CheckForUpdateOrInstallGroup((int)UpdateType.Install);
            }
        }

        private void UpdateInfoBox(string message)
        {
            DSCallConfig.SetMethod("testSelectionView_UpdateInfoBox")
                .AddParam("message", message)
                .Run(this);
        }

        private void ShowContentUpdateDialogIfNeeded()
        {
            // E.g. 31 days without update and group 5 not yet in the set: the prompt shows and 5
            // is added, so later calls for group 5 skip it.
            if (Setting.TimeWithoutUpdate.TotalDays > 30 && !contentUpdateShowed.Contains(groupId))
            {
                contentUpdateShowed.Add(groupId);

                ShowConfirmationDialog("Ground School", RalreviaHelper.TextConstants.CONTENT_UPDATES_AVAILABLE_MESSAGE,
                    variant => UpdateContentConfirmation(variant), "Yes", "No");
            }
        }

        [DSJavascriptMethod("Main.UnlockGroup")]
        public void TestSelectionView_UnlockGroup()
        {
            var unlockView = new UnlockView(GSWindow.ViewManager);
            // The unlock view gets the current group and calls ViewUpdated on this view as its
            // receiver.
            unlockView.GroupId = groupId;
            unlockView.ViewUpdateReceiver = this;
            unlockView.ShowModal(1024, 768);
        }

        [DSJavascriptMethod("Main.UnlockedGroup")]
        public void TestSelectionView_UnlockedGroup()
        {
            ShowMessage("Ground School", UnlockManager.User.GetFormatterInfo(), "Close");
        }

        [DSJavascriptMethod("Main.BuyNow")]
        public void TestSelectionView_BuyNow()
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.OpenWithAssociatedProgram, RalreviaHelper.TextConstants.BUY_NOW_URL);
        }

        [DSJavascriptMethod("Main.BuyAudioGroup")]
        public void TestSelectionView_BuyAudioGroup()
        {
            var buyAudioView = new BuyAudioView(GSWindow.ViewManager);
            buyAudioView.GroupId = groupId;
            buyAudioView.ViewUpdateReceiver = this;
            buyAudioView.ShowModal(1024, 768);
        }

        [DSJavascriptMethod("Main.CheckForUpdateOrInstallGroup")]
        public void TestSelectionView_CheckForUpdateOrInstallGroup(int updateType)
        {
            // Wraps the name in parentheses for the option text, e.g. "X" becomes "(X)"; a missing
            // group or empty name gives an empty string.
            string groupName = Group.GetById(groupId)?.Name ?? string.Empty;
            groupName = groupName != string.Empty ? $"({groupName})" : string.Empty;

            // Only TestLearning updates ask which titles to update; other types go straight to the
            // group view for the current group.
            if (updateType == (int)UpdateType.TestLearning)
            {
                var variants = new List<string>
                {
                    $"Update this title {groupName} only",
                };

                // The all-titles option exists only with at least one unlocked group, so "Cancel"
                // is index 1 or 2 depending on this check.
                if (UnlockManager.Instance.IsAtLeastOneGroupUnlocked)
                {
                    variants.Add($"Update all activated titles");
                }

                variants.Add("Cancel");

                ShowConfirmationDialog("Ground School", string.Empty,
                    variant => InstallUpdateConfirmation(variant), variants.ToArray());
            }
            else
            {
                ShowInstallUpdateGroupView(new[] { groupId }, (UpdateType) updateType);
            }
        }

        private void ShowInstallUpdateGroupView(int[] updateGroupIds, UpdateType updateType = UpdateType.TestLearning)
        {
            // This view closes before the group view opens modally.
            Close();

            var groupView = new GroupView(GSWindow.ViewManager);
            groupView.FromView = GroupView.View.Test;
            groupView.UpdateGroupIds = updateGroupIds;
            groupView.UpdateType = updateType;
            groupView.ShowModal(1024, 768);
        }

        public void InstallUpdateConfirmation(int variant)
        {
            switch (variant)
            {
                case 0:
                    ShowInstallUpdateGroupView(new[] { groupId });
                    break;
                case 1:
                    // Checked again because without an unlocked group index 1 is "Cancel", which
                    // must do nothing.
                    if (UnlockManager.Instance.IsAtLeastOneGroupUnlocked)
                    {
                        ShowInstallUpdateGroupView(Group.GetActivatedIds());
                    }
                    break;
            }
        }

        public void UpdateContentConfirmation(int variant)
        {
            if (variant == 0)
            {
                ShowInstallUpdateGroupView(new[] { groupId });
            }
        }

        private void TestSelectionView_UpdateGroupList()
        {
            DSCallConfig.SetMethod("testSelectionView_UpdateGroupList")
                .AddParam("groups", Group.GetList().ToJson())
                .Run(this);
        }

        /// <summary>
        /// Reruns the full group change for the current group, which resyncs and resets the
        /// selection to its first test, then redraws the group list.
        /// </summary>
        public void ViewUpdated()
        {
            TestSelectionView_GroupChanged(groupId);
            TestSelectionView_UpdateGroupList();
        }

        public void MenuView_ShowUnlockView()
        {
            TestSelectionView_UnlockGroup();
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

        #endregion
    }
}
