/*
 * Models IFC units: a project's unit assignment, SI and conversion-based named units, dimensional
 * exponents, derived units and measures with units. Each class writes its own attributes after its
 * base's in BuildStringSTEP and reads them back in the same order in parse. Each class also writes
 * and reads XML, and has a constructor that copies an instance into another database through the
 * factory's Duplicate. SIFactor chains across the types: a measure multiplies its value by its
 * unit's factor, a conversion-based unit takes its measure's factor, and an SI unit works it out
 * from its prefix. InitConversionFactor turns the length unit's factor into the database's
 * mScaleSI, so it has to run after the units are filled in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcUnitAssignment: the units a model's values are given in, one per kind of quantity.</summary>
	[Serializable]
	public partial class IfcUnitAssignment : BaseClassIfc
	{
		/// <summary>The length units a new project can be given.</summary>
		public enum Length { Metre, Millimetre, Centimetre, Foot, Inch }
		/// <summary>
		/// Metres in one foot. The foot conversion unit below uses 0.3048 as its own literal, so
		/// changing this field does not change that unit.
		/// </summary>
		public static double FeetToMetre = 0.3048;

		/// <summary>
		/// Internal so the constructors, parse and ReadXml can fill it directly. Units exposes this
		/// same set rather than a copy.
		/// </summary>
		internal SET<IfcUnit> mUnits = new SET<IfcUnit>();
		public SET<IfcUnit> Units { get { return mUnits; } }

		internal IfcUnitAssignment() : base() { }
		/// <summary>
		/// The database comes from the first unit, so the list must hold at least one element and
		/// its first entry must not be null.
		/// </summary>
		public IfcUnitAssignment(List<IfcUnit> units) : base(units[0].ModelContext) { mUnits.AddRange(units); }
		/// <summary>
		/// The length unit, with areas and volumes in square and cubic metres (feet, inches for
		/// those units), and plane angles in radians or degrees as the factory's options say.
		/// </summary>
		internal IfcUnitAssignment(DatabaseIfc db, Length length) : base(db)
		{
			FactoryIfc factory = db.Factory;
			switch (length)
			{
				// Foot and inch projects get area and volume in the same customary unit, squared
				// and cubed, rather than square and cubic metres.
				case Length.Foot:
					mUnits.Add(factory.ConversionUnit(IfcConversionBasedUnit.CommonUnitName.foot));
					mUnits.Add(factory.ConversionUnit(IfcConversionBasedUnit.CommonUnitName.square_foot));
					mUnits.Add(factory.ConversionUnit(IfcConversionBasedUnit.CommonUnitName.cubic_foot));
					break;
				case Length.Inch:
					mUnits.Add(factory.ConversionUnit(IfcConversionBasedUnit.CommonUnitName.inch));
					mUnits.Add(factory.ConversionUnit(IfcConversionBasedUnit.CommonUnitName.square_inch));
					mUnits.Add(factory.ConversionUnit(IfcConversionBasedUnit.CommonUnitName.cubic_inch));
					break;
				default:
					// Millimetre maps to MILLI, Centimetre to CENTI and Metre to NONE, since Foot
					// and Inch never reach this branch. Area and volume stay unprefixed, so a
					// millimetre project has millimetre lengths but square-metre areas.
					mUnits.Add(factory.SIUnit(IfcUnitEnum.LENGTHUNIT, length == Length.Millimetre ? IfcSIPrefix.MILLI : length == Length.Centimetre ? IfcSIPrefix.CENTI : IfcSIPrefix.NONE, IfcSIUnitName.METRE));
					mUnits.Add(factory.SIUnit(IfcUnitEnum.AREAUNIT, IfcSIPrefix.NONE, IfcSIUnitName.SQUARE_METRE));
					mUnits.Add(factory.SIUnit(IfcUnitEnum.VOLUMEUNIT, IfcSIPrefix.NONE, IfcSIUnitName.CUBIC_METRE));
					break;
			}
			// The plane-angle unit is added whatever the length choice, so every unit set built
			// here ends up holding four units.
			if (factory.mOptions.AngleUnitsInRadians)
				mUnits.Add(factory.SIUnit(IfcUnitEnum.PLANEANGLEUNIT, IfcSIPrefix.NONE, IfcSIUnitName.RADIAN));
			else
				mUnits.Add(factory.ConversionUnit(IfcConversionBasedUnit.CommonUnitName.degree));
		}
		internal IfcUnitAssignment(DatabaseIfc db, IfcUnitAssignment u, DuplicateOptions options) : base(db, u)
		{
			// Each unit is duplicated into the target database, so the new assignment refers to
			// that database's unit instances rather than the source's.
			mUnits.AddRange(u.mUnits.Select(x => db.Factory.Duplicate(x, options)));
		}
		/// <summary>The named unit of a kind of quantity, null when none is assigned.</summary>
		public IfcNamedUnit this[IfcUnitEnum unitType] { get { return mUnits.OfType<IfcNamedUnit>().FirstOrDefault(x => x.UnitType == unitType); } }
		/// <summary>Sets the database's ScaleSI from the length unit (1 when there is none).</summary>
		public void InitConversionFactor()
		{
			// The scale is the SI value of one length unit. A MILLI METRE gives 1e-3, a foot
			// measured as 0.3048 of a factor-1 unit gives 0.3048, and a missing length unit gives
			// 1. With no database, nothing changes.
			if (ModelContext != null)
				ModelContext.mScaleSI = this[IfcUnitEnum.LENGTHUNIT]?.SIFactor ?? 1;
		}
		/// <summary>
		/// The unit list is the only attribute this entity adds after the base attributes.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mUnits); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Each reference in the list is resolved through the dictionary of entities already
			// read.
			mUnits.AddRange(ParserIfc.StripListLink<IfcUnit>(str, ref pos, len, dictionary));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Units", mUnits, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// Anything under Units that is not an IfcUnit is dropped by the OfType filter.
			mUnits.AddRange(ReadXmlList<BaseClassIfc>(xml, "Units").OfType<IfcUnit>());
		}
	}

	/// <summary>IfcNamedUnit: a unit of a kind of quantity (UnitType), with its dimensions.</summary>
	[Serializable]
	public abstract partial class IfcNamedUnit : BaseClassIfc, IfcUnit
	{
		/// <summary>
		/// Stays null for SI units, which write their dimensions as derived. Conversion-based units
		/// set it from their unit type.
		/// </summary>
		internal IfcDimensionalExponents mDimensions = null;
		/// <summary>
		/// USERDEFINED is also the fallback that parse and ReadXml pass when the type is absent.
		/// </summary>
		internal IfcUnitEnum mUnitType = IfcUnitEnum.USERDEFINED;
		public IfcUnitEnum UnitType { get { return mUnitType; } }
		/// <summary>The value in SI units of one of this unit (e.g. 0.3048 for a foot).</summary>
		internal abstract double SIFactor { get; }

		protected IfcNamedUnit() : base() { }
		protected IfcNamedUnit(DatabaseIfc db, IfcUnitEnum unitType) : base(db) { mUnitType = unitType; }
		protected IfcNamedUnit(DatabaseIfc db, IfcNamedUnit u, DuplicateOptions options) : base(db, u)
		{
			mUnitType = u.mUnitType;
			// Dimensions are duplicated into the target database along with the unit.
			mDimensions = db.Factory.Duplicate(u.mDimensions, options);
		}
		/// <summary>An SI unit's dimensions follow from it: written as derived (*).</summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Attribute order is dimensions and then unit type. An SI unit writes "*" even if
			// mDimensions has been set.
			return base.BuildStringSTEP(release) + "," + (this is IfcSIUnit ? "*" : ParserSTEP.ObjToLinkString(mDimensions)) + "," + ParserIfc.EnumToString(mUnitType);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mDimensions = ParserIfc.StripLink<IfcDimensionalExponents>(str, ref pos, len, dictionary);
			// Read in the same order as BuildStringSTEP writes them.
			mUnitType = ParserIfc.StripEnum(str, ref pos, len, IfcUnitEnum.USERDEFINED);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// The unit type is written as its enum name in lower case.
			xml.SetAttribute("UnitType", mUnitType.ToString().ToLowerInvariant());
			AppendXml(xml, "Dimensions", mDimensions, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mUnitType = ReadXmlEnum(xml, "UnitType", IfcUnitEnum.USERDEFINED);
			mDimensions = ReadXmlEntity<IfcDimensionalExponents>(xml, "Dimensions");
		}
	}

	/// <summary>IfcSIUnit: an SI unit, with an optional prefix (e.g. MILLI METRE).</summary>
	[Serializable]
	public partial class IfcSIUnit : IfcNamedUnit
	{
		internal IfcSIPrefix mPrefix = IfcSIPrefix.NONE;
		internal IfcSIUnitName mName = IfcSIUnitName.METRE;
		/// <summary>The prefix's power of ten (per dimension of square and cubic metres); a gram is a thousandth of the SI kilogram.</summary>
		internal override double SIFactor
		{
			get
			{
				// Square and cubic metres raise the prefix to the power of their dimension. MILLI
				// SQUARE_METRE gives (1e-3)^2 = 1e-6, and CENTI CUBIC_METRE gives (1e-2)^3 = 1e-6.
				// KILO GRAM gives 1e3 × 0.001 = 1, and any other name uses exponent 1.
				int exponent = mName == IfcSIUnitName.SQUARE_METRE ? 2 : mName == IfcSIUnitName.CUBIC_METRE ? 3 : 1;
				return Math.Pow(PrefixFactor(mPrefix), exponent) * (mName == IfcSIUnitName.GRAM ? 0.001 : 1);
			}
		}

		internal IfcSIUnit() : base() { }
		/// <summary>
		/// Unlike the conversion-based constructor, this one leaves mDimensions null.
		/// </summary>
		public IfcSIUnit(DatabaseIfc db, IfcUnitEnum unitType, IfcSIPrefix prefix, IfcSIUnitName name) : base(db, unitType)
		{
			mPrefix = prefix;
			mName = name;
		}
		internal IfcSIUnit(DatabaseIfc db, IfcSIUnit u, DuplicateOptions options) : base(db, u, options)
		{
			mPrefix = u.mPrefix;
			mName = u.mName;
		}
		/// <summary>
		/// Maps each prefix to its power of ten. NONE and any value not listed give 1.
		/// </summary>
		static double PrefixFactor(IfcSIPrefix prefix)
		{
			switch (prefix)
			{
				case IfcSIPrefix.EXA: return 1e18;
				case IfcSIPrefix.PETA: return 1e15;
				case IfcSIPrefix.TERA: return 1e12;
				case IfcSIPrefix.GIGA: return 1e9;
				case IfcSIPrefix.MEGA: return 1e6;
				case IfcSIPrefix.KILO: return 1e3;
				case IfcSIPrefix.HECTO: return 1e2;
				case IfcSIPrefix.DECA: return 1e1;
				case IfcSIPrefix.DECI: return 1e-1;
				case IfcSIPrefix.CENTI: return 1e-2;
				case IfcSIPrefix.MILLI: return 1e-3;
				case IfcSIPrefix.MICRO: return 1e-6;
				case IfcSIPrefix.NANO: return 1e-9;
				case IfcSIPrefix.PICO: return 1e-12;
				case IfcSIPrefix.FEMTO: return 1e-15;
				case IfcSIPrefix.ATTO: return 1e-18;
				default: return 1;
			}
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// A missing prefix is written as "$", the STEP unset value, and parse reads that back
			// as NONE through its default.
			return base.BuildStringSTEP(release) + "," + (mPrefix == IfcSIPrefix.NONE ? "$" : ParserIfc.EnumToString(mPrefix)) + "," + ParserIfc.EnumToString(mName);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The second argument is the default passed to the parser for this field.
			mPrefix = ParserIfc.StripEnum(str, ref pos, len, IfcSIPrefix.NONE);
			mName = ParserIfc.StripEnum(str, ref pos, len, IfcSIUnitName.METRE);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// The Prefix attribute is left out for NONE, and ReadXmlEnum's NONE default restores
			// it on reading.
			if (mPrefix != IfcSIPrefix.NONE)
				xml.SetAttribute("Prefix", mPrefix.ToString().ToLowerInvariant());
			xml.SetAttribute("Name", mName.ToString().ToLowerInvariant());
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mPrefix = ReadXmlEnum(xml, "Prefix", IfcSIPrefix.NONE);
			mName = ReadXmlEnum(xml, "Name", IfcSIUnitName.METRE);
		}
	}

	/// <summary>IfcConversionBasedUnit: a unit defined as a measure of another unit (e.g. a foot as 0.3048 metre).</summary>
	[Serializable]
	public partial class IfcConversionBasedUnit : IfcNamedUnit
	{
		/// <summary>Customary units FactoryIfc.ConversionUnit defines.</summary>
		public enum CommonUnitName { inch, foot, yard, mile, square_inch, square_foot, square_yard, acre, square_mile, cubic_inch, cubic_foot, cubic_yard, litre, degree, pound }

		internal string mName = "";
		internal IfcMeasureWithUnit mConversionFactor = null;
		/// <summary>
		/// With no conversion factor the unit counts as 1 SI unit.
		/// </summary>
		internal override double SIFactor { get { return mConversionFactor == null ? 1 : mConversionFactor.SIFactor; } }

		internal IfcConversionBasedUnit() : base() { }
		/// <summary>
		/// The database comes from the conversion factor, so it must not be null. Dimensions are
		/// built fresh from the unit type, and degrees get all zeros because Of's default covers
		/// plane angles.
		/// </summary>
		public IfcConversionBasedUnit(IfcUnitEnum unitType, string name, IfcMeasureWithUnit conversionFactor) : base(conversionFactor.ModelContext, unitType)
		{
			mName = name;
			mConversionFactor = conversionFactor;
			mDimensions = IfcDimensionalExponents.Of(ModelContext, unitType);
		}
		/// <summary>A customary unit in its SI unit, e.g. foot as IFCLENGTHMEASURE(0.3048) metre.</summary>
		internal IfcConversionBasedUnit(DatabaseIfc db, CommonUnitName name) : this(Type(name), name.ToString().Replace('_', ' ').ToUpperInvariant(), Factor(db, name)) { }
		internal IfcConversionBasedUnit(DatabaseIfc db, IfcConversionBasedUnit u, DuplicateOptions options) : base(db, u, options)
		{
			mName = u.mName;
			mConversionFactor = db.Factory.Duplicate(u.mConversionFactor, options);
		}
		/// <summary>
		/// Relies on the declaration order of CommonUnitName: inch to mile are lengths, square_inch
		/// to square_mile areas, cubic_inch to litre volumes, then degree and pound. Reordering or
		/// inserting names changes the results.
		/// </summary>
		static IfcUnitEnum Type(CommonUnitName name)
		{
			if (name <= CommonUnitName.mile)
				return IfcUnitEnum.LENGTHUNIT;
			if (name <= CommonUnitName.square_mile)
				return IfcUnitEnum.AREAUNIT;
			if (name <= CommonUnitName.litre)
				return IfcUnitEnum.VOLUMEUNIT;
			return name == CommonUnitName.degree ? IfcUnitEnum.PLANEANGLEUNIT : IfcUnitEnum.MASSUNIT;
		}
		static IfcMeasureWithUnit Factor(DatabaseIfc db, CommonUnitName name)
		{
			FactoryIfc factory = db.Factory;
			switch (name)
			{
				// Each customary length is given in factory.SILength. An inch is 0.0254 and a mile
				// 1609.344.
				case CommonUnitName.inch: return new IfcMeasureWithUnit(new IfcLengthMeasure(0.0254), factory.SILength);
				case CommonUnitName.foot: return new IfcMeasureWithUnit(new IfcLengthMeasure(0.3048), factory.SILength);
				case CommonUnitName.yard: return new IfcMeasureWithUnit(new IfcLengthMeasure(0.9144), factory.SILength);
				case CommonUnitName.mile: return new IfcMeasureWithUnit(new IfcLengthMeasure(1609.344), factory.SILength);
				// A degree is π/180 of a radian. The radian SI unit's factor is 1, so a degree's
				// SIFactor is about 0.01745.
				case CommonUnitName.degree: return new IfcMeasureWithUnit(new IfcPlaneAngleMeasure(Math.PI / 180), factory.SIUnit(IfcUnitEnum.PLANEANGLEUNIT, IfcSIPrefix.NONE, IfcSIUnitName.RADIAN));
				// A pound is 0.45359237 of KILO GRAM, whose SIFactor is 1e3 × 0.001 = 1, so the
				// pound's SIFactor is 0.45359237.
				case CommonUnitName.pound: return new IfcMeasureWithUnit(new IfcMassMeasure(0.45359237), factory.SIUnit(IfcUnitEnum.MASSUNIT, IfcSIPrefix.KILO, IfcSIUnitName.GRAM));
			}
			// Only area and volume names get this far. Any area name not tested explicitly falls
			// through to square_mile's value.
			if (name <= CommonUnitName.square_mile)
			{
				// Each area value is its length squared: a square foot is 0.3048² = 0.09290304 m².
				double area = name == CommonUnitName.square_inch ? 0.00064516 : name == CommonUnitName.square_foot ? 0.09290304 : name == CommonUnitName.square_yard ? 0.83612736 :
					name == CommonUnitName.acre ? 4046.8564224 : 2589988.110336;
				return new IfcMeasureWithUnit(new IfcAreaMeasure(area), factory.SIUnit(IfcUnitEnum.AREAUNIT, IfcSIPrefix.NONE, IfcSIUnitName.SQUARE_METRE));
			}
			// The volumes are cubed lengths: a cubic foot is 0.3048³ = 0.028316846592 m³. The
			// final 0.001 is the litre, the only volume name left.
			double volume = name == CommonUnitName.cubic_inch ? 1.6387064e-5 : name == CommonUnitName.cubic_foot ? 0.028316846592 : name == CommonUnitName.cubic_yard ? 0.764554857984 : 0.001;
			return new IfcMeasureWithUnit(new IfcVolumeMeasure(volume), factory.SIUnit(IfcUnitEnum.VOLUMEUNIT, IfcSIPrefix.NONE, IfcSIUnitName.CUBIC_METRE));
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Attribute order is name and then the conversion-factor reference.
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + "," + ParserSTEP.ObjToLinkString(mConversionFactor);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			// Read in the same order as BuildStringSTEP writes them.
			mConversionFactor = ParserIfc.StripLink<IfcMeasureWithUnit>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Name", mName);
			AppendXml(xml, "ConversionFactor", mConversionFactor, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mName = xml.GetAttribute("Name");
			mConversionFactor = ReadXmlEntity<IfcMeasureWithUnit>(xml, "ConversionFactor");
		}
	}

	/// <summary>IfcDimensionalExponents: the exponents of length, mass, time, current, temperature, amount and intensity.</summary>
	[Serializable]
	public partial class IfcDimensionalExponents : BaseClassIfc
	{
		/// <summary>
		/// Seven exponents in a fixed order, from length at index 0 to luminous intensity at index
		/// 6, matching mNames.
		/// </summary>
		internal int[] mExponents = new int[7];
		/// <summary>
		/// XML attribute names, index for index with mExponents.
		/// </summary>
		static readonly string[] mNames = { "LengthExponent", "MassExponent", "TimeExponent", "ElectricCurrentExponent", "ThermodynamicTemperatureExponent", "AmountOfSubstanceExponent", "LuminousIntensityExponent" };

		internal IfcDimensionalExponents() : base() { }
		/// <summary>
		/// Copies up to seven values. Fewer leave the rest at 0 and extra ones are ignored, so (db,
		/// 1) gives a length of exponent 1 and all others 0.
		/// </summary>
		internal IfcDimensionalExponents(DatabaseIfc db, params int[] exponents) : base(db) { Array.Copy(exponents, mExponents, Math.Min(7, exponents.Length)); }
		/// <summary>
		/// Copies exactly seven, so the source array must be at least that long.
		/// </summary>
		internal IfcDimensionalExponents(DatabaseIfc db, IfcDimensionalExponents e, DuplicateOptions options) : base(db, e) { Array.Copy(e.mExponents, mExponents, 7); }
		/// <summary>The dimensions of a kind of quantity (dimensionless for kinds not listed).</summary>
		internal static IfcDimensionalExponents Of(DatabaseIfc db, IfcUnitEnum unitType)
		{
			switch (unitType)
			{
				case IfcUnitEnum.LENGTHUNIT: return new IfcDimensionalExponents(db, 1, 0, 0, 0, 0, 0, 0);
				case IfcUnitEnum.AREAUNIT: return new IfcDimensionalExponents(db, 2, 0, 0, 0, 0, 0, 0);
				case IfcUnitEnum.VOLUMEUNIT: return new IfcDimensionalExponents(db, 3, 0, 0, 0, 0, 0, 0);
				case IfcUnitEnum.MASSUNIT: return new IfcDimensionalExponents(db, 0, 1, 0, 0, 0, 0, 0);
				case IfcUnitEnum.TIMEUNIT: return new IfcDimensionalExponents(db, 0, 0, 1, 0, 0, 0, 0);
				case IfcUnitEnum.ELECTRICCURRENTUNIT: return new IfcDimensionalExponents(db, 0, 0, 0, 1, 0, 0, 0);
				case IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT: return new IfcDimensionalExponents(db, 0, 0, 0, 0, 1, 0, 0);
				case IfcUnitEnum.AMOUNTOFSUBSTANCEUNIT: return new IfcDimensionalExponents(db, 0, 0, 0, 0, 0, 1, 0);
				case IfcUnitEnum.LUMINOUSINTENSITYUNIT: return new IfcDimensionalExponents(db, 0, 0, 0, 0, 0, 0, 1);
				case IfcUnitEnum.FORCEUNIT: return new IfcDimensionalExponents(db, 1, 1, -2, 0, 0, 0, 0);
				case IfcUnitEnum.PRESSUREUNIT: return new IfcDimensionalExponents(db, -1, 1, -2, 0, 0, 0, 0);
				case IfcUnitEnum.ENERGYUNIT: return new IfcDimensionalExponents(db, 2, 1, -2, 0, 0, 0, 0);
				case IfcUnitEnum.POWERUNIT: return new IfcDimensionalExponents(db, 2, 1, -3, 0, 0, 0, 0);
				case IfcUnitEnum.FREQUENCYUNIT: return new IfcDimensionalExponents(db, 0, 0, -1, 0, 0, 0, 0);
				default: return new IfcDimensionalExponents(db, 0, 0, 0, 0, 0, 0, 0);
			}
		}
		/// <summary>
		/// Writes all seven exponents as plain integers in index order.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + string.Join(",", mExponents.Select(x => ParserSTEP.IntToString(x))); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Reads exactly seven integers, in the order BuildStringSTEP writes them.
			for (int i = 0; i < 7; i++)
				mExponents[i] = ParserSTEP.StripInt(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			for (int i = 0; i < 7; i++)
				xml.SetAttribute(mNames[i], ParserSTEP.IntToString(mExponents[i]));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// int.TryParse sets the exponent to 0 when the attribute is missing or not an integer.
			for (int i = 0; i < 7; i++)
				int.TryParse(xml.GetAttribute(mNames[i]), out mExponents[i]);
		}
	}

	/// <summary>IfcDerivedUnit: a unit made of named units raised to powers (e.g. kip per square inch).</summary>
	[Serializable]
	public partial class IfcDerivedUnit : BaseClassIfc, IfcUnit
	{
		/// <summary>
		/// The unit's factors. Each element pairs a named unit with a power.
		/// </summary>
		internal SET<IfcDerivedUnitElement> mElements = new SET<IfcDerivedUnitElement>();
		internal IfcDerivedUnitEnum mUnitType = IfcDerivedUnitEnum.USERDEFINED;
		/// <summary>
		/// Both strings default to empty, the same value that ReadXml gets from GetAttribute when
		/// an attribute is absent.
		/// </summary>
		internal string mUserDefinedType = "", mName = "";
		public IfcDerivedUnitEnum UnitType { get { return mUnitType; } }

		internal IfcDerivedUnit() : base() { }
		/// <summary>
		/// The database comes from the first element, which must not be null.
		/// </summary>
		public IfcDerivedUnit(IfcDerivedUnitElement element, IfcDerivedUnitEnum unitType) : base(element.ModelContext)
		{
			mElements.Add(element);
			mUnitType = unitType;
		}
		/// <summary>
		/// Adds the second element after the first constructor has set the type and the database.
		/// </summary>
		public IfcDerivedUnit(IfcDerivedUnitElement element1, IfcDerivedUnitElement element2, IfcDerivedUnitEnum unitType) : this(element1, unitType) { mElements.Add(element2); }
		internal IfcDerivedUnit(DatabaseIfc db, IfcDerivedUnit u, DuplicateOptions options) : base(db, u)
		{
			mElements.AddRange(u.mElements.Select(x => db.Factory.Duplicate(x, options)));
			mUnitType = u.mUnitType;
			mUserDefinedType = u.mUserDefinedType;
			mName = u.mName;
		}
		/// <summary>IFC4.3 adds a Name.</summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Before IFC4X3 the record ends at the user-defined type. From IFC4X3 on, a Name
			// attribute is appended, and parse mirrors this using the same release test.
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mElements) + "," + ParserIfc.EnumToString(mUnitType) + "," + ParserIfc.TextToString(mUserDefinedType) +
				(release < ReleaseVersion.IFC4X3 ? "" : "," + ParserIfc.TextToString(mName));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Elements are read first, matching the write order, followed by type, user-defined
			// type and, for IFC4X3, name.
			mElements.AddRange(ParserIfc.StripListLink<IfcDerivedUnitElement>(str, ref pos, len, dictionary));
			mUnitType = ParserIfc.StripEnum(str, ref pos, len, IfcDerivedUnitEnum.USERDEFINED);
			mUserDefinedType = ParserIfc.StripText(str, ref pos, len);
			if (release >= ReleaseVersion.IFC4X3)
				mName = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("UnitType", mUnitType.ToString().ToLowerInvariant());
			setAttribute(xml, "UserDefinedType", mUserDefinedType);
			// The XML form always carries Name, whatever release the data came from.
			setAttribute(xml, "Name", mName);
			AppendXml(xml, "Elements", mElements, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mUnitType = ReadXmlEnum(xml, "UnitType", IfcDerivedUnitEnum.USERDEFINED);
			mUserDefinedType = xml.GetAttribute("UserDefinedType");
			mName = xml.GetAttribute("Name");
			// Only IfcDerivedUnitElement entities are read from Elements.
			mElements.AddRange(ReadXmlList<IfcDerivedUnitElement>(xml, "Elements"));
		}
	}

	/// <summary>IfcDerivedUnitElement: a named unit raised to a power, part of a derived unit.</summary>
	[Serializable]
	public partial class IfcDerivedUnitElement : BaseClassIfc
	{
		internal IfcNamedUnit mUnit = null;
		/// <summary>
		/// Defaults to a power of 1 when an element is created without parsing.
		/// </summary>
		internal int mExponent = 1;

		internal IfcDerivedUnitElement() : base() { }
		/// <summary>
		/// The database comes from the unit, which must not be null.
		/// </summary>
		public IfcDerivedUnitElement(IfcNamedUnit unit, int exponent) : base(unit.ModelContext)
		{
			mUnit = unit;
			mExponent = exponent;
		}
		internal IfcDerivedUnitElement(DatabaseIfc db, IfcDerivedUnitElement e, DuplicateOptions options) : base(db, e)
		{
			mUnit = db.Factory.Duplicate(e.mUnit, options);
			mExponent = e.mExponent;
		}
		/// <summary>
		/// Attribute order is the unit reference and then the integer exponent.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mUnit) + "," + ParserSTEP.IntToString(mExponent); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mUnit = ParserIfc.StripLink<IfcNamedUnit>(str, ref pos, len, dictionary);
			mExponent = ParserSTEP.StripInt(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("Exponent", ParserSTEP.IntToString(mExponent));
			AppendXml(xml, "Unit", mUnit, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// A missing or unreadable Exponent attribute sets mExponent to 0.
			int.TryParse(xml.GetAttribute("Exponent"), out mExponent);
			mUnit = ReadXmlEntity<IfcNamedUnit>(xml, "Unit");
		}
	}

	/// <summary>IfcMeasureWithUnit: a value in a unit (e.g. 0.3048 metre).</summary>
	[Serializable]
	public partial class IfcMeasureWithUnit : BaseClassIfc
	{
		internal IfcValue mValueComponent = null;
		internal IfcUnit mUnitComponent = null;
		/// <summary>The value in SI units (the measure times its unit's SI factor).</summary>
		internal double SIFactor
		{
			// A value that is not a measure counts as 1, and so does a unit that is not a named
			// unit, such as a derived unit. For example, 0.3048 of a factor-1 unit gives 0.3048,
			// and 1 of a MILLI METRE gives 0.001.
			get { return (mValueComponent is IfcMeasureValue measure ? measure.Measure : 1) * (mUnitComponent is IfcNamedUnit unit ? unit.SIFactor : 1); }
		}

		internal IfcMeasureWithUnit() : base() { }
		/// <summary>
		/// The database comes from the unit, so a null unit is not accepted.
		/// </summary>
		public IfcMeasureWithUnit(IfcValue value, IfcUnit unit) : base(unit.ModelContext)
		{
			mValueComponent = value;
			mUnitComponent = unit;
		}
		internal IfcMeasureWithUnit(DatabaseIfc db, IfcMeasureWithUnit m, DuplicateOptions options) : base(db, m)
		{
			mValueComponent = m.mValueComponent;
			// Only the unit is passed through Duplicate; the value is assigned as it is.
			mUnitComponent = db.Factory.Duplicate(m.mUnitComponent, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.ValueToString(mValueComponent) + "," + ParserSTEP.ObjToLinkString(mUnitComponent); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The raw field text, such as IFCLENGTHMEASURE(0.3048), is turned into a typed value
			// by ParseValue.
			mValueComponent = ParserIfc.ParseValue(ParserSTEP.StripField(str, ref pos, len));
			mUnitComponent = ParserIfc.StripLink<IfcUnit>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			if (mValueComponent != null)
			{
				XmlElement value = xml.OwnerDocument.CreateElement("ValueComponent", ModelContext.mXmlNamespace);
				// The inner element is named after the value's runtime type, so ReadXml can
				// rebuild a typed value from it.
				XmlElement typed = xml.OwnerDocument.CreateElement(mValueComponent.GetType().Name, ModelContext.mXmlNamespace);
				// Measures are written with XmlDouble. Other values use their Value's text, or an
				// empty string when Value is null.
				typed.InnerText = mValueComponent is IfcMeasureValue measure ? XmlDouble(measure.Measure) : mValueComponent.Value?.ToString() ?? "";
				value.AppendChild(typed);
				xml.AppendChild(value);
			}
			AppendXml(xml, "UnitComponent", mUnitComponent as BaseClassIfc, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// Takes the first child element under any ValueComponent element. If there is none,
			// the value stays as it was.
			XmlElement typed = xml.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == "ValueComponent").SelectMany(x => x.ChildNodes.OfType<XmlElement>()).FirstOrDefault();
			if (typed != null)
				mValueComponent = ParserIfc.ParseValue(typed.LocalName + "(" + typed.InnerText + ")");
			// An entity under UnitComponent that is not an IfcUnit gives null.
			mUnitComponent = ReadXmlEntity<BaseClassIfc>(xml, "UnitComponent") as IfcUnit;
		}
	}
}
