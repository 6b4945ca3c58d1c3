// Stand-in for the report host's report information: it reads the workspace's samples, SNP and
// full data tables from tab-separated files with a header row, and shows the plug-in's progress
// on the window's status line.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Illumina.GenomeStudio.Reports;

namespace ReportHost
{
    /// <summary>
    /// The report information handed to GenerateReport, and each of the tables it hands on.
    /// </summary>
    public class ReportInformation : IReportInformation, ISampleTable, ISNPTable, IFullDataTable, IGenomeStudioTable
    {
        private const string SNPTableName = "SNP Table";

        private readonly string filename;
        private readonly DataTable samples;
        private readonly DataTable snps;
        private readonly DataTable fullData;
        private string progressMessage = string.Empty;
        private int progressPercent;

        /// <summary>
        /// The window's status line; null when no window shows the progress.
        /// </summary>
        public Label StatusLine;

        public ReportInformation(string workspace, string reportFile)
        {
            filename = reportFile;
            samples = ReadTable(Path.Combine(workspace, "Samples Table.txt"));
            snps = ReadTable(Path.Combine(workspace, "SNP Table.txt"));
            fullData = ReadTable(Path.Combine(workspace, "Full Data Table.txt"));
        }

        /// <summary>
        /// Reads a tab-separated file: its first line names the columns, each later line is a row.
        /// </summary>
        public static DataTable ReadTable(string fileName)
        {
            DataTable table = new DataTable();
            string[] lines = File.ReadAllLines(fileName);
            foreach (string column in lines[0].Split('\t'))
            {
                table.Columns.Add(column);
            }
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Length > 0)
                {
                    table.Rows.Add(lines[i].Split('\t'));
                }
            }
            return table;
        }

        /// <summary>
        /// A cell as a string, empty where the row stops short of the column.
        /// </summary>
        private static string Cell(DataTable table, int row, string column)
        {
            return Convert.ToString(table.Rows[row][column]);
        }

        /// <summary>
        /// A row is excluded when the table has an Excluded column and its cell is True.
        /// </summary>
        private static bool Excluded(DataTable table, int row)
        {
            return table.Columns.Contains("Excluded") && Cell(table, row, "Excluded") == "True";
        }

        private void ShowProgress()
        {
            if (StatusLine != null)
            {
                StatusLine.Text = progressPercent + "%  " + progressMessage;
                StatusLine.Refresh();
            }
        }

        #region IReportInformation Members

        public string Filename
        {
            get { return filename; }
        }

        public int NumberOfSamples
        {
            get { return samples.Rows.Count; }
        }

        public int NumberOfSNPs
        {
            get { return snps.Rows.Count; }
        }

        public bool SampleIncluded(int sampleIndex)
        {
            return !Excluded(samples, sampleIndex);
        }

        public bool SNPIncluded(int snpIndex)
        {
            return !Excluded(snps, snpIndex);
        }

        public ISampleTable GetSampleTableInformation()
        {
            return this;
        }

        public ISNPTable GetSNPTableInformation()
        {
            return this;
        }

        public IFullDataTable GetFullDataTableInformation()
        {
            return this;
        }

        public IGenomeStudioTable GetTableInformation()
        {
            return this;
        }

        public void UpdateProgressMessage(string message)
        {
            progressMessage = message;
            ShowProgress();
        }

        public void UpdateProgressPercent(int percent)
        {
            progressPercent = percent;
            ShowProgress();
        }

        #endregion

        #region ISampleTable Members

        public int NumberOfRows()
        {
            return samples.Rows.Count;
        }

        /// <summary>
        /// The cell as a string; Affection as an int, or null when its cell is empty.
        /// </summary>
        public object GetSampleData(int row, string column)
        {
            string cell = Cell(samples, row, column);
            if (column == "Affection")
            {
                if (cell.Length == 0)
                {
                    return null;
                }
                return int.Parse(cell);
            }
            return cell;
        }

        #endregion

        #region ISNPTable Members

        public object GetSNPData(int row, string column)
        {
            return Cell(snps, row, column);
        }

        #endregion

        #region IFullDataTable Members

        /// <summary>
        /// Reads the column "&lt;Sample ID&gt;.&lt;column&gt;" of the SNP's row: GType as a
        /// string, the others as float.
        /// </summary>
        public object GetFullDataTableData(int snpIndex, int sampleIndex, string column)
        {
            string cell = Cell(fullData, snpIndex, Cell(samples, sampleIndex, "Sample ID") + "." + column);
            if (column == "GType")
            {
                return cell;
            }
            return float.Parse(cell, CultureInfo.InvariantCulture);
        }

        #endregion

        #region IGenomeStudioTable Members

        public string[] TableNames()
        {
            return new string[] { "Samples Table", SNPTableName, "Full Data Table" };
        }

        /// <summary>
        /// The SNP table has one super column, named after the table, whose sub columns are the
        /// table's header.
        /// </summary>
        public string[] SuperColumnNames(string tableName)
        {
            return new string[] { SNPTableName };
        }

        public int SuperColumnIndex(string tableName, string superColumnName)
        {
            return Array.IndexOf(SuperColumnNames(tableName), superColumnName);
        }

        public int SubColIndex(string tableName, string subColumnName)
        {
            return snps.Columns.IndexOf(subColumnName);
        }

        public object SubColumnValue(string tableName, int row, int superColumnIndex, int subColumnIndex)
        {
            return snps.Rows[row][subColumnIndex];
        }

        #endregion
    }
}
