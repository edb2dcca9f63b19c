/*
 * Models the basic IFC geometry items: points, point lists, directions, vectors, placements,
 * transformation operators and bounding boxes. Each item keeps its raw attribute values and turns
 * them into Rhino geometry on request. Every type reads and writes itself as STEP text, XML and
 * JSON, and always calls the base first so attributes follow in base-to-derived order. Points and
 * directions mark 2D values with a NaN Z. Placements and operators build orthonormal axes through
 * IfcPlacement.ProjectAxis, falling back to world axes. Orientation, Axis and RefDirection setters
 * keep each direction's ReferencedBy set current, and genData lists collect new StepIds in
 * creation order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcGeometricRepresentationItem: an item of geometry (points, curves, surfaces, solids …).</summary>
	[Serializable]
	public abstract partial class IfcGeometricRepresentationItem : IfcRepresentationItem
	{
		protected IfcGeometricRepresentationItem() : base() { }
		protected IfcGeometricRepresentationItem(DatabaseIfc db) : base(db) { }
		/// <summary>
		/// Duplicate constructor: the base copies i's shared attributes into db under options, and
		/// each subclass then copies its own fields.
		/// </summary>
		protected IfcGeometricRepresentationItem(DatabaseIfc db, IfcGeometricRepresentationItem i, DuplicateOptions options) : base(db, i, options) { }
	}

	/// <summary>IfcPoint: a location in space.</summary>
	[Serializable]
	public abstract partial class IfcPoint : IfcGeometricRepresentationItem, IfcGeometricSetSelect
	{
		protected IfcPoint() : base() { }
		protected IfcPoint(DatabaseIfc db) : base(db) { }
		protected IfcPoint(DatabaseIfc db, IfcPoint p, DuplicateOptions options) : base(db, p, options) { }
		/// <summary>The point in model coordinates.</summary>
		public abstract Point3d Location { get; set; }
	}

	/// <summary>IfcCartesianPoint: a point by its two or three coordinates.</summary>
	[Serializable]
	public partial class IfcCartesianPoint : IfcPoint
	{
		/// <summary>
		/// A NaN Z marks a 2D point. X and Y default to 0, so a point built with no arguments is
		/// the 2D origin.
		/// </summary>
		internal double mX = 0, mY = 0, mZ = double.NaN;

		/// <summary>A point of two coordinates (its Z is unset).</summary>
		public bool Is2D { get { return double.IsNaN(mZ); } }
		/// <summary>
		/// Setting this makes the point 2D by clearing Z to NaN; a 3D point (1,2,3) set to (4,5)
		/// becomes the 2D point (4,5).
		/// </summary>
		public Point2d Coordinates2d { get { return new Point2d(mX, mY); } set { mX = value.X; mY = value.Y; mZ = double.NaN; } }
		/// <summary>
		/// The getter reports Z 0 for a 2D point. The setter always makes the point 3D, so setting
		/// (4,5,0) on a 2D point turns it into a 3D point at Z 0.
		/// </summary>
		public Point3d Coordinates3d { get { return new Point3d(mX, mY, Is2D ? 0 : mZ); } set { mX = value.X; mY = value.Y; mZ = value.Z; } }
		/// <summary>The point (Z 0 for a 2D point); setting keeps a 2D point in 2D.</summary>
		public override Point3d Location
		{
			get { return Coordinates3d; }
			// The setter keeps the point's dimension: a 2D point takes only X and Y, a 3D point
			// takes all three. For a 2D point, setting (1,2,7) leaves it 2D at (1,2), which then
			// reads back as (1,2,0).
			set
			{
				mX = value.X;
				mY = value.Y;
				if (!Is2D)
					mZ = value.Z;
			}
		}

		internal IfcCartesianPoint() : base() { }
		/// <summary>
		/// The raw fields are copied, NaN Z included, so the duplicate of a 2D point stays 2D.
		/// </summary>
		internal IfcCartesianPoint(DatabaseIfc db, IfcCartesianPoint p, DuplicateOptions options) : base(db, p, options) { mX = p.mX; mY = p.mY; mZ = p.mZ; }
		/// <summary>
		/// Z keeps its NaN default, so this overload gives a 2D point.
		/// </summary>
		public IfcCartesianPoint(DatabaseIfc db, double x, double y) : base(db) { mX = x; mY = y; }
		/// <summary>
		/// Z is stored as given; passing NaN for z yields a 2D point.
		/// </summary>
		public IfcCartesianPoint(DatabaseIfc db, double x, double y, double z) : base(db) { mX = x; mY = y; mZ = z; }
		public IfcCartesianPoint(DatabaseIfc db, Point2d point) : this(db, point.X, point.Y) { }
		/// <summary>
		/// Always 3D, even when point.Z is 0.
		/// </summary>
		public IfcCartesianPoint(DatabaseIfc db, Point3d point) : this(db, point.X, point.Y, point.Z) { }
		/// <summary>genData gets the new point's StepId.</summary>
		public IfcCartesianPoint(DatabaseIfc db, Point2d point, List<int> genData) : this(db, point) { genData?.Add(StepId); }
		public IfcCartesianPoint(DatabaseIfc db, Point3d point, List<int> genData) : this(db, point) { genData?.Add(StepId); }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The coordinate list follows the base attributes: two values for a 2D point, three
			// otherwise.
			return base.BuildStringSTEP(release) + ",(" + ParserSTEP.DoubleToString(mX) + "," + ParserSTEP.DoubleToString(mY) + (Is2D ? "" : "," + ParserSTEP.DoubleToString(mZ)) + ")";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// base.parse must run first so pos sits at this entity's own attribute. The parsed
			// list is handed to IndexLists.XYZ to fill all three fields.
			IndexLists.XYZ(ParserSTEP.StripListDouble(str, ref pos, len), out mX, out mY, out mZ);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// The attribute carries two or three numbers, matching Is2D, the same as the STEP
			// list.
			xml.SetAttribute("Coordinates", IndexLists.XmlString(Is2D ? new double[] { mX, mY } : new double[] { mX, mY, mZ }));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			IndexLists.XYZ(IndexLists.XmlDoubles(xml.GetAttribute("Coordinates")), out mX, out mY, out mZ);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			// Same two-or-three rule as STEP and XML.
			obj["Coordinates"] = new JArray(Is2D ? new double[] { mX, mY } : new double[] { mX, mY, mZ });
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			// A missing or non-array Coordinates value becomes an empty list, which still goes
			// through IndexLists.XYZ.
			IndexLists.XYZ((obj["Coordinates"] as JArray)?.Select(x => x.Value<double>()).ToList() ?? new List<double>(), out mX, out mY, out mZ);
		}
		public override void roundDimensions(int digits)
		{
			mX = Math.Round(mX, digits);
			mY = Math.Round(mY, digits);
			// Z is left alone for a 2D point, so rounding keeps NaN and the point stays 2D.
			if (!Is2D)
				mZ = Math.Round(mZ, digits);
		}
		/// <summary>Points are equivalent when they are within tol of each other (a 2D point lies at Z 0).</summary>
		internal override bool IsGeometricallyEqual(BaseClassIfc e, double tol)
		{
			// Compares Location, so a 2D (1,2) and a 3D (1,2,0) are equal at any non-negative tol.
			// An item that is not a Cartesian point is never equal.
			return e is IfcCartesianPoint p && Location.DistanceTo(p.Location) <= tol;
		}
		/// <summary>Moves the point onto location (a 2D point keeps its Z unset).</summary>
		internal void moveClosestPointtoPoint(Point3d location) { Location = location; }
		/// <summary>Transforms the point's location.</summary>
		internal void scaleLocation(Transform transform)
		{
			// Works through Location, so after any transform a 2D point drops the transformed Z.
			// Moving a 2D (1,2) by (0,0,5) leaves it at (1,2).
			Point3d point = Location;
			point.Transform(transform);
			Location = point;
		}
		/// <summary>Scales the coordinates by a factor.</summary>
		internal void transform(double factor)
		{
			// Multiplies the raw coordinates; factor 1000 turns (1,2,3) into (1000,2000,3000). A
			// NaN Z stays unset.
			mX *= factor;
			mY *= factor;
			if (!Is2D)
				mZ *= factor;
		}
		/// <summary>The StepId standing for the point (its own).</summary>
		internal int RelevantPointID() { return StepId; }
	}

	/// <summary>IfcCartesianPointList: the coordinates of points referred to by index (from 1).</summary>
	[Serializable]
	public abstract partial class IfcCartesianPointList : IfcGeometricRepresentationItem
	{
		/// <summary>
		/// Tags for the points in order; written only from IFC4X1 on.
		/// </summary>
		internal List<string> mTagList = new List<string>();
		protected IfcCartesianPointList() : base() { }
		protected IfcCartesianPointList(DatabaseIfc db) : base(db) { }
		protected IfcCartesianPointList(DatabaseIfc db, IfcCartesianPointList l, DuplicateOptions options) : base(db, l, options) { mTagList.AddRange(l.mTagList); }
		/// <summary>The points in order (Z 0 for 2D coordinates).</summary>
		public abstract List<Point3d> Points();
		/// <summary>TagList (IFC4X1 on) after the coordinates.</summary>
		protected string TagListString(ReleaseVersion release)
		{
			// Before IFC4X1 there is no TagList attribute at all, not even its separating comma.
			if (release < ReleaseVersion.IFC4X1)
				return "";
			// An empty list is written as "$". Otherwise each tag goes through
			// ParserIfc.TextToString and the tags are joined in parentheses.
			return "," + (mTagList.Count == 0 ? "$" : "(" + string.Join(",", mTagList.Select(x => ParserIfc.TextToString(x))) + ")");
		}
		protected void ParseTagList(string str, ref int pos, ReleaseVersion release, int len)
		{
			// Skipped for older releases, or when the entity text has run out because the trailing
			// TagList is absent.
			if (release < ReleaseVersion.IFC4X1 || pos >= len)
				return;
			string field = ParserSTEP.StripField(str, ref pos, len);
			// Only a parenthesized field holds tags, so "$" adds none. Each item loses its first
			// and last character, the quotes around a STEP string, before it is decoded.
			if (field.StartsWith("("))
				mTagList.AddRange(ParserSTEP.SplitLineFields(field.Substring(1, field.Length - 2)).Select(x => ParserSTEP.Decode(x.Substring(1, x.Length - 2))));
		}
		/// <summary>
		/// One inner JSON array per point, e.g. [[0,0],[1,2]].
		/// </summary>
		protected static JArray CoordinatesToJson(IEnumerable<IEnumerable<double>> coordinates) { return new JArray(coordinates.Select(x => new JArray(x))); }
		protected static List<List<double>> CoordinatesFromJson(JToken token)
		{
			// A missing or non-array token gives no points, and entries that are not arrays are
			// skipped.
			return (token as JArray)?.OfType<JArray>().Select(x => x.Select(d => d.Value<double>()).ToList()).ToList() ?? new List<List<double>>();
		}
		protected static List<List<double>> StripCoordinates(string str, ref int pos, int len)
		{
			// Reads a single field, the whole nested list. A field that is not a list, such as
			// "$", gives no points.
			string field = ParserSTEP.StripField(str, ref pos, len);
			if (!field.StartsWith("("))
				return new List<List<double>>();
			// Each "(x,y,…)" item is parsed on its own, with a fresh position counter starting at
			// 0.
			return ParserSTEP.SplitLineFields(field.Substring(1, field.Length - 2)).Select(x => { int p = 0; return ParserSTEP.StripListDouble(x, ref p, x.Length); }).ToList();
		}
	}

	/// <summary>IfcCartesianPointList2D: a list of 2D points.</summary>
	[Serializable]
	public partial class IfcCartesianPointList2D : IfcCartesianPointList
	{
		/// <summary>
		/// Each tuple is one point's (x, y).
		/// </summary>
		internal List<Tuple<double, double>> mCoordList = new List<Tuple<double, double>>();
		/// <summary>
		/// Returns the live list, so edits go straight into the entity.
		/// </summary>
		public List<Tuple<double, double>> CoordList { get { return mCoordList; } }

		internal IfcCartesianPointList2D() : base() { }
		internal IfcCartesianPointList2D(DatabaseIfc db, IfcCartesianPointList2D l, DuplicateOptions options) : base(db, l, options) { mCoordList.AddRange(l.mCoordList); }
		public IfcCartesianPointList2D(DatabaseIfc db, IEnumerable<Point2d> points) : base(db) { mCoordList.AddRange(points.Select(x => Tuple.Create(x.X, x.Y))); }

		/// <summary>
		/// 2D points are lifted to Z 0.
		/// </summary>
		public override List<Point3d> Points() { return mCoordList.Select(x => new Point3d(x.Item1, x.Item2, 0)).ToList(); }
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Before IFC4 this returns an empty string instead of the attributes.
			return release < ReleaseVersion.IFC4 ? "" : base.BuildStringSTEP(release) + "," + IndexLists.ToString(mCoordList.Select(x => new double[] { x.Item1, x.Item2 })) + TagListString(release);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Entries with fewer than two values are dropped and extra values are ignored: (1,2,3)
			// gives (1,2), and (5) is skipped. TagList follows the coordinates, so it is parsed
			// after them.
			mCoordList.AddRange(StripCoordinates(str, ref pos, len).Where(x => x.Count >= 2).Select(x => Tuple.Create(x[0], x[1])));
			ParseTagList(str, ref pos, release, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			obj["CoordList"] = CoordinatesToJson(mCoordList.Select(x => new double[] { x.Item1, x.Item2 }));
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			// JSON entries follow the same rule: at least two values, and only the first two are
			// kept.
			mCoordList.AddRange(CoordinatesFromJson(obj["CoordList"]).Where(x => x.Count >= 2).Select(x => Tuple.Create(x[0], x[1])));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// Flattened to x1 y1 x2 y2 …, without per-point grouping.
			xml.SetAttribute("CoordList", IndexLists.XmlString(mCoordList.SelectMany(x => new[] { x.Item1, x.Item2 })));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			List<double> values = IndexLists.XmlDoubles(xml.GetAttribute("CoordList"));
			// Values are read in pairs, and an odd trailing value is ignored; five values give two
			// points.
			for (int i = 0; i + 1 < values.Count; i += 2)
				mCoordList.Add(Tuple.Create(values[i], values[i + 1]));
		}
		public override void roundDimensions(int digits)
		{
			// Tuples are immutable, so each entry is replaced with a rounded one.
			for (int i = 0; i < mCoordList.Count; i++)
				mCoordList[i] = Tuple.Create(Math.Round(mCoordList[i].Item1, digits), Math.Round(mCoordList[i].Item2, digits));
		}
	}

	/// <summary>IfcCartesianPointList3D: a list of 3D points.</summary>
	[Serializable]
	public partial class IfcCartesianPointList3D : IfcCartesianPointList
	{
		/// <summary>
		/// Each tuple is one point's (x, y, z).
		/// </summary>
		internal List<Tuple<double, double, double>> mCoordList = new List<Tuple<double, double, double>>();
		public List<Tuple<double, double, double>> CoordList { get { return mCoordList; } }

		internal IfcCartesianPointList3D() : base() { }
		internal IfcCartesianPointList3D(DatabaseIfc db, IfcCartesianPointList3D l, DuplicateOptions options) : base(db, l, options) { mCoordList.AddRange(l.mCoordList); }
		public IfcCartesianPointList3D(DatabaseIfc db, IEnumerable<Point3d> points) : base(db) { mCoordList.AddRange(points.Select(x => Tuple.Create(x.X, x.Y, x.Z))); }
		/// <summary>
		/// The cast selects the IEnumerable overload, so the call does not recurse into this one.
		/// </summary>
		public IfcCartesianPointList3D(DatabaseIfc db, List<Point3d> points) : this(db, (IEnumerable<Point3d>)points) { }
		/// <summary>
		/// A Rhino Polyline is a list of its vertices, so every vertex is kept, including a closing
		/// one that repeats the first.
		/// </summary>
		public IfcCartesianPointList3D(DatabaseIfc db, Polyline polyline) : this(db, (IEnumerable<Point3d>)polyline) { }

		public override List<Point3d> Points() { return mCoordList.Select(x => new Point3d(x.Item1, x.Item2, x.Item3)).ToList(); }
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Same release gate as the 2D list: before IFC4 this returns an empty string.
			return release < ReleaseVersion.IFC4 ? "" : base.BuildStringSTEP(release) + "," + IndexLists.ToString(mCoordList.Select(x => new double[] { x.Item1, x.Item2, x.Item3 })) + TagListString(release);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Unlike the 2D list, short entries are padded with 0 instead of dropped: (1,2)
			// becomes (1,2,0) and () becomes the origin.
			mCoordList.AddRange(StripCoordinates(str, ref pos, len).Select(x => Tuple.Create(x.Count > 0 ? x[0] : 0, x.Count > 1 ? x[1] : 0, x.Count > 2 ? x[2] : 0)));
			ParseTagList(str, ref pos, release, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			obj["CoordList"] = CoordinatesToJson(mCoordList.Select(x => new double[] { x.Item1, x.Item2, x.Item3 }));
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			// JSON entries need all three values, and shorter ones are dropped.
			mCoordList.AddRange(CoordinatesFromJson(obj["CoordList"]).Where(x => x.Count >= 3).Select(x => Tuple.Create(x[0], x[1], x[2])));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("CoordList", IndexLists.XmlString(mCoordList.SelectMany(x => new[] { x.Item1, x.Item2, x.Item3 })));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			List<double> values = IndexLists.XmlDoubles(xml.GetAttribute("CoordList"));
			// Values are read in triples, and one or two leftover values are ignored; seven values
			// give two points.
			for (int i = 0; i + 2 < values.Count; i += 3)
				mCoordList.Add(Tuple.Create(values[i], values[i + 1], values[i + 2]));
		}
		public override void roundDimensions(int digits)
		{
			// Each immutable tuple is replaced with its rounded copy.
			for (int i = 0; i < mCoordList.Count; i++)
				mCoordList[i] = Tuple.Create(Math.Round(mCoordList[i].Item1, digits), Math.Round(mCoordList[i].Item2, digits), Math.Round(mCoordList[i].Item3, digits));
		}
	}

	/// <summary>IfcDirection: a direction by its two or three ratios (not necessarily of unit length).</summary>
	[Serializable]
	public partial class IfcDirection : IfcGeometricRepresentationItem
	{
		/// <summary>
		/// The defaults X 1, Y 0 and a NaN Z make a direction built with no arguments the 2D X
		/// axis.
		/// </summary>
		internal double mX = 1, mY = 0, mZ = double.NaN;
		/// <summary>
		/// The IfcVector Orientation setter and the placements' Axis and RefDirection setters add
		/// and remove entries here. Being a set, it holds each item once.
		/// </summary>
		internal HashSet<IfcGeometricRepresentationItem> mReferencedBy = new HashSet<IfcGeometricRepresentationItem>();

		public bool Is2D { get { return double.IsNaN(mZ); } }
		/// <summary>The items (placements, vectors, extrusions …) that use the direction.</summary>
		public HashSet<IfcGeometricRepresentationItem> ReferencedBy { get { return mReferencedBy; } }
		/// <summary>The direction ratios (Z 0 for a 2D direction).</summary>
		public Vector3d Vector3d { get { return new Vector3d(mX, mY, Is2D ? 0 : mZ); } }
		/// <summary>
		/// Builds a new list on each call, with two ratios for a 2D direction and three otherwise.
		/// </summary>
		public List<double> DirectionRatios { get { return Is2D ? new List<double>() { mX, mY } : new List<double>() { mX, mY, mZ }; } }

		internal IfcDirection() : base() { }
		internal IfcDirection(DatabaseIfc db, IfcDirection d, DuplicateOptions options) : base(db, d, options) { mX = d.mX; mY = d.mY; mZ = d.mZ; }
		public IfcDirection(DatabaseIfc db, double x, double y) : base(db) { mX = x; mY = y; }
		public IfcDirection(DatabaseIfc db, double x, double y, double z) : base(db) { mX = x; mY = y; mZ = z; }
		public IfcDirection(DatabaseIfc db, Vector2d v) : this(db, v.X, v.Y) { }
		public IfcDirection(DatabaseIfc db, Vector3d v) : this(db, v.X, v.Y, v.Z) { }
		/// <summary>genData gets the new direction's StepId.</summary>
		public IfcDirection(DatabaseIfc db, Vector2d v, List<int> genData) : this(db, v) { genData?.Add(StepId); }
		public IfcDirection(DatabaseIfc db, Vector3d v, List<int> genData) : this(db, v) { genData?.Add(StepId); }
		/// <summary>A new direction along v.</summary>
		public static IfcDirection create(DatabaseIfc db, Vector3d v) { return new IfcDirection(db, v); }
		/// <summary>A new direction along v; genData gets its StepId.</summary>
		internal static IfcDirection CreateDirection(DatabaseIfc db, Vector3d v, List<int> genData) { return new IfcDirection(db, v, genData); }
		/// <summary>The model's shared Z axis for a direction up the Z axis, else a new direction (genData gets its StepId).</summary>
		internal static IfcDirection GetDirection(DatabaseIfc db, Vector3d v, List<int> genData)
		{
			Vector3d unit = v;
			unit.Unitize();
			// Any v pointing up Z, whatever its length, returns the model's shared
			// db.Factory.ZAxis, and genData is not touched. (0,0,5) gives the shared axis, while
			// (0,0,-1) makes a new direction.
			if (unit.EpsilonEquals(Vector3d.ZAxis, 1e-9))
				return db.Factory.ZAxis;
			// The new direction keeps v's length; only the test above uses the unit vector.
			return new IfcDirection(db, v, genData);
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Ratios are written as stored, without normalizing.
			return base.BuildStringSTEP(release) + ",(" + string.Join(",", DirectionRatios.Select(x => ParserSTEP.DoubleToString(x))) + ")";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			IndexLists.XYZ(ParserSTEP.StripListDouble(str, ref pos, len), out mX, out mY, out mZ);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("DirectionRatios", IndexLists.XmlString(DirectionRatios));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			IndexLists.XYZ(IndexLists.XmlDoubles(xml.GetAttribute("DirectionRatios")), out mX, out mY, out mZ);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			obj["DirectionRatios"] = new JArray(DirectionRatios);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			IndexLists.XYZ((obj["DirectionRatios"] as JArray)?.Select(x => x.Value<double>()).ToList() ?? new List<double>(), out mX, out mY, out mZ);
		}
		/// <summary>Directions are equivalent when their unit vectors are within tol.</summary>
		internal override bool IsGeometricallyEqual(BaseClassIfc e, double tol)
		{
			if (!(e is IfcDirection d))
				return false;
			Vector3d a = Vector3d, b = d.Vector3d;
			// Both are unitized, so length does not matter: (2,0,0) equals (1,0,0), and a 2D (1,0)
			// equals a 3D (1,0,0). Opposite directions are 2 apart.
			a.Unitize();
			b.Unitize();
			return (a - b).Length <= tol;
		}
		/// <summary>Rounds ratios within tol of an integer to it (e.g. 0.9999999 to 1).</summary>
		internal void roundComponents(double tol)
		{
			// Z is skipped for a 2D direction so it stays NaN.
			mX = RoundComponent(mX, tol);
			mY = RoundComponent(mY, tol);
			if (!Is2D)
				mZ = RoundComponent(mZ, tol);
		}
		static double RoundComponent(double value, double tol)
		{
			// With tol 1e-6, 0.9999999 becomes 1 and -2e-8 becomes -0, while 0.7071 is kept.
			double rounded = Math.Round(value);
			return Math.Abs(rounded - value) < tol ? rounded : value;
		}
		public override void roundDimensions(int digits)
		{
			// Rounds to a fixed number of digits, unlike roundComponents, which only snaps values
			// already close to an integer.
			mX = Math.Round(mX, digits);
			mY = Math.Round(mY, digits);
			if (!Is2D)
				mZ = Math.Round(mZ, digits);
		}
	}

	/// <summary>IfcVector: a direction with a magnitude.</summary>
	[Serializable]
	public partial class IfcVector : IfcGeometricRepresentationItem
	{
		internal IfcDirection mOrientation = null;
		/// <summary>
		/// Length of the vector; the orientation supplies only its direction.
		/// </summary>
		internal double mMagnitude = 1;

		public IfcDirection Orientation
		{
			get { return mOrientation; }
			set
			{
				// The vector is unregistered from the old direction before the swap and registered
				// with the new one, so each direction's ReferencedBy lists this vector only while
				// it is the orientation.
				mOrientation?.mReferencedBy.Remove(this);
				mOrientation = value;
				value?.mReferencedBy.Add(this);
			}
		}
		/// <summary>The vector: the unit orientation times the magnitude.</summary>
		public Vector3d Vector
		{
			get
			{
				// A null orientation gives the zero vector. The orientation is unitized, so only
				// mMagnitude sets the length: orientation (0,3,0) with magnitude 2 gives (0,2,0).
				Vector3d v = mOrientation == null ? Vector3d.Zero : mOrientation.Vector3d;
				v.Unitize();
				return v * mMagnitude;
			}
		}

		internal IfcVector() : base() { }
		internal IfcVector(DatabaseIfc db, IfcVector v, DuplicateOptions options) : base(db, v, options)
		{
			// Assigned through the setter so the duplicated direction registers the copy.
			Orientation = db.Factory.Duplicate(v.mOrientation, options);
			mMagnitude = v.mMagnitude;
		}
		/// <summary>The vector v: its unit direction and its length.</summary>
		public IfcVector(DatabaseIfc db, Vector3d v) : this(db, v, null) { }
		/// <summary>genData gets the direction's StepId, then the vector's.</summary>
		public IfcVector(DatabaseIfc db, Vector3d v, List<int> genData) : base(db)
		{
			// For v (3,4,0), the magnitude is 5 and the stored direction is (0.6,0.8,0). The
			// direction is created before the vector's id is added, so its StepId comes first in
			// genData.
			mMagnitude = v.Length;
			Vector3d unit = v;
			unit.Unitize();
			Orientation = new IfcDirection(db, unit, genData);
			genData?.Add(StepId);
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Orientation goes out as a reference to its entity, then the magnitude.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mOrientation) + "," + ParserSTEP.DoubleToString(mMagnitude);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The setter is used so the parsed direction learns about this vector.
			Orientation = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
			mMagnitude = ParserSTEP.StripDouble(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mOrientation != null)
				obj["Orientation"] = mOrientation.getJson(this, options);
			obj["Magnitude"] = mMagnitude;
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			Orientation = ModelContext.ParseJsonObject<IfcDirection>(obj["Orientation"] as JObject);
			// A missing Magnitude falls back to 1, the field's default.
			mMagnitude = obj["Magnitude"]?.Value<double>() ?? 1;
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Orientation", mOrientation, processed);
			xml.SetAttribute("Magnitude", XmlDouble(mMagnitude));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// Assigned through the setter so ReferencedBy stays current.
			Orientation = ReadXmlEntity<IfcDirection>(xml, "Orientation");
			mMagnitude = ReadXmlDouble(xml, "Magnitude");
		}
		/// <summary>
		/// Only the magnitude is rounded; the direction's ratios are left unchanged.
		/// </summary>
		public override void roundDimensions(int digits) { mMagnitude = Math.Round(mMagnitude, digits); }
	}

	/// <summary>IfcAxis2Placement: a placement in 2D or 3D, as a plane and as the transform from it to the world.</summary>
	public interface IfcAxis2Placement : IBaseClassIfc
	{
		Plane Plane();
		Transform Transform();
	}

	/// <summary>IfcPlacement: a location (and, in its subclasses, axes).</summary>
	[Serializable]
	public abstract partial class IfcPlacement : IfcGeometricRepresentationItem
	{
		/// <summary>
		/// A null location places the item at the origin; see mLocation.
		/// </summary>
		internal IfcCartesianPoint mLocationPoint = null;

		/// <summary>The location as a point (the origin when there is none).</summary>
		internal Point3d mLocation { get { return mLocationPoint == null ? Point3d.Origin : mLocationPoint.Location; } }

		protected IfcPlacement() : base() { }
		protected IfcPlacement(DatabaseIfc db) : base(db) { }
		/// <summary>
		/// Takes its model context from the given point.
		/// </summary>
		protected IfcPlacement(IfcCartesianPoint location) : base(location.ModelContext) { mLocationPoint = location; }
		/// <summary>
		/// The location point is duplicated into db together with the placement.
		/// </summary>
		protected IfcPlacement(DatabaseIfc db, IfcPlacement p, DuplicateOptions options) : base(db, p, options) { mLocationPoint = db.Factory.Duplicate(p.mLocationPoint, options); }

		/// <summary>The placement's plane in model coordinates.</summary>
		public abstract Plane Plane();
		/// <summary>The transform from the placement's coordinates to the model's.</summary>
		public virtual Transform Transform() { return Rhino.Geometry.Transform.ChangeBasis(Plane(), Rhino.Geometry.Plane.WorldXY); }

		/// <summary>
		/// The location is written as a reference to the point entity.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mLocationPoint); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Assigned directly, since points keep no list of the items using them.
			mLocationPoint = ParserIfc.StripLink<IfcCartesianPoint>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Location", mLocationPoint, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mLocationPoint = ReadXmlEntity<IfcCartesianPoint>(xml, "Location");
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mLocationPoint != null)
				obj["Location"] = mLocationPoint.getJson(this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mLocationPoint = ModelContext.ParseJsonObject<IfcCartesianPoint>(obj["Location"] as JObject);
		}
		/// <summary>
		/// The unit axis a direction gives, orthogonal to the axes before it (IFC's IfcFirstProjAxis and
		/// IfcSecondProjAxis): the direction without its parts along them, else the default.
		/// </summary>
		internal static Vector3d ProjectAxis(IfcDirection direction, Vector3d fallback, params Vector3d[] before)
		{
			// A null direction takes the fallback directly. Each earlier axis is then projected
			// out (v * axis is the dot product), which gives an orthogonal result only when those
			// axes are unit length and mutually orthogonal. Direction (1,0,1) against Z gives
			// (1,0,0).
			Vector3d v = direction == null ? fallback : direction.Vector3d;
			foreach (Vector3d axis in before)
				v -= (v * axis) * axis;
			// A direction parallel to the earlier axes, such as (0,0,2) against Z, leaves almost
			// nothing, so the fallback is projected in its place.
			if (v.IsTiny(1e-12))
			{
				v = fallback;
				foreach (Vector3d axis in before)
					v -= (v * axis) * axis;
			}
			// Returned at unit length whatever the input length.
			v.Unitize();
			return v;
		}
	}

	/// <summary>IfcAxis2Placement2D: a location and an X axis (RefDirection, default (1,0)) in a plane.</summary>
	[Serializable]
	public partial class IfcAxis2Placement2D : IfcPlacement, IfcAxis2Placement
	{
		/// <summary>
		/// Null means the default X axis (1,0).
		/// </summary>
		internal IfcDirection mRefDirection = null;

		public IfcDirection RefDirection
		{
			get { return mRefDirection; }
			set
			{
				// Unregister from the old direction, then register with the new, as in
				// IfcVector.Orientation.
				mRefDirection?.mReferencedBy.Remove(this);
				mRefDirection = value;
				value?.mReferencedBy.Add(this);
			}
		}

		internal IfcAxis2Placement2D() : base() { }
		/// <summary>
		/// The RefDirection is duplicated through the setter so the copy registers with it.
		/// </summary>
		internal IfcAxis2Placement2D(DatabaseIfc db, IfcAxis2Placement2D p, DuplicateOptions options) : base(db, p, options) { RefDirection = db.Factory.Duplicate(p.mRefDirection, options); }
		/// <summary>
		/// Uses the given point with no RefDirection, so X follows the default.
		/// </summary>
		public IfcAxis2Placement2D(IfcCartesianPoint location) : base(location) { }
		/// <summary>A placement at location with its X axis along xAxis (written only when it is not (1,0)).</summary>
		public IfcAxis2Placement2D(DatabaseIfc db, Point2d location, Vector2d xAxis) : this(db, location, xAxis, null) { }
		/// <summary>
		/// The default X axis means no RefDirection is created.
		/// </summary>
		public IfcAxis2Placement2D(DatabaseIfc db, Point2d location, List<int> genData) : this(db, location, new Vector2d(1, 0), genData) { }
		internal IfcAxis2Placement2D(DatabaseIfc db, Point2d location, Vector2d xAxis, List<int> genData) : base(db)
		{
			// The location point is created first, so its StepId precedes the direction's and the
			// placement's in genData.
			mLocationPoint = new IfcCartesianPoint(db, location, genData);
			Vector2d unit = xAxis;
			unit.Unitize();
			// Only a non-default axis is stored, as its unit vector: (2,0) unitizes to (1,0) and
			// stores nothing, while (0,3) stores (0,1).
			if (Math.Abs(unit.X - 1) > 1e-9 || Math.Abs(unit.Y) > 1e-9)
				RefDirection = new IfcDirection(db, unit, genData);
			genData?.Add(StepId);
		}

		/// <summary>The plane at the location with X along RefDirection, in the model's XY plane.</summary>
		public override Plane Plane()
		{
			Point3d origin = mLocation;
			// Projection against Z removes any Z ratio. RefDirection (0,1) gives X (0,1,0), and Y
			// is then Z × X = (-1,0,0).
			Vector3d x = ProjectAxis(mRefDirection, Vector3d.XAxis, Vector3d.ZAxis);
			// Y is taken as Z × X, so the plane is right-handed with its normal up Z.
			return new Plane(origin, x, Vector3d.CrossProduct(Vector3d.ZAxis, x));
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRefDirection); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Through the setter so the direction records this placement.
			RefDirection = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "RefDirection", mRefDirection, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			RefDirection = ReadXmlEntity<IfcDirection>(xml, "RefDirection");
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mRefDirection != null)
				obj["RefDirection"] = mRefDirection.getJson(this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			RefDirection = ModelContext.ParseJsonObject<IfcDirection>(obj["RefDirection"] as JObject);
		}
	}

	/// <summary>IfcAxis2Placement3D: a location with a Z axis (Axis, default (0,0,1)) and an X axis (RefDirection, default (1,0,0)).</summary>
	[Serializable]
	public partial class IfcAxis2Placement3D : IfcPlacement, IfcAxis2Placement
	{
		/// <summary>
		/// Null Axis means (0,0,1) and null RefDirection means (1,0,0); Plane resolves both.
		/// </summary>
		internal IfcDirection mAxis = null, mRefDirection = null;

		public IfcDirection Axis
		{
			get { return mAxis; }
			set
			{
				mAxis?.mReferencedBy.Remove(this);
				mAxis = value;
				value?.mReferencedBy.Add(this);
			}
		}
		public IfcDirection RefDirection
		{
			get { return mRefDirection; }
			set
			{
				mRefDirection?.mReferencedBy.Remove(this);
				mRefDirection = value;
				value?.mReferencedBy.Add(this);
			}
		}

		internal IfcAxis2Placement3D() : base() { }
		internal IfcAxis2Placement3D(DatabaseIfc db, IfcAxis2Placement3D p, DuplicateOptions options) : base(db, p, options)
		{
			// Both directions are duplicated through the setters so the copies register with them.
			Axis = db.Factory.Duplicate(p.mAxis, options);
			RefDirection = db.Factory.Duplicate(p.mRefDirection, options);
		}
		/// <summary>
		/// Uses the given point with no axes, so the plane is world-aligned at that point.
		/// </summary>
		public IfcAxis2Placement3D(IfcCartesianPoint location) : base(location) { }
		/// <summary>The placement of a plane: its axes are written only when they are not the world's.</summary>
		public IfcAxis2Placement3D(DatabaseIfc db, Plane plane) : this(db, plane, null) { }
		/// <summary>genData gets the StepIds of the location, the directions, then the placement.</summary>
		public IfcAxis2Placement3D(DatabaseIfc db, Plane plane, List<int> genData) : base(db)
		{
			// The location point's StepId enters genData before the directions and the placement.
			mLocationPoint = new IfcCartesianPoint(db, plane.Origin, genData);
			Vector3d z = plane.ZAxis, x = plane.XAxis;
			z.Unitize();
			x.Unitize();
			double tol = 1e-9;
			// Both directions are written together whenever either axis differs from the world's,
			// and neither for a world-aligned plane. A plane only rotated about Z has a world Z
			// but another X, so both are written.
			if (!z.EpsilonEquals(Vector3d.ZAxis, tol) || !x.EpsilonEquals(Vector3d.XAxis, tol))
			{
				// The unit axes are stored, not the plane's raw vectors.
				Axis = new IfcDirection(db, z, genData);
				RefDirection = new IfcDirection(db, x, genData);
			}
			genData?.Add(StepId);
		}

		/// <summary>The plane at the location, Z along Axis and X along RefDirection made orthogonal to it.</summary>
		public override Plane Plane()
		{
			Point3d origin = mLocation;
			// Z comes from Axis or defaults to world Z, at unit length.
			Vector3d z = ProjectAxis(mAxis, Vector3d.ZAxis);
			// The fallback X is world X unless Z is almost parallel to it, then world Y. With Axis
			// (1,0,0) and no RefDirection, X becomes (0,1,0) and Y becomes (1,0,0) × (0,1,0) =
			// (0,0,1).
			Vector3d x = ProjectAxis(mRefDirection, Math.Abs(z * Vector3d.XAxis) < 1 - 1e-9 ? Vector3d.XAxis : Vector3d.YAxis, z);
			// Y = Z × X completes a right-handed orthonormal frame.
			return new Plane(origin, x, Vector3d.CrossProduct(z, x));
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mAxis) + "," + ParserSTEP.ObjToLinkString(mRefDirection);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			Axis = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
			RefDirection = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Axis", mAxis, processed);
			AppendXml(xml, "RefDirection", mRefDirection, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			Axis = ReadXmlEntity<IfcDirection>(xml, "Axis");
			RefDirection = ReadXmlEntity<IfcDirection>(xml, "RefDirection");
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mAxis != null)
				obj["Axis"] = mAxis.getJson(this, options);
			if (mRefDirection != null)
				obj["RefDirection"] = mRefDirection.getJson(this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			Axis = ModelContext.ParseJsonObject<IfcDirection>(obj["Axis"] as JObject);
			RefDirection = ModelContext.ParseJsonObject<IfcDirection>(obj["RefDirection"] as JObject);
		}
		/// <summary>Placements are equivalent when their planes are within tol.</summary>
		internal override bool IsGeometricallyEqual(BaseClassIfc e, double tol)
		{
			// Planes are derived from the defaults, so a missing Axis equals an explicit (0,0,1).
			return e is IfcAxis2Placement3D p && Plane().EpsilonEquals(p.Plane(), tol);
		}
	}

	/// <summary>
	/// IfcCartesianTransformationOperator: a placement of mapped geometry by axes (Axis1, Axis2),
	/// an origin and a uniform scale.
	/// </summary>
	[Serializable]
	public abstract partial class IfcCartesianTransformationOperator : IfcGeometricRepresentationItem
	{
		/// <summary>
		/// The axis setters assign the fields directly.
		/// </summary>
		internal IfcDirection mAxis1 = null, mAxis2 = null;
		internal IfcCartesianPoint mLocalOrigin = null;
		/// <summary>
		/// NaN means an unset scale, which the Scale getter reports as 1 and STEP writes as an
		/// optional value.
		/// </summary>
		internal double mScale = double.NaN;

		public IfcDirection Axis1 { get { return mAxis1; } set { mAxis1 = value; } }
		public IfcDirection Axis2 { get { return mAxis2; } set { mAxis2 = value; } }
		/// <summary>The scale (1 when unset).</summary>
		public double Scale { get { return double.IsNaN(mScale) ? 1 : mScale; } set { mScale = value; } }

		protected IfcCartesianTransformationOperator() : base() { }
		protected IfcCartesianTransformationOperator(IfcCartesianPoint origin) : base(origin.ModelContext) { mLocalOrigin = origin; }
		/// <summary>
		/// Directions and the origin are duplicated into db; the scale is copied as is, unset
		/// included.
		/// </summary>
		protected IfcCartesianTransformationOperator(DatabaseIfc db, IfcCartesianTransformationOperator o, DuplicateOptions options) : base(db, o, options)
		{
			mAxis1 = db.Factory.Duplicate(o.mAxis1, options);
			mAxis2 = db.Factory.Duplicate(o.mAxis2, options);
			mLocalOrigin = db.Factory.Duplicate(o.mLocalOrigin, options);
			mScale = o.mScale;
		}

		/// <summary>The unit axes of the operator (IFC's IfcBaseAxis).</summary>
		protected abstract Vector3d[] BaseAxes();
		/// <summary>The transform taking mapped coordinates to LocalOrigin + Scale * (x U1 + y U2 + z U3).</summary>
		public Transform Transform()
		{
			// Builds a matrix whose columns are Scale times each base axis, plus the origin as
			// translation. Identity axes, scale 2 and origin (1,0,0) map (1,1,1) to (3,2,2).
			Vector3d[] u = BaseAxes();
			Point3d origin = mLocalOrigin == null ? Point3d.Origin : mLocalOrigin.Location;
			double s = Scale;
			// Starting from the identity keeps the bottom row at (0,0,0,1).
			Transform t = Rhino.Geometry.Transform.Identity;
			for (int row = 0; row < 3; row++)
			{
				for (int column = 0; column < 3; column++)
					t[row, column] = s * (row == 0 ? u[column].X : row == 1 ? u[column].Y : u[column].Z);
			}
			t[0, 3] = origin.X;
			t[1, 3] = origin.Y;
			t[2, 3] = origin.Z;
			return t;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Attribute order: Axis1, Axis2, LocalOrigin, then Scale as an optional value.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mAxis1) + "," + ParserSTEP.ObjToLinkString(mAxis2) + "," +
				ParserSTEP.ObjToLinkString(mLocalOrigin) + "," + ParserSTEP.DoubleOptionalToString(mScale);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The fields are read in the order they are written and are assigned directly.
			mAxis1 = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
			mAxis2 = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
			mLocalOrigin = ParserIfc.StripLink<IfcCartesianPoint>(str, ref pos, len, dictionary);
			mScale = ParserSTEP.StripDouble(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Axis1", mAxis1, processed);
			AppendXml(xml, "Axis2", mAxis2, processed);
			AppendXml(xml, "LocalOrigin", mLocalOrigin, processed);
			setAttribute(xml, "Scale", XmlDouble(mScale));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mAxis1 = ReadXmlEntity<IfcDirection>(xml, "Axis1");
			mAxis2 = ReadXmlEntity<IfcDirection>(xml, "Axis2");
			mLocalOrigin = ReadXmlEntity<IfcCartesianPoint>(xml, "LocalOrigin");
			mScale = ReadXmlDouble(xml, "Scale");
		}
	}

	/// <summary>IfcCartesianTransformationOperator2D: a transformation in the plane.</summary>
	[Serializable]
	public partial class IfcCartesianTransformationOperator2D : IfcCartesianTransformationOperator
	{
		internal IfcCartesianTransformationOperator2D() : base() { }
		internal IfcCartesianTransformationOperator2D(DatabaseIfc db, IfcCartesianTransformationOperator2D o, DuplicateOptions options) : base(db, o, options) { }
		/// <summary>An operator about the 2D origin.</summary>
		public IfcCartesianTransformationOperator2D(DatabaseIfc db) : base(new IfcCartesianPoint(db, 0, 0)) { }
		/// <summary>
		/// IFC's IfcBaseAxis in 2D: U1 along Axis1 and U2 its orthogonal complement, turned to
		/// Axis2's side (a mirror when Axis2 is against it); with Axis2 alone, U1 is the complement
		/// of U2 turned back.
		/// </summary>
		protected override Vector3d[] BaseAxes()
		{
			// Axis1 (0,1) gives U1 (0,1,0) and U2 (-1,0,0); adding Axis2 (1,0) points against U2
			// (dot -1), so U2 flips to (1,0,0), a mirror. Axis2 (0,1) alone gives U1 (1,0,0).
			Vector3d u1, u2;
			if (mAxis1 != null)
			{
				u1 = Unit(mAxis1);
				// U1 turned a quarter turn counterclockwise.
				u2 = new Vector3d(-u1.Y, u1.X, 0);
				if (mAxis2 != null && Unit(mAxis2) * u2 < 0)
					u2 = -u2;
			}
			else if (mAxis2 != null)
			{
				u2 = Unit(mAxis2);
				// U2 turned a quarter turn clockwise, so U1, U2 stay counterclockwise ordered.
				u1 = new Vector3d(u2.Y, -u2.X, 0);
			}
			else
			{
				u1 = Vector3d.XAxis;
				u2 = Vector3d.YAxis;
			}
			// Z as the third axis fills the matrix in Transform, keeping Z unchanged.
			return new Vector3d[] { u1, u2, Vector3d.ZAxis };
		}
		static Vector3d Unit(IfcDirection d)
		{
			// Any Z ratio is dropped before unitizing, so only the in-plane part counts.
			Vector3d v = new Vector3d(d.Vector3d.X, d.Vector3d.Y, 0);
			v.Unitize();
			return v;
		}
	}

	/// <summary>IfcCartesianTransformationOperator3D: a transformation in space, with a third axis (Axis3).</summary>
	[Serializable]
	public partial class IfcCartesianTransformationOperator3D : IfcCartesianTransformationOperator
	{
		/// <summary>
		/// Null means the third axis comes from ProjectAxis's default.
		/// </summary>
		internal IfcDirection mAxis3 = null;
		public IfcDirection Axis3 { get { return mAxis3; } set { mAxis3 = value; } }

		internal IfcCartesianTransformationOperator3D() : base() { }
		/// <summary>
		/// Axis3 is duplicated after the base has copied Axis1, Axis2, the origin and the scale.
		/// </summary>
		internal IfcCartesianTransformationOperator3D(DatabaseIfc db, IfcCartesianTransformationOperator3D o, DuplicateOptions options) : base(db, o, options) { mAxis3 = db.Factory.Duplicate(o.mAxis3, options); }
		/// <summary>
		/// Uses the given origin with unset axes and scale.
		/// </summary>
		public IfcCartesianTransformationOperator3D(IfcCartesianPoint origin) : base(origin) { }

		/// <summary>
		/// The operator of a transform (rotation, uniform scale and translation): the axes are its
		/// columns, the scale the length of the first; axes and scale are written only when they
		/// differ from the identity's. genData gets the StepIds made, the operator's last.
		/// </summary>
		internal static IfcCartesianTransformationOperator3D create(DatabaseIfc db, Transform transform, List<int> genData)
		{
			// The translation column of the transform becomes the local origin.
			Point3d origin = new Point3d(transform.M03, transform.M13, transform.M23);
			Vector3d[] axes = new Vector3d[3];
			for (int column = 0; column < 3; column++)
				axes[column] = new Vector3d(transform[0, column], transform[1, column], transform[2, column]);
			// Scale comes from the first column only, which assumes a uniform scale. A rotation
			// scaled by 2 has a column (0,2,0), giving scale 2 and unit axes after division.
			double scale = axes[0].Length;
			IfcCartesianTransformationOperator3D result = new IfcCartesianTransformationOperator3D(new IfcCartesianPoint(db, origin, genData));
			Vector3d[] world = new Vector3d[] { Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis };
			// If any scaled-back axis differs from its world axis, all three directions are
			// written; otherwise none.
			if (Enumerable.Range(0, 3).Any(i => !(axes[i] / scale).EpsilonEquals(world[i], 1e-9)))
			{
				result.mAxis1 = new IfcDirection(db, axes[0] / scale, genData);
				result.mAxis2 = new IfcDirection(db, axes[1] / scale, genData);
				result.mAxis3 = new IfcDirection(db, axes[2] / scale, genData);
			}
			// A scale within 1e-9 of 1 stays NaN and is written as unset.
			if (Math.Abs(scale - 1) > 1e-9)
				result.mScale = scale;
			// genData order: origin point, the three directions if made, then the operator.
			genData?.Add(result.StepId);
			return result;
		}
		protected override Vector3d[] BaseAxes()
		{
			// U3 comes first from Axis3 or Z. U1 is Axis1 made orthogonal to U3, falling back to X
			// or, when U3 is near X, to Y. U2 is Axis2 made orthogonal to both, falling back to U3
			// × U1.
			Vector3d u3 = IfcPlacement.ProjectAxis(mAxis3, Vector3d.ZAxis);
			Vector3d u1 = IfcPlacement.ProjectAxis(mAxis1, Math.Abs(u3 * Vector3d.XAxis) < 1 - 1e-9 ? Vector3d.XAxis : Vector3d.YAxis, u3);
			// Projecting against both U3 and U1 keeps the three axes orthonormal even when Axis2
			// is skewed.
			Vector3d u2 = IfcPlacement.ProjectAxis(mAxis2, Vector3d.CrossProduct(u3, u1), u3, u1);
			return new Vector3d[] { u1, u2, u3 };
		}
		/// <summary>
		/// Axis3 follows the base operator's four attributes.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mAxis3); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mAxis3 = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Axis3", mAxis3, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mAxis3 = ReadXmlEntity<IfcDirection>(xml, "Axis3");
		}
	}

	/// <summary>IfcBoundingBox: a box by its corner and its sizes along X, Y and Z.</summary>
	[Serializable]
	public partial class IfcBoundingBox : IfcGeometricRepresentationItem
	{
		internal IfcCartesianPoint mCorner = null;
		/// <summary>
		/// Sizes along X, Y and Z from the corner.
		/// </summary>
		internal double mXDim = 0, mYDim = 0, mZDim = 0;

		public IfcCartesianPoint Corner { get { return mCorner; } set { mCorner = value; } }

		internal IfcBoundingBox() : base() { }
		internal IfcBoundingBox(DatabaseIfc db, IfcBoundingBox b, DuplicateOptions options) : base(db, b, options)
		{
			mCorner = db.Factory.Duplicate(b.mCorner, options);
			mXDim = b.mXDim;
			mYDim = b.mYDim;
			mZDim = b.mZDim;
		}
		/// <summary>The box of a Rhino bounding box.</summary>
		public IfcBoundingBox(DatabaseIfc db, BoundingBox box) : base(db)
		{
			// The corner is the box's Min, and the sizes come from Diagonal (Max − Min): Min
			// (0,0,0) with Max (2,3,4) gives sizes 2, 3 and 4.
			mCorner = new IfcCartesianPoint(db, box.Min);
			Vector3d diagonal = box.Diagonal;
			mXDim = diagonal.X;
			mYDim = diagonal.Y;
			mZDim = diagonal.Z;
		}
		/// <summary>The box as Rhino geometry.</summary>
		internal BoundingBox Box()
		{
			// A null corner puts the box at the origin; the far corner is the corner plus the
			// three sizes.
			Point3d min = mCorner == null ? Point3d.Origin : mCorner.Location;
			return new BoundingBox(min, min + new Vector3d(mXDim, mYDim, mZDim));
		}
		/// <summary>
		/// The solid is the axis-aligned box built from Box().
		/// </summary>
		internal override Brep CreateBrep(IfcRepresentationItem.GeometryGenerateOptions options) { return new Box(Box()).ToBrep(); }
		/// <summary>
		/// Returns the stored box directly, without computing it from geometry.
		/// </summary>
		public override BoundingBox GetBoundingBox(bool accurate, double tol) { return Box(); }
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Corner goes out as an entity reference, then the three sizes in X, Y, Z order.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mCorner) + "," + ParserSTEP.DoubleToString(mXDim) + "," +
				ParserSTEP.DoubleToString(mYDim) + "," + ParserSTEP.DoubleToString(mZDim);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Read in the same order as written: corner, then XDim, YDim and ZDim.
			mCorner = ParserIfc.StripLink<IfcCartesianPoint>(str, ref pos, len, dictionary);
			mXDim = ParserSTEP.StripDouble(str, ref pos, len);
			mYDim = ParserSTEP.StripDouble(str, ref pos, len);
			mZDim = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}
}
