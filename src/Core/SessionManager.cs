/*
 * Holds the session in use in a static property and persists it through a database-backed storage
 * under two kinds, default and autosave. A stored id counts as present only when it is above zero.
 * Current stays null until LoadDefault or SetCurrent assigns it.
 */
using System.Linq;
using GroundSchool.Core.Contracts.Data;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;

namespace GroundSchool.Core
{
    /// <summary>The session in use, and the current group's default and autosaved sessions.</summary>
    public static class SessionManager
    {
        static readonly ISessionStorage storage = new DbTableSessionStorage();

        public static StudySession Current { get; private set; }

        public static bool IsAutosaveExists => AutosaveSessionId > 0;

        public static long AutosaveSessionId => storage.FindId(SessionKind.Autosave);

        /// <summary>Loads the default session, or starts one on the group's first test with every chapter.</summary>
        public static void LoadDefault()
        {
            var id = storage.FindId(SessionKind.Default);
            // When no default id exists or Load returns null, a fresh default session is built
            // below instead.
            var session = id > 0 ? storage.Load(id) : null;
            if (session != null)
            {
                Current = session;
                return;
            }
            Current = new StudySession { TestId = Test.GetFirstTestId(Setting.GroupId), IsDefault = true };
            Current.ChapterIds = Chapter.GetIdsForSelectedOptions().ToList();
        }

        public static void SaveDefault() => storage.Save(Current, SessionKind.Default);

        public static void SetCurrent(StudySession session) => Current = session;

        public static void Autosave() => storage.Save(Current, SessionKind.Autosave);

        public static void ClearAutosave()
        {
            var id = AutosaveSessionId;
            // When no autosave exists this call does nothing.
            if (id > 0)
                storage.Delete(id);
        }
    }
}
