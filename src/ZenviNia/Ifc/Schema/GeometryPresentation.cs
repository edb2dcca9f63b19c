/*
 * Defines the IFC presentation and representation items that carry geometry: geometric sets, text
 * literals, planar extents, annotation fill areas, shell- and face-based surface models,
 * representation maps and mapped items, styled items and presentation layer assignments. Each
 * class follows one pattern. A duplicating constructor copies linked entities through
 * db.Factory.Duplicate with the caller's options. BuildStringSTEP appends the class's attributes,
 * comma separated, after the base text, and parse reads them back in that same order. Geometry
 * members turn items into Rhino curves, Breps, meshes or bounding boxes. Styled items and layer
 * assignments keep back-links on the items they hold (mStyledByItem, LayerAssignment) in step with
 * their own fields.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcLayeredItem: what a presentation layer holds (representations and their items).</summary>
	public interface IfcLayeredItem : IBaseClassIfc { }

	/// <summary>IfcGeometricSet: points, curves and surfaces as a set.</summary>
	[Serializable]
	public partial class IfcGeometricSet : IfcGeometricRepresentationItem
	{
		/// <summary>
		/// Elements may be of any select type, but CollectGeometry draws geometry only from those
		/// that are representation items.
		/// </summary>
		internal SET<IfcGeometricSetSelect> mElements = new SET<IfcGeometricSetSelect>();
		public SET<IfcGeometricSetSelect> Elements { get { return mElements; } }

		internal IfcGeometricSet() : base() { }
		/// <summary>
		/// Each element is duplicated with the same options object, so a DuplicateCache held by
		/// those options is shared by every element copied here.
		/// </summary>
		internal IfcGeometricSet(DatabaseIfc db, IfcGeometricSet s, DuplicateOptions options) : base(db, s, options) { mElements.AddRange(s.mElements.Select(x => db.Factory.Duplicate(x, options))); }

		/// <summary>The geometry of every element that has some (null when none has).</summary>
		internal override List<GeometryBase> CollectGeometry(GeometryGenerateOptions options, ref int idxCrv)
		{
			// Collects each element's list into one; elements whose CollectGeometry yields null
			// are skipped, and idxCrv is passed on by reference so every child's increments add to
			// the caller's counter.
			List<GeometryBase> result = new List<GeometryBase>();
			// OfType drops null entries as well as elements that are not representation items.
			foreach (IfcRepresentationItem item in mElements.OfType<IfcRepresentationItem>())
			{
				List<GeometryBase> geometry = item.CollectGeometry(options, ref idxCrv);
				if (geometry != null)
					result.AddRange(geometry);
			}
			return result;
		}
		/// <summary>
		/// The element list is written last, after the base attributes; parse must read it at the
		/// same position.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mElements); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mElements.AddRange(ParserIfc.StripListLink<IfcGeometricSetSelect>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcGeometricCurveSet: a geometric set of points and curves only.</summary>
	[Serializable]
	public partial class IfcGeometricCurveSet : IfcGeometricSet
	{
		internal IfcGeometricCurveSet() : base() { }
		/// <summary>
		/// The curve set adds no attributes, so duplication, writing and parsing all come from
		/// IfcGeometricSet.
		/// </summary>
		internal IfcGeometricCurveSet(DatabaseIfc db, IfcGeometricCurveSet s, DuplicateOptions options) : base(db, s, options) { }
	}

	/// <summary>
	/// RIGHT is the value a text literal takes when none is given or parsed.
	/// </summary>
	public enum IfcTextPath { LEFT, RIGHT, UP, DOWN }

	/// <summary>IfcTextLiteral: a text placed by Placement, written along Path.</summary>
	[Serializable]
	public partial class IfcTextLiteral : IfcGeometricRepresentationItem
	{
		/// <summary>
		/// An empty literal is still written as a quoted empty string, never as an unset value.
		/// </summary>
		internal string mLiteral = "";
		internal IfcAxis2Placement mPlacement = null;
		internal IfcTextPath mPath = IfcTextPath.RIGHT;

		public IfcAxis2Placement Placement { get { return mPlacement; } set { mPlacement = value; } }

		internal IfcTextLiteral() : base() { }
		internal IfcTextLiteral(DatabaseIfc db, IfcTextLiteral t, DuplicateOptions options) : base(db, t, options)
		{
			mLiteral = t.mLiteral;
			// Only the placement is a linked entity and so is duplicated into db; the literal and
			// path are copied as values.
			mPlacement = db.Factory.Duplicate(t.mPlacement, options);
			mPath = t.mPath;
		}

		/// <summary>The box of the text's insertion point.</summary>
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			// With no placement there is no position to report, so an empty box is returned.
			if (mPlacement == null)
				return BoundingBox.Empty;
			// The box has no size: the text's own width and height are not measured, only its
			// insertion point is used.
			Point3d origin = mPlacement.Plane().Origin;
			return new BoundingBox(origin, origin);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Attribute order is literal, placement, path; the literal is encoded and wrapped in
			// quotes, and the placement is written as a link.
			return base.BuildStringSTEP(release) + ",'" + ParserSTEP.Encode(mLiteral) + "'," + ParserSTEP.ObjToLinkString(mPlacement) + "," + ParserIfc.EnumToString(mPath);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mLiteral = ParserIfc.StripText(str, ref pos, len);
			mPlacement = ParserIfc.StripLink<IfcAxis2Placement>(str, ref pos, len, dictionary);
			// RIGHT is passed to StripEnum as the default, matching the field's initial value.
			mPath = ParserIfc.StripEnum(str, ref pos, len, IfcTextPath.RIGHT);
		}
	}

	/// <summary>IfcPlanarExtent: a size in X and Y.</summary>
	[Serializable]
	public partial class IfcPlanarExtent : IfcGeometricRepresentationItem
	{
		/// <summary>
		/// Both sizes start at 0 until set or parsed.
		/// </summary>
		internal double mSizeInX = 0, mSizeInY = 0;
		public double SizeInX { get { return mSizeInX; } set { mSizeInX = value; } }
		public double SizeInY { get { return mSizeInY; } set { mSizeInY = value; } }

		internal IfcPlanarExtent() : base() { }
		internal IfcPlanarExtent(DatabaseIfc db, IfcPlanarExtent e, DuplicateOptions options) : base(db, e, options) { mSizeInX = e.mSizeInX; mSizeInY = e.mSizeInY; }
		/// <summary>
		/// Sizes are written as X then Y, the order parse reads them.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleToString(mSizeInX) + "," + ParserSTEP.DoubleToString(mSizeInY); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSizeInX = ParserSTEP.StripDouble(str, ref pos, len);
			mSizeInY = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcTextLiteralWithExtent: a text within a box (Extent) aligned by BoxAlignment ("top-left" …).</summary>
	[Serializable]
	public partial class IfcTextLiteralWithExtent : IfcTextLiteral
	{
		internal IfcPlanarExtent mExtent = null;
		/// <summary>
		/// The default alignment puts the placement at the box's bottom-left corner, giving offsets
		/// of 0 in GetBoundingBox.
		/// </summary>
		internal string mBoxAlignment = "bottom-left";

		internal IfcTextLiteralWithExtent() : base() { }
		internal IfcTextLiteralWithExtent(DatabaseIfc db, IfcTextLiteralWithExtent t, DuplicateOptions options) : base(db, t, options)
		{
			// The extent is a linked entity and is duplicated; the alignment is a plain string
			// copy.
			mExtent = db.Factory.Duplicate(t.mExtent, options);
			mBoxAlignment = t.mBoxAlignment;
		}
		/// <summary>The box of the text's extent in its placement (its alignment corner at the placement).</summary>
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			// Without both a placement and an extent, the result falls back to the inherited
			// insertion-point box.
			if (mPlacement == null || mExtent == null)
				return base.GetBoundingBox(accurate, tol);
			Plane plane = mPlacement.Plane();
			// The alignment is split at '-' into words; for example "top-right" gives
			// {"top","right"}, and "center" gives {"center"}.
			string[] parts = mBoxAlignment.Split('-');
			// The X offset moves the box left so the placement sits on the named corner. For a 4
			// by 2 extent, "right" gives x0 = -4, "center" gives -2 and anything else gives 0.
			double x0 = parts.Contains("right") ? -mExtent.SizeInX : parts.Contains("center") ? -mExtent.SizeInX / 2 : 0;
			// The Y offset follows the same idea. With a 4 by 2 extent, "top-right" gives y0 = -2,
			// so the corners are (-4,-2), (0,-2), (-4,0) and (0,0). The bare "center" or any
			// "middle" word gives -1, and "bottom-left" gives 0.
			double y0 = parts.Contains("top") ? -mExtent.SizeInY : mBoxAlignment == "center" || parts.Contains("middle") ? -mExtent.SizeInY / 2 : 0;
			// The four corners are mapped through plane.PointAt, so a rotated placement is
			// honoured, and the returned box is the world-aligned box around them.
			return new BoundingBox(new Point3d[] { plane.PointAt(x0, y0), plane.PointAt(x0 + mExtent.SizeInX, y0), plane.PointAt(x0, y0 + mExtent.SizeInY), plane.PointAt(x0 + mExtent.SizeInX, y0 + mExtent.SizeInY) });
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The extent is written as a link, then the alignment as a quoted encoded string,
			// matching parse.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mExtent) + ",'" + ParserSTEP.Encode(mBoxAlignment) + "'";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mExtent = ParserIfc.StripLink<IfcPlanarExtent>(str, ref pos, len, dictionary);
			mBoxAlignment = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcAnnotationFillArea: an area bounded by a curve, less inner curves.</summary>
	[Serializable]
	public partial class IfcAnnotationFillArea : IfcGeometricRepresentationItem
	{
		internal IfcCurve mOuterBoundary = null;
		/// <summary>
		/// Inner boundaries are the holes cut from the area bounded by the outer curve.
		/// </summary>
		internal SET<IfcCurve> mInnerBoundaries = new SET<IfcCurve>();

		public IfcCurve OuterBoundary { get { return mOuterBoundary; } set { mOuterBoundary = value; } }

		internal IfcAnnotationFillArea() : base() { }
		internal IfcAnnotationFillArea(DatabaseIfc db, IfcAnnotationFillArea a, DuplicateOptions options) : base(db, a, options)
		{
			mOuterBoundary = db.Factory.Duplicate(a.mOuterBoundary, options);
			// Outer and inner curves are each duplicated into db with the same options.
			mInnerBoundaries.AddRange(a.mInnerBoundaries.Select(x => db.Factory.Duplicate(x, options)));
		}
		/// <summary>The boundary curves (the outer first).</summary>
		internal override List<GeometryBase> CollectGeometry(GeometryGenerateOptions options, ref int idxCrv)
		{
			// Builds an array with the outer boundary first, so in the result the outer curve
			// comes before the holes; a null outer boundary or null inner entries are skipped.
			List<GeometryBase> result = new List<GeometryBase>();
			foreach (IfcCurve curve in new IfcCurve[] { mOuterBoundary }.Concat(mInnerBoundaries).Where(x => x != null))
			{
				// Conversion uses both the model tolerance and the deviation tolerance from the
				// options.
				Curve c = curve.ToRhinoCurve(options.Tolerance, options.DeviationTolerance);
				// A curve that fails to convert adds nothing to the list but increments idxCrv, so
				// the caller's counter records the failure.
				if (c != null)
					result.Add(c);
				else
					idxCrv++;
			}
			// Returns null rather than an empty list when no boundary converted.
			return result.Count == 0 ? null : result;
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mOuterBoundary) + "," + ParserIfc.ListToString(mInnerBoundaries); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mOuterBoundary = ParserIfc.StripLink<IfcCurve>(str, ref pos, len, dictionary);
			mInnerBoundaries.AddRange(ParserIfc.StripListLink<IfcCurve>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcShellBasedSurfaceModel: surfaces given by open or closed shells.</summary>
	[Serializable]
	public partial class IfcShellBasedSurfaceModel : IfcGeometricRepresentationItem
	{
		/// <summary>
		/// The shells are held as a set; only those that are representation items take part in
		/// CreateBrep and GetBoundingBox.
		/// </summary>
		internal SET<IfcShell> mSbsmBoundary = new SET<IfcShell>();
		public SET<IfcShell> SbsmBoundary { get { return mSbsmBoundary; } }

		internal IfcShellBasedSurfaceModel() : base() { }
		internal IfcShellBasedSurfaceModel(DatabaseIfc db, IfcShellBasedSurfaceModel m, DuplicateOptions options) : base(db, m, options) { mSbsmBoundary.AddRange(m.mSbsmBoundary.Select(x => db.Factory.Duplicate(x, options))); }
		/// <summary>
		/// The model context is taken from the shell, so the shell must not be null.
		/// </summary>
		public IfcShellBasedSurfaceModel(IfcShell shell) : base(shell.ModelContext) { mSbsmBoundary.Add(shell); }

		/// <summary>The shells' Breps joined into one (null when none has one).</summary>
		internal override Brep CreateBrep(GeometryGenerateOptions options)
		{
			// The first non-null Brep becomes the result, and each later one is appended into it.
			// Shells that yield no Brep are skipped, and null is returned if none yields one.
			Brep result = null;
			foreach (IfcRepresentationItem shell in mSbsmBoundary.OfType<IfcRepresentationItem>())
			{
				Brep brep = shell.CreateBrep(options);
				if (brep == null)
					continue;
				if (result == null)
					result = brep;
				else
					result.Append(brep);
			}
			return result;
		}
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			// Starts from an empty box and unions in each shell's box, so a model with no shells
			// reports an empty box.
			BoundingBox box = BoundingBox.Empty;
			foreach (IfcRepresentationItem shell in mSbsmBoundary.OfType<IfcRepresentationItem>())
				box.Union(shell.GetBoundingBox(accurate, tol));
			return box;
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mSbsmBoundary); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSbsmBoundary.AddRange(ParserIfc.StripListLink<IfcShell>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcFaceBasedSurfaceModel: surfaces given by connected face sets.</summary>
	[Serializable]
	public partial class IfcFaceBasedSurfaceModel : IfcGeometricRepresentationItem
	{
		internal SET<IfcConnectedFaceSet> mFbsmFaces = new SET<IfcConnectedFaceSet>();

		internal IfcFaceBasedSurfaceModel() : base() { }
		internal IfcFaceBasedSurfaceModel(DatabaseIfc db, IfcFaceBasedSurfaceModel m, DuplicateOptions options) : base(db, m, options) { mFbsmFaces.AddRange(m.mFbsmFaces.Select(x => db.Factory.Duplicate(x, options))); }
		/// <summary>
		/// The model context is taken from the face set, so the face set must not be null.
		/// </summary>
		public IfcFaceBasedSurfaceModel(IfcConnectedFaceSet faces) : base(faces.ModelContext) { mFbsmFaces.Add(faces); }

		/// <summary>The face sets' meshes joined into one (null when none has one).</summary>
		protected override Mesh getMeshWorker(GeometryGenerateOptions options)
		{
			// Meshes each face set with a MeshingParameters whose Tolerance is the options'
			// deviation tolerance. The first mesh produced becomes the result and later ones are
			// appended to it. Face sets that produce no mesh are skipped, and null is returned if
			// none produces one.
			Mesh result = null;
			foreach (IfcConnectedFaceSet faces in mFbsmFaces)
			{
				Mesh mesh = faces.ToMesh(new MeshingParameters() { Tolerance = options.DeviationTolerance });
				if (mesh == null)
					continue;
				if (result == null)
					result = mesh;
				else
					result.Append(mesh);
			}
			return result;
		}
		/// <summary>
		/// Geometry for this model is produced by CreateMesh rather than as a Brep.
		/// </summary>
		internal override GeometryBase CreateGeometry(GeometryGenerateOptions options) { return CreateMesh(options); }
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			BoundingBox box = BoundingBox.Empty;
			// Unions each face set's box into one box that starts empty.
			foreach (IfcConnectedFaceSet faces in mFbsmFaces)
				box.Union(faces.GetBoundingBox(accurate, tol));
			return box;
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mFbsmFaces); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mFbsmFaces.AddRange(ParserIfc.StripListLink<IfcConnectedFaceSet>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcTessellatedItem: an item of indexed polygons (face sets and their faces).</summary>
	[Serializable]
	public abstract partial class IfcTessellatedItem : IfcGeometricRepresentationItem
	{
		/// <summary>
		/// The abstract base adds no attributes; its constructors only pass through to the base.
		/// </summary>
		protected IfcTessellatedItem() : base() { }
		protected IfcTessellatedItem(DatabaseIfc db) : base(db) { }
		protected IfcTessellatedItem(DatabaseIfc db, IfcTessellatedItem t, DuplicateOptions options) : base(db, t, options) { }
	}

	/// <summary>IfcRepresentationMap: a representation defined once (about MappingOrigin) and mapped by items.</summary>
	[Serializable]
	public partial class IfcRepresentationMap : BaseClassIfc
	{
		/// <summary>
		/// The origin is the frame the mapped representation is defined in;
		/// IfcMappedItem.MappingTransform inverts it.
		/// </summary>
		internal IfcAxis2Placement mMappingOrigin = null;
		internal IfcShapeModel mMappedRepresentation = null;

		public IfcAxis2Placement MappingOrigin { get { return mMappingOrigin; } set { mMappingOrigin = value; } }
		public IfcShapeModel MappedRepresentation { get { return mMappedRepresentation; } set { mMappedRepresentation = value; } }

		internal IfcRepresentationMap() : base() { }
		/// <summary>
		/// The origin and the representation are each duplicated into db with the given options.
		/// </summary>
		internal IfcRepresentationMap(DatabaseIfc db, IfcRepresentationMap m, DuplicateOptions options) : base(db, m)
		{
			mMappingOrigin = db.Factory.Duplicate(m.mMappingOrigin, options);
			mMappedRepresentation = db.Factory.Duplicate(m.mMappedRepresentation, options);
		}
		/// <summary>
		/// The origin and representation are stored as given, not duplicated; the model context
		/// comes from the representation.
		/// </summary>
		public IfcRepresentationMap(IfcAxis2Placement origin, IfcShapeModel representation) : base(representation.ModelContext) { mMappingOrigin = origin; mMappedRepresentation = representation; }
		/// <summary>A map about the model's XY plane placement.</summary>
		public IfcRepresentationMap(IfcShapeModel representation) : this(representation.ModelContext.Factory.XYPlanePlacement, representation) { }

		/// <summary>
		/// The origin is written before the representation, the order parse expects.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mMappingOrigin) + "," + ParserSTEP.ObjToLinkString(mMappedRepresentation); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mMappingOrigin = ParserIfc.StripLink<IfcAxis2Placement>(str, ref pos, len, dictionary);
			mMappedRepresentation = ParserIfc.StripLink<IfcShapeModel>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcMappedItem: a representation map placed by a transformation (MappingTarget).</summary>
	[Serializable]
	public partial class IfcMappedItem : IfcRepresentationItem
	{
		internal IfcRepresentationMap mMappingSource = null;
		/// <summary>
		/// The target places the mapped representation in the model; a null target is treated as
		/// identity by MappingTransform.
		/// </summary>
		internal IfcCartesianTransformationOperator mMappingTarget = null;

		public IfcRepresentationMap MappingSource { get { return mMappingSource; } set { mMappingSource = value; } }
		public IfcCartesianTransformationOperator MappingTarget { get { return mMappingTarget; } set { mMappingTarget = value; } }

		internal IfcMappedItem() : base() { }
		internal IfcMappedItem(DatabaseIfc db, IfcMappedItem m, DuplicateOptions options) : base(db, m, options)
		{
			mMappingSource = db.Factory.Duplicate(m.mMappingSource, options);
			mMappingTarget = db.Factory.Duplicate(m.mMappingTarget, options);
		}
		/// <summary>
		/// Source and target are stored as given; the model context comes from the source.
		/// </summary>
		public IfcMappedItem(IfcRepresentationMap source, IfcCartesianTransformationOperator target) : base(source.ModelContext) { mMappingSource = source; mMappingTarget = target; }

		/// <summary>The transform from the mapped representation to the model: from the map's origin to the target.</summary>
		internal Transform MappingTransform()
		{
			// Rhino applies the right-hand transform first, so geometry is first taken out of the
			// origin frame and then placed by the target. For example, an origin at (1,0,0) and an
			// identity target move a representation point at (1,0,0) to (0,0,0).
			Transform target = mMappingTarget == null ? Transform.Identity : mMappingTarget.Transform();
			Transform origin = mMappingSource?.MappingOrigin == null ? Transform.Identity : mMappingSource.MappingOrigin.Transform();
			// An origin that cannot be inverted is replaced by identity, so the mapping still
			// yields the target alone.
			if (!origin.TryGetInverse(out Transform fromOrigin))
				fromOrigin = Transform.Identity;
			return target * fromOrigin;
		}
		/// <summary>The mapped representation's geometry, moved into place (null when it has none).</summary>
		internal override List<GeometryBase> CollectGeometry(GeometryGenerateOptions options, ref int idxCrv)
		{
			// A missing map or a map with no representation yields null, not an empty list.
			IfcShapeModel representation = mMappingSource?.MappedRepresentation;
			if (representation == null)
				return null;
			// The transform is worked out once and applied to every piece of geometry.
			Transform transform = MappingTransform();
			List<GeometryBase> result = new List<GeometryBase>();
			// Null items in the representation are skipped, and idxCrv is shared across all items.
			foreach (IfcRepresentationItem item in representation.Items.Where(x => x != null))
			{
				List<GeometryBase> geometry = item.CollectGeometry(options, ref idxCrv);
				if (geometry == null)
					continue;
				foreach (GeometryBase g in geometry)
				{
					// Each piece is duplicated before it is moved, so the objects the items
					// returned are not transformed themselves.
					GeometryBase moved = g.Duplicate();
					moved.Transform(transform);
					result.Add(moved);
				}
			}
			// Returns null when none of the mapped items produced geometry.
			return result.Count == 0 ? null : result;
		}
		/// <summary>
		/// The source is written before the target, matching parse.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mMappingSource) + "," + ParserSTEP.ObjToLinkString(mMappingTarget); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mMappingSource = ParserIfc.StripLink<IfcRepresentationMap>(str, ref pos, len, dictionary);
			mMappingTarget = ParserIfc.StripLink<IfcCartesianTransformationOperator>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcStyledItem: styles (and a name) applied to an item; the item knows it as StyledByItem.</summary>
	[Serializable]
	public partial class IfcStyledItem : IfcRepresentationItem
	{
		internal IfcRepresentationItem mItem = null;
		internal SET<IfcStyleAssignmentSelect> mStyles = new SET<IfcStyleAssignmentSelect>();
		/// <summary>
		/// An empty name is the unset state; the Name setter turns null into empty.
		/// </summary>
		internal string mName = "";

		/// <summary>The item styled; setting it takes the style off the item it styled before.</summary>
		public IfcRepresentationItem Item
		{
			get { return mItem; }
			set
			{
				// The old item's back-link is cleared only if it still points to this styled item,
				// since another styled item may have taken it over. The new item's back-link is
				// then set to this one.
				if (mItem != null && mItem.mStyledByItem == this)
					mItem.mStyledByItem = null;
				mItem = value;
				if (value != null)
					value.mStyledByItem = this;
			}
		}
		public SET<IfcStyleAssignmentSelect> Styles { get { return mStyles; } }
		public string Name { get { return mName; } set { mName = value ?? ""; } }

		internal IfcStyledItem() : base() { }
		/// <summary>
		/// Styles and name are copied, but Item is left null, so the copy styles nothing until Item
		/// is set.
		/// </summary>
		internal IfcStyledItem(DatabaseIfc db, IfcStyledItem s, DuplicateOptions options) : base(db, s, options)
		{
			mStyles.AddRange(s.mStyles.Select(x => db.Factory.Duplicate(x, options)));
			mName = s.mName;
		}
		public IfcStyledItem(IfcRepresentationItem item, IEnumerable<IfcStyleAssignmentSelect> styles) : base(item.ModelContext)
		{
			// Item is set through the property so that the item's back-link is set too.
			Item = item;
			mStyles.AddRange(styles);
		}
		/// <summary>A style that styles no item (as in a material's styled representation).</summary>
		public IfcStyledItem(IfcStyleAssignmentSelect style) : base(style.ModelContext) { mStyles.Add(style); }

		/// <summary>
		/// Gives Rhino object attributes the style's name and the colour of its first surface
		/// style's shading (also inside a style assignment), taken from the object.
		/// </summary>
		internal void SetAtts(Rhino.DocObjects.ObjectAttributes attributes)
		{
			// The name is applied only when it is non-empty, so an existing Rhino name is not
			// blanked.
			if (!string.IsNullOrEmpty(mName))
				attributes.Name = mName;
			// Surface styles listed directly come first, followed by those inside presentation
			// style assignments.
			IEnumerable<IfcSurfaceStyle> surfaceStyles = mStyles.OfType<IfcSurfaceStyle>().Concat(mStyles.OfType<IfcPresentationStyleAssignment>().SelectMany(x => x.Styles.OfType<IfcSurfaceStyle>()));
			// The colour taken is the first non-null surface colour among the shading styles of
			// those surface styles, in that order.
			IfcColourRgb colour = surfaceStyles.SelectMany(x => x.Styles.OfType<IfcSurfaceStyleShading>()).Select(x => x.SurfaceColour).FirstOrDefault(x => x != null);
			if (colour == null)
				return;
			attributes.ObjectColor = colour.Colour;
			// The colour source is set so that Rhino draws the object in the colour set here
			// rather than its layer's.
			attributes.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
		}
		/// <summary>Styled items are alike when their names and styles are (the items they style are not compared).</summary>
		internal override bool IsGeometricallyEqual(BaseClassIfc e, double tol)
		{
			// The names must match and the style counts must be equal. Each style here must then
			// match some style of the other, either the same object or one equivalent within tol.
			if (!(e is IfcStyledItem other) || other.mName != mName || other.mStyles.Count != mStyles.Count)
				return false;
			return mStyles.All(x => other.mStyles.Any(y => ReferenceEquals(x, y) || (x as BaseClassIfc).IsEquivalentTo(y as BaseClassIfc, tol)));
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Attribute order is item link, style list, name, matching parse.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mItem) + "," + ParserIfc.ListToString(mStyles) + "," + ParserIfc.TextToString(mName);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Item is parsed through the property, so the parsed item's back-link is set as soon
			// as it is read.
			Item = ParserIfc.StripLink<IfcRepresentationItem>(str, ref pos, len, dictionary);
			mStyles.AddRange(ParserIfc.StripListLink<IfcStyleAssignmentSelect>(str, ref pos, len, dictionary));
			mName = ParserIfc.StripText(str, ref pos, len);
		}
		protected override bool DisposeWorker(bool children)
		{
			// The item's back-link is dropped only if it still points here, before the base
			// disposal runs.
			if (mItem != null && mItem.mStyledByItem == this)
				mItem.mStyledByItem = null;
			return base.DisposeWorker(children);
		}

		/// <summary>A set of styles: geometry generation keeps the items styled by one of them.</summary>
		public class StyleCache
		{
			readonly HashSet<IfcStyleAssignmentSelect> mStyles;
			/// <summary>
			/// The styles are copied into a HashSet so that IsStyled checks membership without
			/// scanning a list.
			/// </summary>
			public StyleCache(IEnumerable<IfcStyleAssignmentSelect> styles) { mStyles = new HashSet<IfcStyleAssignmentSelect>(styles); }
			/// <summary>Whether the item is styled by one of the cache's styles.</summary>
			internal bool IsStyled(IfcRepresentationItem item)
			{
				// An item that no styled item styles is never counted as styled.
				IfcStyledItem styled = item.StyledByItem;
				return styled != null && styled.mStyles.Any(x => mStyles.Contains(x));
			}
		}
	}

	/// <summary>IfcPresentationLayerAssignment: a named layer (Identifier for its id) holding items; each item knows its layer.</summary>
	[Serializable]
	public partial class IfcPresentationLayerAssignment : BaseClassIfc
	{
		internal string mName = "", mDescription = "", mIdentifier = "";
		/// <summary>
		/// The set may hold any layered item, but the CollectionChanged handler keeps back-links
		/// only for representation items.
		/// </summary>
		internal SET<IfcLayeredItem> mAssignedItems = new SET<IfcLayeredItem>();

		public string Identifier { get { return mIdentifier; } set { mIdentifier = value ?? ""; } }
		public SET<IfcLayeredItem> AssignedItems { get { return mAssignedItems; } }

		internal IfcPresentationLayerAssignment() : base() { }
		internal IfcPresentationLayerAssignment(DatabaseIfc db, IfcPresentationLayerAssignment l, DuplicateOptions options) : base(db, l)
		{
			mName = l.mName;
			mDescription = l.mDescription;
			mIdentifier = l.mIdentifier;
			// Assigned items are duplicated only when DuplicateDownstream is set; otherwise the
			// copied layer starts empty.
			if (options.DuplicateDownstream)
				mAssignedItems.AddRange(l.mAssignedItems.Select(x => db.Factory.Duplicate(x, options)));
		}
		/// <summary>
		/// A null name is stored as empty.
		/// </summary>
		public IfcPresentationLayerAssignment(DatabaseIfc db, string name) : base(db) { mName = name ?? ""; }

		protected override void initialize()
		{
			base.initialize();
			// Keeps each item's LayerAssignment in step with this set. The handler is attached in
			// initialize, so it sees every change made to the set afterwards.
			mAssignedItems.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs e) =>
			{
				// A removed item loses its layer only if the layer still points here, so a link
				// that another layer has already set is kept.
				if (e.OldItems != null)
					foreach (IfcRepresentationItem item in e.OldItems.OfType<IfcRepresentationItem>())
						if (item.LayerAssignment == this)
							item.LayerAssignment = null;
				if (e.NewItems != null)
					foreach (IfcRepresentationItem item in e.NewItems.OfType<IfcRepresentationItem>())
					{
						// An item moving in from another layer is first removed from that layer's
						// list, so each item sits in only one layer's list at a time, and then
						// points here.
						if (item.LayerAssignment != null && item.LayerAssignment != this)
							item.LayerAssignment.mAssignedItems.Remove(item);
						item.LayerAssignment = this;
					}
			};
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Items are written as "#StepId" links in explicit parentheses, with null entries left
			// out; the identifier comes last.
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription) + "," +
				"(" + string.Join(",", mAssignedItems.Where(x => x != null).Select(x => "#" + x.StepId)) + ")," + ParserIfc.TextToString(mIdentifier);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
			// Items are read after name and description and before the identifier, matching
			// BuildStringSTEP.
			mAssignedItems.AddRange(ParserIfc.StripListLink<IfcLayeredItem>(str, ref pos, len, dictionary));
			mIdentifier = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// Only the three strings are written as XML attributes here; the rest is left to the
			// base.
			setAttribute(xml, "Name", mName);
			setAttribute(xml, "Description", mDescription);
			setAttribute(xml, "Identifier", mIdentifier);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// GetAttribute returns an empty string for a missing attribute, so absent values read
			// back as empty, the same as their defaults.
			mName = xml.GetAttribute("Name");
			mDescription = xml.GetAttribute("Description");
			mIdentifier = xml.GetAttribute("Identifier");
		}
	}
}
