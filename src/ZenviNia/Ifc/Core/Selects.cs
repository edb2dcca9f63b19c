namespace ZenviNia.Ifc
{
	/// <summary>IfcDefinitionSelect: an object or property definition.</summary>
	public interface IfcDefinitionSelect : IBaseClassIfc { }
	/// <summary>IfcUnit: a named, derived or monetary unit.</summary>
	public interface IfcUnit : IBaseClassIfc { }

	/// <summary>IfcValue: a typed value, written as its type name with the value in parentheses.</summary>
	public interface IfcValue
	{
		object Value { get; }
		/// <summary>The value in STEP form, e.g. "0.3048" or "'text'".</summary>
		string ValueString { get; }
	}
	/// <summary>IfcMeasureValue: a measure (a number of some quantity).</summary>
	public interface IfcMeasureValue : IfcValue
	{
		double Measure { get; }
	}
	/// <summary>IfcSimpleValue: a value that is no measure (text, integer, boolean …).</summary>
	public interface IfcSimpleValue : IfcValue { }
}
