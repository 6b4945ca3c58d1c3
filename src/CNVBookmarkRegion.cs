/*
 * Serializable record of one region: chromosome, start and stop, value, confidence and comment.
 */
using System;

namespace CNVRegionReport
{
    [Serializable]
    public struct CNVBookmarkRegion
    {
        public string chr;
        public int start;
        public int stop;
        public float value;
        public float confidence;
        public string comment;
    }
}
