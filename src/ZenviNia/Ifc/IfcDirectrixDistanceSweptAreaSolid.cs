/*
 * Abstract swept-area solid part whose plane lookup always throws an exception and whose protected
 * constructor only chains to the base constructor.
 */
using System;
using System.Diagnostics.Tracing;
using System.Windows.Forms;

namespace ZenviNia.Ifc
{
	public abstract partial class IfcDirectrixDistanceSweptAreaSolid : IfcSweptAreaSolid
	{ 
		internal override Rhino.Geometry.Plane GetTransformedPlane(Rhino.Geometry.Transform dereferences, double comparisonTolerance)
		{
			throw new Exception("Eliminate this bugger somehow");
		}
		protected IfcDirectrixDistanceSweptAreaSolid() : base()
		{
		}
	}
}
