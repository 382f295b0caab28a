/*
 * Code-behind for the unlock screen that bridges script calls to UnlockManager and the site
 * license service. On load it sends the unlock state and all dialog texts to the script.
 * UnlockView_ProcessConfetti then relocks, unlocks or rejects an entered code. After a
 * site-license unlock it registers a seat, and each failure offers Try Again or Relock and Exit.
 * This repeats until registration succeeds or the app is relocked and terminated. Closing notifies
 * the optional IViewUpdateReceiver.
 */
using CommonLibrary.Extensions;
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Ralrevia;
using GroundSchool.Core.Unlock;
using System;
using System.Threading.Tasks;
using TinyIoC;
using static GroundSchool.Core.Ralrevia.RalreviaHelper;

namespace GroundSchool.Views
{
    public class UnlockView : DSView
    {
        private IViewUpdateReceiver viewUpdateReceiver;
        /// <summary>
        /// Nullable so that loading can tell whether GroupId was set; if it was not,
        /// Setting.GroupId is used.
        /// </summary>
        private int? groupId;
        private ISiteLicenseService siteLicenseService;

        public IViewUpdateReceiver ViewUpdateReceiver { set { viewUpdateReceiver = value; } }
        public int GroupId { set { groupId = value; } }

        /// <summary>
        /// Reflects the most recent seat registration attempt: true when that attempt failed.
        /// </summary>
        public bool RegisterSeatFail { get; private set; }

        public UnlockView(IDSWindowController viewManager) : base(viewManager)
        {
            // Resolved once at construction, so ISiteLicenseService must already be registered by
            // ApplicationHelper.StartUp when this view is created.
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }

        public void UnlockView_Loaded()
        {
            // Fills groupId only if it is still null, so a value assigned through GroupId before
            // loading takes precedence.
            groupId = groupId ?? Setting.GroupId;

            DSCallConfig.SetMethod("unlockView_Initialize")
                .AddParam("isAtLeastOneGroupUnlocked", UnlockManager.Instance.IsAtLeastOneGroupUnlocked)
                .AddParam("UNLOCK_ANOTHER_TEST_TITLE", TextConstants.UNLOCK_ANOTHER_TEST_TITLE)
                .AddParam("UNLOCK_ANOTHER_TEST_TEXT", TextConstants.UNLOCK_ANOTHER_TEST_TEXT)
                .AddParam("DEMO_MODE_TITLE", TextConstants.DEMO_MODE_TITLE)
                .AddParam("DEMO_MODE_TEXT", TextConstants.DEMO_MODE_TEXT)
                .AddParam("BUY_NOW_TITLE", TextConstants.BUY_NOW_TITLE)
                .AddParam("ACTIVATE_SOFTWARE_TITLE", TextConstants.ACTIVATE_SOFTWARE_TITLE)
                .AddParam("LOST_CODE_TITLE", TextConstants.LOST_CODE_TITLE)
                .AddParam("LOST_UNLOCK_CODE_TITLE", TextConstants.LOST_UNLOCK_CODE_TITLE)
                .AddParam("LOST_UNLOCK_CODE_TEXT", TextConstants.LOST_UNLOCK_CODE_TEXT)
                .AddParam("LOST_UNLOCK_CODE_TEXT", TextConstants.LOST_UNLOCK_CODE_TEXT)
                .AddParam("LICENCE_INFO_TITLE", TextConstants.LICENCE_INFO_TITLE)
                .AddParam("LICENCE_INFO_TEXT", TextConstants.LICENCE_INFO_TEXT)
                .AddParam("BACKUP_UNLOCK_CODE_TEXT", TextConstants.BACKUP_UNLOCK_CODE_TEXT)
                .AddParam("AUTOMATIC_UNLOCK_ERROR_TITLE", TextConstants.AUTOMATIC_UNLOCK_ERROR_TITLE)
                .AddParam("AUTOMATIC_UNLOCK_ERROR_TEXT", TextConstants.AUTOMATIC_UNLOCK_ERROR_TEXT)
                .AddParam("MANUAL_ACTIVATION_TITLE", TextConstants.MANUAL_ACTIVATION_TITLE)
                .AddParam("MANUAL_ACTIVATION_TEXT", TextConstants.MANUAL_ACTIVATION_TEXT)
                .AddParam("UNLOCK_SUCCESS_TITLE", TextConstants.UNLOCK_SUCCESS_TITLE)
                .AddParam("UNLOCK_SUCCESS_TEXT", TextConstants.UNLOCK_SUCCESS_TEXT)
                .Run(this);
        }

