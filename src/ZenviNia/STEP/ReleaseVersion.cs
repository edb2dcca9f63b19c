namespace ZenviNia.STEP
{
	/// <summary>
	/// The IFC schema releases, in date order: callers compare releases with &lt; and &gt;.
	/// </summary>
	public enum ReleaseVersion
	{
		IFC2x,
		IFC2x2,
		IFC2x2FINAL,
		IFC2x3,
		IFC4,
		IFC4A1,
		IFC4A2,
		IFC4X1,
		IFC4X2,
		IFC4X3_RC1,
		IFC4X3_RC2,
		IFC4X3_RC3,
		IFC4X3_RC4,
		IFC4X3,
	}
}
