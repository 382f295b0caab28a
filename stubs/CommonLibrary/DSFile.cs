// Stand-in for the maker's utility library (CommonLibrary): file system helpers.
using System.IO;

namespace CommonLibrary.FileSystem
{
    public static class DSFile
    {
        public static bool Exists(string path) => File.Exists(path);

        public static void Copy(string source, string destination, bool overwrite)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
            File.Copy(source, destination, overwrite);
        }
    }
}
