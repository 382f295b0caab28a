/*
 * Shows a help page whose title and text are set through HelpTitle and HelpText before the view is
 * shown. The page pulls them by calling HelpView_Loaded. The menu actions open the unlock modal,
 * or log out and return to the menu.
 */
using DSWebAppFramework.Common;
using CommonLibrary.Extensions;
using GroundSchool.Core.Contracts.Services;
using TinyIoC;

namespace GroundSchool.Views
{
    public class HelpView : DSView
    {
        public string HelpTitle { get; set; }
        public string HelpText { get; set; }

        private readonly ISiteLicenseService siteLicenseService;

        public HelpView(IDSWindowController viewManager) : base(viewManager)
        {
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }

        #region Data Binding Methods

        public void HelpView_Loaded()
        {
            DSCallConfig.SetMethod("helpView_Initialize")
                .AddParam("title", HelpTitle)
                .AddParam("text", HelpText)
                .Run(this);
        }

        public void HelpView_Close()
        {
            base.Close();
        }

        #endregion Data Binding Methods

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
    }
}
