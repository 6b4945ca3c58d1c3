using System.IO;
using System.Linq;
using System.Windows.Forms;
using CNVRegionReport;
using Illumina.GenomeStudio.Reports;
using ReportHost;
using Xunit;

namespace CNVRegionReport.Tests
{
    /// <summary>
    /// Each report job on a copy of the example workspace, as the stand-in host runs it: the
    /// workspace recorded, its regions saved as the CNV analysis file, the plug-in loaded from its
    /// folder and GenerateReport called with the workspace's tables.
    /// </summary>
    public class ReportTests
    {
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly string workspace;
        private readonly ReportPlugin plugin;
        private readonly CNVRegionReportProperties props;

        public ReportTests()
        {
            workspace = Directory.CreateDirectory(Path.Combine(root, "Workspace")).FullName;
            // The example workspace lies in an example folder one level above the test exe's
            // folder.
            foreach (string file in Directory.GetFiles(Path.Combine(Application.StartupPath, "..", "example", "Workspace")))
            {
                File.Copy(file, Path.Combine(workspace, Path.GetFileName(file)));
            }
            Program.RecordWorkspace(workspace);
            // The analysis file is saved before the plug-in and its settings are read, and the
            // standard report later names it as root/CNV/Workspace.bin.
            Program.SaveCNVRegions(workspace);
            plugin = Program.LoadPlugin();
            // The object the host's property grid would edit; the flags set on it decide which
            // files GenerateReport writes.
            props = (CNVRegionReportProperties)plugin.ReportProperties;
            props.RunStandardCNVReport = false;
            props.RunPLINKCNVInputReport = false;
            props.RunAlleleSpecificCNVReport = false;
        }

        private void GenerateReport()
        {
            // A new ReportInformation for each run, with no status line, so progress updates show
            // nowhere.
            plugin.GenerateReport(new ReportInformation(workspace, Path.Combine(root, "Demo_CustomReport.txt")));
        }

        [Fact]
        public void StandardReportListsTheRegionsOfIncludedSamples()
        {
            props.RunStandardCNVReport = true;
            GenerateReport();

            // The report name is the report file's path without "_CustomReport.txt":
            // root/Demo_CustomReport.txt gives root/Demo. Each data line ends with a tab after its
            // comment.
            Assert.Equal(new string[]
            {
                "CNV Region Report",
                "",
                "Report Name: " + Path.Combine(root, "Demo"),
                "CNV Analysis File Name: " + Path.Combine(root, "CNV", "Workspace.bin"),
                "Manifest Name: Demo_Manifest.bpm",
                "Number of Samples with CNV Regions: 3",
                "",
                "Sample ID\tChr\tStart\tEnd\tCNV Value\tCNV Conf\tComment",
                "S1\t1\t100\t200\t1\t35.5\tloss\t",
                "S1\t2\t300\t400\t1\t20\tloss\t",
                "S2\t2\t300\t400\t3\t50.2\tgain\t",
            }, File.ReadAllLines(Path.Combine(root, "Demo_standard_cnv_report.txt")));
        }

