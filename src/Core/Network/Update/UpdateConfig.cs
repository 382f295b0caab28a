using GroundSchool.Core.DataModels;

namespace GroundSchool.Core
{
    public enum UpdateType
    {
        Install = 0,
        Update,
        TestLearning = Update
    }
}

namespace GroundSchool.Core.Network.Update
{
    public class UpdateConfig
    {
        public static UpdateConfig Default => new UpdateConfig();

        /// <summary>The group to update; the current group when not set.</summary>
        public int? GroupId { get; private set; }

        public ITaskUI TaskUI { get; private set; }

        /// <summary>Download the whole content instead of a patch from the installed version.</summary>
        public bool Replace { get; private set; }

        internal Group Group => GroupId.HasValue ? Group.GetById(GroupId.Value) : DataManager.CurrentGroup;

        public UpdateConfig WithGroup(int groupId)
        {
            GroupId = groupId;
            return this;
        }

        public UpdateConfig WithUpdateTaskUI(ITaskUI taskUI)
        {
            TaskUI = taskUI;
            return this;
        }

        public UpdateConfig WithReplaceDataUpdateType()
        {
            Replace = true;
            return this;
        }
    }
}
