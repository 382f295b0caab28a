/*
 * Queues usage records in the telemetry table of the user database and uploads them in one batch.
 * Add stores each record as JSON with a UTC timestamp. SendAsync posts every queued record in id
 * order and, on success, deletes the rows up to the highest id it sent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using CommonLibrary.Network;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GroundSchool.Core
{
    /// <summary>Usage records (one per saved quiz result) kept in the user database until the server has them.</summary>
    public class TelemetryService : ITelemetryService
    {
        readonly ApiCloudService api;

        public TelemetryService(ApiCloudService api, Reachability reachability)
        {
            this.api = api;
        }

        public bool HasRecords => Convert.ToInt64(Db.Scalar(DataManager.UserDb, "SELECT COUNT(*) FROM telemetry")) > 0;

        public async Task<Result> SendAsync()
        {
            var db = DataManager.UserDb;
            var rows = Db.Query(db, "SELECT id, data FROM telemetry ORDER BY id", r => new { Id = r.Long(0), Data = JToken.Parse(r.Str(1)) });
            if (rows.Count == 0)
                return Result.Ok();
            var result = await api.PostAsync("cloud/telemetry", new { records = rows.Select(r => r.Data) }).ConfigureAwait(false);
            if (result.IsSuccess)
                Db.Execute(db, "DELETE FROM telemetry WHERE id <= @p0", rows.Last().Id);
            return result;
        }

        internal static void Add(object record) =>
            Db.Execute(DataManager.UserDb, "INSERT INTO telemetry(timestamp, data) VALUES(@p0, @p1)", DateTime.UtcNow.ToString("o"), JsonConvert.SerializeObject(record));
    }
}
