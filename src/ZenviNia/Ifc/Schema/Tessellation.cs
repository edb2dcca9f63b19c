/*
 * Reads and writes tessellated geometry (triangle and polygon face sets and their indexed faces)
 * and the colour and texture items laid on them, as STEP and, for the face types, as ifcXML.
 * IndexLists turns nested number lists into text and back for every class here. Each
 * BuildStringSTEP appends its attributes after its base's, and each parse reads them back in that
 * same order, so both must change together. Most classes write an empty string for releases before
 * IFC4, and subclasses append nothing to an empty result. The MappedTo setters also keep the back
 * links on the coloured or textured face set or face.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>Reads and writes lists of numbers: nested in STEP, e.g. ((1,2,3),(3,4,1)), and space separated in ifcXML.</summary>
	internal static class IndexLists
	{
		/// <summary>
		/// Invariant culture keeps numbers free of local separators: [1,2,3] gives "(1,2,3)", and
		/// an empty list gives "()".
		/// </summary>
		internal static string ToString(IEnumerable<int> list) { return "(" + string.Join(",", list.Select(x => x.ToString(CultureInfo.InvariantCulture))) + ")"; }
		/// <summary>
		/// Each inner list is wrapped on its own: [[1,2,3],[3,4,1]] gives "((1,2,3),(3,4,1))".
		/// </summary>
		internal static string ToString(IEnumerable<IEnumerable<int>> lists) { return "(" + string.Join(",", lists.Select(x => ToString(x))) + ")"; }
		/// <summary>
		/// Each number goes through ParserSTEP.DoubleToString, so reals are written the way other
		/// STEP attributes are.
		/// </summary>
		internal static string ToString(IEnumerable<double> list) { return "(" + string.Join(",", list.Select(x => ParserSTEP.DoubleToString(x))) + ")"; }
		internal static string ToString(IEnumerable<IEnumerable<double>> lists) { return "(" + string.Join(",", lists.Select(x => ToString(x))) + ")"; }
		/// <summary>An optional list: "$" when empty.</summary>
		internal static string OptionalToString(List<int> list) { return list.Count == 0 ? "$" : ToString(list); }
		/// <summary>
		/// With no inner lists the attribute is written as "$" (unset), not as "()".
		/// </summary>
		internal static string OptionalToString(List<List<double>> lists) { return lists.Count == 0 ? "$" : ToString(lists); }
		/// <summary>
		/// Splits the field with ParserSTEP.ListItems and parses each item as an invariant integer;
		/// an item that is not an integer makes int.Parse throw.
		/// </summary>
		internal static List<int> Integers(string field) { return ParserSTEP.ListItems(field).Select(x => int.Parse(x, NumberStyles.Integer, CultureInfo.InvariantCulture)).ToList(); }
		/// <summary>
		/// Each item of the outer list is itself a list and goes back through Integers, so
		/// "((1,2,3),(3,4,1))" gives two lists of three.
		/// </summary>
		internal static List<List<int>> IntegerLists(string field) { return ParserSTEP.ListItems(field).Select(x => Integers(x)).ToList(); }
		internal static List<double> Doubles(string field) { return ParserSTEP.ListItems(field).Select(x => double.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture)).ToList(); }
		internal static List<List<double>> DoubleLists(string field) { return ParserSTEP.ListItems(field).Select(x => Doubles(x)).ToList(); }
		/// <summary>An ifcXML list of integers: space separated.</summary>
		internal static string XmlString(IEnumerable<int> list) { return string.Join(" ", list.Select(x => x.ToString(CultureInfo.InvariantCulture))); }
		/// <summary>
		/// Numbers go through BaseClassIfc.XmlDouble, which also writes the other doubles in
		/// ifcXML.
		/// </summary>
		internal static string XmlString(IEnumerable<double> list) { return string.Join(" ", list.Select(x => BaseClassIfc.XmlDouble(x))); }
		/// <summary>
		/// RemoveEmptyEntries skips repeated spaces, so "1  2" gives two numbers, and an empty text
		/// gives an empty list.
		/// </summary>
		internal static List<double> XmlDoubles(string text) { return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToList(); }
		/// <summary>The first three numbers as X, Y and Z of a point or direction: 0, 0 and NaN (an unset Z) where the list ends.</summary>
		internal static void XYZ(List<double> list, out double x, out double y, out double z) { x = list.Count > 0 ? list[0] : 0; y = list.Count > 1 ? list[1] : 0; z = list.Count > 2 ? list[2] : double.NaN; }
		/// <summary>
		/// Same split as XmlDoubles, with invariant integers: "1 2 3" gives [1,2,3].
		/// </summary>
		internal static List<int> XmlIntegers(string text) { return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToList(); }
	}

	/// <summary>
	/// IfcTriangulatedFaceSet: triangles given by one-based indices into the coordinates. In IFC4X3
	/// Closed comes after the coordinates (written by IfcTessellatedFaceSet); before, after the normals.
	/// </summary>
	[Serializable]
	public partial class IfcTriangulatedFaceSet : IfcTessellatedFaceSet
	{
		/// <summary>
		/// One inner list of numbers per normal; when empty, the attribute is written as "$".
		/// </summary>
		internal List<List<double>> mNormals = new List<List<double>>();
		/// <summary>
		/// Each tuple is a triangle of three one-based indices into the coordinate list.
		/// </summary>
		internal List<Tuple<int, int, int>> mCoordIndex = new List<Tuple<int, int, int>>();
		/// <summary>
		/// Optional; when empty, it is written as "$".
		/// </summary>
		internal List<int> mPnIndex = new List<int>();

		/// <summary>
		/// Exposes the live list of triangles typed as IEnumerable, so callers cannot add to it
		/// through this property.
		/// </summary>
		public IEnumerable<Tuple<int, int, int>> CoordIndex { get { return mCoordIndex; } }

		internal IfcTriangulatedFaceSet() : base() { }
		/// <summary>
		/// The inner lists of the normals are copied, so the duplicate does not share them with the
		/// source. Tuples are immutable, so the triangles and indices copy as they stand.
		/// </summary>
		internal IfcTriangulatedFaceSet(DatabaseIfc db, IfcTriangulatedFaceSet s, DuplicateOptions options) : base(db, s, options)
		{
			mClosed = s.mClosed;
			mNormals.AddRange(s.mNormals.Select(x => x.ToList()));
			mCoordIndex.AddRange(s.mCoordIndex);
			mPnIndex.AddRange(s.mPnIndex);
		}
		/// <summary>
		/// Closed keeps its default value; only the coordinates and triangles are set.
		/// </summary>
		public IfcTriangulatedFaceSet(IfcCartesianPointList3D coordinates, IEnumerable<Tuple<int, int, int>> coordIndex) : base(coordinates)
		{
			mCoordIndex.AddRange(coordIndex);
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Before IFC4 nothing is written, and IfcTriangulatedIrregularNetwork appends nothing
			// to that empty result.
			if (release < ReleaseVersion.IFC4)
				return "";
			// IFC4X3 drops Closed from this spot. Earlier releases write the logical, with an
			// unknown value (".U.") written as "$".
			string closed = release == ReleaseVersion.IFC4X3 ? "" : "," + ParserIfc.LogicalToString(mClosed).Replace(".U.", "$");
			// Order: base attributes, normals, Closed, triangles, PnIndex. A single triangle
			// (1,2,3) is written as "((1,2,3))".
			return base.BuildStringSTEP(release) + "," + IndexLists.OptionalToString(mNormals) + closed + "," +
				IndexLists.ToString(mCoordIndex.Select(x => new[] { x.Item1, x.Item2, x.Item3 })) + "," + IndexLists.OptionalToString(mPnIndex);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Normals come before Closed here, matching the order BuildStringSTEP writes.
			mNormals.AddRange(IndexLists.DoubleLists(ParserSTEP.StripField(str, ref pos, len)));
			if (release != ReleaseVersion.IFC4X3)
				mClosed = ParserIfc.StripLogical(str, ref pos, len);
			// Only lists of exactly three indices become triangles: "((1,2,3),(1,2,3,4))" keeps
			// the first and drops the second.
			mCoordIndex.AddRange(IndexLists.IntegerLists(ParserSTEP.StripField(str, ref pos, len)).Where(x => x.Count == 3).Select(x => Tuple.Create(x[0], x[1], x[2])));
			mPnIndex.AddRange(IndexLists.Integers(ParserSTEP.StripField(str, ref pos, len)));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// An unknown Closed is left out of the XML, and ReadXml then leaves Closed as it is.
			if (mClosed != IfcLogicalEnum.UNKNOWN)
				xml.SetAttribute("Closed", Closed ? "true" : "false");
			// Triangles are flattened to one space-separated run: (1,2,3),(3,4,1) gives "1 2 3 3 4
			// 1".
			xml.SetAttribute("CoordIndex", IndexLists.XmlString(mCoordIndex.SelectMany(x => new[] { x.Item1, x.Item2, x.Item3 })));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			if (xml.HasAttribute("Closed"))
				Closed = xml.GetAttribute("Closed") == "true";
			List<int> indices = IndexLists.XmlIntegers(xml.GetAttribute("CoordIndex"));
			// Numbers are read in threes, and a tail of one or two is dropped: seven numbers give
			// two triangles.
			for (int i = 0; i + 2 < indices.Count; i += 3)
				mCoordIndex.Add(Tuple.Create(indices[i], indices[i + 1], indices[i + 2]));
		}
	}

	/// <summary>IfcTriangulatedIrregularNetwork: a triangulated terrain; each triangle has a flag (-1 and -2 mark triangles left out of the surface).</summary>
	[Serializable, VersionAdded(ReleaseVersion.IFC4X1)]
	public partial class IfcTriangulatedIrregularNetwork : IfcTriangulatedFaceSet
	{
		/// <summary>
		/// One flag per triangle, in the order of CoordIndex.
		/// </summary>
		internal List<int> mFlags = new List<int>();

		internal IfcTriangulatedIrregularNetwork() : base() { }
		internal IfcTriangulatedIrregularNetwork(DatabaseIfc db, IfcTriangulatedIrregularNetwork s, DuplicateOptions options) : base(db, s, options) { mFlags.AddRange(s.mFlags); }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			string result = base.BuildStringSTEP(release);
			// Flags are appended only from IFC4X1 on, and only when the base wrote something.
			return release < ReleaseVersion.IFC4X1 || string.IsNullOrEmpty(result) ? result : result + "," + IndexLists.ToString(mFlags);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Flags are the last attribute, read after all of IfcTriangulatedFaceSet's attributes.
			mFlags.AddRange(IndexLists.Integers(ParserSTEP.StripField(str, ref pos, len)));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("Flags", IndexLists.XmlString(mFlags));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mFlags.AddRange(IndexLists.XmlIntegers(xml.GetAttribute("Flags")));
		}
	}

	/// <summary>IfcPolygonalFaceSet: polygonal faces (with or without voids) given by one-based indices into the coordinates.</summary>
	[Serializable]
	public partial class IfcPolygonalFaceSet : IfcTessellatedFaceSet
	{
		/// <summary>
		/// The faces, each holding its own one-based indices into the coordinates.
		/// </summary>
		internal LIST<IfcIndexedPolygonalFace> mFaces = new LIST<IfcIndexedPolygonalFace>();
		internal List<int> mPnIndex = new List<int>();
		public LIST<IfcIndexedPolygonalFace> Faces { get { return mFaces; } }

		internal IfcPolygonalFaceSet() : base() { }
		/// <summary>
		/// Faces are duplicated through the factory and not shared with the source, while the
		/// optional indices are copied as numbers.
		/// </summary>
		internal IfcPolygonalFaceSet(DatabaseIfc db, IfcPolygonalFaceSet s, DuplicateOptions options) : base(db, s, options)
		{
			mClosed = s.mClosed;
			mFaces.AddRange(s.mFaces.Select(x => db.Factory.Duplicate(x, options)));
			mPnIndex.AddRange(s.mPnIndex);
		}
		public IfcPolygonalFaceSet(IfcCartesianPointList3D coordinates, IEnumerable<IfcIndexedPolygonalFace> faces) : base(coordinates)
		{
			mFaces.AddRange(faces);
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (release < ReleaseVersion.IFC4)
				return "";
			string closed = release == ReleaseVersion.IFC4X3 ? "" : "," + ParserIfc.LogicalToString(mClosed).Replace(".U.", "$");
			// Faces are written as references: faces with StepIds 5 and 6 give "(#5,#6)". Order:
			// base attributes, Closed (before IFC4X3), faces, PnIndex.
			return base.BuildStringSTEP(release) + closed + ",(" + string.Join(",", mFaces.Select(x => "#" + x.StepId)) + ")," + IndexLists.OptionalToString(mPnIndex);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			if (release != ReleaseVersion.IFC4X3)
				mClosed = ParserIfc.StripLogical(str, ref pos, len);
			// Face references resolve through the dictionary of entities read so far.
			mFaces.AddRange(ParserIfc.StripListLink<IfcIndexedPolygonalFace>(str, ref pos, len, dictionary));
			mPnIndex.AddRange(IndexLists.Integers(ParserSTEP.StripField(str, ref pos, len)));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			if (mClosed != IfcLogicalEnum.UNKNOWN)
				xml.SetAttribute("Closed", Closed ? "true" : "false");
			AppendXml(xml, "Faces", mFaces, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			if (xml.HasAttribute("Closed"))
				Closed = xml.GetAttribute("Closed") == "true";
			mFaces.AddRange(ReadXmlList<IfcIndexedPolygonalFace>(xml, "Faces"));
		}
		/// <summary>
		/// Adds to the base's matches whatever each face yields for T.
		/// </summary>
		protected override List<T> Extract<T>(Type type)
		{
			List<T> result = base.Extract<T>(type);
			foreach (IfcIndexedPolygonalFace face in mFaces)
				result.AddRange(face.Extract<T>());
			return result;
		}
		protected override bool DisposeWorker(bool children)
		{
			// Only when children are disposed as well; it loops over a copy of the face list.
			if (children)
				foreach (IfcIndexedPolygonalFace face in mFaces.ToList())
					face.Dispose(children);
			return base.DisposeWorker(children);
		}
	}

	/// <summary>IfcIndexedPolygonalFace: a face of a polygonal face set, by one-based indices into its coordinates.</summary>
	[Serializable]
	public partial class IfcIndexedPolygonalFace : IfcTessellatedItem
	{
		/// <summary>
		/// The face's outer boundary, as one-based indices into the face set's coordinates.
		/// </summary>
		internal List<int> mCoordIndex = new List<int>();
		public List<int> CoordIndex { get { return mCoordIndex; } }

		internal IfcIndexedPolygonalFace() : base() { }
		internal IfcIndexedPolygonalFace(DatabaseIfc db, IfcIndexedPolygonalFace f, DuplicateOptions options) : base(db, f, options) { mCoordIndex.AddRange(f.mCoordIndex); }
		public IfcIndexedPolygonalFace(DatabaseIfc db, IEnumerable<int> coordIndex) : base(db) { mCoordIndex.AddRange(coordIndex); }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Empty before IFC4, and IfcIndexedPolygonalFaceWithVoids then appends nothing.
			return release < ReleaseVersion.IFC4 ? "" : base.BuildStringSTEP(release) + "," + IndexLists.ToString(mCoordIndex);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mCoordIndex.AddRange(IndexLists.Integers(ParserSTEP.StripField(str, ref pos, len)));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("CoordIndex", IndexLists.XmlString(mCoordIndex));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mCoordIndex.AddRange(IndexLists.XmlIntegers(xml.GetAttribute("CoordIndex")));
		}
	}

	/// <summary>IfcIndexedPolygonalFaceWithVoids: a polygonal face with holes, each a list of one-based indices.</summary>
	[Serializable]
	public partial class IfcIndexedPolygonalFaceWithVoids : IfcIndexedPolygonalFace
	{
		/// <summary>
		/// Each inner list is one hole, given as one-based indices.
		/// </summary>
		internal List<List<int>> mInnerCoordIndices = new List<List<int>>();
		public IEnumerable<List<int>> InnerCoordIndices { get { return mInnerCoordIndices; } }

		internal IfcIndexedPolygonalFaceWithVoids() : base() { }
		/// <summary>
		/// Each hole list is copied, so the duplicate does not share it with the source.
		/// </summary>
		internal IfcIndexedPolygonalFaceWithVoids(DatabaseIfc db, IfcIndexedPolygonalFaceWithVoids f, DuplicateOptions options) : base(db, f, options)
		{
			mInnerCoordIndices.AddRange(f.mInnerCoordIndices.Select(x => x.ToList()));
		}
		public IfcIndexedPolygonalFaceWithVoids(DatabaseIfc db, IEnumerable<int> coordIndex, IEnumerable<List<int>> innerCoordIndices) : base(db, coordIndex)
		{
			mInnerCoordIndices.AddRange(innerCoordIndices.Select(x => x.ToList()));
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			string result = base.BuildStringSTEP(release);
			// Holes are appended only when the base wrote something (IFC4 onwards).
			return string.IsNullOrEmpty(result) ? result : result + "," + IndexLists.ToString(mInnerCoordIndices);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mInnerCoordIndices.AddRange(IndexLists.IntegerLists(ParserSTEP.StripField(str, ref pos, len)));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// Holes are separated by commas and the indices within each by spaces:
			// [[1,2,3],[4,5,6]] gives "1 2 3,4 5 6".
			xml.SetAttribute("InnerCoordIndices", string.Join(",", mInnerCoordIndices.Select(x => IndexLists.XmlString(x))));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// Splits back on commas, then on spaces; an empty segment between commas is skipped.
			mInnerCoordIndices.AddRange(xml.GetAttribute("InnerCoordIndices").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => IndexLists.XmlIntegers(x)));
		}
	}

	/// <summary>IfcPresentationItem: a resource of presentation (colours, textures, maps).</summary>
	[Serializable]
	public abstract partial class IfcPresentationItem : BaseClassIfc
	{
		protected IfcPresentationItem() : base() { }
		protected IfcPresentationItem(DatabaseIfc db) : base(db) { }
		/// <summary>
		/// The options are not passed on; the base gets only the database and the source.
		/// </summary>
		protected IfcPresentationItem(DatabaseIfc db, IfcPresentationItem p, DuplicateOptions options) : base(db, p) { }
	}

	/// <summary>IfcColourRgbList: colours as red, green and blue ratios from 0 to 1.</summary>
	[Serializable]
	public partial class IfcColourRgbList : IfcPresentationItem
	{
		/// <summary>
		/// Each tuple holds the red, green and blue ratios of one colour.
		/// </summary>
		internal List<Tuple<double, double, double>> mColourList = new List<Tuple<double, double, double>>();

		internal IfcColourRgbList() : base() { }
		internal IfcColourRgbList(DatabaseIfc db, IfcColourRgbList l, DuplicateOptions options) : base(db, l, options) { mColourList.AddRange(l.mColourList); }

		/// <summary>The colours, each ratio scaled to 0–255.</summary>
		internal List<Color> GetColours()
		{
			// Color.FromArgb with three arguments gives fully opaque colours (alpha 255).
			return mColourList.Select(x => Color.FromArgb(IfcColourRgb.channel(x.Item1), IfcColourRgb.channel(x.Item2), IfcColourRgb.channel(x.Item3))).ToList();
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (release < ReleaseVersion.IFC4)
				return "";
			// Written as one nested list of triples, "((r,g,b),…)", one triple per colour.
			return base.BuildStringSTEP(release) + "," + IndexLists.ToString(mColourList.Select(x => new[] { x.Item1, x.Item2, x.Item3 }));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Only items with exactly three numbers become colours; any others are dropped.
			mColourList.AddRange(IndexLists.DoubleLists(ParserSTEP.StripField(str, ref pos, len)).Where(x => x.Count == 3).Select(x => Tuple.Create(x[0], x[1], x[2])));
		}
	}

	/// <summary>IfcIndexedColourMap: a colour (one-based index into Colours) per face of a tessellated face set.</summary>
	[Serializable]
	public partial class IfcIndexedColourMap : IfcPresentationItem
	{
		internal IfcTessellatedFaceSet mMappedTo = null;
		/// <summary>
		/// NaN means no opacity is set; it is written through DoubleOptionalToString.
		/// </summary>
		internal double mOpacity = double.NaN;
		internal IfcColourRgbList mColours = null;
		/// <summary>
		/// One entry per face, each a one-based index into Colours.
		/// </summary>
		internal List<int> mColourIndex = new List<int>();

		/// <summary>The face set coloured: it gets this map as its HasColours.</summary>
		public IfcTessellatedFaceSet MappedTo
		{
			get { return mMappedTo; }
			set
			{
				// The old face set loses its HasColours only if it still points at this map, so a
				// link already taken over by another map stays.
				if (mMappedTo != null && mMappedTo.mHasColours == this)
					mMappedTo.mHasColours = null;
				mMappedTo = value;
				if (value != null)
					value.mHasColours = this;
			}
		}
		public IfcColourRgbList Colours { get { return mColours; } set { mColours = value; } }

		internal IfcIndexedColourMap() : base() { }
		internal IfcIndexedColourMap(DatabaseIfc db, IfcIndexedColourMap m, DuplicateOptions options) : base(db, m, options)
		{
			// Assigning through MappedTo makes the duplicated face set point back at this map.
			MappedTo = db.Factory.Duplicate(m.mMappedTo, options);
			mOpacity = m.mOpacity;
			mColours = db.Factory.Duplicate(m.mColours, options);
			mColourIndex.AddRange(m.mColourIndex);
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (release < ReleaseVersion.IFC4)
				return "";
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mMappedTo) + "," + ParserSTEP.DoubleOptionalToString(mOpacity) + "," +
				ParserSTEP.ObjToLinkString(mColours) + "," + IndexLists.ToString(mColourIndex);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Uses the setter, so reading a file also sets the face set's HasColours.
			MappedTo = ParserIfc.StripLink<IfcTessellatedFaceSet>(str, ref pos, len, dictionary);
			mOpacity = ParserSTEP.StripDouble(str, ref pos, len);
			mColours = ParserIfc.StripLink<IfcColourRgbList>(str, ref pos, len, dictionary);
			mColourIndex.AddRange(IndexLists.Integers(ParserSTEP.StripField(str, ref pos, len)));
		}
	}

	/// <summary>IfcTextureCoordinate: how textures (Maps, surface textures) are laid on a geometry.</summary>
	[Serializable]
	public abstract partial class IfcTextureCoordinate : IfcPresentationItem
	{
		/// <summary>
		/// The maps this coordinate applies to, duplicated through the factory when copied.
		/// </summary>
		internal LIST<IfcPresentationItem> mMaps = new LIST<IfcPresentationItem>();

		protected IfcTextureCoordinate() : base() { }
		protected IfcTextureCoordinate(DatabaseIfc db, IfcTextureCoordinate t, DuplicateOptions options) : base(db, t, options)
		{
			mMaps.AddRange(t.mMaps.Select(x => db.Factory.Duplicate(x, options)));
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (release < ReleaseVersion.IFC4)
				return "";
			// Any "$" from ListToString becomes "()", so an empty list is written as an empty
			// aggregate rather than as unset.
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mMaps).Replace("$", "()");
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mMaps.AddRange(ParserIfc.StripListLink<IfcPresentationItem>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcTextureMap: texture vertices (Vertices) for the corners of a face (MappedTo), which lists the map in its HasTextureMaps.</summary>
	[Serializable]
	public partial class IfcTextureMap : IfcTextureCoordinate
	{
		/// <summary>
		/// The texture vertices, one per corner of the mapped face.
		/// </summary>
		internal LIST<IfcPresentationItem> mVertices = new LIST<IfcPresentationItem>();
		internal IfcFace mMappedTo = null;

		public IfcFace MappedTo
		{
			get { return mMappedTo; }
			// Moving the map removes it from the old face's HasTextureMaps and adds it to the new
			// one's; null on either side is skipped.
			set { mMappedTo?.HasTextureMaps.Remove(this); mMappedTo = value; value?.HasTextureMaps.Add(this); }
		}

		internal IfcTextureMap() : base() { }
		internal IfcTextureMap(DatabaseIfc db, IfcTextureMap m, DuplicateOptions options) : base(db, m, options)
		{
			mVertices.AddRange(m.mVertices.Select(x => db.Factory.Duplicate(x, options)));
			// Set through MappedTo, so the duplicated face lists this map in its HasTextureMaps.
			MappedTo = db.Factory.Duplicate(m.mMappedTo, options);
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			string result = base.BuildStringSTEP(release);
			// Appends vertices and face only when the base wrote something; an empty vertex list
			// is written as "()".
			return string.IsNullOrEmpty(result) ? result : result + "," + ParserIfc.ListToString(mVertices).Replace("$", "()") + "," + ParserSTEP.ObjToLinkString(mMappedTo);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mVertices.AddRange(ParserIfc.StripListLink<IfcPresentationItem>(str, ref pos, len, dictionary));
			MappedTo = ParserIfc.StripLink<IfcFace>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcIndexedTextureMap: texture coordinates (TexCoords) for a tessellated face set, which lists the map in its HasTextures.</summary>
	[Serializable]
	public abstract partial class IfcIndexedTextureMap : IfcTextureCoordinate
	{
		internal IfcTessellatedFaceSet mMappedTo = null;
		internal IfcPresentationItem mTexCoords = null;

		public IfcTessellatedFaceSet MappedTo
		{
			get { return mMappedTo; }
			// Same back-link rule as IfcTextureMap, but on the face set's mHasTextures.
			set { mMappedTo?.mHasTextures.Remove(this); mMappedTo = value; value?.mHasTextures.Add(this); }
		}

		protected IfcIndexedTextureMap() : base() { }
		protected IfcIndexedTextureMap(DatabaseIfc db, IfcIndexedTextureMap m, DuplicateOptions options) : base(db, m, options)
		{
			MappedTo = db.Factory.Duplicate(m.mMappedTo, options);
			mTexCoords = db.Factory.Duplicate(m.mTexCoords, options);
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			string result = base.BuildStringSTEP(release);
			// Appends the face set and TexCoords only when the base wrote something, that is from
			// IFC4 on.
			return string.IsNullOrEmpty(result) ? result : result + "," + ParserSTEP.ObjToLinkString(mMappedTo) + "," + ParserSTEP.ObjToLinkString(mTexCoords);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Uses the setter, so parsing adds this map to the face set's mHasTextures.
			MappedTo = ParserIfc.StripLink<IfcTessellatedFaceSet>(str, ref pos, len, dictionary);
			mTexCoords = ParserIfc.StripLink<IfcPresentationItem>(str, ref pos, len, dictionary);
		}
	}
}
