/*
 * Models the structural-analysis part of an IFC model: actions that apply a load to a structural
 * item, the load values themselves (forces per point, per length or per area, and load
 * configurations), and the groups that collect them into load cases and result groups. Each class
 * writes its STEP attributes by appending its own fields to the string from its base class, and
 * parse reads them in that same order, so the write order and the read order must match down the
 * inheritance chain. Constructors that take a load group add the new action to that group and
 * create the relationship that connects it to the item. The constructors that take a DatabaseIfc
 * copy an entity into that database, duplicating linked entities through db.Factory. For releases
 * before IFC4, several classes change what they write: curve and surface actions use older class
 * names, and some return an empty string.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcGlobalOrLocalEnum; GLOBAL and LOCAL name the same values.</summary>
	public enum IfcGlobalOrLocalEnum { GLOBAL_COORDS, LOCAL_COORDS, GLOBAL = GLOBAL_COORDS, LOCAL = LOCAL_COORDS }
	/// <summary>
	/// LOAD_COMBINATION_GROUP is written as LOAD_COMBINATION from IFC4 on (see
	/// IfcStructuralLoadGroup.BuildStringSTEP); when a file is read, the value is kept as it
	/// stands.
	/// </summary>
	public enum IfcLoadGroupTypeEnum { LOAD_GROUP, LOAD_CASE, LOAD_COMBINATION_GROUP, LOAD_COMBINATION, USERDEFINED, NOTDEFINED }
	public enum IfcAnalysisTheoryTypeEnum { FIRST_ORDER_THEORY, SECOND_ORDER_THEORY, THIRD_ORDER_THEORY, FULL_NONLINEAR_THEORY, USERDEFINED, NOTDEFINED }
	public enum IfcProjectedOrTrueLengthEnum { PROJECTED_LENGTH, TRUE_LENGTH }
	/// <summary>
	/// CONST is the type given to curve actions read from files before IFC4 and to
	/// IfcStructuralLinearAction; DISCRETE is the type used by the single-force constructor of
	/// IfcStructuralCurveAction.
	/// </summary>
	public enum IfcStructuralCurveActivityTypeEnum { CONST, LINEAR, POLYGONAL, EQUIDISTANT, SINUS, PARABOLA, DISCRETE, USERDEFINED, NOTDEFINED }
	public enum IfcStructuralSurfaceActivityTypeEnum { CONST, BILINEAR, DISCRETE, ISOCONTOUR, USERDEFINED, NOTDEFINED }

	/// <summary>
	/// IfcStructuralActivity: a load (AppliedLoad) acting on a structural item (through
	/// AssignedToStructuralItem), in global or local coordinates.
	/// </summary>
	[Serializable]
	public abstract partial class IfcStructuralActivity : IfcProduct
	{
		/// <summary>
		/// Written as a link in BuildStringSTEP and read back as a link in parse.
		/// </summary>
		internal IfcStructuralLoad mAppliedLoad = null;
		/// <summary>
		/// GLOBAL_COORDS is also the default passed to StripEnum in parse, so a field that can't be
		/// read as this enum gives global coordinates.
		/// </summary>
		internal IfcGlobalOrLocalEnum mGlobalOrLocal = IfcGlobalOrLocalEnum.GLOBAL_COORDS;
		internal IfcRelConnectsStructuralActivity mAssignedToStructuralItem = null;

		public IfcStructuralLoad AppliedLoad { get { return mAppliedLoad; } set { mAppliedLoad = value; } }
		public IfcGlobalOrLocalEnum GlobalOrLocal { get { return mGlobalOrLocal; } set { mGlobalOrLocal = value; } }
		/// <summary>The relationship to the item acted on; kept by the relationship.</summary>
		public IfcRelConnectsStructuralActivity AssignedToStructuralItem { get { return mAssignedToStructuralItem; } }

		protected IfcStructuralActivity() : base() { }
		/// <summary>An activity of the load group acting on the item, placed where the item is.</summary>
		protected IfcStructuralActivity(IfcStructuralLoadGroup group, IfcStructuralActivityAssignmentSelect item, IfcStructuralLoad load, bool global) : base(group.ModelContext)
		{
			// Fields are set before the group and relationship calls below, so those calls already
			// see the load and the coordinate choice.
			mAppliedLoad = load;
			mGlobalOrLocal = global ? IfcGlobalOrLocalEnum.GLOBAL_COORDS : IfcGlobalOrLocalEnum.LOCAL_COORDS;
			// The activity joins the group first, and only then is tied to the item; both objects
			// live in group.ModelContext, which is the context the base constructor used.
			group.AddRelated(this);
			new IfcRelConnectsStructuralActivity(item, this);
			// The activity shares the item's placement when the item is an IfcProduct; for any
			// other kind of item, the ?. gives a null placement.
			ObjectPlacement = (item as IfcProduct)?.ObjectPlacement;
		}
		protected IfcStructuralActivity(DatabaseIfc db, IfcStructuralActivity a, DuplicateOptions options) : base(db, a, options)
		{
			// The load is duplicated into db through its Factory, so the copy links to an entity
			// in the target database and not to the source's load.
			mAppliedLoad = db.Factory.Duplicate(a.mAppliedLoad, options);
			mGlobalOrLocal = a.mGlobalOrLocal;
			// The connecting relationship is copied only for downstream duplication; this
			// constructor does not store the value the call returns.
			if (options.DuplicateDownstream && a.mAssignedToStructuralItem != null)
				db.Factory.Duplicate(a.mAssignedToStructuralItem, options);
		}
		protected override bool DisposeWorker(bool children)
		{
			// The false argument is passed on to the relationship's Dispose, so the relationship
			// is disposed without its children.
			mAssignedToStructuralItem?.Dispose(false);
			// The loop runs over a ToList copy because Detach may remove entries from
			// mHasAssignments while the loop is running.
			foreach (IfcRelAssigns rel in mHasAssignments.ToList())
				Detach(rel, rel.RelatedObjects);
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Two fields are appended: the load link and the coordinate enum in dotted form,
			// giving for example "...,#12,.GLOBAL_COORDS." for a global activity whose load is
			// entity 12.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mAppliedLoad) + "," + (mGlobalOrLocal == IfcGlobalOrLocalEnum.GLOBAL_COORDS ? ".GLOBAL_COORDS." : ".LOCAL_COORDS.");
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The load and the coordinate enum are read in the order BuildStringSTEP writes them,
			// right after the base class's fields.
			mAppliedLoad = ParserIfc.StripLink<IfcStructuralLoad>(str, ref pos, len, dictionary);
			mGlobalOrLocal = ParserIfc.StripEnum(str, ref pos, len, IfcGlobalOrLocalEnum.GLOBAL_COORDS);
		}
	}

	/// <summary>IfcStructuralAction: an action (a load, not a reaction), which may destabilize the structure (DestabilizingLoad).</summary>
	[Serializable]
	public abstract partial class IfcStructuralAction : IfcStructuralActivity
	{
		/// <summary>
		/// Null means unset: IFC4 writes it as $, and IFC2x3 writes it as false.
		/// </summary>
		internal bool? mDestabilizingLoad = null;

		protected IfcStructuralAction() : base() { }
		protected IfcStructuralAction(IfcStructuralLoadGroup group, IfcStructuralActivityAssignmentSelect item, IfcStructuralLoad load, bool global) : base(group, item, load, global) { }
		protected IfcStructuralAction(DatabaseIfc db, IfcStructuralAction a, DuplicateOptions options) : base(db, a, options) { mDestabilizingLoad = a.mDestabilizingLoad; }
		/// <summary>IFC2x3 requires DestabilizingLoad and has CausedBy (no reaction is written).</summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// IFC2x3 needs a value for this field, so null becomes false; the trailing ",$" fills
			// the extra IFC2x3 attribute left empty.
			if (release < ReleaseVersion.IFC4)
				return base.BuildStringSTEP(release) + "," + ParserSTEP.BoolToString(mDestabilizingLoad ?? false) + ",$";
			return base.BuildStringSTEP(release) + "," + (mDestabilizingLoad == null ? "$" : ParserSTEP.BoolToString(mDestabilizingLoad.Value));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The dots are trimmed and the text is upper-cased, so ".T." gives "T" and true, ".f."
			// gives false, and "$" or ".U." gives null.
			string destabilizing = ParserSTEP.StripField(str, ref pos, len).Trim('.').ToUpperInvariant();
			mDestabilizingLoad = destabilizing == "T" ? true : destabilizing == "F" ? false : (bool?)null;
			// Before IFC4 the extra attribute is skipped, so pos moves on to the next attribute
			// that a derived class reads.
			if (release < ReleaseVersion.IFC4)
				ParserSTEP.StripField(str, ref pos, len);
		}
	}

	/// <summary>IfcStructuralPointAction: a load at a point connection.</summary>
	[Serializable]
	public partial class IfcStructuralPointAction : IfcStructuralAction
	{
		internal IfcStructuralPointAction() : base() { }
		/// <summary>A load of the load case at the point connection, in global or local coordinates.</summary>
		public IfcStructuralPointAction(IfcStructuralLoadCase loadCase, IfcStructuralPointConnection point, IfcStructuralLoadSingleForce force, bool global) : base(loadCase, point, force, global) { }
		internal IfcStructuralPointAction(DatabaseIfc db, IfcStructuralPointAction a, DuplicateOptions options) : base(db, a, options) { }
	}

	/// <summary>
	/// IfcStructuralCurveAction (IFC4): a load along a curve member, as given or on the projected
	/// length (ProjectedOrTrue), distributed as PredefinedType says. IFC2x3 has only the linear
	/// action of a line force: that is what is written there (other loads are left out).
	/// </summary>
	[Serializable, VersionAdded(ReleaseVersion.IFC4)]
	public partial class IfcStructuralCurveAction : IfcStructuralAction
	{
		/// <summary>
		/// Null means unset and is written as $; the constructors always set it from the projected
		/// flag.
		/// </summary>
		internal IfcProjectedOrTrueLengthEnum? mProjectedOrTrue = null;
		internal IfcStructuralCurveActivityTypeEnum mPredefinedType = IfcStructuralCurveActivityTypeEnum.NOTDEFINED;
		public IfcStructuralCurveActivityTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = value; } }
		/// <summary>
		/// The class name depends on the release of ModelContext, not on the release passed to
		/// BuildStringSTEP; with no context, it is the base name.
		/// </summary>
		public override string StepClassName { get { return ModelContext != null && ModelContext.Release < ReleaseVersion.IFC4 ? "IFCSTRUCTURALLINEARACTION" : base.StepClassName; } }

		internal IfcStructuralCurveAction() : base() { }
		/// <summary>
		/// This private constructor accepts any IfcStructuralLoad; the public overloads limit it to
		/// a line force or a configuration, and a single force is wrapped in a configuration.
		/// </summary>
		IfcStructuralCurveAction(IfcStructuralLoadCase loadCase, IfcStructuralCurveMember member, IfcStructuralLoad load, bool global, bool projected, IfcStructuralCurveActivityTypeEnum type)
			: base(loadCase, member, load, global)
		{
			// The projected flag set to true gives PROJECTED_LENGTH, and false gives TRUE_LENGTH.
			mProjectedOrTrue = projected ? IfcProjectedOrTrueLengthEnum.PROJECTED_LENGTH : IfcProjectedOrTrueLengthEnum.TRUE_LENGTH;
			mPredefinedType = type;
		}
		/// <summary>A line force of the load case along the member.</summary>
		public IfcStructuralCurveAction(IfcStructuralLoadCase loadCase, IfcStructuralCurveMember member, IfcStructuralLoadLinearForce force, bool global, bool projected, IfcStructuralCurveActivityTypeEnum type)
			: this(loadCase, member, (IfcStructuralLoad)force, global, projected, type) { }
		/// <summary>Loads at locations along the member (a load configuration).</summary>
		public IfcStructuralCurveAction(IfcStructuralLoadCase loadCase, IfcStructuralCurveMember member, IfcStructuralLoadConfiguration configuration, bool global, bool projected, IfcStructuralCurveActivityTypeEnum type)
			: this(loadCase, member, (IfcStructuralLoad)configuration, global, projected, type) { }
		/// <summary>A force at the distance along the member: a discrete configuration of one load.</summary>
		public IfcStructuralCurveAction(IfcStructuralLoadCase loadCase, IfcStructuralCurveMember member, IfcStructuralLoadSingleForce force, double position, bool global)
			: this(loadCase, member, new IfcStructuralLoadConfiguration(force, position), global, false, IfcStructuralCurveActivityTypeEnum.DISCRETE) { }
		/// <summary>
		/// ProjectedOrTrue and PredefinedType are copied as values; the load was already duplicated
		/// by the IfcStructuralActivity constructor.
		/// </summary>
		internal IfcStructuralCurveAction(DatabaseIfc db, IfcStructuralCurveAction a, DuplicateOptions options) : base(db, a, options)
		{
			mProjectedOrTrue = a.mProjectedOrTrue;
			mPredefinedType = a.mPredefinedType;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// This string is built once and used for both the IFC2x3 form and the IFC4 form.
			string projected = mProjectedOrTrue == null ? "$" : ParserIfc.EnumToString(mProjectedOrTrue.Value);
			if (release < ReleaseVersion.IFC4)
				return mAppliedLoad is IfcStructuralLoadLinearForce ? base.BuildStringSTEP(release) + "," + projected : "";
			return base.BuildStringSTEP(release) + "," + projected + "," + ParserIfc.EnumToString(mPredefinedType);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The dots are removed, and TryParse then ignores case, so ".TRUE_LENGTH." gives
			// TRUE_LENGTH; "$" doesn't parse and leaves the field null.
			string projected = ParserSTEP.StripField(str, ref pos, len).Replace(".", "");
			mProjectedOrTrue = Enum.TryParse(projected, true, out IfcProjectedOrTrueLengthEnum p) ? p : (IfcProjectedOrTrueLengthEnum?)null;
			// Files before IFC4 have no PredefinedType field, so no field is consumed and the type
			// becomes CONST, the same type IfcStructuralLinearAction is built with.
			mPredefinedType = release < ReleaseVersion.IFC4 ? IfcStructuralCurveActivityTypeEnum.CONST : ParserIfc.StripEnum(str, ref pos, len, IfcStructuralCurveActivityTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcStructuralLinearAction: a constant line force along a curve member.</summary>
	[Serializable]
	public partial class IfcStructuralLinearAction : IfcStructuralCurveAction
	{
		/// <summary>
		/// This override returns the same name for every release, unlike the release-dependent name
		/// in the base class.
		/// </summary>
		public override string StepClassName { get { return "IFCSTRUCTURALLINEARACTION"; } }
		internal IfcStructuralLinearAction() : base() { }
		/// <summary>
		/// Only a line force is accepted here, and the type is always CONST.
		/// </summary>
		public IfcStructuralLinearAction(IfcStructuralLoadCase loadCase, IfcStructuralCurveMember member, IfcStructuralLoadLinearForce force, bool global, bool projected)
			: base(loadCase, member, force, global, projected, IfcStructuralCurveActivityTypeEnum.CONST) { }
		internal IfcStructuralLinearAction(DatabaseIfc db, IfcStructuralLinearAction a, DuplicateOptions options) : base(db, a, options) { }
	}

	/// <summary>
	/// IfcStructuralSurfaceAction (IFC4): a load over a surface member, as given or on the
	/// projected area, distributed as PredefinedType says. IFC2x3 has only the planar action.
	/// </summary>
	[Serializable, VersionAdded(ReleaseVersion.IFC4)]
	public partial class IfcStructuralSurfaceAction : IfcStructuralAction
	{
		/// <summary>
		/// Null means unset and is written as $; parse sets it to null when the field doesn't name
		/// a value of the enum.
		/// </summary>
		internal IfcProjectedOrTrueLengthEnum? mProjectedOrTrue = null;
		internal IfcStructuralSurfaceActivityTypeEnum mPredefinedType = IfcStructuralSurfaceActivityTypeEnum.NOTDEFINED;
		public IfcStructuralSurfaceActivityTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = value; } }
		/// <summary>
		/// As in the curve action, the release of ModelContext chooses the IFC2x3 class name.
		/// </summary>
		public override string StepClassName { get { return ModelContext != null && ModelContext.Release < ReleaseVersion.IFC4 ? "IFCSTRUCTURALPLANARACTION" : base.StepClassName; } }

		internal IfcStructuralSurfaceAction() : base() { }
		/// <summary>
		/// The two values are copied; the load was already duplicated by the base constructor.
		/// </summary>
		internal IfcStructuralSurfaceAction(DatabaseIfc db, IfcStructuralSurfaceAction a, DuplicateOptions options) : base(db, a, options)
		{
			mProjectedOrTrue = a.mProjectedOrTrue;
			mPredefinedType = a.mPredefinedType;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			string projected = mProjectedOrTrue == null ? "$" : ParserIfc.EnumToString(mProjectedOrTrue.Value);
			if (release < ReleaseVersion.IFC4)
				return mAppliedLoad is IfcStructuralLoadPlanarForce ? base.BuildStringSTEP(release) + "," + projected : "";
			return base.BuildStringSTEP(release) + "," + projected + "," + ParserIfc.EnumToString(mPredefinedType);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The same dot stripping and case-insensitive parse as in the curve action: "$" or an
			// unknown word gives null.
			string projected = ParserSTEP.StripField(str, ref pos, len).Replace(".", "");
			mProjectedOrTrue = Enum.TryParse(projected, true, out IfcProjectedOrTrueLengthEnum p) ? p : (IfcProjectedOrTrueLengthEnum?)null;
			// Before IFC4 no PredefinedType field is read, and CONST is used instead.
			mPredefinedType = release < ReleaseVersion.IFC4 ? IfcStructuralSurfaceActivityTypeEnum.CONST : ParserIfc.StripEnum(str, ref pos, len, IfcStructuralSurfaceActivityTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcStructuralPlanarAction: a constant area force over a surface member.</summary>
	[Serializable]
	public partial class IfcStructuralPlanarAction : IfcStructuralSurfaceAction
	{
		/// <summary>
		/// This override returns the same name for every release.
		/// </summary>
		public override string StepClassName { get { return "IFCSTRUCTURALPLANARACTION"; } }
		internal IfcStructuralPlanarAction() : base() { }
		internal IfcStructuralPlanarAction(DatabaseIfc db, IfcStructuralPlanarAction a, DuplicateOptions options) : base(db, a, options) { }
	}

	/// <summary>IfcStructuralLoad: a load (force, displacement, temperature …), with a Name.</summary>
	[Serializable]
	public abstract partial class IfcStructuralLoad : BaseClassIfc
	{
		/// <summary>
		/// Starts empty, and is written through TextToString as the first field after the base
		/// class's fields.
		/// </summary>
		internal string mName = "";
		protected IfcStructuralLoad() : base() { }
		protected IfcStructuralLoad(DatabaseIfc db) : base(db) { }
		/// <summary>
		/// The options are not passed on to the base class; only the Name is copied here.
		/// </summary>
		protected IfcStructuralLoad(DatabaseIfc db, IfcStructuralLoad l, DuplicateOptions options) : base(db, l) { mName = l.mName; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Read in the same place where BuildStringSTEP writes it, before the fields of any
			// derived load.
			mName = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcStructuralLoadOrResult: a load, or a result of the analysis.</summary>
	[Serializable]
	public abstract partial class IfcStructuralLoadOrResult : IfcStructuralLoad
	{
		protected IfcStructuralLoadOrResult() : base() { }
		protected IfcStructuralLoadOrResult(DatabaseIfc db) : base(db) { }
		protected IfcStructuralLoadOrResult(DatabaseIfc db, IfcStructuralLoadOrResult l, DuplicateOptions options) : base(db, l, options) { }
	}

	/// <summary>IfcStructuralLoadStatic: a load that does not change with time.</summary>
	[Serializable]
	public abstract partial class IfcStructuralLoadStatic : IfcStructuralLoadOrResult
	{
		/// <summary>
		/// Derived loads keep their components as NaN when unset, and they use the two static
		/// helpers below to read and write them.
		/// </summary>
		protected IfcStructuralLoadStatic() : base() { }
		protected IfcStructuralLoadStatic(DatabaseIfc db) : base(db) { }
		protected IfcStructuralLoadStatic(DatabaseIfc db, IfcStructuralLoadStatic l, DuplicateOptions options) : base(db, l, options) { }
		/// <summary>A component: unset (NaN) reads as 0.</summary>
		internal static double Component(double value) { return double.IsNaN(value) ? 0 : value; }
		/// <summary>The values written: unset (NaN) as $.</summary>
		internal static string Components(params double[] values) { return string.Join(",", values.Select(x => ParserSTEP.DoubleOptionalToString(x))); }
	}

	/// <summary>IfcStructuralLoadSingleForce: a force and a moment at a point (unset components are 0).</summary>
	[Serializable]
	public partial class IfcStructuralLoadSingleForce : IfcStructuralLoadStatic
	{
		/// <summary>
		/// NaN keeps an unset component apart from a real 0: the properties read it as 0, while
		/// BuildStringSTEP still writes it as unset.
		/// </summary>
		internal double mForceX = double.NaN, mForceY = double.NaN, mForceZ = double.NaN, mMomentX = double.NaN, mMomentY = double.NaN, mMomentZ = double.NaN;
		public double ForceX { get { return Component(mForceX); } set { mForceX = value; } }
		public double ForceY { get { return Component(mForceY); } set { mForceY = value; } }
		public double ForceZ { get { return Component(mForceZ); } set { mForceZ = value; } }
		public double MomentX { get { return Component(mMomentX); } set { mMomentX = value; } }
		public double MomentY { get { return Component(mMomentY); } set { mMomentY = value; } }
		public double MomentZ { get { return Component(mMomentZ); } set { mMomentZ = value; } }
		/// <summary>
		/// The getter goes through the component properties, so with only ForceZ set to -10 it
		/// returns (0,0,-10), while the X and Y fields stay unset in the file; the setter stores
		/// the three values exactly as given.
		/// </summary>
		public Vector3d Force { get { return new Vector3d(ForceX, ForceY, ForceZ); } set { mForceX = value.X; mForceY = value.Y; mForceZ = value.Z; } }

		internal IfcStructuralLoadSingleForce() : base() { }
		public IfcStructuralLoadSingleForce(DatabaseIfc db) : base(db) { }
		/// <summary>
		/// The raw fields are copied, so unset components stay unset in the copy and do not become
		/// 0.
		/// </summary>
		internal IfcStructuralLoadSingleForce(DatabaseIfc db, IfcStructuralLoadSingleForce f, DuplicateOptions options) : base(db, f, options)
		{
			mForceX = f.mForceX; mForceY = f.mForceY; mForceZ = f.mForceZ;
			mMomentX = f.mMomentX; mMomentY = f.mMomentY; mMomentZ = f.mMomentZ;
		}
		/// <summary>
		/// Six fields, the three forces followed by the three moments, each written through the
		/// same optional-double rule.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + Components(mForceX, mForceY, mForceZ, mMomentX, mMomentY, mMomentZ); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The six components are read in the order they are written, X, Y and Z force and then
			// X, Y and Z moment; the value StripDouble returns is stored without change.
			mForceX = ParserSTEP.StripDouble(str, ref pos, len);
			mForceY = ParserSTEP.StripDouble(str, ref pos, len);
			mForceZ = ParserSTEP.StripDouble(str, ref pos, len);
			mMomentX = ParserSTEP.StripDouble(str, ref pos, len);
			mMomentY = ParserSTEP.StripDouble(str, ref pos, len);
			mMomentZ = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcStructuralLoadLinearForce: a force and a moment per length (unset components are 0).</summary>
	[Serializable]
	public partial class IfcStructuralLoadLinearForce : IfcStructuralLoadStatic
	{
		/// <summary>
		/// NaN means unset, the same as in the single force; the properties read it as 0.
		/// </summary>
		internal double mLinearForceX = double.NaN, mLinearForceY = double.NaN, mLinearForceZ = double.NaN, mLinearMomentX = double.NaN, mLinearMomentY = double.NaN, mLinearMomentZ = double.NaN;
		public double LinearForceX { get { return Component(mLinearForceX); } set { mLinearForceX = value; } }
		public double LinearForceY { get { return Component(mLinearForceY); } set { mLinearForceY = value; } }
		public double LinearForceZ { get { return Component(mLinearForceZ); } set { mLinearForceZ = value; } }
		public double LinearMomentX { get { return Component(mLinearMomentX); } set { mLinearMomentX = value; } }
		public double LinearMomentY { get { return Component(mLinearMomentY); } set { mLinearMomentY = value; } }
		public double LinearMomentZ { get { return Component(mLinearMomentZ); } set { mLinearMomentZ = value; } }
		/// <summary>
		/// The getter maps unset components to 0; the setter overwrites the three force components
		/// and leaves the moments as they are.
		/// </summary>
		public Vector3d LinearForce { get { return new Vector3d(LinearForceX, LinearForceY, LinearForceZ); } set { mLinearForceX = value.X; mLinearForceY = value.Y; mLinearForceZ = value.Z; } }

		internal IfcStructuralLoadLinearForce() : base() { }
		public IfcStructuralLoadLinearForce(DatabaseIfc db) : base(db) { }
		/// <summary>
		/// The raw fields are copied, keeping unset components unset.
		/// </summary>
		internal IfcStructuralLoadLinearForce(DatabaseIfc db, IfcStructuralLoadLinearForce f, DuplicateOptions options) : base(db, f, options)
		{
			mLinearForceX = f.mLinearForceX; mLinearForceY = f.mLinearForceY; mLinearForceZ = f.mLinearForceZ;
			mLinearMomentX = f.mLinearMomentX; mLinearMomentY = f.mLinearMomentY; mLinearMomentZ = f.mLinearMomentZ;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Forces first, then moments, six fields in all.
			return base.BuildStringSTEP(release) + "," + Components(mLinearForceX, mLinearForceY, mLinearForceZ, mLinearMomentX, mLinearMomentY, mLinearMomentZ);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The read order matches BuildStringSTEP: the three forces, then the three moments.
			mLinearForceX = ParserSTEP.StripDouble(str, ref pos, len);
			mLinearForceY = ParserSTEP.StripDouble(str, ref pos, len);
			mLinearForceZ = ParserSTEP.StripDouble(str, ref pos, len);
			mLinearMomentX = ParserSTEP.StripDouble(str, ref pos, len);
			mLinearMomentY = ParserSTEP.StripDouble(str, ref pos, len);
			mLinearMomentZ = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcStructuralLoadPlanarForce: a force per area (unset components are 0).</summary>
	[Serializable]
	public partial class IfcStructuralLoadPlanarForce : IfcStructuralLoadStatic
	{
		/// <summary>
		/// Only three force components and no moments, so the record has three fields after the
		/// Name.
		/// </summary>
		internal double mPlanarForceX = double.NaN, mPlanarForceY = double.NaN, mPlanarForceZ = double.NaN;
		public double PlanarForceX { get { return Component(mPlanarForceX); } set { mPlanarForceX = value; } }
		public double PlanarForceY { get { return Component(mPlanarForceY); } set { mPlanarForceY = value; } }
		public double PlanarForceZ { get { return Component(mPlanarForceZ); } set { mPlanarForceZ = value; } }
		/// <summary>
		/// The getter reads unset components as 0; the setter stores all three as given.
		/// </summary>
		public Vector3d PlanarForce { get { return new Vector3d(PlanarForceX, PlanarForceY, PlanarForceZ); } set { mPlanarForceX = value.X; mPlanarForceY = value.Y; mPlanarForceZ = value.Z; } }

		internal IfcStructuralLoadPlanarForce() : base() { }
		internal IfcStructuralLoadPlanarForce(DatabaseIfc db, IfcStructuralLoadPlanarForce f, DuplicateOptions options) : base(db, f, options)
		{
			mPlanarForceX = f.mPlanarForceX; mPlanarForceY = f.mPlanarForceY; mPlanarForceZ = f.mPlanarForceZ;
		}
		/// <summary>
		/// Three fields, in the order X, Y, Z.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + Components(mPlanarForceX, mPlanarForceY, mPlanarForceZ); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Read in the order they are written.
			mPlanarForceX = ParserSTEP.StripDouble(str, ref pos, len);
			mPlanarForceY = ParserSTEP.StripDouble(str, ref pos, len);
			mPlanarForceZ = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>
	/// IfcStructuralLoadConfiguration (IFC4): loads (Values) at locations along a member (each a
	/// list of lengths). IFC2x3 has none: it is left out there.
	/// </summary>
	[Serializable]
	public partial class IfcStructuralLoadConfiguration : IfcStructuralLoad
	{
		/// <summary>
		/// Paired with mLocations by index: the nth list of locations belongs to the nth value.
		/// </summary>
		internal LIST<IfcStructuralLoadOrResult> mValues = new LIST<IfcStructuralLoadOrResult>();
		/// <summary>
		/// Each entry is a list of lengths, so a location can hold more than one number.
		/// </summary>
		internal List<List<double>> mLocations = new List<List<double>>();

		internal IfcStructuralLoadConfiguration() : base() { }
		/// <summary>One force at a distance along the member.</summary>
		public IfcStructuralLoadConfiguration(IfcStructuralLoadSingleForce force, double location) : base(force.ModelContext)
		{
			// One value paired with a one-element location list keeps the two lists the same
			// length.
			mValues.Add(force);
			mLocations.Add(new List<double>() { location });
		}
		/// <summary>A line force varying from start (at startLocation) to end (at endLocation).</summary>
		public IfcStructuralLoadConfiguration(IfcStructuralLoadLinearForce start, double startLocation, IfcStructuralLoadLinearForce end, double endLocation) : base(start.ModelContext)
		{
			// Example: a start force at 0 and an end force at 5 give Values [start, end] and
			// Locations [[0], [5]].
			mValues.Add(start);
			mValues.Add(end);
			mLocations.Add(new List<double>() { startLocation });
			mLocations.Add(new List<double>() { endLocation });
		}
		internal IfcStructuralLoadConfiguration(DatabaseIfc db, IfcStructuralLoadConfiguration c, DuplicateOptions options) : base(db, c, options)
		{
			// Each value is duplicated into db through the Factory; each location list is copied
			// with ToList, so the copy doesn't share lists with the source.
			mValues.AddRange(c.mValues.Select(x => db.Factory.Duplicate(x, options)));
			mLocations.AddRange(c.mLocations.Select(x => x.ToList()));
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Before IFC4 the whole entity gives an empty string.
			if (release < ReleaseVersion.IFC4)
				return "";
			// Locations [[0], [5]] are written as a nested list with one inner list per value, in
			// the shape ((0),(5)), with the numbers formatted by DoubleToString; an empty
			// Locations list is written as $.
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mValues) + "," +
				(mLocations.Count == 0 ? "$" : "(" + string.Join(",", mLocations.Select(x => "(" + string.Join(",", x.Select(y => ParserSTEP.DoubleToString(y))) + ")")) + ")");
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The values are read as a list of links and appended to mValues.
			mValues.AddRange(ParserIfc.StripListLink<IfcStructuralLoadOrResult>(str, ref pos, len, dictionary));
			// The outer list is taken as one field; when it starts with "(", the outer brackets
			// are cut off and each inner list is read as doubles, with its own position p starting
			// at 0; "$" leaves mLocations empty.
			string locations = ParserSTEP.StripField(str, ref pos, len).Trim();
			if (locations.StartsWith("("))
				foreach (string location in ParserSTEP.SplitLineFields(locations.Substring(1, locations.Length - 2)))
				{
					int p = 0;
					mLocations.Add(ParserSTEP.StripListDouble(location, ref p, location.Length));
				}
		}
	}

	/// <summary>
	/// IfcStructuralLoadGroup: loads (activities) grouped as a load group, case or combination,
	/// of an action type and source, with a coefficient and a purpose. The analysis models it
	/// loads are LoadGroupFor.
	/// </summary>
	[Serializable]
	public partial class IfcStructuralLoadGroup : IfcGroup
	{
		/// <summary>
		/// When the value is LOAD_COMBINATION_GROUP, BuildStringSTEP can write a different value,
		/// depending on the release.
		/// </summary>
		internal IfcLoadGroupTypeEnum mPredefinedType = IfcLoadGroupTypeEnum.NOTDEFINED;
		internal IfcActionTypeEnum mActionType = IfcActionTypeEnum.NOTDEFINED;
		internal IfcActionSourceTypeEnum mActionSource = IfcActionSourceTypeEnum.NOTDEFINED;
		/// <summary>
		/// NaN means no coefficient; it is written through DoubleOptionalToString.
		/// </summary>
		internal double mCoefficient = double.NaN;
		internal string mPurpose = "";
		internal SET<IfcStructuralAnalysisModel> mLoadGroupFor = new SET<IfcStructuralAnalysisModel>();

		public IfcLoadGroupTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = value; } }
		public IfcActionTypeEnum ActionType { get { return mActionType; } set { mActionType = value; } }
		public IfcActionSourceTypeEnum ActionSource { get { return mActionSource; } set { mActionSource = value; } }

		internal IfcStructuralLoadGroup() : base() { }
		/// <summary>A group of the kind, named name, loading the model.</summary>
		public IfcStructuralLoadGroup(IfcStructuralAnalysisModel model, string name, IfcLoadGroupTypeEnum type) : base(model.ModelContext)
		{
			// The name and type are set before the group is added to the model, so AddLoadGroup
			// sees a complete group.
			Name = name;
			mPredefinedType = type;
			// The model records the group as one of its load groups.
			model.AddLoadGroup(this);
		}
		internal IfcStructuralLoadGroup(DatabaseIfc db, IfcStructuralLoadGroup g, DuplicateOptions options) : base(db, g, options)
		{
			// Five values are copied; LoadGroupFor stays empty in the copy.
			mPredefinedType = g.mPredefinedType;
			mActionType = g.mActionType;
			mActionSource = g.mActionSource;
			mCoefficient = g.mCoefficient;
			mPurpose = g.mPurpose;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// From IFC4 on, LOAD_COMBINATION_GROUP is written as LOAD_COMBINATION; for earlier
			// releases, and for every other type, the stored value is written.
			IfcLoadGroupTypeEnum type = mPredefinedType == IfcLoadGroupTypeEnum.LOAD_COMBINATION_GROUP && release >= ReleaseVersion.IFC4 ? IfcLoadGroupTypeEnum.LOAD_COMBINATION : mPredefinedType;
			// Five fields are written, in the order that parse reads them back.
			return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(type) + "," + ParserIfc.EnumToString(mActionType) + "," + ParserIfc.EnumToString(mActionSource) + "," +
				ParserSTEP.DoubleOptionalToString(mCoefficient) + "," + ParserIfc.TextToString(mPurpose);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Each enum falls back to NOTDEFINED when its field can't be read.
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcLoadGroupTypeEnum.NOTDEFINED);
			mActionType = ParserIfc.StripEnum(str, ref pos, len, IfcActionTypeEnum.NOTDEFINED);
			mActionSource = ParserIfc.StripEnum(str, ref pos, len, IfcActionSourceTypeEnum.NOTDEFINED);
			// The value StripDouble returns is stored without change; when it is NaN, the group is
			// written with no coefficient.
			mCoefficient = ParserSTEP.StripDouble(str, ref pos, len);
			mPurpose = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>
	/// IfcStructuralLoadCase (IFC4): a load group of the kind load case, with the coefficients of
	/// the self weight along x, y and z (SelfWeightCoefficients). IFC2x3 writes it as a load group.
	/// </summary>
	[Serializable, VersionAdded(ReleaseVersion.IFC4)]
	public partial class IfcStructuralLoadCase : IfcStructuralLoadGroup
	{
		/// <summary>
		/// Null means none, written as $; the setter and parse only ever store a list of three
		/// values or null.
		/// </summary>
		internal List<double> mSelfWeightCoefficients = null;
		/// <summary>The load case's number (the Name when it is a number, after reading a file).</summary>
		public int ID { get; set; } = 0;
		/// <summary>The self weight coefficients as a vector; Zero when there are none.</summary>
		public Vector3d SelfWeightVector
		{
			// Null, or a list with fewer than three entries, gives Vector3d.Zero; otherwise the
			// first three entries become x, y and z.
			get { return mSelfWeightCoefficients == null || mSelfWeightCoefficients.Count < 3 ? Vector3d.Zero : new Vector3d(mSelfWeightCoefficients[0], mSelfWeightCoefficients[1], mSelfWeightCoefficients[2]); }
			// An invalid vector, such as Vector3d.Unset, clears the coefficients to null instead
			// of storing its components.
			set { mSelfWeightCoefficients = value.IsValid ? new List<double>() { value.X, value.Y, value.Z } : null; }
		}

		internal IfcStructuralLoadCase() : base() { }
		/// <summary>A load case named name loading the model.</summary>
		public IfcStructuralLoadCase(IfcStructuralAnalysisModel model, string name) : base(model, name, IfcLoadGroupTypeEnum.LOAD_CASE) { }
		/// <summary>
		/// ID is copied, and the coefficient list is copied with ToList, so the copy and the source
		/// don't share the list.
		/// </summary>
		internal IfcStructuralLoadCase(DatabaseIfc db, IfcStructuralLoadCase c, DuplicateOptions options) : base(db, c, options)
		{
			ID = c.ID;
			mSelfWeightCoefficients = c.mSelfWeightCoefficients?.ToList();
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Before IFC4 no coefficient field is written, and the record ends with the group's
			// fields.
			if (release < ReleaseVersion.IFC4)
				return base.BuildStringSTEP(release);
			// Three coefficients such as 0, 0 and -1 are written as a bracketed list of three
			// numbers formatted by DoubleToString.
			return base.BuildStringSTEP(release) + "," + (mSelfWeightCoefficients == null ? "$" : "(" + string.Join(",", mSelfWeightCoefficients.Select(x => ParserSTEP.DoubleToString(x))) + ")");
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			// base.parse reads the Name, so the Name has to be read before the ID check below.
			base.parse(str, ref pos, release, len, dictionary);
			// A Name of "12" sets ID to 12; a Name such as "LC1" doesn't parse and leaves ID
			// unchanged.
			if (int.TryParse(Name, out int id))
				ID = id;
			// A file before IFC4 has no coefficient field, so reading stops here.
			if (release < ReleaseVersion.IFC4)
				return;
			List<double> coefficients = ParserSTEP.StripListDouble(str, ref pos, len);
			// Only a list of exactly three values is kept, so a list of two or four values leaves
			// the coefficients null.
			mSelfWeightCoefficients = coefficients.Count == 3 ? coefficients : null;
		}
	}

	/// <summary>
	/// IfcStructuralResultGroup: results of an analysis by a theory, for a load group
	/// (ResultForLoadGroup), linear or not. The analysis model holding it is ResultGroupFor.
	/// </summary>
	[Serializable]
	public partial class IfcStructuralResultGroup : IfcGroup
	{
		/// <summary>
		/// NOTDEFINED is also the fallback in parse.
		/// </summary>
		internal IfcAnalysisTheoryTypeEnum mTheoryType = IfcAnalysisTheoryTypeEnum.NOTDEFINED;
		/// <summary>
		/// A link to the load group whose results this group holds; it is duplicated into the
		/// target database.
		/// </summary>
		internal IfcStructuralLoadGroup mResultForLoadGroup = null;
		/// <summary>
		/// True by default, and written through BoolToString as the last field.
		/// </summary>
		internal bool mIsLinear = true;
		internal IfcStructuralAnalysisModel mResultGroupFor = null;

		internal IfcStructuralResultGroup() : base() { }
		internal IfcStructuralResultGroup(DatabaseIfc db, IfcStructuralResultGroup g, DuplicateOptions options) : base(db, g, options)
		{
			mTheoryType = g.mTheoryType;
			// The load group is duplicated through db.Factory, so the copy points to a group in
			// the target database.
			mResultForLoadGroup = db.Factory.Duplicate(g.mResultForLoadGroup, options);
			mIsLinear = g.mIsLinear;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Three fields follow the base fields: theory type, load group link and the linear
			// flag.
			return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mTheoryType) + "," + ParserSTEP.ObjToLinkString(mResultForLoadGroup) + "," + ParserSTEP.BoolToString(mIsLinear);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mTheoryType = ParserIfc.StripEnum(str, ref pos, len, IfcAnalysisTheoryTypeEnum.NOTDEFINED);
			mResultForLoadGroup = ParserIfc.StripLink<IfcStructuralLoadGroup>(str, ref pos, len, dictionary);
			// Read last, in the same place where BuildStringSTEP writes it.
			mIsLinear = ParserSTEP.StripBool(str, ref pos, len);
		}
	}
}
