/*
 * Holds per-element flags, an offset vector with separate X and Y offsets and a global-offset
 * switch, a scale factor and an enabled switch.
 */
using Rhino.Geometry;

using static ZenviNia.Structure.Props.Struct2DProp;
internal class ElementOptions
{
	internal bool IsStartFixed = false, IsEndFixed = false, IsRotationFixed = false, IsTranslationFixed = false, IsOffsetFixed = false, IsReleased = false;
	internal Vector3d Offset;
	internal double OffsetX = 0, OffsetY = 0;
	internal bool IsOffsetGlobal = false;
	internal double Scale = 1;
	internal bool IsEnabled = true;
	internal ElementOptions()
	{
	}
}
