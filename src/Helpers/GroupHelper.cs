/*
 * Switches the active group and prepares group updates. ChangeGroup saves the group's abbreviation
 * to user settings and clears ApplicationData memoization. It then reruns
 * ApplicationHelper.StartUp so services and data are rebuilt for the new group.
 * GetUpdateTaskAndInstallUserDb builds an UpdateTask; for a group that is not installed, or when
 * replacement is forced, it uses replace mode and seeds the group's user database from the bundled
 * asset.
 */
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Network;
using GroundSchool.Core.Network.Update;
using CommonLibrary.FileSystem;

namespace GroundSchool.Helpers
{
	public class GroupHelper
	{
		/// <summary>
		/// Select by code
		/// </summary>
		/// <param name="group"></param>
		public static void ChangeGroup(Group group)
		{
			Properties.Settings.Default.Group = group.Abbreviation;
			Properties.Settings.Default.Save();

			// Memoized data is cleared before StartUp rebuilds the services.
			ApplicationData.Instance.ResetMemoization();

			ApplicationHelper.StartUp();
		}

		/// <summary>
		/// Select by id
		/// </summary>
		/// <param name="groupId"></param>
		public static void ChangeGroup(int groupId)
		{
			ChangeGroup(Group.GetById(groupId));
		}

		public static UpdateTask GetUpdateTaskAndInstallUserDb(Group group, ITaskUI updateTaskUI, bool replaceUpdate)
		{
			var updateTask = UpdateConfig.Default.WithGroup(group.Id).WithUpdateTaskUI(updateTaskUI);

			// Example: an installed group with replaceUpdate false keeps the default update type
			// and copies no database.
			if (!group.IsInstalled || replaceUpdate)
			{
				updateTask = updateTask.WithReplaceDataUpdateType();

				// Prepare for update
				InstallUserDbIfNeeded(group.Id);
			}

			return new UpdateTask(updateTask);
		}

		private static void InstallUserDbIfNeeded(int groupId)
		{
			var group = Group.GetById(groupId);

			// The existence check plus overwrite: false mean an existing user database is never
			// replaced. The copy happens only when the group id resolves to a group.
			if (group != null && !DSFile.Exists(group.UserDbName))
			{
				DSFile.Copy(ApplicationData.Instance.GetFullPathInAssetsFolder("user.db"), group.UserDbName, overwrite: false);
			}
		}
	}
}
