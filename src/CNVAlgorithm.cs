/*
 * Abstract base for CNV algorithms in which a subclass only has to supply Name. Every other
 * descriptive property has a default: empty strings, a fixed description text, and null settings.
 * Deriving from MarshalByRefObject lets an instance be used from another application domain
 * through a proxy.
 */
using System;

namespace CNVRegionReport
{
    public abstract class CNVAlgorithm : MarshalByRefObject
    {
        #region Properties 
        public abstract string Name
        {
            get;
        }

        /// <summary>
        /// Returns null and ignores any assignment unless a subclass overrides both accessors.
        /// </summary>
        public virtual object AlgorithmProperties
        {
            get
            {
                return null;
            }

            set
            {
            }
        }

        public virtual string Author
        {
            get
            {
                return "";
            }
        }

        public virtual string Version
        {
            get
            {
                return "";
            }
        }

        public virtual string Company
        {
            get
            {
                return "";
            }
        }

        public virtual string Url
        {
            get
            {
                return "";
            }
        }

        public virtual string Description
        {
            get
            {
                return "No description provided";
            }
        }

        public virtual string CreateDate
        {
            get
            {
                return "";
            }
        }
        #endregion
    }

}
