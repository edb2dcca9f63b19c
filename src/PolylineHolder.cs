/*
 * Pairs a polyline with optional start and end tangents, which stay Vector3d.Unset unless the
 * three-argument constructor supplies them.
 */
using Rhino.Geometry;

internal class PolylineHolder
{
	internal Polyline Path;
	internal Vector3d StartTangent = Vector3d.Unset;
	internal Vector3d EndTangent = Vector3d.Unset;


	internal PolylineHolder(Polyline polyline)
	{
		this.Path = polyline;
	}

	/// <summary>
	/// Chains to the one-argument constructor, so Path is set before the tangents are assigned.
	/// </summary>
	internal PolylineHolder(Polyline polyline, Vector3d startTangent, Vector3d endTangent) : this(polyline)
	{
		this.StartTangent = startTangent;
		this.EndTangent = endTangent;
	}
}
