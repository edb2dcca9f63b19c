/*
 * Alignment entities of IFC4X1 and IFC4X3, plus a curve segment that turns part of a parent curve
 * into Rhino geometry. An IfcAlignmentSegment links an IfcAlignmentParameterSegment that holds the
 * design values. IfcAlignmentHorizontal gathers those values from the segments nested in it, so
 * its layout is reached through nesting relationships rather than a field. IfcCurveSegment trims
 * its parent curve by arc length and moves the piece onto its placement. Every class writes its
 * STEP fields after its base's, and parse reads them back in that same order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcPositioningElement (IFC4X1): a product that positions others (grids, alignments, referents).</summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4X1)]
	public abstract partial class IfcPositioningElement : IfcProduct
	{
		/// <summary>
		/// Abstract, so only subclasses are created; both constructors pass straight on to
		/// IfcProduct.
		/// </summary>
		protected IfcPositioningElement() : base() { }
		protected IfcPositioningElement(DatabaseIfc db, IfcPositioningElement e, DuplicateOptions options) : base(db, e, options) { }
	}

	/// <summary>IfcLinearElement (IFC4X3): a product laid out along a curve, such as an alignment or one of its parts.</summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4X3_RC1)]
	public partial class IfcLinearElement : IfcProduct
	{
		/// <summary>
		/// Adds no attributes; this parameterless constructor is the one ParserIfc.Create invokes
		/// when reading.
		/// </summary>
		internal IfcLinearElement() : base() { }
		internal IfcLinearElement(DatabaseIfc db, IfcLinearElement e, DuplicateOptions options) : base(db, e, options) { }
	}

	/// <summary>IfcAlignmentSegment (IFC4X3): one segment of an alignment layout, described by its design parameters.</summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4X3_RC1)]
	public partial class IfcAlignmentSegment : IfcLinearElement
	{
		/// <summary>
		/// Null after parse when the #id is not in the dictionary or names something that is not an
		/// IfcAlignmentParameterSegment.
		/// </summary>
		internal IfcAlignmentParameterSegment mDesignParameters;
		public IfcAlignmentParameterSegment DesignParameters { get { return mDesignParameters; } set { mDesignParameters = value; } }

		internal IfcAlignmentSegment() : base() { }
		internal IfcAlignmentSegment(DatabaseIfc db, IfcAlignmentSegment s, DuplicateOptions options) : base(db, s, options) { mDesignParameters = db.Factory.Duplicate(s.mDesignParameters, options); }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mDesignParameters); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mDesignParameters = ParserIfc.StripLink<IfcAlignmentParameterSegment>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "DesignParameters", mDesignParameters, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mDesignParameters = ReadXmlEntity<IfcAlignmentParameterSegment>(xml, "DesignParameters");
		}
	}

	/// <summary>IfcAlignmentHorizontal (IFC4X3): the plan layout of an alignment; its segments are nested in it.</summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4X3_RC1)]
	public partial class IfcAlignmentHorizontal : IfcLinearElement
	{
		internal IfcAlignmentHorizontal() : base() { }
		internal IfcAlignmentHorizontal(DatabaseIfc db, IfcAlignmentHorizontal a, DuplicateOptions options) : base(db, a, options) { }

		/// <summary>The design parameters of the nested segments, in order.</summary>
		public LIST<IfcAlignmentHorizontalSegment> HorizontalSegments
		{
			get
			{
				// Flattens the RelatedObjects of every nesting relationship, keeps the
				// IfcAlignmentSegments, takes their design parameters and keeps only horizontal
				// ones. OfType also drops segments whose DesignParameters is null. The order
				// follows the enumeration of the relationships and their objects. A new list is
				// built on every get, so adding to it does not touch mIsNestedBy.
				return new LIST<IfcAlignmentHorizontalSegment>(mIsNestedBy.SelectMany(x => x.RelatedObjects).OfType<IfcAlignmentSegment>().Select(x => x.DesignParameters).OfType<IfcAlignmentHorizontalSegment>());
			}
		}
	}

	/// <summary>IfcAlignmentParameterSegment (IFC4X3): the design parameters of an alignment segment, with tags for its ends.</summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4X3_RC1)]
	public abstract partial class IfcAlignmentParameterSegment : BaseClassIfc
	{
		internal string mStartTag = "", mEndTag = "";

		protected IfcAlignmentParameterSegment() : base() { }
		protected IfcAlignmentParameterSegment(DatabaseIfc db, IfcAlignmentParameterSegment s, DuplicateOptions options) : base(db, s) { mStartTag = s.mStartTag; mEndTag = s.mEndTag; }

		/// <summary>
		/// StartTag and EndTag follow the base fields, and subclasses append their own fields after
		/// these two.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mStartTag) + "," + ParserIfc.TextToString(mEndTag); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mStartTag = ParserIfc.StripText(str, ref pos, len);
			mEndTag = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "StartTag", mStartTag);
			setAttribute(xml, "EndTag", mEndTag);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mStartTag = xml.GetAttribute("StartTag");
			mEndTag = xml.GetAttribute("EndTag");
		}
	}

	/// <summary>
	/// IfcAlignmentHorizontalSegment (IFC4X3): a plan segment from StartPoint in StartDirection
	/// (plane angle) of SegmentLength, with the radii of curvature at its ends (0 for straight).
	/// </summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4X3_RC1)]
	public partial class IfcAlignmentHorizontalSegment : IfcAlignmentParameterSegment
	{
		internal IfcCartesianPoint mStartPoint;
		/// <summary>
		/// In this declaration only mGravityCenterLineHeight starts as NaN; the four before it
		/// start at 0. It is also the only one written through DoubleOptionalToString.
		/// </summary>
		internal double mStartDirection, mStartRadiusOfCurvature, mEndRadiusOfCurvature, mSegmentLength, mGravityCenterLineHeight = double.NaN;
		/// <summary>
		/// LINE is both the initial type and the fallback passed to StripEnum and ReadXmlEnum.
		/// </summary>
		internal IfcAlignmentHorizontalSegmentTypeEnum mPredefinedType = IfcAlignmentHorizontalSegmentTypeEnum.LINE;
		public double SegmentLength { get { return mSegmentLength; } set { mSegmentLength = value; } }
		public IfcAlignmentHorizontalSegmentTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = value; } }

		internal IfcAlignmentHorizontalSegment() : base() { }
		internal IfcAlignmentHorizontalSegment(DatabaseIfc db, IfcAlignmentHorizontalSegment s, DuplicateOptions options) : base(db, s, options)
		{
			mStartPoint = db.Factory.Duplicate(s.mStartPoint, options);
			mStartDirection = s.mStartDirection; mStartRadiusOfCurvature = s.mStartRadiusOfCurvature; mEndRadiusOfCurvature = s.mEndRadiusOfCurvature;
			mSegmentLength = s.mSegmentLength; mGravityCenterLineHeight = s.mGravityCenterLineHeight; mPredefinedType = s.mPredefinedType;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Order: StartPoint link, StartDirection, the two radii, SegmentLength,
			// GravityCenterLineHeight, PredefinedType; parse reads the fields in exactly this
			// order.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mStartPoint) + "," + ParserSTEP.DoubleToString(mStartDirection) + "," + ParserSTEP.DoubleToString(mStartRadiusOfCurvature) + "," +
				ParserSTEP.DoubleToString(mEndRadiusOfCurvature) + "," + ParserSTEP.DoubleToString(mSegmentLength) + "," + ParserSTEP.DoubleOptionalToString(mGravityCenterLineHeight) + "," + ParserIfc.EnumToString(mPredefinedType);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mStartPoint = ParserIfc.StripLink<IfcCartesianPoint>(str, ref pos, len, dictionary);
			mStartDirection = ParserSTEP.StripDouble(str, ref pos, len);
			mStartRadiusOfCurvature = ParserSTEP.StripDouble(str, ref pos, len);
			mEndRadiusOfCurvature = ParserSTEP.StripDouble(str, ref pos, len);
			mSegmentLength = ParserSTEP.StripDouble(str, ref pos, len);
			mGravityCenterLineHeight = ParserSTEP.StripDouble(str, ref pos, len);
			// StripEnum removes the dots and parses case-insensitively, and any name it cannot
			// match becomes LINE.
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcAlignmentHorizontalSegmentTypeEnum.LINE);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "StartPoint", mStartPoint, processed);
			setAttribute(xml, "StartDirection", XmlDouble(mStartDirection));
			setAttribute(xml, "StartRadiusOfCurvature", XmlDouble(mStartRadiusOfCurvature));
			setAttribute(xml, "EndRadiusOfCurvature", XmlDouble(mEndRadiusOfCurvature));
			setAttribute(xml, "SegmentLength", XmlDouble(mSegmentLength));
			setAttribute(xml, "GravityCenterLineHeight", XmlDouble(mGravityCenterLineHeight));
			xml.SetAttribute("PredefinedType", mPredefinedType.ToString().ToLowerInvariant());
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mStartPoint = ReadXmlEntity<IfcCartesianPoint>(xml, "StartPoint");
			mStartDirection = ReadXmlDouble(xml, "StartDirection");
			mStartRadiusOfCurvature = ReadXmlDouble(xml, "StartRadiusOfCurvature");
			mEndRadiusOfCurvature = ReadXmlDouble(xml, "EndRadiusOfCurvature");
			mSegmentLength = ReadXmlDouble(xml, "SegmentLength");
			mGravityCenterLineHeight = ReadXmlDouble(xml, "GravityCenterLineHeight");
			mPredefinedType = ReadXmlEnum(xml, "PredefinedType", IfcAlignmentHorizontalSegmentTypeEnum.LINE);
		}
	}

	/// <summary>
	/// IfcCurveSegment (IFC4X3): the part of a parent curve from SegmentStart, SegmentLength long
	/// (lengths along it; negative runs against it), moved so that its start lies on Placement.
	/// A gradient curve's segments are drawn in the distance/elevation plane.
	/// </summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4X3_RC2)]
	public partial class IfcCurveSegment : IfcSegment
	{
		internal IfcPlacement mPlacement;
		/// <summary>
		/// These are lengths along the parent curve; a negative SegmentLength makes the segment run
		/// back from SegmentStart.
		/// </summary>
		internal double mSegmentStart, mSegmentLength;
		internal IfcCurve mParentCurve;
		public IfcPlacement Placement { get { return mPlacement; } set { mPlacement = value; } }

		internal IfcCurveSegment() : base() { }
		internal IfcCurveSegment(DatabaseIfc db, IfcCurveSegment s, DuplicateOptions options) : base(db, s, options)
		{
			mPlacement = db.Factory.Duplicate(s.mPlacement, options);
			mSegmentStart = s.mSegmentStart;
			mSegmentLength = s.mSegmentLength;
			mParentCurve = db.Factory.Duplicate(s.mParentCurve, options);
		}
		/// <summary>
		/// The model is taken from the placement, so placement must not be null; the other
		/// arguments are stored as given.
		/// </summary>
		public IfcCurveSegment(TransitionCode transition, IfcPlacement placement, double segmentStart, double segmentLength, IfcCurve parentCurve) : base(placement.ModelContext)
		{
			mTransition = transition;
			mPlacement = placement;
			mSegmentStart = segmentStart;
			mSegmentLength = segmentLength;
			mParentCurve = parentCurve;
		}

		/// <summary>
		/// The parent curve's part (by arc length) from SegmentStart to SegmentStart + SegmentLength,
		/// moved so that the parent's point at SegmentStart lands on the placement's origin with
		/// the parent's tangent there along the placement's X axis. Null when the parent has no
		/// Rhino curve or is shorter.
		/// </summary>
		internal override Curve ToRhinoCurve(double tol, double curveTol)
		{
			// start and end put the two lengths in order whatever the sign: SegmentStart 5 with
			// SegmentLength -3 gives start 2 and end 5. segmentStart keeps 5, the point that is
			// anchored on the placement.
			double segmentStart = mSegmentStart, start = Math.Min(mSegmentStart, mSegmentStart + mSegmentLength), end = Math.Max(mSegmentStart, mSegmentStart + mSegmentLength);
			Curve parent = null;
			if (mParentCurve is IfcLine line)
			{
				// a line is unbounded: the part of it the segment needs, lengths from its point
				Line l = line.Line();
				// u is unitized so that low and high below act as lengths; a zero direction cannot
				// be unitized and gives no curve.
				Vector3d u = l.Direction;
				if (!u.Unitize())
					return null;
				// The span always includes 0, the line's own point: start -2 and end 2 give low -2
				// and high 2, so the LineCurve runs from 2 units behind that point to 2 ahead.
				double low = Math.Min(0, start), high = Math.Max(0, end);
				parent = new LineCurve(l.From + u * low, l.From + u * high);
				// All three lengths are shifted by -low so that they count from the new curve's
				// start: -2, -2 and 2 become 0, 0 and 4.
				segmentStart -= low;
				start -= low;
				end -= low;
			}
			else
				parent = mParentCurve?.ToRhinoCurve(tol, curveTol);
			if (parent == null)
				return null;
			// Maps the two arc lengths to curve parameters and gives null when either cannot be
			// mapped, as happens when the parent is shorter than end.
			if (!parent.LengthParameter(start, out double t0) || !parent.LengthParameter(end, out double t1))
				return null;
			// A zero-length span has nothing to trim, so it gives null instead of a degenerate
			// piece.
			Curve part = Math.Abs(t1 - t0) < 1e-12 ? null : parent.Trim(t0, t1);
			if (part == null)
				return null;
			// With a negative length the segment runs from SegmentStart back toward start, so the
			// trimmed piece is reversed to begin at SegmentStart.
			if (mSegmentLength < 0)
				part.Reverse();
			// segmentStart equals either start or end, and both were already mapped above, so this
			// result needs no second check.
			parent.LengthParameter(segmentStart, out double ts);
			Vector3d tangent = parent.TangentAt(ts);
			// The tangent is reversed together with the piece, so it points in the segment's
			// direction of travel.
			if (mSegmentLength < 0)
				tangent.Reverse();
			// Frame at the parent's point: X runs along the tangent and Y is Z × tangent, the
			// tangent turned left in plan; a tangent of (1,0,0) gives Y = (0,1,0). World Y is used
			// when the tangent is vertical and the cross product vanishes.
			Plane from = new Plane(parent.PointAt(ts), tangent, Vector3d.CrossProduct(Vector3d.ZAxis, tangent).IsTiny(1e-12) ? Vector3d.YAxis : Vector3d.CrossProduct(Vector3d.ZAxis, tangent));
			// Without a placement, the piece is anchored at the world origin with its tangent
			// along world X.
			Plane to = mPlacement == null ? Plane.WorldXY : mPlacement.Plane();
			// Mapping from onto to puts the segment's start on the placement origin, with its
			// tangent along the placement's X axis.
			part.Transform(Rhino.Geometry.Transform.PlaneToPlane(from, to));
			return part;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// SegmentStart and SegmentLength are written as typed IFCLENGTHMEASURE values between
			// the placement and parent-curve links, and measure reads them back.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mPlacement) + ",IFCLENGTHMEASURE(" + ParserSTEP.DoubleToString(mSegmentStart) + "),IFCLENGTHMEASURE(" +
				ParserSTEP.DoubleToString(mSegmentLength) + ")," + ParserSTEP.ObjToLinkString(mParentCurve);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPlacement = ParserIfc.StripLink<IfcPlacement>(str, ref pos, len, dictionary);
			// Read through measure, so either a typed value or a plain number is accepted.
			mSegmentStart = measure(ParserSTEP.StripField(str, ref pos, len));
			mSegmentLength = measure(ParserSTEP.StripField(str, ref pos, len));
			mParentCurve = ParserIfc.StripLink<IfcCurve>(str, ref pos, len, dictionary);
		}
		/// <summary>A length written as a typed measure (IFCLENGTHMEASURE(…), IFCPARAMETERVALUE(…)) or a plain number.</summary>
		static double measure(string field)
		{
			// For IFCLENGTHMEASURE(12.5), '(' is at index 16 and ')' at index 21, so number
			// becomes "12.5"; a field without '(' is parsed as a whole.
			int open = field.IndexOf('(');
			string number = open < 0 ? field : field.Substring(open + 1, field.LastIndexOf(')') - open - 1);
			// A fresh cursor into number alone, separate from the caller's position in the line.
			int pos = 0;
			return ParserSTEP.StripDouble(number, ref pos, number.Length);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Placement", mPlacement, processed);
			setAttribute(xml, "SegmentStart", XmlDouble(mSegmentStart));
			setAttribute(xml, "SegmentLength", XmlDouble(mSegmentLength));
			AppendXml(xml, "ParentCurve", mParentCurve, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mPlacement = ReadXmlEntity<IfcPlacement>(xml, "Placement");
			mSegmentStart = ReadXmlDouble(xml, "SegmentStart");
			mSegmentLength = ReadXmlDouble(xml, "SegmentLength");
			mParentCurve = ReadXmlEntity<IfcCurve>(xml, "ParentCurve");
		}
	}
}
