/*
 * Builds the main window and publishes it through the static Instance, whose controller
 * ViewManager hands to views; it also compares the latest published version with the running
 * assembly and opens that version's URL in the browser.
 */
using System.Reflection;
using DSWebAppFramework.Common;
using DSWebAppFramework.DSWindow;
using GroundSchool.Components;
using GroundSchool.Core.Network.Update;

namespace GroundSchool
{
    /// <summary>The program's main window, on the framework's host window; it holds the views.</summary>
    public class GSWindow : HostWindow
    {
        public GSWindow()
        {
            // Set first, since ViewManager dereferences Instance and would throw before any window
            // exists.
            Instance = this;
            Text = "Ground School";
            new RalreviaComponent(Controller);
        }

        public static GSWindow Instance { get; private set; }

        public static IDSWindowController ViewManager => Instance.Controller;

        public bool IsUpdateAvailable()
        {
            var latest = AppVersion.GetLatest();
            return latest.IsSuccess && latest.Value.IsNewerThan(Assembly.GetExecutingAssembly().GetName().Version);
        }

        public void StartUpdate()
        {
            AppVersion.GetLatest().OnSuccess(latest => OpenSystemFeature(SystemFeature.Browser, latest.Url));
        }
    }
}
