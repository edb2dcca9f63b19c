using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Geometry;
using System.Runtime.CompilerServices;

using static ZenviNia.Structure.Props.StructPropSpring;
using Rhino.Runtime;

namespace ZenviNia.Structure.Props
{
	/// <summary>
	/// Class to represent a Spring Matrix
	/// </summary>
	public class StructSpringMatrix : StructObj
	{
		/// <summary>
		/// Class to represent a Spring Matrix
		/// </summary>
		public StructSpringMatrix()
		{
		}
		/// <summary>
		/// Class to represent a Spring Matrix
		/// </summary>
		/// <param name="id">ID of Spring Matrix</param>
		/// <param name="name">Name of Spring Matrix</param>
		public StructSpringMatrix(int id, string name) : base(id, name)
		{
		}
		/// <summary>
		/// Symmetric stiffness tensor defined in terms of X,Y,Z directions and Moments (subscript 4,5,6) about X, Y, Z axes
		/// </summary>
		public double K11 = 0, K12 = 0, K13 = 0, K14 = 0, K15 = 0, K16 = 0, K22 = 0, K23 = 0, K24 = 0, K25 = 0, K26 = 0, K33 = 0, K34 = 0, K35 = 0, K36 = 0, K44 = 0, K45 = 0, K46 = 0, K55 = 0, K56 = 0, K66 = 0;
		/// <summary>
		/// Parse text to generate a Spring Matrix
		/// </summary>
		/// <param name="str">Text containing Matrix</param>
		/// <returns></returns>
		internal new static StructSpringMatrix Parse(string str)
		{
			// A null field list from splitting the text flows into ParseFields, which returns null
			// for it.
			return ParseFields(StructObj.getFields(str));
		}
		internal static StructSpringMatrix ParseFields(List<string> a)
		{
			if (a == null)
				return null;
			// Only records whose leading keyword is "M_MATRIX" (ignoring case) are accepted; any
			// other keyword yields null.
			if (string.Compare(TextParsing.TruncateAtFirstMarker(a[0]), "M_MATRIX", true) != 0)
				return null;
			// Field 1 is the ID and field 2 the name; int.Parse throws on a non-numeric ID, and
			// fewer than 24 fields throws when indexed.
			StructSpringMatrix matrix = new StructSpringMatrix(int.Parse(a[1]), a[2]);
			// Terms follow the upper triangle row by row, K11 to K66, from field 3 to field 23; a
			// field that fails to parse leaves its term at zero.
			double.TryParse(a[3], out matrix.K11);
			double.TryParse(a[4], out matrix.K12);
			double.TryParse(a[5], out matrix.K13);
			double.TryParse(a[6], out matrix.K14);
			double.TryParse(a[7], out matrix.K15);
			double.TryParse(a[8], out matrix.K16);
			double.TryParse(a[9], out matrix.K22);
			double.TryParse(a[10], out matrix.K23);
			double.TryParse(a[11], out matrix.K24);
			double.TryParse(a[12], out matrix.K25);
			double.TryParse(a[13], out matrix.K26);
			double.TryParse(a[14], out matrix.K33);
			double.TryParse(a[15], out matrix.K34);
			double.TryParse(a[16], out matrix.K35);
			double.TryParse(a[17], out matrix.K36);
			double.TryParse(a[18], out matrix.K44);
			double.TryParse(a[19], out matrix.K45);
			double.TryParse(a[20], out matrix.K46);
			double.TryParse(a[21], out matrix.K55);
			double.TryParse(a[22], out matrix.K56);
			double.TryParse(a[23], out matrix.K66);
			return matrix;
		}
	}
	/// <summary>
	/// StructProp to represent an Element Spring Property
	/// </summary>
	public class StructPropSpring : StructProp
	{
		/// <summary>
		/// Type of spring element property
		/// </summary>
		public enum TYPE { TRAN = 0, ROTN, MATRIX, TENSION, COMPRESSION, CONNECTOR, LOCKUP, SPRING, DAMPER, FRICTION, GENERAL, AXIAL }
		/// <summary>
		/// Subtype used with axial springs, in tension, compression or both.
		/// </summary>
		public enum AXIALTYPE { AXIAL = 0, TENSION, COMPRESSION }
		/// <summary>
		/// Class to represent an Element Spring Property
		/// </summary>
		public StructPropSpring()
		{
		}
		/// <summary>
		/// Class to represent an Element Spring Property
		/// </summary>
		/// <param name="id">ID of Spring Element</param>
		/// <param name="name">Name of Spring Element</param>
		public StructPropSpring(int id, string name) : base(id, name)
		{
		}
		public StructPropSpring(int id, string name, Color col, int axis, TYPE type, double stiff, double damping) : base(id, name)
		{
			// Only the X stiffness is set, so single-stiffness types keep their value in mStiffX.
			this.ColorValue = col; Axis = axis; SpringType = type; mStiffX = stiff; mDamping = damping;
		}
		public StructPropSpring(int id, string name, Color col, int axis, TYPE type, double posLockUp, double negLockUp, double stiff, double damping) : base(id, name)
		{
			this.ColorValue = col; Axis = axis; SpringType = type; PosLockUp = posLockUp; NegLockUp = negLockUp; mStiffX = stiff; mDamping = damping;
		}
		public StructPropSpring(int id, string name, Color col, int axis, TYPE type, double stiff_x, int curve_x, double stiff_y, int curve_y, double stiff_z, int curve_z, double stiff_xx, int curve_xx, double stiff_yy, int curve_yy, double stiff_zz, int curve_zz, double damping) : base(id, name)
		{
			this.ColorValue = col; Axis = axis; SpringType = type; CurveX = curve_x; mStiffX = stiff_x; CurveY = curve_y; mStiffY = stiff_y; CurveZ = curve_z; mStiffZ = stiff_z; CurveXX = curve_xx; mStiffXX = stiff_xx; CurveYY = curve_yy; mStiffYY = stiff_yy; CurveZZ = curve_zz; mStiffZZ = stiff_zz; mDamping = damping;
		}
		public StructPropSpring(int id, string name, Color col, int axis, bool translation, int curve_x, double stiff_x, int curve_y, double stiff_y, int curve_z, double stiff_z, double damping) : base(id, name)
		{
			// The flag picks translational or rotational type, and with it which set of
			// stiffnesses and curves the three values fill.
			this.ColorValue = col; Axis = axis; SpringType = translation ? TYPE.TRAN : TYPE.ROTN;
			if (translation) { CurveX = curve_x; mStiffX = stiff_x; CurveY = curve_y; mStiffY = stiff_y; CurveZ = curve_z; mStiffZ = stiff_z; }
			else { CurveXX = curve_x; mStiffXX = stiff_x; CurveYY = curve_y; mStiffYY = stiff_y; CurveZZ = curve_z; mStiffZZ = stiff_z; }
			mDamping = damping;
		}
		public StructPropSpring(int id, string name, Color col, int axis, StructSpringMatrix matrix, double damping) : base(id, name)
		{
			// Only the matrix ID is kept, so the matrix object must be stored separately to be
			// found again; a null matrix throws here.
			this.ColorValue = col; Axis = axis; MatrixId = matrix.ID; SpringType = TYPE.MATRIX;
			mDamping = damping;
		}
		/// <summary>
		/// Stiffness of spring element
		/// </summary>
		public double mStiffX, mStiffY, mStiffZ, mStiffXX, mStiffYY, mStiffZZ;
		/// <summary>
		/// Damping coefficient of spring element
		/// </summary>
		public double mDamping;

		/// <summary>
		/// Axis zero and the translational type are the defaults when no value is given.
		/// </summary>
		internal int Axis = 0, MatrixId = 0; internal TYPE SpringType = TYPE.TRAN;
		internal int CurveX = 0, CurveY = 0, CurveZ = 0, CurveXX = 0, CurveYY = 0, CurveZZ = 0;
		internal double PosLockUp = 0, NegLockUp = 0;
		internal new static StructPropSpring Parse(string str)
		{
			return ParseFields(StructObj.getFields(str));
		}
		internal static StructPropSpring ParseFields(List<string> a)
		{
			if (a == null)
				return null;
			// The accepted keyword is "start_of_data", and its record is filled by initFromFields,
			// which sets nothing, so only defaults remain.
			if (string.Compare(TextParsing.TruncateAtFirstMarker(a[0]), "start_of_data", true) == 0)
			{
				StructPropSpring s = new StructPropSpring();
				s.initFromFields(a);
				return s;
			}
			return null;
		}
		protected override void initFromFields(List<string> arrText)
		{
		}
	}
}
