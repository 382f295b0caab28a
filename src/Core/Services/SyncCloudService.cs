/*
 * Syncs the user's per-question stack, favourite and mark values for the current group in both
 * directions. All local rows of the three tables are posted at once as records keyed
 * "table:questionId", each with its modified stamp. A returned record is written locally only when
 * the local copy is missing or older. Login state is read from the stored email and password, and
 * the API client is taken from the session cloud service.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using Newtonsoft.Json.Linq;

namespace GroundSchool.Core.Services
{
    /// <summary>Carries the current group's stacks, favourites and marks to and from the cloud; the newer record of a question wins.</summary>
    public class SyncCloudService : ISyncCloudService
    {
        static readonly string[] tables = { "stack", "favorite", "mark" };

        public SyncCloudService(SessionCloudService sessionCloudService)
        {
            Api = sessionCloudService.Api;
        }

        internal ApiCloudService Api { get; }

        /// <summary>
        /// Email must contain non-whitespace text; Password only needs to be non-empty.
        /// </summary>
        internal static bool IsLoggedIn => !string.IsNullOrWhiteSpace(UserSetting.Email) && !string.IsNullOrEmpty(UserSetting.Password);

        public async Task<Result> SyncUserDataAsync()
        {
            if (!IsLoggedIn)
                return Result.Ok();
            var db = DataManager.UserDb;
            var local = tables.SelectMany(t => Db.Query(db, $"SELECT question_id, value, modified FROM {t}",
                r => new JObject { ["key"] = t + ":" + r.Int(0), ["value"] = r.Str(1), ["modified"] = r.Str(2) })).ToList();
            var body = new JObject { ["group"] = DataManager.CurrentGroup.Abbreviation, ["records"] = new JArray(local) };
            var result = await Api.PostWithAccountAsync("cloud/sync", body).ConfigureAwait(false);
            if (result.IsFailure)
                return result;
            // Local stamps are indexed by key so that each returned record can be compared. An
            // unparsable stamp counts as DateTimeOffset.MinValue, so any parsable remote stamp is
            // newer.
            var times = local.ToDictionary(r => (string)r["key"], r => Time((string)r["modified"]));
            foreach (var record in result.Value["records"])
            {
                var key = ((string)record["key"] ?? "").Split(':');
                var modified = (string)record["modified"];
                // A record is applied only if all of these hold: its key is "table:id" for one of
                // the three tables, both id and value parse as integers, and the record is new or
                // strictly newer. For example, remote mark:42 at 10:05 replaces local mark:42 at
                // 10:00, but an equal stamp keeps the local row. Checking key[0] against tables
                // also restricts which table names reach the SQL text.
                if (key.Length == 2 && tables.Contains(key[0]) && int.TryParse(key[1], out var id) && int.TryParse((string)record["value"], out var value) &&
                    (!times.TryGetValue((string)record["key"], out var time) || Time(modified) > time))
                {
                    Db.Execute(db, $"INSERT OR REPLACE INTO {key[0]}(question_id, value, modified) VALUES(@p0, @p1, @p2)", id, value, modified);
                }
            }
            return Result.Ok();
        }

        static DateTimeOffset Time(string modified) =>
            DateTimeOffset.TryParse(modified, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time) ? time : DateTimeOffset.MinValue;
    }
}
