/*
 * Uploads the user's stored settings to the cloud account, leaving out the Email and Password
 * rows. Every other name/value row of the setting table becomes one JSON property, and the object
 * is posted with the current group's abbreviation.
 */
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using CommonLibrary.Network;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using Newtonsoft.Json.Linq;

namespace GroundSchool.Core.Services
{
    /// <summary>Sends the current group's user settings (not the credentials) to the cloud account.</summary>
    public class SettingCloudService : ISettingCloudService
    {
        readonly ApiCloudService api;

        public SettingCloudService(ApiCloudService api, Reachability reachability)
        {
            this.api = api;
        }

        public async Task<Result> SendSettingsAsync()
        {
            // When no cloud credentials are stored, nothing is sent and success is returned.
            if (!SyncCloudService.IsLoggedIn)
                return Result.Ok();
            var settings = new JObject(Db.Query(DataManager.UserDb, "SELECT name, value FROM setting WHERE name NOT IN ('Email', 'Password')",
                r => new JProperty(r.Str(0), r.Str(1))));
            return await api.PostWithAccountAsync("cloud/settings", new JObject { ["group"] = DataManager.CurrentGroup.Abbreviation, ["settings"] = settings })
                .ConfigureAwait(false);
        }
    }
}
