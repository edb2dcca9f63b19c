/*
 * Stores a feature length for an abstract subtraction feature. The length is copied when the
 * feature is duplicated into another database, appended after the inherited attributes in the STEP
 * text, and read back during parsing.
 */
using System;
using ZenviNia.STEP;
using Rhino.Geometry;
using System.Collections.Concurrent;

#pragma warning disable IDE1006, 1591

namespace ZenviNia.Ifc
{
    [Serializable, Obsolete("DEPRECATED IFC4")]
    public abstract class IfcEdgeFeature : IfcFeatureElementSubtraction
    {
        /// <summary>
        /// The length is carried as a plain double, and each derived feature inherits it.
        /// </summary>
        internal double mFeatureLength;
        //ENTITY METHODS
        protected IfcEdgeFeature() : base() { }
        protected IfcEdgeFeature(DatabaseIfc db, IfcEdgeFeature f, DuplicateOptions options) : base(db, f, options)
        {
            mFeatureLength = f.mFeatureLength;
        }
        /// <summary>
        /// The feature length is written after the inherited attributes. Parse reads it back from
        /// that same position.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        { return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleOptionalToString(mFeatureLength); }
        internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parse(str, ref pos, release, len, dictionary);
            // base.parse must run first so that pos has moved past the inherited attributes and
            // rests on this value.
            mFeatureLength = ParserSTEP.StripDouble(str, ref pos, len);
        }
    }
}
