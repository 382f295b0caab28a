/*
 * Routes study-session operations by the sign of the id: zero and positive ids go to local
 * storage, negative ids to the cloud. SessionCloudService negates server ids both ways, so server
 * id 5 appears here as -5 and is sent back as 5. Copying between the stores loads from one and
 * saves into the other, returning the new id. Local operations are synchronous and wrapped in
 * completed tasks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using GroundSchool.Core.Contracts.Data;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Services;
using Newtonsoft.Json.Linq;

namespace GroundSchool.Core
{
    /// <summary>Sessions kept on this device (positive ids) and in the cloud (negative ids).</summary>
    public class SessionService : ISessionService
    {
        const string NotFound = "The session cannot be found.";
        readonly ISessionStorage storage;
        readonly SessionCloudService cloud;

        public SessionService(ISessionStorage storage, SessionCloudService cloud)
        {
            this.storage = storage;
            this.cloud = cloud;
        }

        /// <summary>
        /// Zero counts as local.
        /// </summary>
        public bool IsCloudSession(long id) => id < 0;

        public Task<long> SaveAsync(StudySession session) => Task.FromResult(storage.Save(session));

        public async Task<Result<long>> CopyToCloudAsync(long id)
        {
            var session = storage.Load(id);
            // A missing local session fails with NotFound without contacting the server.
            return session == null ? Result.Fail<long>(NotFound) : await cloud.PutAsync(session).ConfigureAwait(false);
        }

        /// <summary>
        /// On success the result is the new local id from storage.
        /// </summary>
        public async Task<Result<long>> CopyToLocalAsync(long id) => (await cloud.LoadAsync(id).ConfigureAwait(false)).Map(s => storage.Save(s));

        public async Task<Result> DeleteAsync(long id) =>
            IsCloudSession(id) ? await cloud.DeleteAsync(id).ConfigureAwait(false) : Local(storage.Delete(id));

        public async Task<Result> RenameAsync(long id, string newName) =>
            IsCloudSession(id) ? await cloud.RenameAsync(id, newName).ConfigureAwait(false) : Local(storage.Rename(id, newName));

        public async Task<Result<StudySession>> LoadAsync(long id)
        {
            if (IsCloudSession(id))
                return await cloud.LoadAsync(id).ConfigureAwait(false);
            var session = storage.Load(id);
            return session == null ? Result.Fail<StudySession>(NotFound) : Result.Ok(session);
        }

        public Task<List<SessionInfo>> GetLocalListAsync() => Task.FromResult(storage.List());

        public Task<Result<List<SessionInfo>>> GetCloudListAsync() => cloud.ListAsync();

        /// <summary>
        /// Turns the storage's false into NotFound for delete and rename.
        /// </summary>
        static Result Local(bool done) => done ? Result.Ok() : Result.Fail(NotFound);
    }

    /// <summary>The account's sessions on the cloud server; ids are shown negated.</summary>
    public class SessionCloudService
    {
        public SessionCloudService(ApiCloudService api)
        {
            Api = api;
        }

        internal ApiCloudService Api { get; }

        public async Task<Result<List<SessionInfo>>> ListAsync() =>
            (await Api.PostWithAccountAsync("cloud/sessions/list").ConfigureAwait(false)).Map(list => list.Select(s =>
            {
                var info = s.ToObject<SessionInfo>();
                // Server id 5 becomes -5 here.
                info.Id = -info.Id;
                return info;
            }).ToList());

        public async Task<Result<StudySession>> LoadAsync(long id) =>
            (await Api.PostWithAccountAsync("cloud/sessions/get", new JObject { ["id"] = -id }).ConfigureAwait(false)).Map(s =>
            {
                // The session comes from the serialized "data" string. The server's name replaces
                // the stored one, and IsDefault is cleared so a cloud copy is never the default
                // session.
                var session = StudySession.Deserialize((string)s["data"]);
                session.Name = (string)s["name"];
                session.IsDefault = false;
                return session;
            });

        /// <summary>Stores a copy of the session (of the current group) in the cloud and returns its (negated) id.</summary>
        public async Task<Result<long>> PutAsync(StudySession session)
        {
            // The group id comes from the settings, and the timestamp uses the sortable "s" format
            // (yyyy-MM-ddTHH:mm:ss).
            var body = new JObject
            {
                ["session"] = new JObject
                {
                    ["groupId"] = Setting.GroupId, ["name"] = session.Name, ["testName"] = session.TestName,
                    ["timestamp"] = session.Timestamp.ToString("s"), ["data"] = session.Serialize()
                }
            };
            // A server id of 12 is returned as -12.
            return (await Api.PostWithAccountAsync("cloud/sessions/put", body).ConfigureAwait(false)).Map(r => -(long)r["id"]);
        }

        public async Task<Result> RenameAsync(long id, string name) =>
            await Api.PostWithAccountAsync("cloud/sessions/rename", new JObject { ["id"] = -id, ["name"] = name }).ConfigureAwait(false);

        public async Task<Result> DeleteAsync(long id) =>
            await Api.PostWithAccountAsync("cloud/sessions/delete", new JObject { ["id"] = -id }).ConfigureAwait(false);
    }
}
