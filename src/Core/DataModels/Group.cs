/*
 * Describes a content group read from the app database and derives, from its abbreviation, the
 * folder that holds its user.db, content.db and downloaded files. Install and up-to-date state are
 * read through ContentInstaller, and activation comes from the unlock manager. Each static lookup
 * calls GetList, which re-reads the groups table, so results reflect the current rows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace GroundSchool.Core.DataModels
{
    public class Group
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public string Title { get; set; }

        public bool AudioFree { get; set; }

        public bool IsInstalled => ContentInstaller.InstalledVersion(this) > 0;

        /// <summary>Kept with the installed content: set after a completed update.</summary>
        public bool IsUpToDate { get => ContentInstaller.IsUpToDate(this); set => ContentInstaller.SetUpToDate(this, value); }

        public bool HasAudioAccess => AudioFree || ApplicationData.Instance.IsAudioPurchased(Abbreviation);

        /// <summary>
        /// JsonIgnore keeps these device paths out of the group's serialized JSON.
        /// </summary>
        [JsonIgnore]
        public string Folder => Path.Combine(ApplicationData.Instance.DataFolder, Abbreviation);

        [JsonIgnore]
        public string UserDbName => Path.Combine(Folder, "user.db");

        [JsonIgnore]
        public string ContentDbName => Path.Combine(Folder, "content.db");

        /// <summary>Where the figures and audio files of the content are downloaded.</summary>
        [JsonIgnore]
        public string FilesFolder => Path.Combine(Folder, "files");

        public static List<Group> GetList() => Db.Query(DataManager.AppDb, "SELECT id, name, abbreviation, title, audio_free FROM groups ORDER BY id",
            r => new Group { Id = r.Int(0), Name = r.Str(1), Abbreviation = r.Str(2), Title = r.Str(3), AudioFree = r.Int(4) != 0 });

        /// <summary>
        /// Keeps the table's id order, not the order of ids; ids without a row are skipped.
        /// </summary>
        public static IEnumerable<Group> GetList(int[] ids) => GetList().Where(g => ids.Contains(g.Id));

        public static Group GetById(int id) => GetList().FirstOrDefault(g => g.Id == id);

        /// <summary>The groups that the stored unlock codes unlock.</summary>
        public static int[] GetActivatedIds() => Unlock.UnlockManager.Instance.UnlockedGroupIds;

        public static int[] GetInstalledIds() => GetList().Where(g => g.IsInstalled).Select(g => g.Id).ToArray();

        /// <summary>
        /// Intersect keeps the activated ids' order and drops duplicates, e.g. activated {3, 1} and
        /// installed {1, 2, 3} give {3, 1}.
        /// </summary>
        public static int[] GetActivatedAndInstalledIds() => GetActivatedIds().Intersect(GetInstalledIds()).ToArray();

        public static int[] GetAllIds() => GetList().Select(g => g.Id).ToArray();
    }
}
