/*
 * Holds the in-memory model of a CNV analysis and its binary file format. CNVAnalysis maps sample
 * names to CNVRegions lists and also carries algorithm metadata and a list of CNVColorBin value
 * ranges. Every class writes itself with a Save(BinaryWriter) and reads itself back with a
 * matching Load(BinaryReader) in exactly the same field order, so the two must change together.
 * The BinaryReader constructors simply call Load. CNVRegions also answers lookups by chromosome
 * and position and computes minimum and maximum values, which AutoCreateBins uses to size the last
 * color bin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;

namespace CNVRegionReport
{
    /// <summary>
    /// A value range paired with display settings; opacity 20 and fill "Solid" apply unless they
    /// are set or loaded.
    /// </summary>
    public class CNVColorBin {
		private string _colorName;
        private float _min;
        private float _max;
        private int _opacity = 20;
        private string _fillType = "Solid";
        
        /// <summary>
        /// ColorName starts as null here; Save later writes it as an empty string.
        /// </summary>
        public CNVColorBin(float min, float max)
		{
            _min = min;
			_max = max;
		}

        public CNVColorBin(BinaryReader br)
        {
            Load(br);
        }

        public string ColorName {
            get { return _colorName; }
            set { _colorName = value; }
        }

        public float Min {
            get { return _min; }
            set { _min = value; }
        }

        public float Max {
            get { return _max; }
            set { _max = value; }
        }

        public int Opacity
        {
            get { return _opacity; }
            set { _opacity = value; }
        }

        public string FillType
        {
            get { return _fillType; }
            set { _fillType = value; }
        }

        /// <summary>
        /// BinaryWriter.Write(string) throws on null, so a null name is first replaced by an empty
        /// string, which also changes the field. The order (string, float, float, int, string) must
        /// match Load.
        /// </summary>
        public void Save(BinaryWriter bw) {
			if (_colorName == null) _colorName = "";
			bw.Write(_colorName);
            bw.Write(_min);
            bw.Write(_max);
            bw.Write(_opacity);
            bw.Write(_fillType);
        }

        public void Load(BinaryReader br) {
			_colorName = br.ReadString();
			_min = br.ReadSingle();
			_max = br.ReadSingle();
            _opacity = br.ReadInt32();
            _fillType = br.ReadString();
        }
    }

    public class CNVRegions
    {
        private List<CNVRegion> _items = new List<CNVRegion>();

        public CNVRegions() {}
        public CNVRegions(BinaryReader br)
        {
            Load(br);
        }

        public void Add(CNVRegion region)
        {
            _items.Add(region);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// An index at or past Count returns null instead of throwing, but a negative index still
        /// throws from List.
        /// </summary>
        public CNVRegion this[int index]
        {
            get
            {
                if (_items.Count <= index) return null;
                return _items[index];
            }
        }

        /// <summary>
        /// An empty list returns float.MaxValue; for values 1.5 and 3.0 the result is 1.5.
        /// </summary>
        public float Minimum
        {
            get
            {
                float min = float.MaxValue;
                foreach (CNVRegion region in _items) {
                    if (min > region.Value) {
                        min = region.Value;
                    }
                }

                return min;
            }
        }

        /// <summary>
        /// An empty list returns float.MinValue.
        /// </summary>
        public float Maximum
        {
            get
            {
                float max = float.MinValue;
                foreach (CNVRegion region in _items)
                {
                    if (max < region.Value)
                    {
                        max = region.Value;
                    }
                }

                return max;
            }
        }

        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Returns the first region in insertion order whose chromosome matches exactly
        /// (case-sensitive) and that strictly contains the position. Example: with Start 100 and
        /// Stop 200, position 150 matches but 100 and 200 do not. A miss returns 2.0.
        /// </summary>
        public float GetCNVValue(string chr, int position)
        {
            foreach (CNVRegion region in _items)
            {
                if (region.Chr.Equals(chr) &&
                    region.Start < position &&
                    region.Stop > position)
                {
                    return region.Value;
                }
            }
            return 2.0F; // default null value
        }

        /// <summary>
        /// Uses the same matching rule as GetCNVValue but signals a miss with float.MinValue.
        /// </summary>
        public float GetConfidenceValue(string chr, int position)
        {
            foreach (CNVRegion region in _items)
            {
                if (region.Chr.Equals(chr) &&
                    region.Start < position &&
                    region.Stop > position)
                {
                    return region.Confidence;
                }
            }
            return float.MinValue; // default null value
        }

        /// <summary>
        /// Only versions above 1 are rejected, so 0 or negative version numbers still load. The
        /// list is cleared before reading, so a read that fails partway leaves only the regions
        /// read so far.
        /// </summary>
        public void Load(BinaryReader br)
        {
            int version = br.ReadInt32();
            if (version > 1) 
				throw new ApplicationException("Unsupport file version of CNV region.");

            _items.Clear();
            int num = br.ReadInt32();
            for (int i = 0; i < num; i++)
            {
                _items.Add(new CNVRegion(br));
            }
        }

        /// <summary>
        /// Always writes version 1, followed by the count and each region in list order.
        /// </summary>
        public void Save(BinaryWriter bw)
        {
            bw.Write(1);      // file version
            bw.Write(_items.Count);

            foreach (CNVRegion region in _items)
            {
                region.Save(bw);
            }
        }
    }

    public class CNVAnalysis {
        /// <summary>
        /// Written first by Save; Load rejects any file whose version is higher.
        /// </summary>
        private const int VERSION = 1;
        
		private string _currentFilename;
		private bool _generated;

        private Dictionary<string, CNVRegions> _cnvRegions = new Dictionary<string,CNVRegions>();
        private List<CNVColorBin> _colorBins = new List<CNVColorBin>();

		private CNVAlgorithm _alg;

		private string _algName         = "unknown";
		private string _algVersion      = "N/A";
		private string _algOriginalName = "none";
        private DateTime _dateOfGeneration = DateTime.MinValue;

        public CNVAnalysis() 
        {
        }

		/// <summary>
		/// The bin list and region dictionary are assigned by reference, so the copy and the source
		/// share them. A Load or AutoCreateBins on either instance clears and refills both.
		/// </summary>
		public CNVAnalysis(CNVAnalysis analysis) 
        {
			this._currentFilename = analysis._currentFilename;
			this._colorBins       = analysis._colorBins;
			this._cnvRegions      = analysis._cnvRegions;
			this._generated       = analysis._generated;
			this._algName         = analysis._algName;
			this._algVersion      = analysis._algVersion;
			this._algOriginalName = analysis._algOriginalName;
            this._dateOfGeneration = analysis._dateOfGeneration;

			this._alg             = analysis._alg;
		}
		
		/// <summary>
		/// Any I/O or version exception from Load escapes the constructor.
		/// </summary>
		public CNVAnalysis(string filename) 
        {
			Load(filename);
		}

		/// <summary>
		/// The setter reads Name immediately, so assigning null throws.
		/// </summary>
		public CNVAlgorithm Algorithm {
			get { return _alg; }
			set { 
				_alg = value;
				_algOriginalName = _alg.Name; 
			}
        }

		/// <summary>
		/// In this code it is assigned only by Load and by the copy constructor.
		/// </summary>
		public bool Generated {
			get { return _generated; }
		}

		public string CurrentFilename {
			get { return _currentFilename; }
			set { _currentFilename = value; }
		}

        public List<CNVColorBin> Bins
        {
            get { return _colorBins; }
            set { _colorBins = value; }
        }

        public string AlgName
        {
            get { return _algName; }
            set { _algName = value; }
        }

        public string AlgVersion
        {
            get { return _algVersion; }
            set { _algVersion = value; }
        }

        public DateTime DateOfGeneration
        {
            get { return _dateOfGeneration; }
            set { _dateOfGeneration = value; }
        }

		/// <summary>
		/// An unknown sample throws KeyNotFoundException here, unlike the single-key indexer, which
		/// returns null; an index past the end gives null.
		/// </summary>
		public CNVRegion this[string sampleName, int index]
        {
            get { return _cnvRegions[sampleName][index]; }
        }

        public CNVRegions this[string sampleName]
        {
			get { 
				if (!_cnvRegions.ContainsKey(sampleName)) return null; 
				return _cnvRegions[sampleName];
			}
		}

        public int Count
        {
            get { return _cnvRegions.Count; }
        }

        /// <summary>
        /// Each sample's Minimum is scanned up to twice. An empty sample contributes float.MaxValue
        /// and is therefore ignored, and an analysis with no samples returns float.MaxValue.
        /// </summary>
        public float Minimum
        {
            get
            {
                // Get the min value for all sample name of CNV regions
                float min = float.MaxValue;
				CNVRegions regions;
                foreach (string name in _cnvRegions.Keys)
                {
					regions = _cnvRegions[name];
					if (min > regions.Minimum) {
						min = regions.Minimum;
					}
                }

                return min;
            }
        }

        public float Maximum
        {
            get
            {
                // Get the max value for all sample name of CNV regions
                float max = float.MinValue;
                CNVRegions regions;
                foreach (string name in _cnvRegions.Keys)
                {
                    regions = _cnvRegions[name];
                    if (max < regions.Maximum)
                    {
                        max = regions.Maximum;
                    }
                }

                return max;
            }
        }

		/// <summary>
		/// The layout is version, name, version string, date, generated flag, algorithm name, bins,
		/// then samples. CurrentFilename is updated before writing, so it changes even if the write
		/// fails. FileMode.Create truncates any existing file.
		/// </summary>
		public void Save(string filename) {
			CurrentFilename = filename;
			using (FileStream fs = new FileStream(filename, FileMode.Create))
			using (BinaryWriter bw = new BinaryWriter(fs)) {
                bw.Write(VERSION);

				bw.Write(_algName);
				bw.Write(_algVersion);
				// ToBinary keeps the DateTimeKind, so FromBinary in Load restores the same kind.
				bw.Write(_dateOfGeneration.ToBinary());

				bw.Write(_generated);
				
				// When an algorithm is attached its current Name is stored; otherwise the stored
				// original name is written again. Load reads this field into _algOriginalName.
				if (_alg == null) bw.Write(_algOriginalName);
				else bw.Write(_alg.Name);

                bw.Write(_colorBins.Count);
                foreach (CNVColorBin bin in _colorBins) bin.Save(bw);

                bw.Write(_cnvRegions.Count); // number of samples
                // Samples are written in the dictionary's enumeration order.
                foreach (string sampleName in _cnvRegions.Keys) {
                    bw.Write(sampleName);
                    _cnvRegions[sampleName].Save(bw);
                }
			}
		}

		public void Save() {
			if (CurrentFilename == null) throw new ApplicationException("Filename for CNV analysis not defined"); 
            Save(CurrentFilename);
        }

		/// <summary>
		/// Reads fields in the same order Save writes them, opening the file read-only while
		/// allowing other readers. _alg is not restored, and the existing bins and samples are
		/// cleared before being refilled.
		/// </summary>
		public void Load(string filename) {
			CurrentFilename = filename;
			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (BinaryReader br = new BinaryReader(fs)) {
				int version = br.ReadInt32();
				if (version > VERSION) throw new ApplicationException("Version is not valid for CNVAnalysis");

				_algName = br.ReadString();
				_algVersion = br.ReadString();
				_dateOfGeneration = DateTime.FromBinary(br.ReadInt64());

				_generated = br.ReadBoolean();
				_algOriginalName = br.ReadString();

                _colorBins.Clear();
                int num = br.ReadInt32();
                for (int i = 0; i < num; i++) _colorBins.Add(new CNVColorBin(br));

                _cnvRegions.Clear();
                num = br.ReadInt32();
                for (int i = 0; i < num; i++) {
                    string sampleName = br.ReadString();
                    // If a sample name repeats in the file, the later block replaces the earlier
                    // one.
                    _cnvRegions[sampleName] = new CNVRegions(br);
                }
			}
		}

		public void Load() {
			if (CurrentFilename == null) throw new ApplicationException("Filename for CNV analysis not defined");
			Load(CurrentFilename);
		}

		/// <summary>
		/// Returns false for fewer than one bin and leaves the existing bins untouched. Bins start
		/// at 0: the first spans about 0.5 and each later bin about 1.0. Example: numBins 3 with
		/// Maximum 4.2 gives starts 0, 0.5 and 1.5, with the last upper bound raised from near 2.5
		/// to 4.2.
		/// </summary>
		public bool AutoCreateBins(int numBins)
        {
			if (numBins < 1) return false;

            float binCoverage = .5F;
            float binDeviation = binCoverage - 0.0000000000001F;

			_colorBins.Clear();

			float min = 0;
			for (int i = 0; i < numBins; i++) {
				float max = min + binDeviation;
				// The last bin is only widened, never narrowed; with no regions Maximum is
				// float.MinValue, so the nominal bound is kept.
				if ((i + 1 == numBins) && (Maximum > max)) max = Maximum;
				
				CNVColorBin bin = new CNVColorBin(min, max);
				min += binCoverage;
				_colorBins.Add(bin);
				
				// The width switches after the first bin, so only bin 0 covers a half unit.
				if (i == 0) {
                    binCoverage = 1;
					binDeviation = binCoverage - 0.0000000000001F;
				}
			}

			return true;
		}
    }
}