        public async void UnlockView_ProcessConfetti(string confetti)
        {
            // The exact strings "LOCK" and "RELOCK" are checked before validation. The comparison
            // is case-sensitive, so "lock" goes on to IsValidConfetti.
            if (confetti == "LOCK" || confetti == "RELOCK")
            {
                UnlockManager.Instance.Relock();
                ShowMessage("Ground School", "Relock of app SUCCESSFUL", "Close");
            }
            else if (UnlockManager.Instance.IsValidConfetti(confetti))
            {
                UnlockManager.Instance.ProcessConfetti(confetti);
                // The script is told of success before any seat registration starts.
                DSCallConfig.SetMethod("unlockView_UnlockSuccessed").Run(this);

                if (UnlockManager.Instance.IsSiteLicense)
                {
                    // Only site licenses need a seat registered.
                    await RegisterSeatAsync();
                }
            }
            else
            {
                ShowMessage("Ground School", TextConstants.NOT_VALID_CONFETTI_ALERT, "Close");
            }
        }

        private async Task RegisterSeatAsync()
        {
            ShowProgressDialog("Please wait...");
            var result = await siteLicenseService.RegisterSeatAsync();
            HideProgressDialog();

            RegisterSeatFail = result.IsFailure;
            // The dialog shows only on failure. Its callback receives the index of the button
            // pressed: 0 for Try Again, 1 for Relock and Exit.
            result.OnFailure(message => ShowConfirmationDialog("Ground School", message, UnlockView_RegisterSeatDialogCallback, "Try Again", "Relock and Exit"));
        }

        public async void UnlockView_RegisterSeatDialogCallback(int variant)
        {
            // Indexes follow the button order passed in RegisterSeatAsync; any other value does
            // nothing.
            switch (variant)
            {
                case 0:
                    // A retry that fails again shows the same dialog, so the loop lasts until
                    // success or relock.
                    await RegisterSeatAsync();
                    break;

                case 1:
                    UnlockManager.Instance.Relock();
                    GSWindow.Instance.TerminateApplication();
                    break;
            }
        }

        public void UnlockView_BuyNow()
        {
            string url = TextConstants.BUY_NOW_URL;

            // Example: with FamilyName "FAA" and groupId 7, the URL becomes BUY_NOW_URL followed
            // by "?gid=7&ud=" and the user's email passed through EncryptByCharCode. A null
            // groupId formats as an empty gid.
            if (Setting.FamilyName == "FAA")
            {
                url += string.Format("?gid={0}&ud={1}", groupId, UnlockManager.User.Email.EncryptByCharCode());
            }

            GSWindow.Instance.OpenSystemFeature(SystemFeature.OpenUrl, url);
        }

        public void UnlockView_OpenHelpdesk()
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.OpenUrl, TextConstants.HELPDESK_URL);
        }

        public void UnlockView_Close()
        {
            // The receiver is notified before the window closes.
            viewUpdateReceiver?.ViewUpdated();

            // Closing current window
            Close();
        }

        /// <summary>
        /// Closes this view first, then waits for the site license log out behind a progress
        /// dialog, then opens a fresh full-screen MenuView.
        /// </summary>
        public async void MenuView_LogOut()
        {
            //Logout


            Close();

            ShowProgressDialog("Please wait...");
            await siteLicenseService.LogOutAsync();
            HideProgressDialog();

            new MenuView(GSWindow.ViewManager).ShowFullscreen();
        }
    }
}
