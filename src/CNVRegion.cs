/*
 * Holds one CNV region and writes it to, or reads it from, a binary record. The constructor that
 * takes a BinaryReader fills every field through Load. Only Confidence and Comment can change
 * after construction.
 */
using System.IO;


namespace CNVRegionReport
{
    public class CNVRegion
    {
        private string _chr;
        private int _start;
        private int _stop;
        private float _value;
        private float _confidence;
        private string _comment = "";
        

        public CNVRegion(string chr, int start, int stop, float value, float confidence, string comment)
        {
            this._chr = chr;
            this._start = start;
            this._stop = stop;
            this._value = value;
            this._confidence = confidence;
            this._comment = comment;
        }

        public CNVRegion(BinaryReader br)
        {
            Load(br);
        }


        #region public Properties


        public string Chr
        {
            get { return _chr; }
        }

        public int Start
        {
            get { return _start; }
        }

        /// <summary>
        /// Stored as an int but exposed as a long; Save and Load still use four bytes.
        /// </summary>
        public long Stop
        {
            get { return _stop; }
        }

        public float Value
        {
            get { return _value; }
        }

        public float Confidence
        {
            get
            {
                return this._confidence;
            }
            set
            {
                this._confidence = value;
            }
        }


        public string Comment
        {
            get { return this._comment; }
            set{
            this._comment = value;
            }
        }

        #endregion

        /// <summary>
        /// Fields are written in the order chr, confidence, start, stop, value, comment, and Load
        /// reads them back in that order, so changing one method means changing the other.
        /// </summary>
        public void Save(BinaryWriter bw)
        {
            bw.Write(_chr);
            bw.Write(_confidence);
            bw.Write(_start);
            bw.Write(_stop);
            bw.Write(_value);
            // A null comment is saved as an empty string, so it loads back as empty rather than
            // null.
            if (_comment == null) {
                bw.Write("");
            } else {
                bw.Write(_comment);
            }
        }

        public void Load(BinaryReader br)
        {
           _chr = br.ReadString();
            _confidence = br.ReadSingle(); 
           _start = br.ReadInt32();
           _stop = br.ReadInt32();
           _value = br.ReadSingle();
           _comment = br.ReadString();
        }
    }
}
