using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GroundSchool.Core.DataModels
{
    /// <summary>A figure of the current group's content.</summary>
    public partial class Image
    {
        public int Id { get; set; }

        /// <summary>E.g. "Figure 12".</summary>
        public string Name { get; set; }

        public string FileName { get; set; }

        /// <summary>The full path of the file in the group's files folder.</summary>
        public string FilePath { get; set; }

        public static Image GetById(int id) => Query("WHERE id = @p0", id).FirstOrDefault();

        public static List<Image> GetAll() => Query("", 0);

        /// <summary>The figures of those ids that exist, in that order.</summary>
        internal static List<Image> GetList(IEnumerable<int> ids) => ids.Select(GetById).Where(i => i != null).ToList();

        static List<Image> Query(string where, int arg)
        {
            var folder = DataManager.CurrentGroup.FilesFolder;
            return DataManager.QueryContent("SELECT id, name, file FROM figure " + where + " ORDER BY id",
                r => new Image { Id = r.Int(0), Name = r.Str(1), FileName = r.Str(2), FilePath = Path.Combine(folder, r.Str(2)) }, arg);
        }
    }
}
