/*
 * On load, passes the assembly version, the settings' group as JSON, the family name and the
 * licence text to aboutView_Initialize; closing just closes the view.
 */
using System.Reflection;
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Unlock;

namespace GroundSchool.Views.Frame
{
    public class AboutView : DSView
    {
        public AboutView(IDSWindowController viewManager) : base(viewManager)
        {
        }

        public void AboutView_Loaded()
        {
            DSCallConfig.SetMethod("aboutView_Initialize")
                .AddParam("version", Assembly.GetExecutingAssembly().GetName().Version.ToString())
                .AddParam("group", Group.GetById(Setting.GroupId).ToJson())
                .AddParam("family", Setting.FamilyName)
                .AddParam("licenceInfo", UnlockManager.User.GetFormatterInfo())
                .Run(this);
        }

        public void AboutView_Close()
        {
            Close();
        }
    }
}
