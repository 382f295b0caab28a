/*
 * Builds the app's service graph in the TinyIoC container, then connects the data layer, loads the
 * default session and sets up the unlock state. Shared instances such as reachability, session
 * storage and the cloud services are created once and passed into the services that depend on
 * them. As a result, several registered services hold the same objects. Each call registers new
 * instances, except UnlockManager, which is only registered when none can be resolved yet.
 * GroupHelper.ChangeGroup calls this again after a group switch.
 */
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Ralrevia;
using GroundSchool.Core.Services;
using GroundSchool.Core.StudyProgress;
using GroundSchool.Core.Unlock;
using CommonLibrary.Network;
using System.Net;
using TinyIoC;

namespace GroundSchool.Helpers
{
	public class ApplicationHelper
	{
		/// <summary>
		/// This method fill all the data model that will be used by the app with data stored in the ApplicationData.db file
		/// </summary>
		public static void StartUp()
		{
			// Turns off the Expect: 100-continue handshake for ServicePointManager-based HTTP
			// requests, so request bodies are sent without waiting for a 100 response.
			ServicePointManager.Expect100Continue = false;

			// Registering standards objects
			TinyIoCContainer.Current.Register(typeof(ApplicationData), new ApplicationDataImplementation());

			// Held in a local because the same instance is registered and also passed to the
			// cloud, telemetry, setting and site license services.
			var reachabilityImplementation = new ReachabilityImplementation();
			TinyIoCContainer.Current.Register(typeof(Reachability), reachabilityImplementation);

			var sessionStorage = new DbTableSessionStorage();
			TinyIoCContainer.Current.Register(typeof(GroundSchool.Core.Contracts.Data.ISessionStorage), sessionStorage);

			// Registering Services
			var apiCloudService = new Core.Services.ApiCloudService(reachabilityImplementation);

			// The ApiCloudService created just above is never registered itself. It is reachable
			// only through the account, session, telemetry and setting services that wrap it.
			var accountService = new Core.Services.AccountService(apiCloudService);
			TinyIoCContainer.Current.Register(typeof(Core.Contracts.Services.IAccountService), accountService);

			TinyIoCContainer.Current.Register(typeof(Core.Contracts.Services.ISignoffService), new Core.Services.SignoffService());

			// One session cloud service instance feeds both SessionService and SyncCloudService.
			var sessionCloudService = new Core.SessionCloudService(apiCloudService);
			var sessionService = new Core.SessionService(sessionStorage, sessionCloudService);
			TinyIoCContainer.Current.Register(typeof(Core.Contracts.Services.ISessionService), sessionService);

			var syncCloudService = new Core.Services.SyncCloudService(sessionCloudService);
			TinyIoCContainer.Current.Register(typeof(Core.Contracts.Services.ISyncCloudService), syncCloudService);

			TinyIoCContainer.Current.Register(typeof(Core.Contracts.Services.ITelemetryService), new Core.TelemetryService(apiCloudService, reachabilityImplementation));
			TinyIoCContainer.Current.Register(typeof(Core.Contracts.Services.IStudyProgressService), new StudyProgressService(syncCloudService));
			
			TinyIoCContainer.Current.Register(typeof(Core.Contracts.Services.ILanguageService), new LanguageService());
			
			TinyIoCContainer.Current.Register(typeof(Core.Contracts.Services.IMessageService), new MessageService());

			var settingCloudService = new SettingCloudService(apiCloudService, reachabilityImplementation);
			TinyIoCContainer.Current.Register(typeof(Core.Contracts.Services.ISettingCloudService), settingCloudService);

			// DataService is not registered; it is used only by SiteLicenseService.
			var dataService = new Core.Services.DataService();

			TinyIoCContainer.Current.Register(typeof(Core.Contracts.Services.ISiteLicenseService), new Core.Services.SiteLicenseService(accountService, syncCloudService, settingCloudService, dataService, reachabilityImplementation));

			// Runs after all services are registered.
			DataManager.Connect();
			SessionManager.LoadDefault();

			// Check for lock or unlock state
			if (!TinyIoCContainer.Current.CanResolve(typeof(UnlockManager)))
			{
				// Registered only when the container cannot already resolve an UnlockManager, so
				// repeated StartUp calls keep the existing instance and its state.
				TinyIoCContainer.Current.Register(typeof(UnlockManager), new UnlockManager(new RegistryConfettiRepository()));
			}

			// Copies the unlock user's email into the settings only when at least one group is
			// unlocked and the stored email is null or whitespace. An existing email is never
			// overwritten.
			if (UnlockManager.Instance.IsAtLeastOneGroupUnlocked && string.IsNullOrWhiteSpace(UserSetting.Email))
			{
				UserSetting.Email = UnlockManager.User.Email;
			}
		}
	}
}
