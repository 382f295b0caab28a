/*
 * Lists the learning groups in the page and installs or updates them. The page calls the public
 * GroupView_* and MenuView_* methods, and the C# side answers through DSCallConfig calls to page
 * functions named groupView_*. Loading fetches the group list in the background and initializes
 * the page. It then either asks about an app update or installs the group ids preset through
 * UpdateGroupIds. InstallOrUpdateGroups starts an UpdateTask for each requested group in turn, and
 * those tasks report back through SetStatus. The fields updateTask, currentGroup and
 * showUpdateCompleteMessage are rewritten on each loop step and read later by SetStatus,
 * GroupView_Cancel and the completion dialog.
 */
using System;
using System.Linq;
using CommonLibrary.Extensions;
using CommonLibrary.Thread;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Network;
using GroundSchool.Core.Network.Update;
using static GroundSchool.Core.Ralrevia.RalreviaHelper;
using GroundSchool.Core.Unlock;
using GroundSchool.Helpers;
using TinyIoC;
using DSWebAppFramework.Common;

namespace GroundSchool.Views
{
    internal class GroupView : DSView, ITaskUI, IViewUpdateReceiver
    {
        /// <summary>
        /// Notified through ViewUpdated when this view closes, so the opener can refresh itself.
        /// </summary>
        public IViewUpdateReceiver ViewUpdateReceiver { set => viewUpdateReceiver = value; }

        /// <summary>
        /// Group ids that are installed or updated automatically after loading, unless the user
        /// accepts an app update; null or an empty array means nothing is installed.
        /// </summary>
        public int[] UpdateGroupIds
        {
            set => updateGroupIds = value;
        } 

        /// <summary>
        /// Chooses the title and wording of the completion dialog in SetStatus; it defaults to
        /// Update.
        /// </summary>
        public UpdateType UpdateType
        {
            set => updateType = value;
        }

        private UpdateTask updateTask;
        private IViewUpdateReceiver viewUpdateReceiver;
        private int[] updateGroupIds;
        private UpdateType updateType = UpdateType.Update;
        /// <summary>
        /// True only while the task for the last id of the current batch runs, so only that task's
        /// completion shows a dialog.
        /// </summary>
        private bool showUpdateCompleteMessage;
        private Group currentGroup;
        /// <summary>
        /// Flipped by the page through GroupView_UpdateMethodChanged and passed to every update
        /// task created afterwards.
        /// </summary>
        private bool replaceUpdate;

        /// <summary>
        /// Records where the view was opened from; Test makes closing reopen the test selection
        /// screen and adds a note to the completion message.
        /// </summary>
        public View FromView;

        private readonly ISiteLicenseService siteLicenseService;

        public GroupView(IDSWindowController viewManager) : base(viewManager)
        {
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }

        #region Data Binding Methods

        /// <summary>
        /// Runs in the background because fetching confetti from the server and reading the group
        /// list can take time, and the progress dialog covers only that fetch. The page receives
        /// the groups as JSON, whether any group is unlocked, several text constants and the family
        /// name. An available app update takes precedence: the preset groups are installed only
        /// after the user declines it, through CheckForAppUpdateConfirmationCallback.
        /// </summary>
        public void GroupView_Loaded()
        {
            DSThread.RunInBackground(() =>
            {
                ShowProgressDialog("Please wait...");
                UnlockManager.Instance.UpdateConfettiFromServer();
                string groups = Group.GetList().ToJson();
                HideProgressDialog();

                DSCallConfig.SetMethod("groupView_Initialize")
                    .AddParam("groups", groups)
                    .AddParam("isAtLeastOneGroupUnlocked", UnlockManager.Instance.IsAtLeastOneGroupUnlocked)
                    .AddParam("updateInstructions", TextConstants.UPDATE_INSTRUCTIONS)
                    .AddParam("ALTERNATIVE_DOWNLOAD_CLOUD", TextConstants.ALTERNATIVE_DOWNLOAD_CLOUD)
                    .AddParam("ALTERNATIVE_DOWNLOAD_CHECKBOX", TextConstants.ALTERNATIVE_DOWNLOAD_CHECKBOX)
                    .AddParam("familyName", Setting.FamilyName)
                    .Run(this);

                if (GSWindow.Instance.IsUpdateAvailable())
                {
                    ConfirmAppUpdate();
                    return;
                }

                InstallGroupsIfNeeded();
            });
        }

