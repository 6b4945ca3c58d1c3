// Stand-in for the report host's interfaces: the host program can't be had, so this holds only
// the members that the CNV region report plug-in overrides or calls, written from those callers.
namespace Illumina.GenomeStudio.Reports
{
    /// <summary>
    /// Base class of a report plug-in: the host shows ReportProperties in a property grid, then
    /// calls GenerateReport.
    /// </summary>
    public abstract class ReportPlugin
    {
        #region Members

        public abstract object ReportProperties
        {
            get;
            set;
        }

        public abstract string Name
        {
            get;
        }

        public abstract string Author
        {
            get;
        }

        public abstract string Company
        {
            get;
        }

        public abstract string Version
        {
            get;
        }

        public abstract string CreateDate
        {
            get;
        }

        public abstract void GenerateReport(IReportInformation reportData);

        #endregion
    }

    /// <summary>
    /// What the host hands to GenerateReport: the report file, the project's tables and which of
    /// their samples and SNPs are included, and the progress display.
    /// </summary>
    public interface IReportInformation
    {
        string Filename
        {
            get;
        }

        int NumberOfSamples
        {
            get;
        }

        int NumberOfSNPs
        {
            get;
        }

        bool SampleIncluded(int sampleIndex);

        bool SNPIncluded(int snpIndex);

        ISampleTable GetSampleTableInformation();

        ISNPTable GetSNPTableInformation();

        IFullDataTable GetFullDataTableInformation();

        IGenomeStudioTable GetTableInformation();

        void UpdateProgressMessage(string message);

        void UpdateProgressPercent(int percent);
    }

    /// <summary>
    /// The samples table, a row a sample.
    /// </summary>
    public interface ISampleTable
    {
        int NumberOfRows();

        object GetSampleData(int row, string column);
    }

    /// <summary>
    /// The SNP table, a row a SNP.
    /// </summary>
    public interface ISNPTable
    {
        object GetSNPData(int row, string column);
    }

    /// <summary>
    /// The full data table: a value for each SNP and sample.
    /// </summary>
    public interface IFullDataTable
    {
        object GetFullDataTableData(int snpIndex, int sampleIndex, string column);
    }

    /// <summary>
    /// Any of the project's tables by name, its columns grouped under super columns.
    /// </summary>
    public interface IGenomeStudioTable
    {
        string[] TableNames();

        string[] SuperColumnNames(string tableName);

        int SuperColumnIndex(string tableName, string superColumnName);

        int SubColIndex(string tableName, string subColumnName);

        object SubColumnValue(string tableName, int row, int superColumnIndex, int subColumnIndex);
    }
}
