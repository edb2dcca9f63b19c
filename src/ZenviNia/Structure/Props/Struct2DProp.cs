using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;
using static ZenviNia.Structure.Props.Struct2DProp;

namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// Class to represent 2D Element Property
    /// </summary>
    public class Struct2DProp : StructProp
    {
        /// <summary>
        /// Enum listing property type for 2D elements
        /// </summary>
        public enum PROP2DTYPE { FABRIC = 0, PLATE, SHELL, CURVED, WALL, STRESS, STRAIN, AXI, LOAD }
        /// <summary>
        /// Class to represent 2D Property modifiers
        /// </summary>
        public class Struct2DPropModifiers
        {
            public Struct2DPropModifiers()
            {
            }
        }
        /// <summary>
        /// Class to represent 2D Property generation parameters
        /// </summary>
        public class Parameters
        {
            /// <summary>
            /// Defaults describe a shell at load order 1 in global axes with no added mass and all
            /// four modifiers at one hundred percent.
            /// </summary>
            internal int LoadOrderId = 1; internal PROP2DTYPE Type = PROP2DTYPE.SHELL;
            internal bool IsGlobalAxis = true; internal double AdditionalMass = 0;
            /// <summary>
            /// Each modifier has its own flag saying whether its value is a percentage or an
            /// absolute figure.
            /// </summary>
            internal double Bending = 100, InPlane = 100, Shear = 100, Volume = 100; internal bool IsBendingPercent = true, IsInPlanePercent = true, IsShearPercent = true, IsVolumePercent = true;
            internal Color Color = Color.Empty;
            public Parameters()
            {
            }
            /// <summary>
            /// Every field is set from the arguments, so no default survives this constructor.
            /// </summary>
            public Parameters(int loid, PROP2DTYPE type, bool globalAxis, double addMass, double bending, bool bendPercent, double inplane, bool inPlnPercent, double shear, bool shearPercent, double volume, bool volumePercent, Color col)
            {
                LoadOrderId = loid; this.Type = type; IsGlobalAxis = globalAxis; AdditionalMass = addMass; Bending = bending; IsBendingPercent = bendPercent;
                InPlane = inplane; IsInPlanePercent = inPlnPercent; Shear = shear; IsShearPercent = shearPercent; Volume = volume; IsVolumePercent = volumePercent; Color = col;
            }
        }
        /// <summary>
        /// Class to represent 2D Elements
        /// </summary>
        public Struct2DProp()
        {
        }
        internal Struct2DProp(int id) : base(id) { }
        internal Struct2DProp(int id, string name) : base(id, name) { }
        /// <summary>
        /// Class to represent 2D Elements 
        /// </summary>
        /// <param name="id">ID of Property</param>
        /// <param name="name">Name of property</param>
        /// <param name="material">Name of material</param>
        /// <param name="thick">Thickness of property</param> 
        public Struct2DProp(int id, string name, string material, double thick) : base(id, name)
        {
            // Type, mesh sizes and the other generation settings keep their field defaults here.
            this.mStrMaterial = material; this.mThickness = thick;
        }
        /// <summary>
        /// Thickness of 2D element property
        /// </summary>
        public double mThickness;
        internal PROP2DTYPE Type = PROP2DTYPE.SHELL;
        /// <summary>
        /// Mesh sizes default to 100 in both directions, and zero extrapolation and thickness
        /// limits are the starting values.
        /// </summary>
        internal double ExtrapolationLength = 0, MinThickness = 0, MaxThickness = 0, MeshSizeX = 100, MeshSizeY = 100;
        internal bool IsMeshed = true, IsMembraneOnly = false, IsShellAxisGlobal = true, IsFlipped = false, IsOffsetEnabled = true;
        /// <summary>
        /// Returns null for any input, so no field list is turned into a plate property here.
        /// </summary>
        internal static Struct2DProp ParseFields(List<string> a)
        {
            return null;
        }
    /// <summary>
    /// The document argument is not read; the stored layer index is returned as it stands.
    /// </summary>
    public int get3DLayer(RhinoDoc doc)
    {
        return mInd3DLayer;
    }
}
}