        private void ConfirmAppUpdate()
        {
            // Strips the version placeholder from the message; with the button order No, Yes, the
            // callback receives 1 for Yes.
            ShowConfirmationDialog("Ground School", 
                TextConstants.NEW_VERSION_AVAILABLE_MESSAGE.Replace("(<%VERSION%>)", ""),
                CheckForAppUpdateConfirmationCallback,
                new[] {"No", "Yes"});
        }

        /// <summary>
        /// variant is the index of the pressed button. Accepting starts the app update on the main
        /// thread and skips the preset groups; declining goes on to install them.
        /// </summary>
        public void CheckForAppUpdateConfirmationCallback(int variant)
        {
            if (variant == 1) // Yes - Update
                GSWindow.Instance.InvokeOnMainThread(() => { GSWindow.Instance.StartUpdate(); });
            else
                InstallGroupsIfNeeded();
        }

        private void InstallGroupsIfNeeded()
        {
            if (updateGroupIds?.Length > 0)
                InstallOrUpdateGroups(updateGroupIds);
        }

        private void ShowTestSelectionView()
        {
            new TestSelectionView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

        /// <summary>
        /// Re-sends the group list, the unlock flag and the family name. It is used after an
        /// install completes, after a cancel and when another view reports a change.
        /// </summary>
        public void UpdateGroupsList()
        {
            DSCallConfig.SetMethod("groupView_UpdateGroupsList")
                .AddParam("groups", Group.GetList().ToJson())
                .AddParam("isAtLeastOneGroupUnlocked", UnlockManager.Instance.IsAtLeastOneGroupUnlocked)
                .AddParam("familyName", Setting.FamilyName)
                .Run(this);
        }

        /// <summary>
        /// Only an installed group can be selected, and unknown or uninstalled ids are ignored.
        /// After switching groups the view closes, which also notifies the receiver and may reopen
        /// test selection.
        /// </summary>
        public void GroupView_SelectGroup(int groupId)
        {
            Group group = Group.GetById(groupId);

            if(group != null && group.IsInstalled)
                DSThread.RunInBackground(() =>
                {
                    ShowProgressDialog("Please wait...");
                    GroupHelper.ChangeGroup(group);
                    HideProgressDialog();
                    GroupView_Close();
                });
        }

        public void GroupView_CheckForUpdateOrInstallGroup(int groupId)
        {
            InstallOrUpdateGroups(new[] { groupId });
        }

        public void GroupView_MultipleUpdateOrInstallGroup(string groups)
        {
            if (!string.IsNullOrEmpty(groups))
            {
                // The page sends a comma-separated list such as "3,5,7", which becomes {3, 5, 7};
                // an empty item or non-numeric text makes Convert.ToInt32 throw.
                int[] ids = groups.Split(',').Select(x=> Convert.ToInt32(x)).ToArray();
                InstallOrUpdateGroups(ids);
            }
        }
        
        private void InstallOrUpdateGroups(int[] groupsIds)
        {
            DSThread.RunInBackground(() =>
            {
                // Reset so that a cancel from an earlier batch does not stop this one.
                updateTask = null;
                // i is the 1-based position in the batch and advances even for ids with no group.
                // With {3, 9, 7}, where 9 is unknown, group 7 is shown as "3 of 3".
                int i = 1;
                foreach (int groupId in groupsIds)
                {
                    // Once the user cancels, the remaining ids are skipped.
                    if (updateTask != null && updateTask.IsCancelled)
                        break;

                    currentGroup = Group.GetById(groupId);

                    UpdateGroupStatus(currentGroup, i, groupsIds.Length);

                    if (currentGroup != null)
                    {
                        updateTask = GroupHelper.GetUpdateTaskAndInstallUserDb(currentGroup, this, replaceUpdate);
                        // Ids are compared by value, so with {5, 3, 5} the flag is also set for
                        // the first 5.
                        showUpdateCompleteMessage = groupId == groupsIds.Last();
                        updateTask.Start();               
                    }
                    i++;
                }
            });
        }

        /// <summary>
        /// Tells the page which group is in progress, e.g. "Installing Name group 2 of 3", and
        /// passes 2 and 3 separately for the counter. Nothing is sent for a missing group or after
        /// a cancel.
        /// </summary>
        private void UpdateGroupStatus(Group group, int groupNumber, int countGroups)
        {
            if (group == null || (updateTask != null && updateTask.IsCancelled))
                return;

            // The action word follows the group's state before its task runs.
            string groupAction = group.IsInstalled ? "Updating" : "Installing";

            DSCallConfig.SetMethod("groupView_UpdateGroupStatus")
               .AddParam("message", $"{groupAction} {group.Name} group {groupNumber} of {countGroups}")
               .AddParam("currentGroup", groupNumber)
               .AddParam("countGroup", countGroups)
               .Run(this);
        }

        public void GroupView_UnlockGroup(int groupId)
        {
            // Opens the unlock modal for one group; as its receiver, this view refreshes the list
            // afterwards.
            new UnlockView(GSWindow.ViewManager) {GroupId = groupId, ViewUpdateReceiver = this}.ShowModal(1024, 768);
        }

        public void GroupView_BuyAudioGroup(int groupId)
        {
            new BuyAudioView(GSWindow.ViewManager) { GroupId = groupId, ViewUpdateReceiver = this }.ShowModal(1024, 768);
        }

        /// <summary>
        /// Each quick-update pair (current, activated, installed, activated and installed, all)
        /// lists the affected group names in a Yes/No dialog. Its confirmation method runs the id
        /// query again and installs those groups on Yes.
        /// </summary>
        public void GroupView_UpdateCurrent()
        {
            var message = GetMessageForQuickUpdate(new[] { Setting.GroupId });

            ShowQuickUpdateMessage(message, GroupView_UpdateCurrentConfirmation);

        }

        public void GroupView_UpdateCurrentConfirmation(int variant)
        {
            if (variant == 1) // Yes - Download
                InstallOrUpdateGroups(new[] { Setting.GroupId });
        }

        public void GroupView_UpdateActivated()
        {
            var message = GetMessageForQuickUpdate(Group.GetActivatedIds());

            ShowQuickUpdateMessage(message, GroupView_UpdateActivatedConfirmation);
        }

        public void GroupView_UpdateActivatedConfirmation(int variant)
        {
            if (variant == 1) // Yes - Download
                InstallOrUpdateGroups(Group.GetActivatedIds());
        }

        public void GroupView_UpdateInstalled()
        {
            var message = GetMessageForQuickUpdate(Group.GetInstalledIds());

            ShowQuickUpdateMessage(message, GroupView_UpdateInstalledConfirmation);
        }

        public void GroupView_UpdateInstalledConfirmation(int variant)
        {
            if (variant == 1) // Yes - Download
                InstallOrUpdateGroups(Group.GetInstalledIds());
        }

        public void GroupView_UpdateActivatedInstalled()
        {
            var message = GetMessageForQuickUpdate(Group.GetActivatedAndInstalledIds());

            ShowQuickUpdateMessage(message, GroupView_UpdateActivatedInstalledConfirmation);
        }

        public void GroupView_UpdateActivatedInstalledConfirmation(int variant)
        {
            if (variant == 1) // Yes - Download
                InstallOrUpdateGroups(Group.GetActivatedAndInstalledIds());
        }

        public void GroupView_UpdateAll()
        {
            var message = GetMessageForQuickUpdate(Group.GetAllIds());

            ShowQuickUpdateMessage(message, GroupView_UpdateAllConfirmation);
        }

        public void GroupView_UpdateAllConfirmation(int variant)
        {
            if (variant == 1) // Yes - Download
                InstallOrUpdateGroups(Group.GetAllIds());
        }

        private void ShowQuickUpdateMessage(string message, Action<int> callback)
        {
            ShowConfirmationDialog("Ground School", message, callback, new [] {"No", "Yes"});
        }

        /// <summary>
        /// Builds the text as the fixed message followed by one div per group name; two groups A
        /// and B give "... &lt;br/&gt;&lt;br/&gt;
        /// &lt;div&gt;A&lt;/div&gt;&lt;div&gt;B&lt;/div&gt;".
        /// </summary>
        private string GetMessageForQuickUpdate(int[] ids)
        {
            var groups = Group.GetList(ids);
            return TextConstants.UPDATE_CONFIRMATION_MESSAGE + " <br/><br/>  " +
                String.Join("", groups.Select(x => $"<div>{x.Name}</div>"));
        }

        public void GroupView_HasAudio()
        {
            ShowMessage("Ground School", TextConstants.ACCESS_AUDIO_MESSAGE, "Close");
        }

        public void GroupView_ShowUserInfo()
        {
            ShowMessage("Ground School", UnlockManager.User.GetFormatterInfo(), "Close");
        }

        /// <summary>
        /// Cancels the running task, then re-sends the group list.
        /// </summary>
        public void GroupView_Cancel()
        {
            updateTask.Cancel();
            UpdateGroupsList();
        }

        public void GroupView_UpdateMethodChanged()
        {
            replaceUpdate = !replaceUpdate;
        }

        public void GroupView_Close()
        {
            // Notifies the opener, restores the window title from the user setting on the main
            // thread, and closes. A view opened from a test then shows the test selection modal.
            viewUpdateReceiver?.ViewUpdated();

            GSWindow.Instance.InvokeOnMainThread(() =>
            {
                GSWindow.Instance.Title = Core.DataModels.UserDatabase.UserSetting.ApplicationTitle;
            });

            base.Close();

            if (FromView == View.Test)
                ShowTestSelectionView();
        }

        #endregion Data Binding Methods

        /// <summary>
        /// Called by the running UpdateTask, and every report is dropped after a cancel.
        /// progressValue is -1 when the caller passes none.
        /// </summary>
        public void SetStatus(TaskStatus status, string text, float progressValue = -1)
        {
            if (!updateTask.IsCancelled)
            {
                DSCallConfig.SetMethod("groupView_SetProgress")
                .AddParam("status", (int)status)
                .AddParam("updateText", text)
                .AddParam("progressValue", progressValue)
                .Run(this);

                // On completion the current group is marked up to date and the list is refreshed;
                // only the batch's last task goes on to show a dialog.
                if (status == TaskStatus.Completed)
                {
                    if (currentGroup != null)
                        currentGroup.IsUpToDate = true;

                    UpdateGroupsList();

                    if (showUpdateCompleteMessage)
                    {
                        string title = string.Empty;
                        string message = string.Empty;
                        
                        switch (updateType)
                        {
                            case UpdateType.Install:
                                title = "Install complete!";
                                message = TextConstants.TEST_GROUP_SUCCESFULLY_INSTALLED;
                                break;

                            // An update that found nothing new gets the "Up to date!" wording. Any
                            // updateType other than Install or Update leaves the title and message
                            // empty.
                            case UpdateType.Update:
                                if (updateTask.IsUpToDate)
                                {
                                    title = "Up to date!";
                                    message = TextConstants.DATA_IS_UPTODATE;
                                }
                                else
                                {
                                    title = "Update complete!";
                                    message = TextConstants.UPDATE_SUCCESSFULL;
                                }
                                break;
                        }
                        if (FromView == View.Test)
                            message += " You will now be returned to the test selection screen.";

                        ShowConfirmationDialog(title, message, GroupView_UpdateCompletedCallback, new[] { "OK" });
                    }
                }
            }
        }

        /// <summary>
        /// For a view opened from a test, closing goes through GroupView_Close, which returns to
        /// test selection; from the menu, only the dialog closes.
        /// </summary>
        public void GroupView_UpdateCompletedCallback(int variant)
        {
            if (FromView == View.Test)
                GroupView_Close();
        }

        /// <summary>
        /// Origin of the view, assigned through FromView.
        /// </summary>
        public enum View
        {
            Menu,
            Test
        }

        /// <summary>
        /// Opens the unlock modal without a group id; this view receives its update notice.
        /// </summary>
        public void MenuView_ShowUnlockView()
        {
            new UnlockView(GSWindow.ViewManager) { ViewUpdateReceiver = this }.ShowModal(1024, 768);
        }

        /// <summary>
        /// The view closes first, the progress dialog stays up while the logout is awaited, and
        /// then the menu view opens fullscreen.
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
        /// Called back by the unlock and buy-audio modals this view opens, so the unlocked state
        /// shown in the page is refreshed.
        /// </summary>
        public void ViewUpdated()
        {
            UpdateGroupsList();
        }
    }
}
