using System;
using System.Configuration;
using System.IO;
using GroundSchool.Core;

namespace GroundSchool
{
    /// <summary>
    /// Where this Windows program keeps its data and which group it runs. GROUNDSCHOOL_DATA and GROUNDSCHOOL_SERVER,
    /// when set, point the data folder and the server address elsewhere (tests use a temporary folder).
    /// </summary>
    public class ApplicationDataImplementation : ApplicationData
    {
        public override string DataFolder =>
            Environment.GetEnvironmentVariable("GROUNDSCHOOL_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GroundSchool");

        public override string AssetsFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets");

        public override string GroupAbbreviation => Properties.Settings.Default.Group;

        public override string FamilyName => Properties.Settings.Default.FamilyName;

        public override string ServerUrl =>
            Environment.GetEnvironmentVariable("GROUNDSCHOOL_SERVER") ?? ConfigurationManager.AppSettings["ServerUrl"];
    }
}
