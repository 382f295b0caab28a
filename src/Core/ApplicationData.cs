using System.IO;
using Billing;
using TinyIoC;

namespace GroundSchool.Core
{
    /// <summary>
    /// Where the program keeps its data and which group and family it runs; the platform implements it.
    /// </summary>
    public abstract class ApplicationData
    {
        public static ApplicationData Instance => TinyIoCContainer.Current.Resolve<ApplicationData>();

        /// <summary>The folder of all writable data (databases, downloaded content, temporary files).</summary>
        public abstract string DataFolder { get; }

        /// <summary>The program's Assets folder (SQL of the databases, templates, art).</summary>
        public abstract string AssetsFolder { get; }

        /// <summary>The abbreviation of the current group, as the platform keeps it.</summary>
        public abstract string GroupAbbreviation { get; }

        public abstract string FamilyName { get; }

        /// <summary>The address of the maker's servers (update, cloud, licence).</summary>
        public abstract string ServerUrl { get; }

        public string TemporaryRootFolder => Directory.CreateDirectory(Path.Combine(DataFolder, "Temp")).FullName;

        public string GetFullPathInAssetsFolder(string fileName) => Path.Combine(AssetsFolder, fileName);

        /// <summary>Whether the audio of the group (the current one when none is given) has been bought.</summary>
        public bool IsAudioPurchased(string groupAbbreviation = null) => BillingService.IsPurchased("audio-" + (groupAbbreviation ?? GroupAbbreviation));

        public void ResetMemoization()
        {
            DataModels.DataManager.ResetMemoization();
        }
    }
}
