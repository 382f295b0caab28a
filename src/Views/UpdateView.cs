/*
 * Update screen that implements ITaskUI so an UpdateTask running in the background can report
 * progress to it. The patch update, and the full replace after a confirmation, each create a new
 * UpdateTask held in updateTask and start it with DSThread.RunInBackground. SetStatus forwards
 * each report to the script's updateView_SetProgress while the task is not cancelled. On
 * completion it shows an OK dialog whose callback closes the view and notifies the receiver.
 */
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.Network;
using GroundSchool.Core.Network.Update;
using CommonLibrary.Thread;
using GroundSchool.Core.Ralrevia;
using static GroundSchool.Core.Ralrevia.RalreviaHelper;

namespace GroundSchool.Views
{
	public class UpdateView : DSView, ITaskUI
	{
		private IViewUpdateReceiver		viewUpdateReceiver;
		private UpdateTask				updateTask;

		public IViewUpdateReceiver ViewUpdateReceiver { set { viewUpdateReceiver = value; } }

		public UpdateView(IDSWindowController viewManager) : base(viewManager) {}

		public void UpdateView_Loaded()
		{
			DSCallConfig.SetMethod("updateView_Initialize")
				.Run(this);
		}

		/// <summary>
		/// Unlike UnlockView, this closes first and then notifies the receiver.
		/// </summary>
		public void UpdateView_Close()
		{
			Close();

			if (viewUpdateReceiver != null)
			{
				viewUpdateReceiver.ViewUpdated();
			}
		}

		public void UpdateView_UpdateByPatch()
		{
			var updateConfig = UpdateConfig.Default.WithUpdateTaskUI(this);

			updateTask = new UpdateTask(updateConfig);
			
			// Start runs off the UI thread; progress comes back through SetStatus.
			DSThread.RunInBackground(() => { updateTask.Start(); });
		}

		public void UpdateView_UpdateByReplace()
		{
			ShowConfirmationDialog("Ground School", TextConstants.REDOWNLOAD_ALL, UpdateView_UpdateByReplaceCallback, new string[] { "Yes, re-download all of the test content.", "Cancel" });
		}

		public void UpdateView_UpdateByReplaceCallback(int variant)
		{
			// Index 0 is the first button, "Yes, re-download…"; Cancel (1) does nothing.
			if (variant == 0) // Yes
			{
				var updateConfig = UpdateConfig.Default.WithReplaceDataUpdateType().WithUpdateTaskUI(this);

				updateTask = new UpdateTask(updateConfig);

				DSThread.RunInBackground(() => { updateTask.Start(); });
			}
		}

		public void UpdateView_Cancel()
		{
			updateTask.Cancel();
			UpdateView_Close();
		}

		public void SetStatus(TaskStatus status, string text, float progressValue)
		{
			// Once the task is cancelled, further reports are dropped; UpdateView_Cancel has
			// already closed the view by then.
			if (!updateTask.IsCancelled)
			{
				DSCallConfig.SetMethod("updateView_SetProgress")
					.AddParam("status", (int)status)
					.AddParam("updateText", text)
					.AddParam("progressValue", progressValue)
					.Run(this);

				// The completion dialog is shown in addition to the final progress update.
				if (status == TaskStatus.Completed)
				{
					ShowConfirmationDialog("Update complete!", text, UpdateView_UpdateCompletedCallback, new string[] { "OK" });
				}
			}
		}

		public void UpdateView_UpdateCompletedCallback(int variant)
		{
			UpdateView_Close();
		}
	}
}
