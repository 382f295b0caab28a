/*
 * Lets the user name and store the current study session either locally or in the cloud. Load
 * fills in a suggested name, and the page reports the location choice into saveLocation. Save
 * stamps the session, stores it locally and, for the cloud choice, copies it there and removes the
 * local copy once the copy succeeds.
 */
using System.Threading.Tasks;
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using TinyIoC;
using GroundSchool.Core.Ralrevia;
using CommonLibrary.Exceptions;
using GroundSchool.Core.Unlock;

namespace GroundSchool.Views
{
    public class SaveSessionView : DSView
    {
        // *** PARAMS ***

        private ISessionService sessionService;
        /// <summary>
        /// Set only by SaveSessionView_SaveLocationChanged from the page's option index; until then
        /// it holds the enum's default value.
        /// </summary>
        private SessionSaveLocation saveLocation;
        private ISiteLicenseService siteLicenseService;


        // *** PUBLIC METHODS ***

        public SaveSessionView(IDSWindowController viewManager) : base(viewManager)
        {
            sessionService = TinyIoCContainer.Current.Resolve<ISessionService>();
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }


        // *** EVENT HANDLERS ***

        public void SaveSessionView_Loaded()
        {
            // A default session suggests the test name; a session that already has a name suggests
            // that name.
            string name = SessionManager.Current.IsDefault ? SessionManager.Current.TestName : SessionManager.Current.Name;

            DSCallConfig.SetMethod("saveSessionView_Initialize")
                        .AddParam("sessionName", name)
                        .AddParam("SYNC_SESSIONS_HELP_TEXT", RalreviaHelper.TextConstants.SYNC_SESSIONS_HELP_TEXT)
                        .Run(this);
        }

        public async void SaveSessionView_Save(string name)
        {
            // An empty or null name cancels the save without any message and leaves the view open.
            if (string.IsNullOrEmpty(name))
                return;

            SessionManager.Current.Name = name;
            SessionManager.Current.Timestamp = System.DateTime.Now;
            // Each save sets the name, stamps the local time and clears Synchronized before
            // storing.
            SessionManager.Current.Synchronized = false;

            ShowProgressDialog();

            // The session is always saved locally first; the returned id is what both the cloud
            // copy and the later delete refer to.
            long id = await sessionService.SaveAsync(SessionManager.Current);

            if (saveLocation == SessionSaveLocation.Cloud)
                (await sessionService.CopyToCloudAsync(id))
                                    .OnSuccess(sessionId =>
                                    {
                                        // The local copy is deleted in a task that is not awaited,
                                        // so the success message appears without waiting for the
                                        // delete.
                                        Task.Run(async () => await sessionService.DeleteAsync(id));
                                        ShowMessage("Ground School", RalreviaHelper.TextConstants.SESSION_SUCCESSFULLY_SAVED, "Close");
                                    })
                                    .OnFailure(message =>
                                    {
                                        // On failure the local copy is kept, and the service's
                                        // message is extended to tell the user the session stayed
                                        // on this device.
                                        message += "<br/><br/>Therefore, I have instead saved this session to this local device only.  Your session has been saved, but to this device only.";
                                        ShowMessage("Ground School", message, "Close");
                                    });
            else
                ShowMessage("Ground School", RalreviaHelper.TextConstants.SESSION_SUCCESSFULLY_SAVED, "Close");

            // After any path except an empty name, the dialog is hidden and the view closes.
            HideProgressDialog();

            Close();
        }

        public void SaveSessionView_SaveLocationChanged(int variant)
        {
            saveLocation = (SessionSaveLocation)variant;
        }

        public void SaveSessionView_Close()
        {
            Close();
        }


        // *** MENU EVENT HANDLERS ***

        public void MenuView_ShowUnlockView()
        {
            new UnlockView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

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
