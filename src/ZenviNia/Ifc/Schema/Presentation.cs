/*
 * Models presentation styling: colours, surface shading, surface styles, style assignments and a
 * representation that carries styled items. Each class can write itself as STEP attribute text,
 * read itself back and copy itself into another database. Every class that overrides
 * BuildStringSTEP appends its attributes after those of its base, and parse reads them back in
 * that order from a shared position, so both methods must list the fields identically. Copy
 * constructors duplicate referenced objects through the target database's factory, and the
 * shading's transparency is written and read only from IFC4 on.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>
	/// Which side of a surface a surface style applies to; IfcSurfaceStyle starts at BOTH and
	/// writes the value with ParserIfc.EnumToString.
	/// </summary>
	public enum IfcSurfaceSide { POSITIVE, NEGATIVE, BOTH }

	/// <summary>IfcStyleAssignmentSelect: a presentation style, or (before IFC4) an assignment of styles.</summary>
	public interface IfcStyleAssignmentSelect : IBaseClassIfc { }
	/// <summary>IfcPresentationStyleSelect: a style a presentation style assignment holds.</summary>
	public interface IfcPresentationStyleSelect : IBaseClassIfc { }
	/// <summary>IfcSurfaceStyleElementSelect: a part of a surface style (shading, rendering, texture …).</summary>
	public interface IfcSurfaceStyleElementSelect : IBaseClassIfc { }

	/// <summary>IfcPresentationStyle: a named style of presentation (curve, fill area, surface, text).</summary>
	[Serializable]
	public abstract partial class IfcPresentationStyle : BaseClassIfc, IfcStyleAssignmentSelect, IfcPresentationStyleSelect
	{
		internal string mName = "";
		/// <summary>
		/// Assigning null stores the empty string, so the setter keeps the name non-null for
		/// TextToString.
		/// </summary>
		public string Name { get { return mName; } set { mName = value ?? ""; } }
		protected IfcPresentationStyle() : base() { }
		protected IfcPresentationStyle(DatabaseIfc db) : base(db) { }
		protected IfcPresentationStyle(DatabaseIfc db, IfcPresentationStyle s, DuplicateOptions options) : base(db, s) { mName = s.mName; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The name follows the base attributes in the text, which matches the order
			// BuildStringSTEP writes them in.
			mName = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcPresentationStyleAssignment: styles assigned together (the way of IFC2x3; IFC4 assigns styles directly).</summary>
	[Serializable]
	public partial class IfcPresentationStyleAssignment : BaseClassIfc, IfcStyleAssignmentSelect
	{
		/// <summary>
		/// Written as one list of references after the base attributes; parse and the copy
		/// constructor add to this set rather than replacing it.
		/// </summary>
		internal SET<IfcPresentationStyleSelect> mStyles = new SET<IfcPresentationStyleSelect>();
		public SET<IfcPresentationStyleSelect> Styles { get { return mStyles; } }

		internal IfcPresentationStyleAssignment() : base() { }
		/// <summary>An assignment of the surface style.</summary>
		public IfcPresentationStyleAssignment(IfcSurfaceStyle style) : base(style.ModelContext) { mStyles.Add(style); }
		internal IfcPresentationStyleAssignment(DatabaseIfc db, IfcPresentationStyleAssignment a, DuplicateOptions options) : base(db, a)
		{
			// Each style is duplicated into db through db's factory with the same options, so the
			// copy holds whatever the factory returns for db rather than the source's objects.
			mStyles.AddRange(a.mStyles.Select(x => db.Factory.Duplicate(x, options)));
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mStyles); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The list of references is read using dictionary, the map from integer ids to
			// entities, so that each style can be linked to its entity.
			mStyles.AddRange(ParserIfc.StripListLink<IfcPresentationStyleSelect>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcColourSpecification: a named colour.</summary>
	[Serializable]
	public abstract partial class IfcColourSpecification : IfcPresentationItem
	{
		internal string mName = "";
		public string Name { get { return mName; } set { mName = value ?? ""; } }
		protected IfcColourSpecification() : base() { }
		protected IfcColourSpecification(DatabaseIfc db) : base(db) { }
		protected IfcColourSpecification(DatabaseIfc db, IfcColourSpecification c, DuplicateOptions options) : base(db, c, options) { mName = c.mName; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcColourRgb: a colour by its red, green and blue ratios (0 to 1).</summary>
	[Serializable]
	public partial class IfcColourRgb : IfcColourSpecification
	{
		/// <summary>
		/// The ratios are stored as given or as parsed, without clamping; only the Colour getter
		/// clamps them, through channel.
		/// </summary>
		internal double mRed = 0, mGreen = 0, mBlue = 0;
		/// <summary>The colour, each ratio scaled to 0–255.</summary>
		public Color Colour { get { return Color.FromArgb(channel(mRed), channel(mGreen), channel(mBlue)); } }
		/// <summary>
		/// Scales, then rounds, then clamps a ratio: 0.5 gives Math.Round(127.5) = 128 because ties
		/// go to the even integer, 1.2 gives 306, which is clamped to 255, and -0.1 gives -26,
		/// which is clamped to 0.
		/// </summary>
		internal static int channel(double ratio) { return Math.Max(0, Math.Min(255, (int)Math.Round(ratio * 255))); }

		internal IfcColourRgb() : base() { }
		/// <summary>The colour (its name, when it is a known colour, is the colour's name).</summary>
		public IfcColourRgb(DatabaseIfc db, Color colour) : base(db)
		{
			// Dividing by 255.0 keeps the result fractional; a channel of 128 becomes about
			// 0.50196, which channel turns back into 128.
			mRed = colour.R / 255.0;
			mGreen = colour.G / 255.0;
			mBlue = colour.B / 255.0;
			// Only named colours supply a name; every other colour keeps the empty default name.
			if (colour.IsNamedColor)
				Name = colour.Name;
		}
		internal IfcColourRgb(DatabaseIfc db, IfcColourRgb c, DuplicateOptions options) : base(db, c, options)
		{
			mRed = c.mRed;
			mGreen = c.mGreen;
			mBlue = c.mBlue;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Red, green and blue follow the name in that order, and parse reads them back in the
			// same order.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleToString(mRed) + "," + ParserSTEP.DoubleToString(mGreen) + "," + ParserSTEP.DoubleToString(mBlue);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRed = ParserSTEP.StripDouble(str, ref pos, len);
			mGreen = ParserSTEP.StripDouble(str, ref pos, len);
			mBlue = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcSurfaceStyleShading: a surface's colour and (from IFC4) its transparency (NaN unset).</summary>
	[Serializable]
	public partial class IfcSurfaceStyleShading : IfcPresentationItem, IfcSurfaceStyleElementSelect
	{
		internal IfcColourRgb mSurfaceColour = null;
		internal double mTransparency = double.NaN;
		public IfcColourRgb SurfaceColour { get { return mSurfaceColour; } set { mSurfaceColour = value; } }

		internal IfcSurfaceStyleShading() : base() { }
		public IfcSurfaceStyleShading(IfcColourRgb colour) : base(colour.ModelContext) { mSurfaceColour = colour; }
		internal IfcSurfaceStyleShading(DatabaseIfc db, IfcSurfaceStyleShading s, DuplicateOptions options) : base(db, s, options)
		{
			// The colour is duplicated into db, while the transparency is a plain number and is
			// copied as it is.
			mSurfaceColour = db.Factory.Duplicate(s.mSurfaceColour, options);
			mTransparency = s.mTransparency;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Before IFC4 the transparency attribute is left out entirely, comma included, so
			// those releases see only the colour reference.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mSurfaceColour) + (release < ReleaseVersion.IFC4 ? "" : "," + ParserSTEP.DoubleOptionalToString(mTransparency));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSurfaceColour = ParserIfc.StripLink<IfcColourRgb>(str, ref pos, len, dictionary);
			// Mirrors the write: the transparency is read only for IFC4 or later, and otherwise
			// stays NaN.
			if (release >= ReleaseVersion.IFC4)
				mTransparency = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcSurfaceStyle: how the sides (Side) of surfaces are shown, by its style elements (Styles).</summary>
	[Serializable]
	public partial class IfcSurfaceStyle : IfcPresentationStyle
	{
		internal IfcSurfaceSide mSide = IfcSurfaceSide.BOTH;
		internal SET<IfcSurfaceStyleElementSelect> mStyles = new SET<IfcSurfaceStyleElementSelect>();
		public SET<IfcSurfaceStyleElementSelect> Styles { get { return mStyles; } }

		internal IfcSurfaceStyle() : base() { }
		/// <summary>A style of both sides shaded so.</summary>
		public IfcSurfaceStyle(IfcSurfaceStyleShading shading) : this("", IfcSurfaceSide.BOTH, shading) { }
		/// <summary>A style named name of the side(s), shaded so.</summary>
		public IfcSurfaceStyle(string name, IfcSurfaceSide side, IfcSurfaceStyleShading shading) : base(shading.ModelContext)
		{
			// Name goes through the setter, so a null name becomes the empty string.
			Name = name;
			mSide = side;
			// The shading becomes the new style's only element; more elements can be added through
			// Styles.
			mStyles.Add(shading);
		}
		internal IfcSurfaceStyle(DatabaseIfc db, IfcSurfaceStyle s, DuplicateOptions options) : base(db, s, options)
		{
			mSide = s.mSide;
			// Each element is duplicated into db in the same way as the styles of
			// IfcPresentationStyleAssignment.
			mStyles.AddRange(s.mStyles.Select(x => db.Factory.Duplicate(x, options)));
		}
		/// <summary>
		/// Writes the side as an enumeration value and then the element list, after the name
		/// written by IfcPresentationStyle.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mSide) + "," + ParserIfc.ListToString(mStyles); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// BOTH is passed as the default for the side, which matches the field's initial value.
			mSide = ParserIfc.StripEnum(str, ref pos, len, IfcSurfaceSide.BOTH);
			mStyles.AddRange(ParserIfc.StripListLink<IfcSurfaceStyleElementSelect>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcStyledRepresentation: styled items (e.g. a material's surface style) in the model's Body context.</summary>
	[Serializable]
	public partial class IfcStyledRepresentation : IfcStyleModel
	{
		internal IfcStyledRepresentation() : base() { }
		/// <summary>
		/// The representation is created in the styled item's database, in the Body sub-context
		/// that the database's factory supplies, and is given the item.
		/// </summary>
		public IfcStyledRepresentation(IfcStyledItem item) : base(item.ModelContext.Factory.SubContext(IfcGeometricRepresentationSubContext.SubContextIdentifier.Body), item) { }
		internal IfcStyledRepresentation(DatabaseIfc db, IfcStyledRepresentation r, DuplicateOptions options) : base(db, r, options) { }
	}
}
