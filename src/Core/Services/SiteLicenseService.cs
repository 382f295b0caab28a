/*
 * Manages one seat of a site licence. Signing in validates the credentials locally, then posts
 * them with the machine name to the licence server. Signing out pushes this user's settings and
 * synced data to the cloud and then clears the stored cloud credentials. IsLoggedIn lives only in
 * memory: it is set by the last login attempt's outcome and reset on logout. Seat registration and
 * checks post the licensee email from the stored unlock codes together with the machine name.
 */
using System;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using CommonLibrary.Network;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.Unlock;

namespace GroundSchool.Core.Services
{
    /// <summary>A site licence's user signs in on the licence server; signing out sends that user's data to the cloud and clears it here.</summary>
    public class SiteLicenseService : ISiteLicenseService
    {
        readonly ApiCloudService api;
        readonly IAccountService accountService;
        readonly ISyncCloudService syncCloudService;
        readonly ISettingCloudService settingCloudService;
        readonly DataService dataService;

        public SiteLicenseService(AccountService accountService, SyncCloudService syncCloudService, SettingCloudService settingCloudService,
            DataService dataService, Reachability reachability)
        {
            // This class builds its own API client from reachability instead of receiving one.
            api = new ApiCloudService(reachability);
            this.accountService = accountService;
            this.syncCloudService = syncCloudService;
            this.settingCloudService = settingCloudService;
            this.dataService = dataService;
        }

        public bool IsLoggedIn { get; private set; }

        public async Task<Result> LogInAsync(string email, string password)
        {
            var valid = accountService.IsValidCredentials(email, password);
            // Credentials that fail local validation are returned as they are, without contacting
            // the server.
            if (valid.IsFailure)
                return valid;
            var result = await api.PostAsync("licence/login", new { email, password, seat = Environment.MachineName }).ConfigureAwait(false);
            IsLoggedIn = result.IsSuccess;
            return result;
        }

        public async Task<Result> LogOutAsync()
        {
            if (!IsLoggedIn)
                return Result.Ok();
            // Both uploads run before the credentials are cleared. Their results are not checked,
            // so logout reports success even when they fail.
            await settingCloudService.SendSettingsAsync().ConfigureAwait(false);
            await syncCloudService.SyncUserDataAsync().ConfigureAwait(false);
            dataService.ClearCloudCredentials();
            IsLoggedIn = false;
            return Result.Ok();
        }

        public async Task<Result> RegisterSeatAsync() =>
            await api.PostAsync("licence/seat", new { email = UnlockManager.User.Email, seat = Environment.MachineName }).ConfigureAwait(false);

        public async Task<Result> CheckAsync() =>
            await api.PostAsync("licence/check", new { email = UnlockManager.User.Email, seat = Environment.MachineName }).ConfigureAwait(false);
    }
}
