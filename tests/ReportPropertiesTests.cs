/*
 * Checks how the report settings fill themselves in when created. Values come from the config file
 * shipped beside the plug-in dll, and the analysis file from the CNV folder beside the workspace
 * that UserSettings.XML records. The constructor makes a fresh Workspace folder with an empty CNV
 * sibling and records that workspace.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CNVRegionReport;
using Xunit;

namespace CNVRegionReport.Tests
{
    /// <summary>
    /// The report settings, read from the plug-in folder under the test exe's folder and from the
    /// workspace that UserSettings.XML names.
    /// </summary>
    public class ReportPropertiesTests
    {
        private static readonly string pluginFolder = Path.Combine(Application.StartupPath, "Modules", "BSGT", "ReportPlugins", "CNVRegionReport");
        private readonly string cnvFolder;

        public ReportPropertiesTests()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string workspace = Directory.CreateDirectory(Path.Combine(root, "Workspace")).FullName;
            cnvFolder = Directory.CreateDirectory(Path.Combine(root, "CNV")).FullName;
            // Records this test's workspace, so the settings look in this test's CNV folder.
            ReportHost.Program.RecordWorkspace(workspace);
        }

        [Fact]
        public void TakesTheConfigValuesAndTheNewestAnalysisFile()
        {
            string configFile = Path.Combine(pluginFolder, "CNVRegionReport.dll.config");
            string shipped = File.ReadAllText(configFile);
            string older = Path.Combine(cnvFolder, "older.bin");
            string newer = Path.Combine(cnvFolder, "newer.bin");
            File.WriteAllText(newer, "");
            File.WriteAllText(older, "");
            // The older file is written last but dated a day back, so the expected choice follows
            // last write time, not order of creation.
            File.SetLastWriteTime(older, DateTime.Now.AddDays(-1));
            try
            {
                // Turns every "true" value to "false" and fills PLINKPath. The finally block
                // restores the shipped text, because every test shares this one config file.
                File.WriteAllText(configFile, shipped.Replace("\"true\"", "\"false\"").Replace("PLINKPath\" value=\"\"", "PLINKPath\" value=\"/opt/plink\""));
                CNVRegionReportProperties props = new CNVRegionReportProperties();

                Assert.False(props.RunStandardCNVReport);
                Assert.False(props.RunPLINKCNVInputReport);
                Assert.Equal("/opt/plink", props.PLINKPath);
                Assert.Equal(newer, props.CnvAnalysisFile);
            }
            finally
            {
                File.WriteAllText(configFile, shipped);
            }
        }

        [Fact]
        public void HasNoAnalysisFileWhenTheCNVFolderHasNone()
        {
            // With an empty CNV folder the analysis file is an empty string, not null.
            Assert.Equal("", new CNVRegionReportProperties().CnvAnalysisFile);
        }

        [Fact]
        public void ThrowsWithoutThePluginDll()
        {
            string dll = Path.Combine(pluginFolder, "CNVRegionReport.dll");
            File.Move(dll, dll + ".away");
            try
            {
                // Without the dll the constructor throws exactly Exception, and the finally block
                // moves the dll back for the other tests.
                Assert.Throws<Exception>(() => new CNVRegionReportProperties());
            }
            finally
            {
                File.Move(dll + ".away", dll);
            }
        }
    }
}
