// Stand-in for the report host's report window: the plug-in's details, its settings in a property
// grid, a button that generates the report and a status line for the plug-in's progress.
using System;
using System.Windows.Forms;
using Illumina.GenomeStudio.Reports;

namespace ReportHost
{
    public class HostForm : Form
    {
        private readonly ReportPlugin plugin;
        private readonly ReportInformation reportInformation;
        private readonly Label statusLine = new Label();

        public HostForm(ReportPlugin plugin, ReportInformation reportInformation)
        {
            this.plugin = plugin;
            this.reportInformation = reportInformation;

            Text = plugin.Name + " " + plugin.Version + " - " + plugin.Author + ", " + plugin.Company + ", " + plugin.CreateDate;
            Width = 600;
            Height = 500;

            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            grid.SelectedObject = plugin.ReportProperties;

            Button generate = new Button();
            generate.Text = "Generate Report";
            generate.Dock = DockStyle.Bottom;
            generate.Click += new EventHandler(GenerateClick);

            statusLine.Dock = DockStyle.Bottom;
            statusLine.Text = "Report file: " + reportInformation.Filename;
            reportInformation.StatusLine = statusLine;

            // Docked from the last added: the status line at the bottom, the button above it and
            // the grid filling the rest.
            Controls.Add(grid);
            Controls.Add(generate);
            Controls.Add(statusLine);
        }

        private void GenerateClick(object sender, EventArgs e)
        {
            plugin.GenerateReport(reportInformation);
            statusLine.Text = "Done: " + reportInformation.Filename;
        }
    }
}
