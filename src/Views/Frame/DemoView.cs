/*
 * On load, sends the demo-mode title and text to demoView_Initialize; on close, it notifies the
 * update receiver, if one was set, before closing.
 */
using DSWebAppFramework.Common;
using GroundSchool.Core.Ralrevia;

namespace GroundSchool.Views.Frame
{
    public class DemoView : DSView
    {
        private IViewUpdateReceiver viewUpdateReceiver;

        public IViewUpdateReceiver ViewUpdateReceiver { set { viewUpdateReceiver = value; } }

        public DemoView(IDSWindowController viewManager) : base(viewManager)
        {
        }

        public void DemoView_Loaded()
        {
            DSCallConfig.SetMethod("demoView_Initialize")
                .AddParam("DEMO_MODE_TITLE", RalreviaHelper.TextConstants.DEMO_MODE_TITLE)
                .AddParam("DEMO_MODE_TEXT", RalreviaHelper.TextConstants.DEMO_MODE_TEXT)
                .Run(this);
        }

        public void DemoView_Close()
        {
            // The null-conditional call lets the view work when no receiver was ever set.
            viewUpdateReceiver?.ViewUpdated();
            Close();
        }
    }
}
