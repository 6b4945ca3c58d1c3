/*
 * Builds CNV output files from a genotyping project as a report plugin. GenerateReport derives a
 * base name from the host's report file name, stores the output paths in fields, runs each report
 * that the properties enable, and finally overwrites the report file with a cover page. CNV
 * regions come from a CNVAnalysis file that each writer loads on its own. The allele-specific
 * matrix instead reads per-SNP values from the full data table and assigns copy-number genotypes
 * by comparing normal densities. The path fields and the delimiter are shared state, so the
 * writers depend on GenerateReport having set them first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Illumina.GenomeStudio.Reports;

namespace CNVRegionReport
{
    /// <summary>
    /// The host reads the metadata properties and calls GenerateReport.
    /// </summary>
    public class CNVRegionReport : ReportPlugin
    {
        #region Constructor

        public CNVRegionReport()
        {
        }

        #endregion

        /// <summary>
        /// Options read by every writer: which reports to run, the CNV analysis file, the PLINK
        /// path, and the optional region and gene files. ReportProperties always hands out this
        /// same instance, and its setter discards any assigned value.
        /// </summary>
        private CNVRegionReportProperties props = new CNVRegionReportProperties();
        
        private readonly List<float> allowedCNList = new List<float>();
        /// <summary>
        /// Each output path is set by GenerateReport just before the writer that opens it runs; a
        /// writer called while its path is still empty cannot open a StreamWriter.
        /// </summary>
        private string standardCNVReportFile = string.Empty;
        private string plinkCNVFile = string.Empty;
        private string plinkFAMFile = string.Empty;
        private string plinkMAPFile = string.Empty;
        private string plinkScriptFile = string.Empty;
        private string plinkBatchFile = string.Empty;
        private string plinkShellScriptFile = string.Empty;
        private string pairedSampleCNVReportFile = string.Empty;
        private string commonCNVsReportFile = string.Empty;
        private string alleleSpecificCopyNumberFile = string.Empty;

        /// <summary>
        /// Set to a tab in GenerateReport and used only by the allele-specific matrix; it stays
        /// empty until then.
        /// </summary>
        private string delimiter = string.Empty;
        /// <summary>
        /// 1/sqrt(2π), about 0.39894, the peak height of the standard normal density.
        /// </summary>
        private static double INV_SQRT_2PI_double = 1 / Math.Sqrt(2 * Math.PI);
        /// <summary>
        /// Assumed spread of B allele frequency around each genotype's expected value in
        /// GetCopyNumberGenotypeDist. Because every class shares it, the class whose expected value
        /// is nearest always has the highest density.
        /// </summary>
        private const float SD = 0.03f;

        #region ReportPlugin Members

        public override object ReportProperties
        {
            get { return props; }
            set { /* cannot be set */ }
        }

        /// <summary>
        /// should return a string like "I am an object of Type: " + this.GetType().FullName;
        /// </summary>
        public override string ToString()
        {
            return "I am an object of Type: " + this.GetType().FullName;
        }

        /// <summary>
        /// Name for plugin. 
        /// </summary>
        public override string Name
        {
            get { return "CNV Region Report"; }
        }

        /// <summary>
        /// Allows users to see information about the author of the plugin. 
        /// </summary>
        public override string Author
        {
            get { return "Example Labs"; }
        }

        /// <summary>
        /// Allows users to see information about the company distributing the plugin. 
        /// </summary>
        public override string Company
        {
            get { return "Example Labs"; }
        }

        /// <summary>
        /// Version for this plugin interface. 
        /// </summary>
        public override string Version
        {
            get { return "2.0.3"; }
        }

        /// <summary>
        /// Stores the creation date for this plugin interface. 
        /// </summary>
        public override string CreateDate
        {
            get { return "29 May 2009"; }
        }

        /// <summary>
        /// Runs the enabled reports in a fixed order and always writes the cover page last, into
        /// the host's report file itself.
        /// </summary>
        public override void GenerateReport(IReportInformation reportData)
        {
            // Must be set before GenerateAlleleSpecificReportMatrix runs, because that method
            // reads it for every separator.
            delimiter = "\t";

            FileInfo fi = new FileInfo(reportData.Filename);
            string dir = fi.DirectoryName;
            string oldFilename = fi.Name;
            // The report file name must contain "_Custom"; the base name is the text before its
            // last occurrence, so "Study_Custom_Report.txt" gives "Study". Without it, LastIndexOf
            // returns -1 and Substring throws.
            int x = oldFilename.LastIndexOf("_Custom");
            string filename = oldFilename.Substring(0, x);



            if (props.RunStandardCNVReport)
            {
                // The standard report sits beside the report file, not in a subfolder.
                standardCNVReportFile = Path.Combine(dir, filename + "_standard_cnv_report.txt");
                CreateStandardCNVReport(reportData);
            }

            if (props.RunPLINKCNVInputReport)
            {
                // Format ddMMyy_HHmm uses a 24-hour clock; two runs in the same minute map to
                // the same folder and its files are overwritten.
                string datestamp = DateTime.Now.ToString("ddMMyy_HHmm");
                string subdir = Path.Combine(dir, "PLINK_CNV_" + datestamp);
                Directory.CreateDirectory(subdir);

                // All PLINK files and the copied content files share this folder, so the script
                // can name them without paths.
                plinkCNVFile = Path.Combine(subdir, filename + ".cnv");
                plinkFAMFile = Path.Combine(subdir, filename + ".fam");
                plinkMAPFile = Path.Combine(subdir, filename + ".cnv.map");
                plinkScriptFile = Path.Combine(subdir, filename + ".script");
                plinkBatchFile = Path.Combine(subdir, filename + ".bat");
                plinkShellScriptFile = Path.Combine(subdir, filename + ".sh");
                CreatePLINKCNVInputReport(reportData);
            }

            if (props.RunAlleleSpecificCNVReport)
            {
                // Also written beside the report file, using the same base name.
                alleleSpecificCopyNumberFile = Path.Combine(dir, filename + "_allele_specific_cnv_report.txt");
                GenerateAlleleSpecificReportMatrix(reportData);
            }

            // Runs even when every report is disabled; the file then holds only its opening
            // sentence.
            GenerateCoverPage(reportData);
        }

        /// <summary>
        /// Writes a short header block, then one tab-separated row per CNV region for each included
        /// sample that has results, in sample-table order.
        /// </summary>
        private void CreateStandardCNVReport(IReportInformation reportData)
        {
            reportData.UpdateProgressMessage("Writing output to: " + standardCNVReportFile);

            using (TextWriter tw = new StreamWriter(standardCNVReportFile, false))
            {
                ISampleTable sampleTable = reportData.GetSampleTableInformation();
                ISNPTable snpTable = reportData.GetSNPTableInformation();
                IFullDataTable fullDataTable = reportData.GetFullDataTableInformation();
                IGenomeStudioTable tableInfo = reportData.GetTableInformation();

                CNVAnalysis cnvAnalysis = new CNVAnalysis();
                if (File.Exists(props.CnvAnalysisFile))
                {
                    cnvAnalysis.Load(props.CnvAnalysisFile);
                }
                else
                {
                    MessageBox.Show("Aborting - CNV analysis file has not been chosen.");
                    // The using block has already created the report file, so aborting here leaves
                    // it empty.
                    return;
                }

                // The embedded newline plus WriteLine's own ends the title with a blank line.
                string line = "CNV Region Report\n";
                tw.WriteLine(line);

                // Same "_Custom" rule as GenerateReport, but applied to the full path, so the
                // report name keeps its directory.
                int x = reportData.Filename.LastIndexOf("_Custom");
                string projectName = reportData.Filename.Substring(0, x);
                line = "Report Name: " + projectName;
                tw.WriteLine(line);
                line = "CNV Analysis File Name: " + cnvAnalysis.CurrentFilename;
                tw.WriteLine(line);

                // get the manifest from the SNP Table first column
                string tableName = "SNP Table";
                // The manifest name is read from row 0 of the SNP table, under the first super
                // column and the "Manifest" sub column.
                int columnIndex = tableInfo.SubColIndex(tableName, "Manifest");
                string superColumnName = tableInfo.SuperColumnNames(tableName)[0];
                int superColumnIndex = tableInfo.SuperColumnIndex(tableName, superColumnName);

                int numberOfIncludedSamples = GetNumberIncludedSamples(reportData);
                int numberOfIncludedSNPs = GetNumberIncludedSNPs(reportData);


                line = "Manifest Name: " + tableInfo.SubColumnValue(tableName, 0, superColumnIndex, columnIndex).ToString();
                tw.WriteLine(line);
                line = "Number of Samples with CNV Regions: " + cnvAnalysis.Count;
                tw.WriteLine(line);
                tw.WriteLine();



                // Rows below end with a trailing tab after the comment, giving them one more empty
                // field than this header has.
                line = "Sample ID\tChr\tStart\tEnd\tCNV Value\tCNV Conf\tComment";
                tw.WriteLine(line);

                int totalSamplesIncluded = 0;
                for (int j = 0; j < sampleTable.NumberOfRows(); j++)
                {
                    if (reportData.SampleIncluded(j))
                    {
                        string sampleId = sampleTable.GetSampleData(j, "Sample ID") as string;
                        reportData.UpdateProgressMessage("Writing sample " + sampleId + " output to: " + reportData.Filename);

                        //check if the sample has cnv analysis results
                        if (cnvAnalysis[sampleId] != null)
                        {
                            CNVRegions cnvRegions = cnvAnalysis[sampleId];

                            if (cnvRegions.Count > 0)
                            {
                                for (int c = 0; c < cnvRegions.Count; c++)
                                {
                                    StringBuilder sb = new StringBuilder();

                                    CNVRegion region = cnvRegions[c];
                                    sb.Append(sampleId);
                                    sb.Append("\t");
                                    sb.Append(region.Chr);
                                    sb.Append("\t");
                                    sb.Append(region.Start);
                                    sb.Append("\t");
                                    sb.Append(region.Stop);
                                    sb.Append("\t");
                                    sb.Append(region.Value);
                                    sb.Append("\t");
                                    sb.Append(region.Confidence);
                                    sb.Append("\t");
                                    sb.Append(region.Comment);
                                    sb.Append("\t");
                                    tw.WriteLine(sb.ToString());
                                }
                            }

                            // Counts the included samples with results so far, so the value
                            // stays within 100; zero included samples would divide by zero but
                            // the loop never reaches here then.
                            reportData.UpdateProgressPercent((totalSamplesIncluded + 1) * 100 / numberOfIncludedSamples);
                            totalSamplesIncluded++;
                        }
                    }
                }

                // Only a message is shown; the file keeps its header block.
                if (totalSamplesIncluded == 0)
                {
                    MessageBox.Show("Aborting - No samples w/ active CNV analysis results were chosen.");
                }
            }
        }


        /// <summary>
        /// Writes six files into the run folder and copies the optional region and gene files
        /// beside them, so that the bare file names in the script resolve when it runs from there.
        /// </summary>
        private void CreatePLINKCNVInputReport(IReportInformation reportData)
        {
            CreatePLINKCnvFile(reportData);
            CreatePLINKFamFile(reportData);
            CreatePLINKMapFile(reportData);
            CreatePLINKScriptFile(reportData);
            CreatePLINKBatchFile(reportData);
            CreatePLINKShellScript(reportData);
            CopyContentFiles(reportData);
        }

        /// <summary>
        /// Writes one row per region. The sample ID serves as both the family and the individual
        /// ID, the region value goes in the TYPE column, the confidence is the SCORE, and SITES is
        /// 0.
        /// </summary>
        private void CreatePLINKCnvFile(IReportInformation reportData)
        {
            using (TextWriter tw = new StreamWriter(plinkCNVFile, false))
            {
                ISampleTable sampleTable = reportData.GetSampleTableInformation();

                int numberOfIncludedSamples = GetNumberIncludedSamples(reportData);

                CNVAnalysis cnvAnalysis = new CNVAnalysis();
                if (File.Exists(props.CnvAnalysisFile))
                {
                    cnvAnalysis.Load(props.CnvAnalysisFile);
                }
                else
                {
                    MessageBox.Show("Aborting - CNV analysis file has not been chosen.");
                }


                // The header names eight columns, and each row adds a trailing tab after the
                // eighth.
                string header = "FID\tIID\tCHR\tBP1\tBP2\tTYPE\tSCORE\tSITES";
                tw.WriteLine(header);
                int totalSamplesIncluded = 0;
                int numberOfIncludedSampleProgress = 0;
                for (int j = 0; j < sampleTable.NumberOfRows(); j++)
                {
                    if (reportData.SampleIncluded(j))
                    {
                        numberOfIncludedSampleProgress++;
                        string sampleId = sampleTable.GetSampleData(j, "Sample ID") as string;

                        reportData.UpdateProgressMessage("Writing sample " + sampleId + " output to: " + reportData.Filename);
                        // Progress here counts every included sample, with or without results; the
                        // 3rd of 4 included samples gives 75.
                        reportData.UpdateProgressPercent(numberOfIncludedSampleProgress * 100 / numberOfIncludedSamples);

                        //check if the sample has cnv analysis results
                        if (cnvAnalysis[sampleId] != null)
                        {
                            CNVRegions cnvRegions = cnvAnalysis[sampleId];

                            if (cnvRegions.Count > 0)
                            {
                                for (int c = 0; c < cnvRegions.Count; c++)
                                {
                                    StringBuilder sb = new StringBuilder();

                                    CNVRegion region = cnvRegions[c];
                                    sb.Append(sampleId);
                                    sb.Append("\t");
                                    sb.Append(sampleId);
                                    sb.Append("\t");
                                    sb.Append(region.Chr);
                                    sb.Append("\t");
                                    sb.Append(region.Start);
                                    sb.Append("\t");
                                    sb.Append(region.Stop);
                                    sb.Append("\t");
                                    sb.Append(region.Value);
                                    sb.Append("\t");
                                    sb.Append(region.Confidence);
                                    sb.Append("\t");
                                    sb.Append("0");
                                    sb.Append("\t");
                                    tw.WriteLine(sb.ToString());
                                }
                            }

                            totalSamplesIncluded++;
                        }
                    }
                }

                if (totalSamplesIncluded == 0)
                {
                    MessageBox.Show("Aborting - No samples w/ active CNV analysis results were chosen.");
                }
            }
        }

        /// <summary>
        /// Writes one line per included sample, whether or not it has CNV results: the sample ID
        /// twice, parents 0 and 0, then the sex code and the affection code.
        /// </summary>
        private void CreatePLINKFamFile(IReportInformation reportData)
        {
            using (TextWriter tw = new StreamWriter(plinkFAMFile, false))
            {
                ISampleTable sampleTable = reportData.GetSampleTableInformation();
                int numberOfIncludedSamples = GetNumberIncludedSamples(reportData);

                CNVAnalysis cnvAnalysis = new CNVAnalysis();
                if (File.Exists(props.CnvAnalysisFile))
                {
                    cnvAnalysis.Load(props.CnvAnalysisFile);
                }
                else
                {
                    MessageBox.Show("Aborting - CNV analysis file has not been chosen.");
                }

                int numberOfIncludedSampleProgress = 0;
                for (int j = 0; j < sampleTable.NumberOfRows(); j++)
                {
                    if (reportData.SampleIncluded(j))
                    {
                        numberOfIncludedSampleProgress++;
                        string sampleId = sampleTable.GetSampleData(j, "Sample ID") as string;

                        string gender = sampleTable.GetSampleData(j, "Gender") as string;
                        Object affectionObject = sampleTable.GetSampleData(j, "Affection");
                        string affection = string.Empty;
                        // Affection must be stored as a boxed int, or the unboxing cast throws.
                        // Format "D" prints plain digits, so 2 gives "2".
                        if (affectionObject != null)
                        {
                            affection = ((int)affectionObject).ToString("D");
                        }
                        else
                        {
                            affection = string.Empty;
                        }

                        string sampleGroup = sampleTable.GetSampleData(j, "Sample Group") as string;

                        // Sex code: text starting with M or m gives 1, F or f gives 2, and
                        // anything else gives "U"; "Female" gives 2.
                        string sex = string.Empty;
                        if (gender.ToUpper().StartsWith("M"))
                        {
                            sex = "1";
                        }
                        else if (gender.ToUpper().StartsWith("F"))
                        {
                            sex = "2";
                        }
                        else
                        {
                            sex = "U";
                        }


                        // With no affection value, the sample group decides, compared without
                        // case: no group or NORMAL gives 1, MISSING gives 0, and any other group
                        // gives 2. A given affection other than 1 or 2, such as -9, becomes 0.
                        if (String.IsNullOrEmpty(affection))
                        {
                            if (string.IsNullOrEmpty(sampleGroup))
                            {
                                affection = "1";
                            }
                            else if (sampleGroup.ToUpper() == "NORMAL")
                            {
                                affection = "1";
                            }
                            else if (sampleGroup.ToUpper() == "MISSING")
                            {
                                affection = "0";
                            }
                            else
                            {
                                affection = "2";
                            }
                        }
                        else if ((affection != "1") && (affection != "2"))
                        {
                            affection = "0";
                        }

                        reportData.UpdateProgressMessage("Writing sample " + sampleId + " output to: " + reportData.Filename);
                        // Every included sample counts toward progress here, since each one gets a
                        // line.
                        reportData.UpdateProgressPercent(numberOfIncludedSampleProgress * 100 / numberOfIncludedSamples);

                        StringBuilder sb = new StringBuilder();
                        sb.Append(sampleId);
                        sb.Append("\t");
                        sb.Append(sampleId);
                        sb.Append("\t");
                        sb.Append("0");
                        sb.Append("\t");
                        sb.Append("0");
                        sb.Append("\t");
                        sb.Append(sex);
                        sb.Append("\t");
                        sb.Append(affection);
                        tw.WriteLine(sb.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Each region adds three markers: its start, its stop and stop+1, each named
        /// p&lt;chr&gt;-&lt;position&gt;. Example: chr 5, 100 to 200 gives p5-100, p5-200 and
        /// p5-201. A marker that an earlier region already added is written once.
        /// </summary>
        private void CreatePLINKMapFile(IReportInformation reportData)
        {
            using (TextWriter tw = new StreamWriter(plinkMAPFile, false))
            {
                ISampleTable sampleTable = reportData.GetSampleTableInformation();
                int numberOfIncludedSamples = GetNumberIncludedSamples(reportData);

                CNVAnalysis cnvAnalysis = new CNVAnalysis();
                if (File.Exists(props.CnvAnalysisFile))
                {
                    cnvAnalysis.Load(props.CnvAnalysisFile);
                }
                else
                {
                    MessageBox.Show("Aborting - CNV analysis file has not been chosen.");
                }

                // Shared by all samples, so a breakpoint found in several samples is still written
                // only at its first occurrence.
                HashSet<string> writtenMarkers = new HashSet<string>();
                int numberOfIncludedSampleProgress = 0;
                for (int j = 0; j < sampleTable.NumberOfRows(); j++)
                {
                    if (reportData.SampleIncluded(j))
                    {
                        numberOfIncludedSampleProgress++;
                        string sampleId = sampleTable.GetSampleData(j, "Sample ID") as string;
                        reportData.UpdateProgressMessage("Writing sample " + sampleId + " output to: " + reportData.Filename);
                        reportData.UpdateProgressPercent(numberOfIncludedSampleProgress * 100 / numberOfIncludedSamples);

                        //check if the sample has cnv analysis results
                        if (cnvAnalysis[sampleId] != null)
                        {
                            CNVRegions cnvRegions = cnvAnalysis[sampleId];

                            if (cnvRegions.Count > 0)
                            {
                                for (int c = 0; c < cnvRegions.Count; c++)
                                {
                                    StringBuilder sb = new StringBuilder();

                                    CNVRegion region = cnvRegions[c];
                                    sb.Append(region.Chr);
                                    sb.Append("\t");
                                    // Columns are chromosome, marker name, genetic distance 0, and
                                    // base-pair position.
                                    sb.Append("p" + region.Chr + "-" + region.Start);
                                    sb.Append("\t");
                                    sb.Append("0");
                                    sb.Append("\t");
                                    sb.Append(region.Start);
                                    sb.Append("\n");

                                    sb.Append(region.Chr);
                                    sb.Append("\t");
                                    sb.Append("p" + region.Chr + "-" + region.Stop);
                                    sb.Append("\t");
                                    sb.Append("0");
                                    sb.Append("\t");
                                    sb.Append(region.Stop);
                                    sb.Append("\n");

                                    sb.Append(region.Chr);
                                    sb.Append("\t");
                                    sb.Append("p" + region.Chr + "-" + (region.Stop + 1));
                                    sb.Append("\t");
                                    sb.Append("0");
                                    sb.Append("\t");
                                    // No newline follows the third entry, so the Split below
                                    // yields exactly three lines and none of them is empty.
                                    sb.Append(region.Stop + 1);
                                    // A marker's name fixes its whole line, so a repeated line is
                                    // a repeated marker name.
                                    foreach (string marker in sb.ToString().Split('\n'))
                                    {
                                        if (writtenMarkers.Add(marker))
                                        {
                                            tw.WriteLine(marker);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Option lines name files by their bare names, so the script only works when PLINK is
        /// started from the run folder where GenerateReport placed those files.
        /// </summary>
        public void CreatePLINKScriptFile(IReportInformation reportData)
        {
            using (TextWriter tw = new StreamWriter(plinkScriptFile, false))
            {
                //get the file names - use fileinfo name instead of full. the plinkPath will take care of the plinkdir
                FileInfo fi = new FileInfo(reportData.Filename);
                string oldFilename = fi.Name;
                int x = oldFilename.LastIndexOf("_Custom");
                // Same "_Custom" rule as GenerateReport; the result becomes the --out prefix for
                // PLINK's result files.
                string filename = oldFilename.Substring(0, x);


                StringBuilder sb = new StringBuilder();
                sb.Append("--cnv-list " + new FileInfo(plinkCNVFile).Name + "\n");
                sb.Append("--fam " + new FileInfo(plinkFAMFile).Name + "\n");
                sb.Append("--map " + new FileInfo(plinkMAPFile).Name + "\n");
                sb.Append("--cnv-track\n");
                sb.Append("--out " + filename + "\n");
                sb.Append("--cnv-seglist\n");
                sb.Append("--cnv-verbose-report-regions\n");


                // An option is added only when the file exists now, and CopyContentFiles copies
                // on the same terms, so a missing file is left out of both.
                if (!string.IsNullOrEmpty(props.RegionIntersectFile) && File.Exists(props.RegionIntersectFile))
                {
                    sb.Append("--cnv-intersect " + new FileInfo(props.RegionIntersectFile).Name + "\n");
                }

                if (!string.IsNullOrEmpty(props.RegionExcludeFile) && File.Exists(props.RegionExcludeFile))
                {
                    sb.Append("--cnv-exclude " + new FileInfo(props.RegionExcludeFile).Name + "\n");
                }


                if (!string.IsNullOrEmpty(props.GeneSubsetFile) && File.Exists(props.GeneSubsetFile))
                {
                    sb.Append("--cnv-subset " + new FileInfo(props.GeneSubsetFile).Name + "\n");
                }



                tw.WriteLine(sb.ToString());
            }
        }

        /// <summary>
        /// Quotes the configured PLINK path so that a path with spaces stays one argument; pause
        /// keeps the console window open after PLINK exits.
        /// </summary>
        public void CreatePLINKBatchFile(IReportInformation reportData)
        {
            using (TextWriter tw = new StreamWriter(plinkBatchFile, false))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\"" + props.PLINKPath + "\" --script " + new FileInfo(plinkScriptFile).Name + "\n");
                sb.Append("\npause\n");
                tw.WriteLine(sb.ToString());
            }
        }

        /// <summary>
        /// Calls plink by its bare name, so it must be on the shell's search path; the configured
        /// PLINK path is not used here.
        /// </summary>
        public void CreatePLINKShellScript(IReportInformation reportData)
        {
            using (TextWriter tw = new StreamWriter(plinkShellScriptFile, false))
            {
                StringBuilder sb = new StringBuilder();
                string plinkpath = "plink";
                sb.Append(plinkpath + " --script " + new FileInfo(plinkScriptFile).Name + "\n");
                // The shell has no pause; reading a line keeps the terminal open the same way.
                sb.Append("\necho \"Press Enter to continue . . .\"\nread dummy\n");
                tw.WriteLine(sb.ToString());
            }
        }

        /// <summary>
        /// Copies each optional file that exists into the run folder, overwriting any file of the
        /// same name there.
        /// </summary>
        private void CopyContentFiles(IReportInformation reportData)
        {
            string dir = new FileInfo(plinkScriptFile).DirectoryName;
            if (!string.IsNullOrEmpty(props.RegionExcludeFile) && File.Exists(props.RegionExcludeFile))
            {
                FileInfo fi = new FileInfo(props.RegionExcludeFile);
                string outputFile = Path.Combine(dir, fi.Name);
                File.Copy(props.RegionExcludeFile, outputFile, true);
            }

            if (!string.IsNullOrEmpty(props.RegionIntersectFile) && File.Exists(props.RegionIntersectFile))
            {
                FileInfo fi = new FileInfo(props.RegionIntersectFile);
                string outputFile = Path.Combine(dir, fi.Name);
                File.Copy(props.RegionIntersectFile, outputFile, true);
            }

            if (!string.IsNullOrEmpty(props.GeneSubsetFile) && File.Exists(props.GeneSubsetFile))
            {
                FileInfo fi = new FileInfo(props.GeneSubsetFile);
                string outputFile = Path.Combine(dir, fi.Name);
                File.Copy(props.GeneSubsetFile, outputFile, true);
            }


        }

        /// <summary>
        /// Writes one row per included SNP and one column per included sample, with each cell a
        /// copy-number genotype from GetCopyNumberGenotypeDist. It relies on GenerateReport having
        /// set the delimiter.
        /// </summary>
        public void GenerateAlleleSpecificReportMatrix(IReportInformation reportData)
        {
            reportData.UpdateProgressMessage("Writing output to " + alleleSpecificCopyNumberFile);

            using (TextWriter tw = new StreamWriter(alleleSpecificCopyNumberFile, false))
            {
                ISampleTable sampleTable = reportData.GetSampleTableInformation();

                string header = "Name" + delimiter;
                String sampleId;
                int numberOfIncludedSamples = GetNumberIncludedSamples(reportData);
                int numberOfIncludedSampleProgress = 0;
                for (int j = 0; j < reportData.NumberOfSamples; j++)
                {
                    if (reportData.SampleIncluded(j))
                    {
                        numberOfIncludedSampleProgress++;
                        sampleId = sampleTable.GetSampleData(j, "Sample ID").ToString();
                        // Each column header is the sample ID plus ".CN_GType". The count check
                        // leaves no separator after the last one, so two samples give Name, tab,
                        // S1.CN_GType, tab, S2.CN_GType.
                        header += sampleId + ".CN_GType";
                        if (numberOfIncludedSampleProgress < numberOfIncludedSamples)
                        {
                            header += delimiter;
                        }
                    }
                }
                tw.WriteLine(header);



                IFullDataTable fullDataTable = reportData.GetFullDataTableInformation();
                ISNPTable snpTable = reportData.GetSNPTableInformation();
                string fullDataTableGtype = string.Empty;
                string cnGtype = string.Empty;
                float fullDataTableCN = 0.0f;
                float fullDataTableBAF = 0.0f;
                string snpName = string.Empty;


                int numberOfSNPsIncluded = 0;
                int totalSNPsIncluded = GetNumberIncludedSNPs(reportData);

                for (int snpIdx = 0; snpIdx < reportData.NumberOfSNPs; snpIdx++)
                {
                    if (reportData.SNPIncluded(snpIdx))
                    {
                        numberOfSNPsIncluded++;

                        snpName = snpTable.GetSNPData(snpIdx, "Name").ToString();
                        StringBuilder sb = new StringBuilder();
                        sb.Append(snpName);
                        sb.Append(delimiter);
                        // The test uses the raw SNP index, so an update happens only when an
                        // included SNP sits at index 0, 200, 400 and so on; the percent itself
                        // uses the count of included SNPs.
                        if ((snpIdx % 200) == 0)
                        {
                            //this takes a bit of time, so we only want to do it every 200 SNPs.
                            reportData.UpdateProgressPercent(numberOfSNPsIncluded * 100 / totalSNPsIncluded);
                        }
                        // Reset for each row so that the separator check again leaves out the
                        // delimiter after the last included sample.
                        numberOfIncludedSampleProgress = 0;
                        for (int sampleIdx = 0; sampleIdx < reportData.NumberOfSamples; sampleIdx++)
                        {


                            if (reportData.SampleIncluded(sampleIdx))
                            {
                                numberOfIncludedSampleProgress++;

                                fullDataTableGtype = fullDataTable.GetFullDataTableData(snpIdx, sampleIdx, "GType").ToString();
                                // These unboxing casts need the columns to hold boxed floats; any
                                // other boxed type throws InvalidCastException.
                                fullDataTableBAF = (float)fullDataTable.GetFullDataTableData(snpIdx, sampleIdx, "B Allele Freq");
                                fullDataTableCN = (float)fullDataTable.GetFullDataTableData(snpIdx, sampleIdx, "CNV Value");

                                cnGtype = GetCopyNumberGenotypeDist(fullDataTableGtype, fullDataTableCN, fullDataTableBAF);

                                sb.Append(cnGtype);
                                if (numberOfIncludedSampleProgress < numberOfIncludedSamples)
                                {
                                    sb.Append(delimiter);
                                }
                            }
                        }
                        tw.WriteLine(sb.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Threshold version. Below cn 0.5 the result is NC. For cn 1, B allele frequency splits at
        /// 0.5; for cn 3 at 0.2, 0.5 and 0.8; for cn 4 and above at 0.1, 0.4, 0.6 and 0.9. A cn
        /// from 1.5 up to 2.5 keeps gtype. For example, cn 3.1 with baf 0.3 gives AAB. A NaN baf
        /// matches no branch and leaves NC.
        /// </summary>
        private string GetCopyNumberGenotype(string gtype, float cn, float baf)
        {
            string cnGtype = "NC";
            if (cn >= 0 && cn < 0.5)
            {
                cnGtype = "NC";
            }
            else if (cn >= 0.5 && cn < 1.5)
            {
                if (baf < 0.5)
                {
                    cnGtype = "A-";
                }
                else if (baf >= 0.5)
                {
                    cnGtype = "B-";
                }
            }
            else if (cn >= 2.5 && cn < 3.5) //cn 3
            {
                if (baf < 0.2)
                {
                    cnGtype = "AAA";
                }
                else if (baf >= 0.2 && baf < 0.5)
                {
                    cnGtype = "AAB";
                }
                else if (baf >= 0.5 && baf < 0.8)
                {
                    cnGtype = "ABB";
                }
                else if (baf >= 0.8)
                {
                    cnGtype = "BBB";
                }
            }
            else if (cn >= 3.5) //cn 4
            {
                if (baf < 0.1)
                {
                    cnGtype = "AAAA";
                }
                else if (baf >= 0.1 && baf < 0.4)
                {
                    cnGtype = "AAAB";
                }
                else if (baf >= 0.4 && baf < 0.6)
                {
                    cnGtype = "AABB";
                }
                else if (baf >= 0.6 && baf < 0.9)
                {
                    cnGtype = "ABBB";
                }
                else if (baf >= 0.9)
                {
                    cnGtype = "BBBB";
                }
            }
            else //cn 2 or negative; keep the original genotype
            {
                cnGtype = gtype;
            }
            return cnGtype;
        }

        /// <summary>
        /// Uses the same copy-number bands as GetCopyNumberGenotype, but picks the genotype whose
        /// expected B allele frequency gives the highest normal density with SD. Since all
        /// genotypes share SD, that is the nearest expected value. For cn 3.0 with baf 0.18, the
        /// distance is 0.18 from 0 and about 0.153 from 1/3, so the result is AAB, where the
        /// threshold version gives AAA.
        /// </summary>
        private string GetCopyNumberGenotypeDist(string gtype, float cn, float baf)
        {
            string cnGtype = "NC";
            if (cn >= 0 && cn < 0.5)
            {
                cnGtype = "NC";
            }
            else if (cn >= 0.5 && cn < 1.5)
            {
                float normA = 0.0f;
                float normB = 1.0f;

                double normAValue = dnorm(baf, normA, SD);
                double normBValue = dnorm(baf, normB, SD);

                // A tie, such as baf exactly 0.5, fails this strict test and gives B-, and so does
                // a NaN baf.
                if (normAValue > normBValue)
                {
                    cnGtype = "A-";
                }
                else
                {
                    cnGtype = "B-";
                }
            }
            else if (cn >= 2.5 && cn < 3.5) //cn 3
            {
                float normAA = 0.0f;
                float normAB1 = 0.333333f;
                float normAB2 = 0.666666f;
                float normBB = 1.0f;

                double normAAValue = dnorm(baf, normAA, SD);
                double normAB1Value = dnorm(baf, normAB1, SD);
                double normAB2Value = dnorm(baf, normAB2, SD);
                double normBBValue = dnorm(baf, normBB, SD);
                double[] results = new double[4] { normAAValue, normAB1Value, normAB2Value, normBBValue };
                // which_max returns the first highest index, so a NaN baf, whose densities are all
                // NaN, gives index 0 and AAA.
                int result = which_max(results);

                if (result == 0)
                {
                    cnGtype = "AAA";
                }
                else if (result == 1)
                {
                    cnGtype = "AAB";
                }
                else if (result == 2)
                {
                    cnGtype = "ABB";
                }
                else
                {
                    cnGtype = "BBB";
                }
            }
            else if (cn >= 3.5) //cn 4
            {
                float normAAAA = 0.0f;
                float normAAAB = 1.0f / 4.0f;
                float normAABB = 2.0f / 4.0f;
                float normABBB = 3.0f / 4.0f;
                float normBBBB = 1.0f;

                double normAAAAValue = dnorm(baf, normAAAA, SD);
                double normAAABValue = dnorm(baf, normAAAB, SD);
                double normAABBValue = dnorm(baf, normAABB, SD);
                double normABBBValue = dnorm(baf, normABBB, SD);
                double normBBBBValue = dnorm(baf, normBBBB, SD);

                double[] results = new double[5] { normAAAAValue, normAAABValue, normAABBValue,normABBBValue,normBBBBValue };
                int result = which_max(results);

                if (result == 0)
                {
                    cnGtype = "AAAA";
                }
                else if (result == 1)
                {
                    cnGtype = "AAAB";
                }
                else if (result == 2)
                {
                    cnGtype = "AABB";
                }
                else if (result == 3)
                {
                    cnGtype = "ABBB";
                }
                else
                {
                    cnGtype = "BBBB";
                }
            }
            else //cn 2 or negative; keep the original genotype
            {
                cnGtype = gtype;
            }

            // Applied after every branch, so a no-call input stays NC whatever cn and baf say.
            if (gtype == "NC")
            {
                cnGtype = "NC";
            }

            return cnGtype;
        }

        /// <summary>
        /// Shows each table name of the project in its own message box and writes no file.
        /// </summary>
        private void CreatePairedSampleCNVReport(IReportInformation reportData)
        {
            IGenomeStudioTable tableInfo = reportData.GetTableInformation();
            string[] tableNames = tableInfo.TableNames();

            for (int i = 0; i < tableNames.Length; i++)
            {
                MessageBox.Show("Table " + i + " = " + tableNames[i]);
            }
        }




        /// <summary>
        /// Overwrites the host's report file with a note and the path of each enabled output; for
        /// PLINK it gives the run folder rather than a file.
        /// </summary>
        public void GenerateCoverPage(IReportInformation reportData)
        {
            using (TextWriter tw = new StreamWriter(reportData.Filename, false))
            {
                // The two newlines leave a blank line before the list, and each entry adds its own
                // blank line after it.
                tw.Write("The report files have been created in the GenomeStudio project directory.\n\n");

                if (props.RunStandardCNVReport)
                {
                    tw.WriteLine("Standard CNV Report:\t" + standardCNVReportFile + "\n");
                }

                if (props.RunAlleleSpecificCNVReport)
                {
                    tw.WriteLine("Allele Specific CNV Report:\t" + alleleSpecificCopyNumberFile + "\n");
                }

                if (props.RunPLINKCNVInputReport)
                {
                    tw.WriteLine("PLINK CNV Input Report:\t" + new FileInfo(plinkBatchFile).Directory + "\n");
                }
            }
        }

        /// <summary>
        /// Counts SampleIncluded over NumberOfSamples; the writers divide by this count to get a
        /// progress percent.
        /// </summary>
        private int GetNumberIncludedSamples(IReportInformation reportData)
        {
            int numberOfIncludedSamples = 0;
            for (int i = 0; i < reportData.NumberOfSamples; i++)
            {
                if (reportData.SampleIncluded(i))
                {
                    numberOfIncludedSamples++;
                }
            }
            return numberOfIncludedSamples;
        }

        /// <summary>
        /// Counts SNPIncluded over NumberOfSNPs, the divisor for the matrix's progress percent.
        /// </summary>
        private int GetNumberIncludedSNPs(IReportInformation reportData)
        {
            int numberOfIncludedSNPs = 0;
            for (int i = 0; i < reportData.NumberOfSNPs; i++)
            {
                if (reportData.SNPIncluded(i))
                {
                    numberOfIncludedSNPs++;
                }
            }
            return numberOfIncludedSNPs;
        }

        /// <summary>
        /// Population standard deviation about a given mean, skipping infinite and NaN values. For
        /// mean 2 over {1, 3, NaN}, the sum is 2 and the count is 2, giving 1. With no finite
        /// values the count is 0 and the result is NaN.
        /// </summary>
        private float getStdDev(float mean, float[] values)
        {
            float stdev = 0.0f;
            float value = 0.0f;
            float count = 0.0f;
            float sum = 0.0f;
            for (int i = 0; i < values.Length; i++)
            {
                value = values[i];
                if (float.IsNegativeInfinity(value) || float.IsPositiveInfinity(value) || float.IsNaN(value))
                {
                    continue;
                }
                else
                {
                    sum += (float)Math.Pow(value - mean, 2);
                    count++;
                }
            }
            stdev = (float)Math.Sqrt(sum / count);
            return stdev;
        }


        /// <summary>
        /// standard normal density of a standardized value, scaled by the standard deviation
        /// </summary>
        /// <param name="x">the standardized value to evaluate</param>
        /// <param name="sd">the standard deviation</param>
        private double dnorm(double x, double sd)
        {
            // For x 0 and sd 0.03 this gives 0.39894 / 0.03, about 13.3.
            return Math.Exp(-x * x / 2) * INV_SQRT_2PI_double / sd;
        }

        /// <summary>
        /// normal distribution density
        /// </summary>
        /// <param name="x">the value to evaluate</param>
        /// <param name="mean">the mean of the distribution</param>
        /// <param name="sd">the standard deviation of the distribution</param>
        private double dnorm(double x, double mean, double sd)
        {
            // Standardizes first; for x 0.5, mean 0 and sd 0.03 that is about 16.67 standard
            // deviations, and the density is close to 0.
            return dnorm((x - mean) / sd, sd);
        }

        /// <summary>
        /// Returns the index of the largest value, and the first such index on ties because the
        /// test is strict. An empty array, or one holding only NaN, returns 0.
        /// </summary>
        private int which_max(double[] inArray)
        {
            int loc = 0;
            double max = double.MinValue;
            for (int i = 0; i < inArray.Length; i++)
            {
                if (inArray[i] > max)
                {
                    loc = i;
                    max = inArray[i];
                }
            }
            return loc;
        }
        #endregion


    }
}
