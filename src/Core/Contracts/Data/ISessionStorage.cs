using System;
using System.Collections.Generic;

namespace GroundSchool.Core.Contracts.Data
{
    public enum SessionKind
    {
        Saved,
        Default,
        Autosave
    }

    public class SessionInfo
    {
        public long Id { get; set; }

        public int GroupId { get; set; }

        public string Name { get; set; }

        public string TestName { get; set; }

        public DateTime Timestamp { get; set; }
    }

    /// <summary>Sessions kept on this device, in the current group's user database.</summary>
    public interface ISessionStorage
    {
        /// <summary>Adds the session; a Default or Autosave session replaces the one kept before. Returns its id.</summary>
        long Save(StudySession session, SessionKind kind = SessionKind.Saved);

        /// <summary>The session of that id, or null.</summary>
        StudySession Load(long id);

        /// <summary>The id of the Default or Autosave session, 0 when there is none.</summary>
        long FindId(SessionKind kind);

        /// <summary>The saved sessions of every group on this device.</summary>
        List<SessionInfo> List();

        bool Rename(long id, string name);

        bool Delete(long id);
    }
}
