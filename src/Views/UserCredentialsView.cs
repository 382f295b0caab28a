/*
 * Code-behind for the cloud account screen. It resolves the account, sync and reachability
 * services at construction and sends the stored credentials and flags to the script on load. It
 * handles save, sync, log out, the auto-sync toggle and a two-step account deletion. Saving
 * validates locally, stores the credentials and checks the account remotely. On success it syncs
 * user data, marks the user logged in, invokes ViewUpdateReceiver and closes. The help pages open
 * in an in-app web view only when a host answers.
 */
using CommonLibrary.Exceptions;
using CommonLibrary.Extensions;
using CommonLibrary.Network;
using DSWebAppFramework.Common;
using DSWebAppFramework.Win.Views;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Ralrevia;
using System;
using TinyIoC;
using static GroundSchool.Core.Ralrevia.RalreviaHelper;

namespace GroundSchool.Views
{
    internal class UserCredentialsView : DSView
    {
        /// <summary>
        /// FromView defaults to LoadSessions in the constructor; callers may set it after
        /// construction.
        /// </summary>
        public enum View
        {
            LoadSessions,
            TrackProgress
        }

        private IAccountService accountService;
        private ISyncCloudService syncCloudService;
        private Reachability reachability;

        /// <summary>
        /// Invoked after a successful login, a log out and an account deletion.
        /// </summary>
        public Action ViewUpdateReceiver;
        public View FromView;

        private string gatewayUrl = "http://www.cloud-vendor.example/script/cloudsync/accountgateway.aspx?action=getuserinfo";

        public UserCredentialsView(IDSWindowController wc) : base(wc)
        {
            FromView = View.LoadSessions;

            accountService		= TinyIoCContainer.Current.Resolve<IAccountService>();
            syncCloudService	= TinyIoCContainer.Current.Resolve<ISyncCloudService>();
            reachability		= TinyIoCContainer.Current.Resolve<Reachability>();
        }

        public void UserCredentialsView_Loaded()
        {
            DSCallConfig.SetMethod("userCredentialsView_Initialize")
                .AddParam("email", UserSetting.Email)
                .AddParam("password", UserSetting.Password)
                .AddParam("isLoggedIn", UserSetting.IsCloudLoggedIn)
                .AddParam("isAutoSync", UserSetting.IsAutoSync)
                .Run(this);
        }

        public async void UserCredentialsView_Save(string email, string password)
        {
            // A failed local check shows its error, passed through ToHtmlNewLine, and stores
            // nothing.
            var validCredentialsResult = accountService.IsValidCredentials(email, password);
            if (validCredentialsResult.IsSuccess)
            {
                // Stored before the remote check, so credentials that fail that check remain
                // saved, with IsCloudLoggedIn set to false.
                UserSetting.Email = email;
                UserSetting.Password = password;

                ShowProgressDialog("Please wait...");

                (await accountService.IsAccountValidAsync()).OnSuccess(async user =>
                {
                    // User data is synced before the logged-in flag is set and the view closes.
                    await syncCloudService.SyncUserDataAsync();
                    HideProgressDialog();
                    UserSetting.IsCloudLoggedIn = true;
                    ViewUpdateReceiver?.Invoke();
                    Close();
                })
                .OnFailure(message =>
                {
                    UserSetting.IsCloudLoggedIn = false;
                    HideProgressDialog();
                    ShowMessage("Ground School", message, "Close");
                });
            }
            else
            {
                ShowMessage("Ground School", validCredentialsResult.Error.ToHtmlNewLine(), "Close");
            }
        }

        public void UserCredentialsView_DontKnowCredentials()
        {
            // The check targets a different host from the page that opens; if that host is
            // unreachable, a network message is shown instead.
            if (reachability.IsHostReachable("http://www.study-portal.example/"))
            {
                string url = "https://www.cloud-vendor.example/script/cloudsync/default.aspx?action=getuserinfo";

                InnerWebView webView = new InnerWebView(GSWindow.ViewManager, url);
                webView.ShowModal(800, 540);
            }
            else
            {
                ShowMessage("Ground School", "Remote server is unreachable. Please check your network connection.", "Close");
            }
        }

