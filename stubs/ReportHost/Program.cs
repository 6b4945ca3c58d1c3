// Stand-in for the report host program, which can't be had: it records the workspace, saves the
// workspace's CNV regions as the host's CNV analysis would, loads the report plug-in from its
// folder and shows it in a HostForm. It does the host's part and no more.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CNVRegionReport;
using Illumina.GenomeStudio.Reports;

namespace ReportHost
{
    public static class Program
    {
        /// <summary>
        /// Started as ReportHost.exe &lt;workspace folder&gt; &lt;report file&gt;.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string workspace = Path.GetFullPath(args[0]);
            string reportFile = Path.GetFullPath(args[1]);

            RecordWorkspace(workspace);
            SaveCNVRegions(workspace);
            ReportPlugin plugin = LoadPlugin();

            Application.EnableVisualStyles();
            Application.Run(new HostForm(plugin, new ReportInformation(workspace, reportFile)));
        }

        /// <summary>
        /// Writes UserSettings.XML in the parent folder of the user app-data folder, its key
        /// Workspace0 naming the workspace, as the host does.
        /// </summary>
        public static void RecordWorkspace(string workspace)
        {
            string fileName = Path.Combine(new DirectoryInfo(Application.UserAppDataPath).Parent.FullName, "UserSettings.XML");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<configuration><appSettings><add key=\"Workspace0\" /></appSettings></configuration>");
            ((XmlElement)doc.SelectSingleNode("/configuration/appSettings/add")).SetAttribute("value", workspace);
            doc.Save(fileName);
        }

        /// <summary>
        /// Saves the regions of the workspace's "CNV Regions.txt", if it has one, as the CNV
        /// analysis file CNV/&lt;workspace name&gt;.bin beside the workspace, in the layout that
        /// CNVAnalysis.Load reads.
        /// </summary>
        public static void SaveCNVRegions(string workspace)
        {
            string regionsFile = Path.Combine(workspace, "CNV Regions.txt");
            if (!File.Exists(regionsFile))
            {
                return;
            }

            DataTable table = ReportInformation.ReadTable(regionsFile);
            Dictionary<string, CNVRegions> samples = new Dictionary<string, CNVRegions>();
            foreach (DataRow row in table.Rows)
            {
                string sampleId = row["Sample ID"].ToString();
                if (!samples.ContainsKey(sampleId))
                {
                    samples[sampleId] = new CNVRegions();
                }
                samples[sampleId].Add(new CNVRegion(row["Chr"].ToString(),
                    int.Parse(row["Start"].ToString()),
                    int.Parse(row["Stop"].ToString()),
                    float.Parse(row["CNV Value"].ToString(), CultureInfo.InvariantCulture),
                    float.Parse(row["CNV Conf"].ToString(), CultureInfo.InvariantCulture),
                    row["Comment"].ToString()));
            }

            DirectoryInfo workspaceFolder = new DirectoryInfo(workspace);
            string cnvFolder = Directory.CreateDirectory(Path.Combine(workspaceFolder.Parent.FullName, "CNV")).FullName;
            using (BinaryWriter bw = new BinaryWriter(File.Create(Path.Combine(cnvFolder, workspaceFolder.Name + ".bin"))))
            {
                bw.Write(1);                              // file version
                bw.Write("CNV Regions.txt");              // algorithm name
                bw.Write("N/A");                          // algorithm version
                bw.Write(DateTime.Now.ToBinary());        // date of generation
                bw.Write(true);                           // generated
                bw.Write("none");                         // algorithm's original name
                bw.Write(0);                              // no colour bins
                bw.Write(samples.Count);
                foreach (string sampleId in samples.Keys)
                {
                    bw.Write(sampleId);
                    samples[sampleId].Save(bw);
                }
            }
        }

        /// <summary>
        /// Loads CNVRegionReport.dll from the plug-in folder under the exe's folder and creates
        /// its report plug-in.
        /// </summary>
        public static ReportPlugin LoadPlugin()
        {
            string fileName = Path.Combine(Application.StartupPath, "Modules", "BSGT", "ReportPlugins", "CNVRegionReport", "CNVRegionReport.dll");
            foreach (Type type in Assembly.LoadFrom(fileName).GetTypes())
            {
                if (typeof(ReportPlugin).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    return (ReportPlugin)Activator.CreateInstance(type);
                }
            }
            throw new Exception("No report plug-in in " + fileName);
        }
    }
}
