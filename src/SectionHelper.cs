/*
 * Derives a section property by calling extrapSect2d on the end section with the start section and
 * a distance, then builds its cross-section geometry.
 */
using ZenviNia.Ifc;
using ZenviNia.Structure.Props;
using static ZenviNia.Structure.Props.StructBaseProperties;
using Rhino.Geometry;
using static ZenviNia.Structure.Props.Struct2DProp;
using ZenviNia.STEP;

static class SectionHelper
{
	internal static StructBaseProperties genComposite(StructBaseProperties beg, StructBaseProperties end, double dist, bool gen, double eps)
	{
		StructBaseProperties fromStart = end.extrapSect2d(beg, dist);
		// When extrapolation yields nothing, geometry generation is skipped and null is returned.
		if (fromStart == null)
			return null;
		fromStart.genGeomXSect(gen, eps);
		return fromStart;
	}
}