        /// <summary>
        /// Behaves the same as UserCredentialsView_DontKnowCredentials, opening the same page in an
        /// 800x540 modal.
        /// </summary>
        public void UserCredentialsView_LostPassword()
        {
            if (reachability.IsHostReachable("http://www.study-portal.example/"))
            {
                string url = "https://www.cloud-vendor.example/script/cloudsync/default.aspx?action=getuserinfo";

                InnerWebView webView = new InnerWebView(GSWindow.ViewManager, url);
                webView.ShowModal(800, 540);
            }
            else
            {
                ShowMessage("Ground School", "Remote server is unreachable. Please check your network connection.", "Close");
            }
        }

        public void UserCredentialsView_PrivacyPolicy()
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.OpenUrl, "http://www.cloud-vendor.example/privacypolicy");
        }

        public async void UserCredentialsView_Sync()
        {
            ShowProgressDialog("Please wait...");
            await syncCloudService.SyncUserDataAsync();
            HideProgressDialog();
        }

        public void UserCredentialsView_LogOut()
        {
            // Clears only the local credentials; no service is called.
            UserSetting.IsCloudLoggedIn = false;
            UserSetting.Email = string.Empty;
            UserSetting.Password = string.Empty;

            ShowMessage("Ground School", TextConstants.LOGOUT_SUCCESSFULL, "Close");
            ViewUpdateReceiver?.Invoke();
        }

        public void UserCredentialsView_AutoSyncChanged()
        {
            // Flips the stored flag instead of taking a value, so each call must match exactly one
            // change in the checkbox.
            UserSetting.IsAutoSync = !UserSetting.IsAutoSync;
        }

        public void UserCredentialsView_Close()
        {
            Close();
        }

        public void CloudAccountView_DeleteAccount()
        {
            // First of two confirmations: button 0 is Cancel, button 1 is Delete Account.
            ShowConfirmationDialog("Ground School", TextConstants.DELETE_ACCOUNT_CONFIRMATION, CloudAccountView_DeleteAccountConfirmation, new string[] { "Cancel", "Delete Account" });
        }

        public void CloudAccountView_DeleteAccountConfirmation(int variant)
        {
            if (variant == 1) // Delete Account
            {
                // Fills the "[%email%]" placeholder with the stored email.
                string message = TextConstants.DELETE_ACCOUNT_CONFIRMATION2ND.Replace("[%email%]", UserSetting.Email);

                ShowConfirmationDialogWithAgreeCheckbox("Ground School", message, TextConstants.DELETE_ACCOUNT_CONFIRMATIONCHECKED, CloudAccountView_DeleteAccountConfirmation2nd, 1, new string[] { "Do not delete account", "Yes, delete account now" });
            }
        }

        public async void CloudAccountView_DeleteAccountConfirmation2nd(int variant)
        {
            // Only index 1, "Yes, delete account now", deletes; the other button does nothing.
            if (variant == 1) // Yes, delete account now
            {
                ShowProgressDialog("Please wait...");

                (await accountService.DeleteAccountAsync()).OnSuccess(() =>
                {
                    HideProgressDialog();

                    UserSetting.IsCloudLoggedIn = false;
                    UserSetting.Email = string.Empty;
                    UserSetting.Password = string.Empty;

                    // Re-sends the now empty credentials and logged-out flag so the script shows
                    // the cleared state.
                    UserCredentialsView_Loaded();
                    ShowMessage("Ground School", TextConstants.DELETE_ACCOUNT_SUCCESSFULL, "Close");

                    ViewUpdateReceiver?.Invoke();
                })
                .OnFailure(message =>
                {
                    // On failure the stored credentials and login flag are left unchanged.
                    HideProgressDialog();
                    ShowMessage("Ground School", message, "Close");
                });
            }
        }
    }
}