        [Fact]
        public void PLINKInputFilesDescribeTheIncludedSamples()
        {
            string intersect = Path.Combine(root, "intersect.txt");
            string exclude = Path.Combine(root, "exclude.txt");
            // One-line region files: the script must name them by file name only, and they must be
            // copied into the output folder.
            File.WriteAllText(intersect, "1\t100\t500\tA\n");
            File.WriteAllText(exclude, "2\t0\t50\tB\n");
            props.RunPLINKCNVInputReport = true;
            props.PLINKPath = "/opt/plink/plink";
            props.RegionIntersectFile = intersect;
            props.RegionExcludeFile = exclude;
            GenerateReport();

            // The PLINK files go to a new folder in the root whose name starts with PLINK_CNV_;
            // the rest of its name is not checked.
            string dir = Directory.GetDirectories(root, "PLINK_CNV_*")[0];
            // SITES is 0 on every line, and each line ends with a tab.
            Assert.Equal(new string[]
            {
                "FID\tIID\tCHR\tBP1\tBP2\tTYPE\tSCORE\tSITES",
                "S1\tS1\t1\t100\t200\t1\t35.5\t0\t",
                "S1\tS1\t2\t300\t400\t1\t20\t0\t",
                "S2\tS2\t2\t300\t400\t3\t50.2\t0\t",
            }, File.ReadAllLines(Path.Combine(dir, "Demo.cnv")));
            // S3 has no CNV lines but still gets a .fam line, with U where S1 and S2 have 1 and 2.
            // In the map, each region gives markers at its start, stop and stop + 1, so 1:100-200
            // gives p1-100, p1-200 and p1-201.
            Assert.Equal(new string[] { "S1\tS1\t0\t0\t1\t1", "S2\tS2\t0\t0\t2\t2", "S3\tS3\t0\t0\tU\t2" }, File.ReadAllLines(Path.Combine(dir, "Demo.fam")));
            // S2's region has S1's second region's bounds: its markers are written once.
            Assert.Equal(new string[]
            {
                "1\tp1-100\t0\t100", "1\tp1-200\t0\t200", "1\tp1-201\t0\t201",
                "2\tp2-300\t0\t300", "2\tp2-400\t0\t400", "2\tp2-401\t0\t401",
            }, File.ReadAllLines(Path.Combine(dir, "Demo.cnv.map")));
            string script = File.ReadAllText(Path.Combine(dir, "Demo.script"));
            // The script names its inputs by file name, relative to the folder it sits in, and
            // leaves out --cnv-subset here.
            Assert.StartsWith("--cnv-list Demo.cnv\n--fam Demo.fam\n--map Demo.cnv.map\n", script);
            Assert.Contains("--cnv-intersect intersect.txt\n--cnv-exclude exclude.txt\n", script);
            Assert.DoesNotContain("--cnv-subset", script);
            // The batch file quotes the PLINKPath setting, while the shell script calls plink by
            // name.
            Assert.StartsWith("\"/opt/plink/plink\" --script Demo.script\n", File.ReadAllText(Path.Combine(dir, "Demo.bat")));
            Assert.StartsWith("plink --script Demo.script\n", File.ReadAllText(Path.Combine(dir, "Demo.sh")));
            Assert.True(File.Exists(Path.Combine(dir, "intersect.txt")));
            Assert.True(File.Exists(Path.Combine(dir, "exclude.txt")));
        }

        [Fact]
        public void AlleleSpecificMatrixCallsGenotypesFromCopyNumber()
        {
            props.RunAlleleSpecificCNVReport = true;
            GenerateReport();

            Assert.Equal(new string[]
            {
                "Name\tS1.CN_GType\tS2.CN_GType\tS3.CN_GType",
                "rs1\tA-\tAB\tAAB",
                "rs2\tB-\tNC\tABBB",
                "rs4\tAA\tAABB\tNC",
            }, File.ReadAllLines(Path.Combine(root, "Demo_allele_specific_cnv_report.txt")));
        }

        [Fact]
        public void CoverPageNamesEachChosenOutput()
        {
            props.RunStandardCNVReport = true;
            props.RunAlleleSpecificCNVReport = true;
            GenerateReport();

            // After the line naming the folder, each chosen job has a blank line and then its
            // title and file, separated by a tab, with a blank line at the end. The PLINK job,
            // switched off, has no entry.
            string[] lines = File.ReadAllLines(Path.Combine(root, "Demo_CustomReport.txt"));
            Assert.StartsWith("The report files have been created in the ", lines[0]);
            Assert.Equal(new string[]
            {
                "",
                "Standard CNV Report:\t" + Path.Combine(root, "Demo_standard_cnv_report.txt"),
                "",
                "Allele Specific CNV Report:\t" + Path.Combine(root, "Demo_allele_specific_cnv_report.txt"),
                "",
            }, lines.Skip(1));
        }
    }
}
