/*
 * Wraps real-number quantities as small typed values that share one base. The base holds the
 * number and exposes it as a double and as an object. It also renders the number in STEP form, so
 * each subclass only supplies the type name used in that text.
 */
using System;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>A measure that is a real number, written as its type name with the number, e.g. IFCLENGTHMEASURE(0.3048).</summary>
	[Serializable]
	public abstract class MeasureValue : IfcMeasureValue
	{
		internal double mMeasure;
		public double Measure { get { return mMeasure; } }
		public object Value { get { return mMeasure; } }
		public string ValueString { get { return ParserSTEP.DoubleToString(mMeasure); } }
		protected MeasureValue(double value) { mMeasure = value; }
		/// <summary>
		/// The upper-cased runtime class name becomes the STEP type keyword, so IfcLengthMeasure
		/// holding 0.3048 prints IFCLENGTHMEASURE( followed by ValueString and a closing
		/// parenthesis.
		/// </summary>
		public override string ToString() { return GetType().Name.ToUpperInvariant() + "(" + ValueString + ")"; }
	}

	[Serializable] public class IfcLengthMeasure : MeasureValue { public IfcLengthMeasure(double value) : base(value) { } }
	[Serializable] public class IfcAreaMeasure : MeasureValue { public IfcAreaMeasure(double value) : base(value) { } }
	[Serializable] public class IfcVolumeMeasure : MeasureValue { public IfcVolumeMeasure(double value) : base(value) { } }
	[Serializable] public class IfcPlaneAngleMeasure : MeasureValue { public IfcPlaneAngleMeasure(double value) : base(value) { } }
	[Serializable] public class IfcMassMeasure : MeasureValue { public IfcMassMeasure(double value) : base(value) { } }
	[Serializable] public class IfcForceMeasure : MeasureValue { public IfcForceMeasure(double value) : base(value) { } }
	[Serializable] public class IfcThermodynamicTemperatureMeasure : MeasureValue { public IfcThermodynamicTemperatureMeasure(double value) : base(value) { } }
}
