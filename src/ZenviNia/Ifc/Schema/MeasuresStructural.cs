/*
 * Adds a text value type and more real-number measures for structural and material properties. The
 * text type quotes and encodes its string for STEP output. Each measure here reuses MeasureValue
 * for storing the number and for writing the upper-cased class name.
 */
using System;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcLabel: a short text value, written IFCLABEL('text').</summary>
	[Serializable]
	public class IfcLabel : IfcSimpleValue
	{
		internal string mValue;
		public object Value { get { return mValue; } }
		/// <summary>
		/// The text goes through ParserSTEP.Encode before the single quotes are added around it, so
		/// the surrounding quotes themselves are not encoded.
		/// </summary>
		public string ValueString { get { return "'" + ParserSTEP.Encode(mValue) + "'"; } }
		/// <summary>
		/// A null argument is stored as the empty string, so ValueString works on an empty string
		/// and ToString gives IFCLABEL('') for it.
		/// </summary>
		public IfcLabel(string value) { mValue = value ?? ""; }
		public override string ToString() { return "IFCLABEL(" + ValueString + ")"; }
	}

	/// <summary>
	/// As with the measures in Measures.cs, each class only passes its number on to MeasureValue,
	/// and the class name alone decides the keyword that ToString writes.
	/// </summary>
	[Serializable] public class IfcLinearStiffnessMeasure : MeasureValue { public IfcLinearStiffnessMeasure(double value) : base(value) { } }
	[Serializable] public class IfcRotationalStiffnessMeasure : MeasureValue { public IfcRotationalStiffnessMeasure(double value) : base(value) { } }
	[Serializable] public class IfcModulusOfSubgradeReactionMeasure : MeasureValue { public IfcModulusOfSubgradeReactionMeasure(double value) : base(value) { } }
	[Serializable] public class IfcMassPerLengthMeasure : MeasureValue { public IfcMassPerLengthMeasure(double value) : base(value) { } }
	[Serializable] public class IfcMomentOfInertiaMeasure : MeasureValue { public IfcMomentOfInertiaMeasure(double value) : base(value) { } }
	[Serializable] public class IfcNonNegativeLengthMeasure : MeasureValue { public IfcNonNegativeLengthMeasure(double value) : base(value) { } }
	[Serializable] public class IfcModulusOfElasticityMeasure : MeasureValue { public IfcModulusOfElasticityMeasure(double value) : base(value) { } }
	[Serializable] public class IfcPositiveRatioMeasure : MeasureValue { public IfcPositiveRatioMeasure(double value) : base(value) { } }
	[Serializable] public class IfcThermalExpansionCoefficientMeasure : MeasureValue { public IfcThermalExpansionCoefficientMeasure(double value) : base(value) { } }
	[Serializable] public class IfcMassDensityMeasure : MeasureValue { public IfcMassDensityMeasure(double value) : base(value) { } }
}
