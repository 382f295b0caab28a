/*
 * On load, passes a group as JSON, whether its audio is purchased and an access message to
 * buyAudioView_Initialize. On close, it notifies the optional update receiver before closing.
 */
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Ralrevia;

namespace GroundSchool.Views
{
    public class BuyAudioView : DSView
    {
        private IViewUpdateReceiver viewUpdateReceiver;
        private int? groupId;

        public IViewUpdateReceiver ViewUpdateReceiver { set { viewUpdateReceiver = value; } }
        public int GroupId { set { groupId = value; } }

        public BuyAudioView(IDSWindowController viewManager) : base(viewManager)
        {
        }

        public void BuyAudioView_Loaded()
        {
            // A group given through GroupId wins; otherwise the group stored in settings is used
            // and kept in groupId for later loads.
            groupId = groupId ?? Setting.GroupId;
            var group = Group.GetById(groupId.Value);

            DSCallConfig.SetMethod("buyAudioView_Initialize")
                .AddParam("group", group.ToJson())
                .AddParam("isAudioPurchased", ApplicationData.Instance.IsAudioPurchased(group.Abbreviation))
                .AddParam("ACCESS_AUDIO_MESSAGE", RalreviaHelper.TextConstants.ACCESS_AUDIO_MESSAGE)
                .Run(this);
        }

        public void BuyAudioView_Close()
        {
            viewUpdateReceiver?.ViewUpdated();
            Close();
        }
    }
}
