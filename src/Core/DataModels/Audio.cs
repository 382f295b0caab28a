using System.IO;
using System.Linq;

namespace GroundSchool.Core.DataModels
{
    /// <summary>The audio of the current group's questions (learning by listening).</summary>
    public static class Audio
    {
        public static bool IsAudioFree() => DataManager.CurrentGroup?.AudioFree == true;

        /// <summary>Whether the content refers to audio and every audio file is downloaded.</summary>
        public static bool IsAvailable
        {
            get
            {
                var files = DataManager.QueryContent("SELECT DISTINCT audio FROM question WHERE audio IS NOT NULL AND audio <> ''", r => r.Str(0));
                return files.Count > 0 && files.All(f => File.Exists(FullPath(f)));
            }
        }

        /// <summary>The question's audio file, or null when it has none or it is not downloaded.</summary>
        public static string PathForId(int questionId)
        {
            var file = DataManager.QueryContent("SELECT audio FROM question WHERE id = @p0", r => r.Str(0), questionId).FirstOrDefault();
            return string.IsNullOrEmpty(file) || !File.Exists(FullPath(file)) ? null : FullPath(file);
        }

        static string FullPath(string file) => Path.Combine(DataManager.CurrentGroup.FilesFolder, file);
    }
}
