/*
 * Drives the main menu page: on load it sends the menu items, ticker text, family name, site
 * license state, company logo and an email to the page through menuView_Initialize. It then runs a
 * chain of startup checks for the autosave prompt, demo screen, telemetry, cloud sync, site
 * license and messages. The page calls back into the public MenuView_ methods by name, and most of
 * them open another view modally or fullscreen. State is shared through UserDatabase.UserSetting
 * and UnlockManager, where the IsStartup flag gates the autosave prompt and the messages and is
 * cleared at the end of loading.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using CommonLibrary.Extensions;
using CommonLibrary.Thread;
using DSWebAppFramework.Common;
using DSWebAppFramework.Win.Controllers;
using GroundSchool.Core;
using GroundSchool.Core.Classes;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Extensions;
using GroundSchool.Core.Ralrevia;
using GroundSchool.Core.Unlock;
using GroundSchool.Core.ViewModels;
using GroundSchool.Views.Frame;
using TinyIoC;
using UserDatabase = GroundSchool.Core.DataModels.UserDatabase;

namespace GroundSchool.Views
{
    /// <summary>
    /// Assigns itself as ViewUpdateReceiver on the group, update, unlock and demo views it opens,
    /// so those views can call ViewUpdated to refresh the menu.
    /// </summary>
    public class MenuView : DSView, IViewUpdateReceiver
    {
        /// <summary>
        /// Services are resolved from the global TinyIoC container in the constructor, so they must
        /// be registered before the first menu is created.
        /// </summary>
        private readonly ITelemetryService telemetryService;
        private readonly ISiteLicenseService siteLicenseService;
        private readonly ISyncCloudService syncCloudService;
        private readonly IMessageService messageService;
        private readonly ISessionService sessionService;

        public MenuView(IDSWindowController viewManager) : base(viewManager)
        {
            telemetryService = TinyIoCContainer.Current.Resolve<ITelemetryService>();
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
            syncCloudService = TinyIoCContainer.Current.Resolve<ISyncCloudService>();
            messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
            sessionService = TinyIoCContainer.Current.Resolve<ISessionService>();
        }

        public void MenuView_Loaded()
        {
            // Load Default Session Parameters
            SessionManager.LoadDefault();

            GSWindow.Instance.InvokeOnMainThread(() =>
            {
                GSWindow.Instance.Title = UserDatabase.UserSetting.ApplicationTitle;
            });

            var callConfig = DSCallConfig
                .SetMethod("menuView_Initialize")
                .AddParam("menuItems", Setting.MenuItems.ToJson())
                .AddParam("TICKER_TEXT", RalreviaHelper.TextConstants.TICKER_TEXT)
                .AddParam("family", Setting.FamilyName);
            callConfig.AddParam("isSiteLicense", UnlockManager.Instance.IsSiteLicense);
            callConfig.AddParam("isSiteLicenseLoggedIn", siteLicenseService.IsLoggedIn);
            callConfig.AddParam("companyLogo", UnlockManager.User.CompanyLogoBase64);
            
            // The stored user setting email is used when it is not empty; otherwise the email from
            // the unlock record is sent, so an empty setting shows the unlocked account's address.
            var userEmail = UserDatabase.UserSetting.Email != string.Empty
                ? UserDatabase.UserSetting.Email
                : UnlockManager.User.Email;
            callConfig.AddParam("userEmail", userEmail);

            callConfig.Run(this);

            // ShowAutosaveWarningIfNeeded runs fully here, while the async void checks run only up
            // to their first await and then return; ShowMessagesIfNeeded therefore reads IsStartup
            // before it is cleared at the end of this method, and the rest of each check finishes
            // after this method returns.
            ShowAutosaveWarningIfNeeded();
            ShowDemoScreenIfNeeded();
            SendTelemetryDataIfNeeded();
            SyncUserDataIfNeeded();
            CheckSiteLicenseIfNeeded();
            ShowMessagesIfNeeded();

            // Cleared after the checks, so the autosave prompt and the message check, which return
            // early when it is false, do not repeat on later menu loads while it stays false.
            UserDatabase.UserSetting.IsStartup = false;
        }

        /// <summary>
        /// Only variant 1 opens the group view, limited to the current group's id; any other answer
        /// does nothing.
        /// </summary>
        public void MenuView_AvailableUpdateConfirmation(int variant)
        {
            if (variant == 1)
            {
                new GroupView(GSWindow.ViewManager)
                {
                    UpdateGroupIds = new[] { Setting.GroupId },
                    ViewUpdateReceiver = this,
                }.ShowModal(1024, 768);
            }
        }

        /// <summary>
        /// Shows the demo view at most once: it is skipped as soon as any group is unlocked, and
        /// ShowDemoView is turned off before the modal opens so later loads do not show it again.
        /// </summary>
        private void ShowDemoScreenIfNeeded()
        {
            if (UnlockManager.Instance.IsAtLeastOneGroupUnlocked) { return; }
            if (!UserDatabase.UserSetting.ShowDemoView) { return; }

            UserDatabase.UserSetting.ShowDemoView = false;

            new DemoView(GSWindow.ViewManager) { ViewUpdateReceiver = this }.ShowModal(756, 550);
        }

        /// <summary>
        /// Uploads pending telemetry records behind a progress dialog; with no records nothing is
        /// shown.
        /// </summary>
        private async void SendTelemetryDataIfNeeded()
        {
            if (telemetryService.HasRecords)
            {
                ShowProgressDialog("Please wait...");
                await telemetryService.SendAsync();
                HideProgressDialog();
            }
        }

        /// <summary>
        /// Runs only when both SyncOnStartup and IsAutoSync are set; SyncOnStartup is cleared
        /// before the sync starts, so a sync that fails is not repeated on the next menu load.
        /// </summary>
        private async void SyncUserDataIfNeeded()
        {
            if (UserDatabase.UserSetting.SyncOnStartup && UserDatabase.UserSetting.IsAutoSync)
            {
                UserDatabase.UserSetting.SyncOnStartup = false;
                ShowProgressDialog("Please wait...");
                await syncCloudService.SyncUserDataAsync();
                HideProgressDialog();
            }
        }

        /// <summary>
        /// For site-license installs only, the license is checked and, on failure, the service's
        /// message is offered with Exit and Continue; MenuView_SiteLicenseCheckCallback handles the
        /// choice.
        /// </summary>
        private async void CheckSiteLicenseIfNeeded()
        {
            if (!UnlockManager.Instance.IsSiteLicense) { return; }

            var result = await siteLicenseService.CheckAsync();
            result.OnFailure(message => ShowConfirmationDialog("Ground School", message, MenuView_SiteLicenseCheckCallback, "Exit", "Continue"));
        }

        /// <summary>
        /// At startup only, and after filtering to recent messages, all normal-importance messages
        /// open together in one window, then each high-importance message in its own window, then
        /// each critical one, each awaited in turn.
        /// </summary>
        private async void ShowMessagesIfNeeded()
        {
            if (!UserDatabase.UserSetting.IsStartup) { return; }

            var getMessagesResult = await messageService.GetAllMessagesAsync();

            if (getMessagesResult.IsFailure) { return; }

            var messages = getMessagesResult.Value;
            
            //Filter by recency
            messages = messages.GetRecentMessages();

            // Show normal importance messages if any
            var infoMessages = messages.GetNormalImportanceMessages();
            if (infoMessages.Any())
            {
                await ShowMessagesViewAsync(infoMessages);
            }

            var highImportanceMessages = messages.GetHighImportanceMessages();
            foreach (var highImportanceMessage in highImportanceMessages)
            {
                await ShowMessagesViewAsync(highImportanceMessage);
            }

            var criticalMessages = messages.GetCriticalImportanceMessages();
            foreach (var criticalMessage in criticalMessages)
            {
                await ShowMessagesViewAsync(criticalMessage);
            }
        }

        /// <summary>
        /// Wraps one message in a list so MessageView sees a count of one and colours its header by
        /// that message's importance.
        /// </summary>
        private async Task ShowMessagesViewAsync(MessageViewModel message, bool isAllMessages = false)
        {
            var messagesList = new List<MessageViewModel>() { message };
            await ShowMessagesViewAsync(messagesList, isAllMessages);
        }

        private async Task ShowMessagesViewAsync(IEnumerable<MessageViewModel> messages, bool isAllMessages = false)
        {
            // Delay needed to show one modal window at a time
            await Task.Delay(100);
            new MessageView(GSWindow.ViewManager, messages, isAllMessages).ShowModal(1024, 768);
        }

        /// <summary>
        /// Fetches every message with no recency filter and opens them together with isAllMessages
        /// set, which gives MessageView its all-messages header and icon; a failed fetch shows
        /// nothing.
        /// </summary>
        public async void MenuView_ShowAllMessages()
        {
            ShowProgressDialog("Please wait...");
            var res = await messageService.GetAllMessagesAsync();
            HideProgressDialog();

            if (res.IsFailure) { return; }

            var messages = res.Value;
            await ShowMessagesViewAsync(messages, true);
        }

        /// <summary>
        /// Variant 0 terminates the application; any other value lets the user continue with the
        /// menu.
        /// </summary>
        public void MenuView_SiteLicenseCheckCallback(int variant)
        {
            // ExitCode
            if (variant == 0)
            {
                GSWindow.Instance.TerminateApplication();
            }
        }

        /// <summary>
        /// At startup, if an autosaved session exists, asks whether to reload it; the answer goes
        /// to MenuView_LoadAutosaveSessionConfirmationCallback.
        /// </summary>
        private void ShowAutosaveWarningIfNeeded()
        {
            if (!UserDatabase.UserSetting.IsStartup) { return; }
            if (!SessionManager.IsAutosaveExists) { return; }

            ShowConfirmationDialog(
                "Ground School", 
                RalreviaHelper.TextConstants.LOAD_AUTOSAVED_SESSION_CONFIRMATION, 
                MenuView_LoadAutosaveSessionConfirmationCallback,
                "Yes", "No");
        }

        public void MenuView_MenuActionClicked(int actionVariant)
        {
            // The page sends the action as an int that is cast to MenuAction; values with no
            // matching case are ignored.
            var action = (MenuAction)actionVariant;
            switch (action)
            {
                case MenuAction.PracticeOrTest:
                    MenuView_PrepareForTest();
                    break;
                case MenuAction.Continue:
                    MenuView_LoadSavedSession();
                    break;
                case MenuAction.Update:
                    MenuView_ShowUpdateView();
                    break;
                case MenuAction.Unlock:
                    MenuView_ShowUnlockView();
                    break;
                case MenuAction.About:
                    MenuView_ShowAboutView();
                    break;
                case MenuAction.Library:
                    MenuView_ShowAviationLibraryView();
                    break;
                case MenuAction.Cloud:
                    MenuView_ShowRaldaviaCloudView();
                    break;
            }
        }

        public void MenuView_PrepareForTest()
        {
            if (Test.ShouldShowTestSelection)
            {
                new TestSelectionView(GSWindow.ViewManager).ShowModal(1024, 768);
                return;
            }

            new QuestionSelectionView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

        public void MenuView_LoadSavedSession()
        {
            new LoadSessionView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

        public void MenuView_ShowUpdateView()
        {
            // Apps with several groups, except the driving family, pick a group first through
            // GroupView opened from the menu; all others go straight to UpdateView.
            if (Setting.MoreThanOneGroupPerApp && !Setting.IsDrivingFamily)
            {
                ShowGroupView();
                return;
            }

            ShowUpdateView();
        }

        private void ShowGroupView()
        {
            new GroupView(GSWindow.ViewManager)
            {
                FromView = GroupView.View.Menu,
                ViewUpdateReceiver = this,
            }.ShowModal(1024, 768);
        }

        private void ShowUpdateView()
        {
            new UpdateView(GSWindow.ViewManager)
            {
                ViewUpdateReceiver = this,
            }.ShowModal(1024, 768);
        }

        public void MenuView_VisitHomeOrUnlock()
        {
            MenuView_ShowUnlockView();
        }

        public void MenuView_ShowUnlockView()
        {
            new UnlockView(GSWindow.ViewManager)
            {
                ViewUpdateReceiver = this,
            }.ShowModal(1024, 768);
        }

        public void MenuView_ShowAboutView()
        {
            new AboutView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

        public void MenuView_ShowAviationLibraryView()
        {
            new AviationLibraryView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

        public void MenuView_ShowRaldaviaCloudView()
        {
            new UserCredentialsView(GSWindow.ViewManager).ShowModal(800, 540);
        }

        public void MenuView_OpenCheckride()
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.Browser, "http://pilot-exam.example/");
        }

        public void MenuView_ShowCredentialsInfo()
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.Browser, "http://www.vendor-site.example/script/cloudsync/accountgateway.aspx?action=getuserinfo");
        }

        /// <summary>
        /// Success tells the page to switch to its logged-in state with the email and ticker text;
        /// failure shows the service's message with line breaks converted for HTML. The progress
        /// dialog is hidden after either outcome.
        /// </summary>
        public async void MenuView_LogIn(string email, string password)
        {
            ShowProgressDialog("Please wait...");
            var result = await siteLicenseService.LogInAsync(email, password);
            result.OnSuccess(() =>
            {
                DSCallConfig
                    .SetMethod("menuView_SiteLicenseLoggedIn")
                    .AddParam("userEmail", email)
                    .AddParam("TICKER_TEXT", RalreviaHelper.TextConstants.TICKER_TEXT)
                    .Run(this);
            }).OnFailure(message =>
            {
                ShowMessage("Ground School", message.ToHtmlNewLine(), "Close");
            });

            HideProgressDialog();
        }

        /// <summary>
        /// After logging out a new MenuView is shown fullscreen, so the menu loads again with the
        /// logged-out license state.
        /// </summary>
        public async void MenuView_LogOut()
        {
            ShowProgressDialog("Please wait...");
            await siteLicenseService.LogOutAsync();
            HideProgressDialog();
            new MenuView(GSWindow.ViewManager).ShowFullscreen();
        }

        public void MenuView_Exit()
        {
            GSWindow.Instance.Close();
        }

        /// <summary>
        /// Variant 0 loads the autosaved session; any other value clears the autosave instead.
        /// </summary>
        public async void MenuView_LoadAutosaveSessionConfirmationCallback(int variant)
        {
            if (variant == 0)
            {
                await LoadAutosaveSessionAsync();
            }
            else // Not load
            {
                SessionManager.ClearAutosave();
            }
        }

        /// <summary>
        /// On success the loaded session becomes current and the quiz opens fullscreen; on failure
        /// the service's message is shown. The progress dialog is hidden in both cases.
        /// </summary>
        private async Task LoadAutosaveSessionAsync()
        {
            ShowProgressDialog("Please wait...");

            var getSessionResult = await sessionService.LoadAsync(SessionManager.AutosaveSessionId);

            getSessionResult
                .OnSuccess(session => 
                {
                    SessionManager.SetCurrent(session);
                    new QuizView(GSWindow.ViewManager).ShowFullscreen();
                })
                .OnFailure(message => ShowMessage("Ground School", message, "Close"));

            HideProgressDialog();
        }

        /// <summary>
        /// Resends only the ticker text, site license flags and email through
        /// mainMenu_UpdateAppearence, not the menu items, family or logo sent at load; the email is
        /// chosen the same way as at load.
        /// </summary>
        public void ViewUpdated()
        {
            var callConfig = DSCallConfig
                .SetMethod("mainMenu_UpdateAppearence")
                .AddParam("TICKER_TEXT", RalreviaHelper.TextConstants.TICKER_TEXT);

            callConfig.AddParam("isSiteLicense", UnlockManager.Instance.IsSiteLicense);
            callConfig.AddParam("isSiteLicenseLoggedIn", siteLicenseService.IsLoggedIn);
            var userEmail = UserDatabase.UserSetting.Email != string.Empty
                ? UserDatabase.UserSetting.Email
                : UnlockManager.User.Email;
            callConfig.AddParam("userEmail", userEmail);

            callConfig.Run(this);
        }
    }
}
