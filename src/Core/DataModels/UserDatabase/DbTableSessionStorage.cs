/*
 * Stores study sessions as serialized rows of the user database's session table, tagged by kind.
 * Save, Load and the edits work on the current user database, while List reads every group's user
 * database that exists on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GroundSchool.Core.Contracts.Data;

namespace GroundSchool.Core.DataModels.UserDatabase
{
    public class DbTableSessionStorage : ISessionStorage
    {
        public long Save(StudySession session, SessionKind kind = SessionKind.Saved)
        {
            var time = session.Timestamp == default(DateTime) ? DateTime.Now : session.Timestamp;
            // Deletes earlier rows of the same kind unless the kind's value is 0, so each non-zero
            // kind keeps a single row; the last statement returns the new id. The "s" timestamp
            // format sorts correctly as text.
            return Convert.ToInt64(Db.Scalar(DataManager.UserDb,
                "DELETE FROM session WHERE kind = @p0 AND @p0 <> 0;" +
                "INSERT INTO session(kind, name, test_name, timestamp, data) VALUES(@p0, @p1, @p2, @p3, @p4);" +
                "SELECT last_insert_rowid();",
                (int)kind, session.Name, session.TestName, time.ToString("s"), session.Serialize()));
        }

        public StudySession Load(long id)
        {
            return Db.Query(DataManager.UserDb, "SELECT kind, data, name FROM session WHERE id = @p0", r =>
            {
                var kind = (SessionKind)r.Int(0);
                var session = StudySession.Deserialize(r.Str(1));
                session.Name = r.Str(2);
                // An autosave keeps the IsDefault flag from its serialized data; other kinds set
                // it from the kind.
                if (kind != SessionKind.Autosave)
                    session.IsDefault = kind == SessionKind.Default;
                return session;
            }, id).FirstOrDefault();
        }

        public long FindId(SessionKind kind) =>
            Convert.ToInt64(Db.Scalar(DataManager.UserDb, "SELECT MAX(id) FROM session WHERE kind = @p0", (int)kind) ?? 0L);

        public List<SessionInfo> List()
        {
            // Sessions are sorted newest first within each group, with groups in id order, not
            // across groups.
            return Group.GetList().Where(g => File.Exists(g.UserDbName)).SelectMany(g => Db.Query(g.UserDbName,
                "SELECT id, name, test_name, timestamp FROM session WHERE kind = 0 ORDER BY timestamp DESC",
                r => new SessionInfo { Id = r.Long(0), GroupId = g.Id, Name = r.Str(1), TestName = r.Str(2), Timestamp = DateTime.Parse(r.Str(3)) }))
                .ToList();
        }

        public bool Rename(long id, string name) => Db.Execute(DataManager.UserDb, "UPDATE session SET name = @p1 WHERE id = @p0", id, name) > 0;

        public bool Delete(long id) => Db.Execute(DataManager.UserDb, "DELETE FROM session WHERE id = @p0", id) > 0;
    }
}
