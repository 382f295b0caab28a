/*
 * Lists saved quiz sessions, both local and cloud, and lets the page load, delete, rename or copy
 * them between the two stores. Each operation first makes the session's group the active one
 * through ChangeGroup, which stops the operation when that group is known but not installed. It
 * then calls the session service, shows any failure message and refreshes the list of whichever
 * store holds the resulting session. Deleting takes two steps: the chosen ids are kept in fields
 * until the confirmation callback runs. Loading sets the current session and replaces this view
 * with the quiz view.
 */
using System;
using CommonLibrary.Exceptions;
using CommonLibrary.Extensions;
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Network;
using static GroundSchool.Core.Ralrevia.RalreviaHelper;
using GroundSchool.Core.ViewModels;
using GroundSchool.Helpers;
using TinyIoC;

namespace GroundSchool.Views
{
    public class LoadSessionView : DSView, ITaskUI
    {
        private ISessionService sessionService;
        private readonly ISiteLicenseService siteLicenseService;
        /// <summary>
        /// deleteId and deleteGroupId hold the session chosen for deletion between DeleteSession
        /// and the confirmation callback.
        /// </summary>
        private long deleteId;
        private int deleteGroupId;

        public LoadSessionView(IDSWindowController viewManager)
            : base(viewManager)
        {
            sessionService = TinyIoCContainer.Current.Resolve<ISessionService>();
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }

        #region Data Binding Methods

        public void LoadSessionView_Loaded()
        {
            UpdateSessionList();            
        }

        /// <summary>
        /// Without the flag, it initializes the page with the local list and the help text. With
        /// it, only the cloud list is re-sent, and a failed cloud fetch shows a message instead.
        /// </summary>
        private async void UpdateSessionList(bool isCloudSession = false)
        {
            if (isCloudSession)
            {
                var cloudSessionsResult = await sessionService.GetCloudListAsync();
                cloudSessionsResult.OnSuccess(sessions =>
                {
                    DSCallConfig.SetMethod("loadSessionView_UpdateCloudSessionList")
                        .AddParam("cloudSessions", sessions.ToJson())
                        .Run(this);
                }).OnFailure(message => ShowMessage("Ground School", message, "Close"));
            }
            else
            {
                DSCallConfig.SetMethod("loadSessionView_Initialize")
                    .AddParam("localSessions", (await sessionService.GetLocalListAsync()).ToJson())
                    .AddParam("SYNC_SESSIONS_HELP_TEXT", TextConstants.SYNC_SESSIONS_HELP_TEXT)
                    .Run(this);
            }
        }

        /// <summary>
        /// operation is the integer sent by the page: 0 load, 1 delete, 2 copy to local, 3 copy to
        /// cloud; any other value does nothing. Delete is not awaited because it only opens the
        /// confirmation dialog.
        /// </summary>
        public async void LoadSessionView_SelectSession(long sessionId, int groupId, int operation)
        {
            switch ((Operation) operation)
            {
                case Operation.Load:
                    await LoadSession(sessionId, groupId);
                    break;

                case Operation.Delete:
                    DeleteSession(sessionId, groupId);
                    break;

                case Operation.CopyToLocal:
                    await CopySessionToLocalAsync(sessionId, groupId);
                    break;

                case Operation.CopyToCloud:
                    await CopySessionToCloudAsync(sessionId, groupId);
                    break;
                
            }
        }

        /// <summary>
        /// The session's group must be active before loading. On a failed load the message is shown
        /// and the view stays open; on success the session becomes current and the quiz view
        /// replaces this one.
        /// </summary>
        private async System.Threading.Tasks.Task LoadSession(long sessionId, int groupId)
        {
            ShowProgressDialog("Please wait...");

            var result = ChangeGroup(groupId);
            if (result.IsFailure)
            {
                ShowMessage("Ground School", result.Error, "Close");
                HideProgressDialog();
                return;
            }

            var loadResult = await sessionService.LoadAsync(sessionId);
            loadResult
                .OnSuccess(session =>
                {
                    SessionManager.SetCurrent(session);
                    ShowQuizView();
                }).OnFailure(message => ShowMessage("Ground School", message, "Close"));

            HideProgressDialog();
        }

        private void DeleteSession(long sessionId, int groupId)
        {
            deleteId = sessionId;
            deleteGroupId = groupId;
            ShowConfirmationDialog("Ground School", TextConstants.DELETE_SESSION_CONFIRMATION, LoadSessionView_DeleteSessionConfirmation, new[] { "No", "Yes"});
        }

        public async void LoadSessionView_DeleteSessionConfirmation(int variant)
        {
            if (variant == 1) // Yes - Delete action
            {
                ShowProgressDialog("Please wait...");
                var result = ChangeGroup(deleteGroupId);
                if (result.IsFailure)
                {
                    ShowMessage("Ground School", result.Error, "Close");
                    HideProgressDialog();
                    return;
                }

                // Read before DeleteAsync, while the session still exists, to choose which list to
                // refresh afterwards.
                bool isCloudSession = sessionService.IsCloudSession(deleteId);

                var deleteResult = await sessionService.DeleteAsync(deleteId);
                deleteResult.OnFailure(message => ShowMessage("Ground School", message, "Close"));
                // The list is refreshed even when the delete failed.
                UpdateSessionList(isCloudSession);

                HideProgressDialog();
            }
        }

