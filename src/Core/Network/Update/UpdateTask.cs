/*
 * Checks a group's content version on the cloud API and downloads either a patch from the
 * installed version or the full content. It then fetches each figure or audio file the content's
 * SQL names and hands the SQL to ContentInstaller. Start wraps Run so that any exception,
 * including a failed API call turned into one by Get, ends as an Error report. Cancel only sets a
 * flag that Run checks before each download and before installing, and progress goes to the
 * optional ITaskUI from 0 to 100.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Services;
using Group = GroundSchool.Core.DataModels.Group;
using static GroundSchool.Core.Ralrevia.RalreviaHelper;

namespace GroundSchool.Core.Network.Update
{
    /// <summary>Downloads a group's learning content (a patch from the installed version, or all of it) with its files, and installs it.</summary>
    public class UpdateTask
    {
        /// <summary>
        /// Finds single-quoted file names with image or audio extensions in the SQL text, e.g.
        /// 'fig_12.png' gives fig_12.png.
        /// </summary>
        static readonly Regex fileNames = new Regex(@"'([\w.-]+\.(?:png|jpe?g|gif|wav|mp3))'", RegexOptions.IgnoreCase);
        readonly UpdateConfig config;
        readonly ApiCloudService api = ApiCloudService.Default;

        public UpdateTask(UpdateConfig config)
        {
            this.config = config;
        }

        public bool IsCancelled { get; private set; }

        /// <summary>After Completed: nothing newer was found.</summary>
        public bool IsUpToDate { get; private set; }

        /// <summary>Stops at the next step; nothing is installed then.</summary>
        public void Cancel() => IsCancelled = true;

        /// <summary>Runs on the calling (background) thread; reports through the configured ITaskUI.</summary>
        public void Start()
        {
            try
            {
                Run(config.Group ?? throw new InvalidOperationException("The group cannot be found."));
            }
            catch (Exception e)
            {
                Report(TaskStatus.Error, e.Message, -1);
            }
        }

        void Run(Group group)
        {
            Report(TaskStatus.Started, $"Checking the learning content of {group.Name}...", 0);
            var path = "update/groups/" + Uri.EscapeDataString(group.Abbreviation);
            var version = (int)Get(api.GetAsync(path))["version"];
            var installed = ContentInstaller.InstalledVersion(group);
            // Nothing installed yet forces a full download; e.g. installed 7 and server 9 fetch a
            // patch from 7, while server 7 is reported as up to date.
            var replace = config.Replace || installed == 0;
            if (!replace && version <= installed)
            {
                IsUpToDate = true;
                Report(TaskStatus.Completed, TextConstants.DATA_IS_UPTODATE, 100);
                return;
            }
            if (Cancelled())
                return;
            Report(TaskStatus.Progress, "Downloading the learning content...", 5);
            var content = Get(api.GetAsync($"{path}/content?from={(replace ? 0 : installed)}"));
            var sql = (string)content["sql"];
            // Distinct so that a file named by several rows is downloaded once.
            var files = fileNames.Matches(sql).Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();
            Directory.CreateDirectory(group.FilesFolder);
            for (var i = 0; i < files.Count; i++)
            {
                if (Cancelled())
                    return;
                // Files share 10 to 90 percent: with 4 files, the third (i = 2) reports 10 + 80 *
                // 2 / 4 = 50. 80f keeps the division fractional, and with no files the loop never
                // divides.
                Report(TaskStatus.Progress, $"Downloading {files[i]}...", 10 + 80f * i / files.Count);
                File.WriteAllBytes(Path.Combine(group.FilesFolder, files[i]), Get(api.GetBytesAsync($"{path}/files/{Uri.EscapeDataString(files[i])}")));
            }
            // Files downloaded so far stay in the folder when cancelled here; only the install is
            // skipped.
            if (Cancelled())
                return;
            Report(TaskStatus.Progress, "Installing the learning content...", 90);
            ContentInstaller.Install(group, sql, (int)content["version"], replace);
            Report(TaskStatus.Completed, installed == 0 ? TextConstants.TEST_GROUP_SUCCESFULLY_INSTALLED : TextConstants.UPDATE_SUCCESSFULL, 100);
        }

        bool Cancelled()
        {
            if (IsCancelled)
                Report(TaskStatus.Cancelled, "The update was cancelled.", -1);
            return IsCancelled;
        }

        static T Get<T>(Task<Result<T>> call)
        {
            var result = call.Sync();
            // Sync blocks until the call finishes; a failure becomes an exception that Start
            // reports.
            return result.IsSuccess ? result.Value : throw new InvalidOperationException(result.Error);
        }

        void Report(TaskStatus status, string text, float progressValue) => config.TaskUI?.SetStatus(status, text, progressValue);
    }

    /// <summary>The newest program version on the update server and its download address.</summary>
    public class AppVersion
    {
        public string Version { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// An unparseable version string counts as not newer.
        /// </summary>
        public bool IsNewerThan(Version current) => System.Version.TryParse(Version, out var version) && version > current;

        public static Result<AppVersion> GetLatest() => ApiCloudService.Default.GetAsync("update/app").Sync().Map(v => v.ToObject<AppVersion>());
    }
}
