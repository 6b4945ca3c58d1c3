/*
 * Loads the settings for a CNV region report plugin and exposes them as attributed properties that
 * a PropertyGrid-style editor can show and edit. The constructor opens the .config that belongs to
 * the plugin DLL under the application startup folder. It copies any appSettings keys it finds
 * over the hardcoded defaults, then asks CNVFile for the newest .bin analysis file. CNVFile reads
 * a per-user UserSettings.XML, takes its Workspace0 entry, and scans a CNV folder beside that
 * workspace for the most recently created .bin. CustomFileNameEditor repeats that lookup so its
 * open-file dialog starts in the folder holding that file.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Configuration;
using System.IO;
using System.Xml;


namespace CNVRegionReport
{
	public class CNVRegionReportProperties
	{
        /// <summary>
        /// SetProperties reads no key for this flag, so it stays false unless the property setter
        /// changes it.
        /// </summary>
        private bool runPairedSampleCNVReport = false;
        private bool runAlleleSpecificCNVReport = false;
        
        public string configPath;
        /// <summary>
        /// After construction, appSettings is the settings collection of config and is read only by
        /// SetProperties.
        /// </summary>
        private KeyValueConfigurationCollection appSettings;
		private Configuration config;

        /// <summary>
        /// These initial values are the defaults that remain when the matching appSettings key is
        /// absent.
        /// </summary>
        private string cnvAnalysisFile = string.Empty;
        private bool runStandardCNVReport = true;
        private bool runPLINKCNVInputReport = true;
        private string pLINKPath = string.Empty;
        private string regionIntersectFile = string.Empty;
        private string regionExcludeFile = string.Empty;
        private string geneSubsetFile = string.Empty;

        /// <summary>
        /// OpenExeConfiguration is given this DLL path, so settings come from the configuration
        /// file associated with that assembly (the DLL name followed by .config).
        /// </summary>
        protected string dllFile = "CNVRegionReport.dll";
 
        public CNVRegionReportProperties()
		{
			configPath = Path.Combine(Application.StartupPath, @"Modules\BSGT\ReportPlugins\CNVRegionReport");
            string fileName = Path.Combine(configPath, dllFile);
            // If nothing exists at the DLL path, the constructor throws and no instance is
            // produced.
            if (File.Exists(fileName))
            {
                config = ConfigurationManager.OpenExeConfiguration(fileName);
                appSettings = config.AppSettings.Settings;
                SetProperties(); 
            }
            else
            {
                throw new Exception("Missing config file: " + fileName);
            }
            // No config key feeds CnvAnalysisFile; it is always replaced by the newest .bin that
            // CNVFile finds, or by an empty string when there is none.
            CNVFile cnvFile = new CNVFile();
            cnvAnalysisFile = cnvFile.GetCNVFilePath();
		}

        /// <summary>
        /// Each key is optional and only overrides its default when present; for example, with
        /// RunStandardCNVReport absent the flag stays true. Boolean.Parse accepts only true/false
        /// in any letter case and throws FormatException otherwise.
        /// </summary>
        private void SetProperties()
		{
            if (appSettings["RunStandardCNVReport"] != null)
            {
                runStandardCNVReport = Boolean.Parse(appSettings["RunStandardCNVReport"].Value);
            }
            
            if (appSettings["RunPLINKCNVInputReport"] != null)
            {
                runPLINKCNVInputReport =  Boolean.Parse(appSettings["RunPLINKCNVInputReport"].Value);
            }

            if (appSettings["RunAlleleSpecificCNVReport"] != null)
            {
                runAlleleSpecificCNVReport = Boolean.Parse(appSettings["RunAlleleSpecificCNVReport"].Value);
            }

            // String settings are copied as written, with no check that the paths exist.
            if (appSettings["PLINKPath"] != null)
            {
                pLINKPath = appSettings["PLINKPath"].Value;
            }

            if (appSettings["RegionIntersectFile"] != null)
            {
                regionIntersectFile = appSettings["RegionIntersectFile"].Value;
            }

            if (appSettings["RegionExcludeFile"] != null)
            {
                regionExcludeFile = appSettings["RegionExcludeFile"].Value;
            }

            if (appSettings["GeneSubsetFile"] != null)
            {
                geneSubsetFile = appSettings["GeneSubsetFile"].Value;
            }
        }

        [DescriptionAttribute("Run the Standard CNV Report."),
        DisplayName("Run Standard CNV Report"),
        Category("Report Input Parameters"),
        BrowsableAttribute(true)]
        public bool RunStandardCNVReport
        {
            get { return runStandardCNVReport; }
            set { runStandardCNVReport = value; }
        }

        /// <summary>
        /// Browsable(false) keeps this option out of the property grid, so it can only be changed
        /// from code.
        /// </summary>
        [DescriptionAttribute("Run the Paired Sample CNV Report."),
        DisplayName("Run Paired Sample CNV Report"),
        Category("Report Input Parameters"),
        BrowsableAttribute(false)]
        public bool RunPairedSampleCNVReport
        {
            get { return runPairedSampleCNVReport; }
            set { runPairedSampleCNVReport = value; }
        }

        [DescriptionAttribute("Creates input files for use with PLINK's CNV features."),
        DisplayName("Run PLINK CNV Input Report"),
        Category("Report Input Parameters"),
        BrowsableAttribute(true)]
        public bool RunPLINKCNVInputReport
        {
            get { return runPLINKCNVInputReport; }
            set { runPLINKCNVInputReport = value; }
        }

        [DescriptionAttribute("Run the Allele Specific CNV Report."),
        DisplayName("Run Allele Specific CNV Report"),
        Category("Report Input Parameters"),
        BrowsableAttribute(true)]
        public bool RunAlleleSpecificCNVReport
        {
            get { return runAlleleSpecificCNVReport; }
            set { runAlleleSpecificCNVReport = value; }
        }

        [DescriptionAttribute("The path to the PLINK executable."),
         DisplayName("PLINK Path"),
         Category("Report Input Parameters"),
         BrowsableAttribute(true)]
        public string PLINKPath
        {
            get { return pLINKPath; }
            set { pLINKPath = value; }
        }

        [DescriptionAttribute("The path to the PLINK intersect file (--cnv-intersect)."),
        DisplayName("Region Intersect File"),
        Category("Report Input Parameters"),
        BrowsableAttribute(true)]
        public string RegionIntersectFile
        {
            get { return regionIntersectFile; }
            set { regionIntersectFile = value; }
        }

        [DescriptionAttribute("The path to the PLINK exclude file (--cnv-exclude)."),
        DisplayName("Region Exclude File"),
        Category("Report Input Parameters"),
        BrowsableAttribute(true)]
        public string RegionExcludeFile
        {
            get { return regionExcludeFile; }
            set { regionExcludeFile = value; }
        }

        [DescriptionAttribute("The path to the PLINK gene subset file (--cnv-subset)."),
        DisplayName("Gene Subset File"),
        Category("Report Input Parameters"),
        BrowsableAttribute(true)]
        public string GeneSubsetFile
        {
            get { return geneSubsetFile; }
            set { geneSubsetFile = value; }
        }

        /// <summary>
        /// The Editor attribute makes the grid open CustomFileNameEditor's file dialog for this
        /// value instead of plain text entry.
        /// </summary>
        [DescriptionAttribute("The path to the CNV Analysis File (<name>.bin)"),
        DisplayName("CNV Analysis File"),
        Category("Report Input Parameters"),
        Editor(typeof(CustomFileNameEditor), typeof(UITypeEditor)),
        BrowsableAttribute(true)]
        public string CnvAnalysisFile
        {
            get { return cnvAnalysisFile; }
            set { cnvAnalysisFile = value; }
        }

    }

    
    /// <summary>
    /// Finds the default CNV analysis file by reading the per-user settings XML and searching the
    /// folder it points to.
    /// </summary>
    public class CNVFile
    {
        public const  string ConfigSection   = "configuration";
        public const string AppSettingsSection = "appSettings";
        public const string OptionElement      = "add";

        /// <summary>
        /// These are the attribute names read from each add element into valueList.
        /// </summary>
        public const string KeyTag = "key";
        public const string ValueTag = "value";
        
        /// <summary>
        /// Maps each key attribute to its value attribute; when a key repeats, the later element
        /// overwrites the earlier one.
        /// </summary>
        protected Hashtable valueList = new Hashtable();

        private const string BaseDirectoryTag = "BaseDirectory";
        private const string ModulePathTag = "ModulePath";

        /// <summary>
        /// Parent drops the last folder of Application.UserAppDataPath before UserSettings.XML is
        /// appended. A missing Workspace0 key makes ToString throw on the null Hashtable entry, and
        /// a missing CNV folder makes GetFileSystemInfos throw. Example: Workspace0 =
        /// D:\Work\Run1\Samples gives the search folder D:\Work\Run1\CNV.
        /// </summary>
        public string GetCNVFilePath()
        {
            DirectoryInfo userPath = new DirectoryInfo(Application.UserAppDataPath);
            string fileName = userPath.Parent.FullName + Path.DirectorySeparatorChar + "UserSettings.XML";
            LoadConfigFile(fileName);
            string sampleAnalysisPath = valueList["Workspace0"].ToString();
            string cnvFilePath = new DirectoryInfo(sampleAnalysisPath).Parent.FullName + Path.DirectorySeparatorChar + "CNV";
            DirectoryInfo cnvDirectory = new DirectoryInfo(cnvFilePath);
            FileSystemInfo[] fileInfo = cnvDirectory.GetFileSystemInfos("*.bin");
            string fName = string.Empty;
            // Any real creation time is later than year 1, so the first .bin always becomes the
            // candidate. Because the comparison is strict, a tie keeps the file listed first. With
            // no .bin files the result is an empty string.
            DateTime current = new DateTime(1,1,1);
            for (int i = 0; i < fileInfo.Length; ++i)
            {
                DateTime dt = fileInfo[i].CreationTime;
                if (dt.Ticks > current.Ticks)
                {
                    fName = fileInfo[i].FullName;
                    current = dt;
                }
            }

            return fName;
        }

        /// <summary>
        /// Setting XmlResolver to null stops the loader from fetching external resources such as
        /// DTDs.
        /// </summary>
        private void LoadConfigFile(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileName);

             XmlNodeList nodes = doc.SelectNodes("/configuration/appSettings/add");
             string key;
             string val;
            for (int i = 0; i < nodes.Count; ++i)
            {
                // Add elements without a key attribute are skipped; an element that has a key but
                // no value attribute throws on the Value read.
                if (nodes[i].Attributes[CNVFile.KeyTag] != null)
                {
                    key = nodes[i].Attributes[CNVFile.KeyTag].Value;
                    val = nodes[i].Attributes[CNVFile.ValueTag].Value;
                    valueList[key] = val;
                }
            } // end for
        }
    }

    /// <summary>
    /// A file-name editor whose dialog opens in the folder of the newest CNV .bin.
    /// </summary>
    public class CustomFileNameEditor:FileNameEditor
    {
        private OpenFileDialog openFileDialog = new OpenFileDialog();

        /// <summary>
        /// Delegates entirely to FileNameEditor, which runs the dialog and calls InitializeDialog
        /// below while setting it up.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return base.EditValue(context, provider, value);
        }

        /// <summary>
        /// The base call comes first so its defaults are applied, then the title is overwritten.
        /// Each setup repeats the full settings read and folder scan, and any exception from that
        /// lookup propagates out of the editor.
        /// </summary>
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            base.InitializeDialog(openFileDialog);
            this.openFileDialog = openFileDialog;

            CNVFile cnvFile = new CNVFile();
            string filePath = cnvFile.GetCNVFilePath();

            // InitialDirectory is left unchanged when no .bin was found, and it uses the file's
            // folder rather than the file itself.
            if (!string.IsNullOrEmpty(filePath))
            {
                this.openFileDialog.InitialDirectory = new FileInfo(filePath).Directory.FullName;
            }
            this.openFileDialog.Title = "Default CNV Analysis Directory";
        }
    }
}
