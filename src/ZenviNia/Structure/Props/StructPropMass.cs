using System.Drawing;
using System.Collections.Generic;
using ZenviNia.Ifc;
using System.Runtime.CompilerServices;
using static ZenviNia.valleBex;

namespace ZenviNia.Structure.Props
{
	/// <summary>
	/// StructProp to represent a Mass
	/// </summary>
	public class StructPropMass : StructProp
	{
		/// <summary>
		/// StructProp to represent a Mass
		/// </summary>
		public StructPropMass()
		{
		}
		/// <summary>
		/// StructProp to represent a Mass
		/// </summary>
		/// <param name="id">ID of Mass</param>
		/// <param name="name">Name of Mass</param>
		/// <param name="col">Display Color of Mass</param>
		/// <param name="axis">Axis of mass</param>
		/// <param name="mass">Mass</param>
		/// <param name="ixx">X axis moment of inertia</param>
		/// <param name="iyy">Y axis moment of inertia</param>
		/// <param name="izz">Z axis moment of inertia</param>
		/// <param name="ixy">Product x y</param>
		/// <param name="ixz">Product x z</param>
		/// <param name="iyz">Product y z</param>
		internal StructPropMass(int id, string name, Color col, int axis, double mass, double ixx, double iyy, double izz, double ixy, double ixz, double iyz) : base(id, name)
		{
			this.ColorValue = col; Axis = axis; Mass = mass; MassX = ixx; MassY = iyy; MassZ = izz; RotaryInertiaX = ixy; RotaryInertiaY = ixz; RotaryInertiaZ = iyz;
		}
		internal StructPropMass(int id, string name, double mass, Color col) : base(id, name)
		{
			this.ColorValue = col; Mass = mass;
		}
		internal int Axis = 0;
		internal double Mass = 0, MassX = 0, MassY = 0, MassZ = 0, RotaryInertiaX = 0, RotaryInertiaY = 0, RotaryInertiaZ = 0;
		/// <summary>
		/// Parse text to generate StructPropMass
		/// </summary>
		/// <param name="str">Text to parse from</param>
		/// <returns></returns>
		internal new static StructPropMass Parse(string str)
		{
			return ParseFields(StructObj.getFields(str));
		}
		internal static StructPropMass ParseFields(List<string> a)
		{
			if (a == null)
				return null;
			// Only records whose leading keyword is "MASS" (ignoring case) are accepted.
			if (string.Compare(TextParsing.TruncateAtFirstMarker(a[0]), "MASS", true) != 0)
				return null;
			int axis = 0;
			// In a record longer than 11 fields, the axis is read from field 4 only when field 3 is
			// not "AXIS"; otherwise it stays zero.
			if (a.Count != 11 && string.Compare(a[3], "AXIS", true) != 0)
				axis = int.Parse(a[4]);
			// An 11-field record holds the mass and six inertia values in fields 4 to 10; a longer
			// one shifts them to 5 to 11.
			if (a.Count == 11)
				return new StructPropMass(int.Parse(a[1]), a[2], Color.Empty, axis, double.Parse(a[4], valleBex.CurrentNumberFormat), double.Parse(a[5], valleBex.CurrentNumberFormat), double.Parse(a[6], valleBex.CurrentNumberFormat), double.Parse(a[7], valleBex.CurrentNumberFormat), double.Parse(a[8], valleBex.CurrentNumberFormat), double.Parse(a[9], valleBex.CurrentNumberFormat), double.Parse(a[10], valleBex.CurrentNumberFormat));
			return new StructPropMass(int.Parse(a[1]), a[2], Color.Empty, axis, double.Parse(a[5], valleBex.CurrentNumberFormat), double.Parse(a[6], valleBex.CurrentNumberFormat), double.Parse(a[7], valleBex.CurrentNumberFormat), double.Parse(a[8], valleBex.CurrentNumberFormat), double.Parse(a[9], valleBex.CurrentNumberFormat), double.Parse(a[10], valleBex.CurrentNumberFormat), double.Parse(a[11], valleBex.CurrentNumberFormat));
		}
	}
}
