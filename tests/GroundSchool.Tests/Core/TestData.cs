/*
 * Gives each test its own data folder by registering a TestApplicationData in the TinyIoC
 * container. It then reconnects the database, installs version 1 of each sample group from the
 * output folder's content directory, and loads the default session. Test parallelization is turned
 * off for the whole assembly because the container registration and SessionManager.Current are
 * process-wide. StartServer runs the content server on a free loopback port.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using GroundSchool.Server;
using TinyIoC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GroundSchool.Tests.Core
{
    public class TestApplicationData : ApplicationData
    {
        /// <summary>
        /// Set once per instance, so each Start gets a new, empty folder under the temp path.
        /// </summary>
        public override string DataFolder { get; } = TestData.NewFolder();

        public override string AssetsFolder => Path.Combine(TestData.OutputFolder, "Assets");

        /// <summary>
        /// This follows Group, which tests set to "IFR" before reconnecting.
        /// </summary>
        public override string GroupAbbreviation => Group;

        /// <summary>
        /// Group defaults to "PVT".
        /// </summary>
        public string Group { get; set; } = "PVT";

        public override string FamilyName => "FAA";

        public override string ServerUrl => Server;

        public string Server { get; set; } = "http://localhost:5080/";
    }

    /// <summary>Points ApplicationData at a new temporary folder and installs the sample content.</summary>
    public static class TestData
    {
        public static string OutputFolder => AppDomain.CurrentDomain.BaseDirectory;

        public static string NewFolder() => Path.Combine(Path.GetTempPath(), "gs-tests", Guid.NewGuid().ToString("N"));

        /// <summary>Starts the server replacement on a free loopback port and returns its address.</summary>
        public static string StartServer(out IDisposable server)
        {
            // Port 0 lets the system choose a free port. The listener is stopped before ServerHost
            // binds it, so the port is only briefly free.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = ServerHost.Start(port, Path.Combine(OutputFolder, "content"));
            return $"http://127.0.0.1:{port}/";
        }

        public static TestApplicationData Start(bool install = true)
        {
            var data = new TestApplicationData();
            // Registering a new instance replaces the previous test's one. Memoized values are
            // reset before connecting, so nothing cached from the old folder survives.
            TinyIoCContainer.Current.Register(typeof(ApplicationData), data);
            data.ResetMemoization();
            DataManager.Connect();
            if (install)
            {
                foreach (var group in Group.GetList())
                    Install(group, 1);
            }
            // Loaded after installing, so the default session sees the installed chapters.
            SessionManager.LoadDefault();
            return data;
        }

        public static void Install(Group group, int version, bool replace = true)
        {
            var folder = Path.Combine(OutputFolder, "content", group.Abbreviation);
            // Version 2 reads v2.sql. Files are copied with overwrite so that a reinstall replaces
            // earlier copies.
            ContentInstaller.Install(group, File.ReadAllText(Path.Combine(folder, $"v{version}.sql")), version, replace);
            Directory.CreateDirectory(group.FilesFolder);
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "files")))
                File.Copy(file, Path.Combine(group.FilesFolder, Path.GetFileName(file)), true);
        }
    }
}