        private async System.Threading.Tasks.Task CopySessionToLocalAsync(long sessionId, int groupId)
        {
            ShowProgressDialog("Please wait...");

            var result = ChangeGroup(groupId);
            if (result.IsFailure)
            {
                ShowMessage("Ground School", result.Error, "Close");
                HideProgressDialog();
                return;
            }

            var copyToLocalResult = await sessionService.CopyToLocalAsync(sessionId);
            copyToLocalResult.OnFailure(message => ShowMessage("Ground School", message, "Close"));

            // Refreshes the list that IsCloudSession reports for the copy's id, or for the
            // original id if the copy failed. A failed copy of session 42, for example, refreshes
            // the list chosen for 42.
            UpdateSessionList(sessionService.IsCloudSession(copyToLocalResult.IsSuccess ? copyToLocalResult.Value : sessionId));

            HideProgressDialog();
        }

        private async System.Threading.Tasks.Task CopySessionToCloudAsync(long sessionId, int groupId)
        {
            ShowProgressDialog("Please wait...");

            var result = ChangeGroup(groupId);
            if (result.IsFailure)
            {
                ShowMessage("Ground School", result.Error, "Close");
                HideProgressDialog();
                return;
            }

            var copyToCloudResult = await sessionService.CopyToCloudAsync(sessionId);
            copyToCloudResult.OnFailure(message => ShowMessage("Ground School", message, "Close"));

            // Chooses the list to refresh the same way as a copy to local.
            UpdateSessionList(sessionService.IsCloudSession(copyToCloudResult.IsSuccess ? copyToCloudResult.Value : sessionId));

            HideProgressDialog();

        }

        private void ShowQuizView()
        {
            Close();
            new QuizView(GSWindow.ViewManager).ShowFullscreen();
        }

        /// <summary>
        /// Fetches only the cloud list again; the page calls it directly, and the credentials modal
        /// uses it as its callback.
        /// </summary>
        public async void LoadSessionView_RefreshSessionList()
        {
            ShowProgressDialog("Please wait...");

            var cloudSessionsResult = await sessionService.GetCloudListAsync();

            cloudSessionsResult
                .OnSuccess(sessions =>
                {
                    DSCallConfig.SetMethod("loadSessionView_UpdateCloudSessionList")
                        .AddParam("cloudSessions", sessions.ToJson())
                        .Run(this);
                })
                .OnFailure(message => ShowMessage("Ground School", message, "Close"));

            HideProgressDialog();
        }

        public async void LoadSessionView_UpdateSessionName(long sessionId, int groupId, string newName)
        {
            ShowProgressDialog("Please wait...");

            var result = ChangeGroup(groupId);
            if (result.IsFailure)
            {
                ShowMessage("Ground School", result.Error, "Close");
                HideProgressDialog();
                return;
            }

            var renameResult = await sessionService.RenameAsync(sessionId, newName);
            renameResult.OnFailure(message => ShowMessage("Ground School", message, "Close"));

            UpdateSessionList(sessionService.IsCloudSession(sessionId));

            HideProgressDialog();
        }

        public void LoadSessionView_ShowCredentialsView()
        {
            // After the credentials modal reports a change, the cloud list is fetched again.
            new UserCredentialsView(GSWindow.ViewManager) {ViewUpdateReceiver = LoadSessionView_RefreshSessionList}.ShowModal(800, 540);
        }

        public void LoadSessionView_Close()
        {
            base.Close();
        }

        #endregion Data Binding Methods

        /// <summary>
        /// Only errors reach the user here; other statuses and progress values are ignored.
        /// </summary>
        public void SetStatus(TaskStatus status, string text, float progressValue = -1)
        {
            if (status == TaskStatus.Error)
                ShowMessage("Ground School", text, "Close");
        }

        /// <summary>
        /// The order fixes the integers that the page sends to LoadSessionView_SelectSession.
        /// </summary>
        private enum Operation
        {
            Load,
            Delete, 
            CopyToLocal,
            CopyToCloud
        }

        public void MenuView_ShowUnlockView()
        {
            new UnlockView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

        /// <summary>
        /// Closes first, keeps a progress dialog up while the logout is awaited, then opens the
        /// menu fullscreen.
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
        /// Makes the given group the active one before a session operation. An installed group that
        /// differs from Setting.GroupId is switched to, so with 3 active and 5 requested, the
        /// active group becomes 5. A known but uninstalled group fails with a message. An unknown
        /// id is not rejected and, if it differs, is still passed to GroupHelper.ChangeGroup.
        /// </summary>
        private Result ChangeGroup(int groupId)
        {
            Group group = Group.GetById(groupId);
            if (group != null && !group.IsInstalled)
                return Result.Fail(TextConstants.LEARNING_CONTENT_IS_NOT_INSTALLED);

            if(Setting.GroupId != groupId)
                GroupHelper.ChangeGroup(groupId);

            return Result.Ok();
        }

    }
}
