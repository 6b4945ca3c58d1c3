/*
 * Checks the CNV analysis file classes against a file written field by field by hand. Loading it,
 * saving it again and saving a copy must all give back the same contents, and a file with a
 * version above 1 must be refused. Automatically built bins must stretch over the regions' values,
 * and a region's values must apply only strictly inside its bounds. Each test instance gets its
 * own random temporary folder, and the assembly attribute runs the tests one at a time.
 */
using System;
using System.IO;
using CNVRegionReport;
using Xunit;

// The settings tests move the plug-in's files and every test rewrites the one UserSettings.XML.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CNVRegionReport.Tests
{
    /// <summary>
    /// The CNV analysis file classes of src/Common.cs.
    /// </summary>
    public class CNVAnalysisTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own random
        /// folder and never overwrites another test's analysis.bin.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// Writes an analysis file in the layout CNVAnalysis.Load reads: two bins, and the samples
        /// S1 (two regions) and S2 (one region, highest value 5).
        /// </summary>
        private string WriteAnalysisFile(int version)
        {
            string fileName = Path.Combine(dir, "analysis.bin");
            using (BinaryWriter bw = new BinaryWriter(File.Create(fileName)))
            {
                // The write order is the layout under test: version, algorithm name and version,
                // date as ToBinary, generated flag, original name, bin count and bins, then sample
                // count and each sample ID followed by its regions. Passing 2 here turns the same
                // file into a newer version.
                bw.Write(version);
                bw.Write("cnvPartition");
                bw.Write("3.1");
                bw.Write(new DateTime(2009, 5, 29).ToBinary());
                bw.Write(true);
                // AssertContents never checks the original name, so SavedAlgorithmName reads it
                // back from the saved files instead.
                bw.Write("Partition Algorithm");

                bw.Write(2);
                // Only the first bin gets a colour name, so the round trip must keep a name that
                // was set.
                CNVColorBin bin = new CNVColorBin(0, 1.5f);
                bin.ColorName = "Red";
                bin.Save(bw);
                new CNVColorBin(2.5f, 5).Save(bw);

                bw.Write(2);
                CNVRegions regions = new CNVRegions();
                regions.Add(new CNVRegion("1", 100, 200, 1, 0.5f, "loss"));
                // A null comment; AssertContents expects it back as an empty string.
                regions.Add(new CNVRegion("2", 300, 400, 3, 0.75f, null));
                bw.Write("S1");
                regions.Save(bw);
                regions = new CNVRegions();
                // S2's single region holds 5, the highest value in the file, which AutoCreateBins
                // stretches the last bin to.
                regions.Add(new CNVRegion("X", 10, 20, 5, 1, "gain"));
                bw.Write("S2");
                regions.Save(bw);
            }
            return fileName;
        }

        /// <summary>
        /// The algorithm name that Save wrote, the field after the generated flag.
        /// </summary>
        private static string SavedAlgorithmName(string fileName)
        {
            using (BinaryReader br = new BinaryReader(File.OpenRead(fileName)))
            {
                // These reads skip version, algorithm name, algorithm version, date and generated
                // flag in the order they were written, so any change to the layout changes what
                // the last read returns.
                br.ReadInt32();
                br.ReadString();
                br.ReadString();
                br.ReadInt64();
                br.ReadBoolean();
                return br.ReadString();
            }
        }

        private static void AssertContents(CNVAnalysis analysis)
        {
            Assert.Equal(2, analysis.Count);
            Assert.Equal("cnvPartition", analysis.AlgName);
            Assert.Equal(new DateTime(2009, 5, 29), analysis.DateOfGeneration);
            Assert.True(analysis.Generated);
            Assert.Equal(2, analysis.Bins.Count);
            Assert.Equal("Red", analysis.Bins[0].ColorName);
            Assert.Equal(2.5f, analysis.Bins[1].Min);
            Assert.Equal(5f, analysis.Bins[1].Max);

            Assert.Equal(2, analysis["S1"].Count);
            CNVRegion region = analysis["S1", 1];
            Assert.Equal("2", region.Chr);
            Assert.Equal(300, region.Start);
            Assert.Equal(400, region.Stop);
            Assert.Equal(3f, region.Value);
            Assert.Equal(0.75f, region.Confidence);
            Assert.Equal("", region.Comment);
            Assert.Equal("gain", analysis["S2", 0].Comment);
            // A sample missing from the file gives null.
            Assert.Null(analysis["S3"]);
        }

        [Fact]
        public void LoadSaveAndCopyKeepTheFile()
        {
            CNVAnalysis analysis = new CNVAnalysis(WriteAnalysisFile(1));
            AssertContents(analysis);

            string saved = Path.Combine(dir, "saved.bin");
            analysis.Save(saved);
            AssertContents(new CNVAnalysis(saved));
            Assert.Equal("Partition Algorithm", SavedAlgorithmName(saved));

            string copied = Path.Combine(dir, "copied.bin");
            // A copy made with the copying constructor must save the same fields, original name
            // included, as the analysis it came from.
            new CNVAnalysis(analysis).Save(copied);
            AssertContents(new CNVAnalysis(copied));
            Assert.Equal("Partition Algorithm", SavedAlgorithmName(copied));
        }

        [Fact]
        public void LoadRefusesANewerVersion()
        {
            string fileName = WriteAnalysisFile(2);

            // Version 2 is one above the version that loads, and loading it must throw
            // ApplicationException rather than read on.
            Assert.Throws<ApplicationException>(() => new CNVAnalysis(fileName));
        }

        [Fact]
        public void AutoCreateBinsStretchesTheLastBinToTheMaximum()
        {
            CNVAnalysis analysis = new CNVAnalysis(WriteAnalysisFile(1));

            // With three bins over the values 1, 3 and 5, the expected edges are 0, 0.5, 1.5 and
            // 5, so the last bin runs up to the highest value. The call returns true and replaces
            // the two loaded bins.
            Assert.True(analysis.AutoCreateBins(3));
            Assert.Equal(3, analysis.Bins.Count);
            Assert.Equal(0f, analysis.Bins[0].Min);
            Assert.Equal(0.5f, analysis.Bins[0].Max);
            Assert.Equal(0.5f, analysis.Bins[1].Min);
            Assert.Equal(1.5f, analysis.Bins[1].Max);
            Assert.Equal(1.5f, analysis.Bins[2].Min);
            Assert.Equal(5f, analysis.Bins[2].Max);

            // A count of zero returns false and leaves the three bins in place.
            Assert.False(analysis.AutoCreateBins(0));
            Assert.Equal(3, analysis.Bins.Count);
        }

        [Fact]
        public void RegionValuesCoverOnlyTheInsideOfARegion()
        {
            CNVRegions regions = new CNVRegions();
            regions.Add(new CNVRegion("1", 100, 200, 3, 0.9f, ""));

            Assert.Equal(3f, regions.GetCNVValue("1", 150));
            Assert.Equal(0.9f, regions.GetConfidenceValue("1", 150));
            // The bounds themselves are outside the region. At 100 and at 200 the value falls back
            // to 2 and the confidence to float.MinValue, the same as on a chromosome with no
            // region.
            Assert.Equal(2f, regions.GetCNVValue("1", 100));
            Assert.Equal(2f, regions.GetCNVValue("1", 200));
            Assert.Equal(float.MinValue, regions.GetConfidenceValue("1", 200));
            Assert.Equal(2f, regions.GetCNVValue("2", 150));
            Assert.Equal(float.MinValue, regions.GetConfidenceValue("2", 150));
        }
    }
}
