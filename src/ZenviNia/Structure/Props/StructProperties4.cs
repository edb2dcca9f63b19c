using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.Collections;
using Karamba.Geometry;
using ZenviNia.Ifc;

using GG = ZenviNia.Ifc;
using GS = ZenviNia.Structure;

namespace ZenviNia.Structure.Props
{
  /// <summary>
  /// Trapezoid of depth ShearCentreY with a top face WidthTop wide and a bottom face WidthBottom
  /// wide, both centred on y = 0.
  /// </summary>
  public class StructTaperProperties : StructBasePropertiesTypPerim
  {
    internal double WidthTop, WidthBottom;

    public StructTaperProperties(StructTaperProperties p) : base(p) { WidthTop = p.WidthTop;WidthBottom = p.WidthBottom; }
    public StructTaperProperties(string name,double depth, double widthTop, double widthBot) : base(name) { ShearCentreY = depth; WidthTop = widthTop;WidthBottom = widthBot; }

    public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
    {
		  // Throws InvalidCastException when sect2 is another shape. Results get an empty name.
		  // Depth 300 toward 500 at scale 0.25 gives 300 + 200 × 0.25 = 350, and both widths
		  // follow the same rule.
		  StructTaperProperties section2 = (StructTaperProperties)sect2;
          double d = ShearCentreY +  (section2.ShearCentreY - ShearCentreY) * scale;
      double w1 = WidthTop + (section2.WidthTop - WidthTop) * scale;
      double w2 = WidthBottom + (section2.WidthBottom - WidthBottom) * scale;
      return new StructTaperProperties("", d, w1, w2);
    }
    /// <summary>
    /// This overload scales all three dimensions, so it returns the same section as scale.
    /// </summary>
    public override StructBaseProperties extrapSect2d(double scale) { return new StructTaperProperties("", ShearCentreY * scale, WidthTop * scale, WidthBottom * scale); }
    public override StructBaseProperties scale(double scale) { return new StructTaperProperties("", ShearCentreY * scale, WidthTop * scale, WidthBottom * scale); }

    protected override void genGeomXSectWorker(bool forceSecCentroid, double tol) {
      // fac is 1, so the points are the plain half-dimensions. The outline runs top-right,
      // top-left, bottom-left, bottom-right and repeats the first point so the polyline is closed.
      double fac = 1;
      PolylineCurve c = new PolylineCurve(new List<Point3d>() { new Point3d(0, fac * WidthTop / 2, fac * ShearCentreY/2), new Point3d(0, -fac * WidthTop / 2, fac * ShearCentreY/2)
      ,new Point3d(0,-fac * WidthBottom/2,-fac * ShearCentreY/2), new Point3d(0,fac * WidthBottom / 2, - fac * ShearCentreY / 2), new Point3d(0,fac * WidthTop / 2, fac * ShearCentreY/2) });
      List<Curve> l = new List<Curve> { c };
      mGeom = calcXSectFromCurve(l, null,  forceSecCentroid, tol);
    }
    internal override bool ComputeFilletMeshes(double scale, ref Mesh po, ref Mesh po1, ref Mesh t2, ref Mesh ex)
    {
      // Vertices start at the top-left corner and go clockwise in the YZ view. peri lists all
      // four, and sct gives the edges as index pairs 0-1, 1-2, 2-3 and 3-0. The second mesh uses
      // the same vertices and edges with an empty perimeter list.
      List<Point3d> vs = new List<Point3d>(4) { new Point3d(0, -WidthTop / 2,  ShearCentreY / 2), new Point3d(0, WidthTop / 2, ShearCentreY / 2), new Point3d(0, WidthBottom / 2, -ShearCentreY / 2), new Point3d(0, -WidthBottom / 2, -ShearCentreY / 2) } ;
      List<int> peri = new List<int> { 0, 1, 2, 3 }, pt2 = new List<int>() { },
        sct = new List<int> { 0, 1, 1, 2, 2, 3, 3, 0 };
      StructSectMesh m = new StructSectMesh(vs, peri, sct);
      Mesh g = GeomXsect.BuildStructMesh(m, 1);
      Mesh t1 = GeomXsect.BuildStructMesh(new StructSectMesh(vs, pt2, sct), 1);
      // po and po1 receive the built meshes, while t2 and ex get duplicates, so editing one output
      // mesh leaves the others untouched. Always returns true.
      po = g;po1 = t1;
      ex = t1.DuplicateMesh();t2 = g.DuplicateMesh();
      return true;
    }
    public override string ToString()
    {
      if (mIsCatalogue)
        return mName;
      // Depth 300, top width 200 and bottom width 150 give "Taper 300mm x 200mm x 150".
      return "Taper " + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + "mm x " + WidthTop.ToString(valleBex.CurrentNumberFormat) + "mm x " + WidthBottom.ToString(valleBex.CurrentNumberFormat);
    }
  }
  /// <summary>
  /// Diamond whose corners lie on the axes, at (±width/2, 0) and (0, ±depth/2) in the YZ plane.
  /// </summary>
  public class StructDiamProperties : StructBasePropertiesTyp
  {
    public StructDiamProperties(string name, double depth, double width) : base(name) { ShearCentreY = depth; ShearCentreZ = width; }

    public StructDiamProperties(StructDiamProperties p) : base(p) { ShearCentreY = p.ShearCentreY;ShearCentreZ = p.ShearCentreZ; }
    public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
    {
		  StructDiamProperties section2 = (StructDiamProperties)sect2;
          double d = ShearCentreY +  (section2.ShearCentreY - ShearCentreY) * scale, w = ShearCentreZ + (section2.ShearCentreZ - ShearCentreZ) * scale;
      return new StructDiamProperties("", d, w);
    }
    public override StructBaseProperties extrapSect2d(double scale) { return new StructDiamProperties("", ShearCentreY * scale, ShearCentreZ * scale); }
    public override StructBaseProperties scale(double scale) { return new StructDiamProperties("", ShearCentreY * scale, ShearCentreZ * scale); }

    protected override void genGeomXSectWorker(bool forceSecCentroid, double tol) {
      // Goes right, bottom, left, top and back to the right corner, so the polyline is closed.
      PolylineCurve c = new PolylineCurve(new List<Point3d>() { new Point3d(0, ShearCentreZ / 2, 0), new Point3d(0, 0, -ShearCentreY / 2)
        ,new Point3d(0,-ShearCentreZ/2,0), new Point3d(0,0,ShearCentreY/2),new Point3d(0,ShearCentreZ/2,0) });
      List<Curve> l = new List<Curve> { c };
      mGeom = calcXSectFromCurve(l, null,  forceSecCentroid, tol);
    }
    internal override bool ComputeFilletMeshes(double scale, ref Mesh po, ref Mesh po1, ref Mesh t2, ref Mesh ex)
    {
      // Vertices run right, top, left, bottom, the opposite way round from the outline. The
      // perimeter and edge lists follow the same pattern as the trapezoid's.
      List<Point3d> vs = new List<Point3d>(4) { new Point3d(0, ShearCentreZ / 2, 0), new Point3d(0, 0 , ShearCentreY / 2), new Point3d(0, -ShearCentreZ / 2, 0), new Point3d(0, 0, -ShearCentreY / 2) };
      List<int> peri = new List<int> { 0, 1, 2, 3 }, pt2 = new List<int>() { },
        sct = new List<int> { 0, 1, 1, 2, 2, 3, 3, 0 };
      Mesh g = GeomXsect.BuildStructMesh(new StructSectMesh(vs, peri, sct), 1);
      Mesh t1 = GeomXsect.BuildStructMesh(new StructSectMesh(vs, pt2, sct), 1);
      po = g;po1 = t1;
      t2 = g.DuplicateMesh();ex = t1.DuplicateMesh();
      return true;
    }
    public override string ToString()
    {
      if (mIsCatalogue)
        return mName;
      return "Diameter " + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + "mm x " + ShearCentreZ.ToString(valleBex.CurrentNumberFormat) + "mm";
    }
  }
  /// <summary>
  /// Ellipse with full depth ShearCentreY and full width ShearCentreZ.
  /// </summary>
  public class StructEllipseProperties : StructBasePropertiesTyp
  {
    public StructEllipseProperties(string name, double depth, double width) : base(name) { ShearCentreY = depth; ShearCentreZ = width; }

    public StructEllipseProperties(StructEllipseProperties p) : base(p) { }
    public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
    {
		  StructEllipseProperties section2 = (StructEllipseProperties)sect2;
          double d = ShearCentreY +  (section2.ShearCentreY - ShearCentreY) * scale, w = ShearCentreZ + (section2.ShearCentreZ - ShearCentreZ) * scale;
      return new StructEllipseProperties("", d, w);
    }
    public override StructBaseProperties extrapSect2d(double scale) { return new StructEllipseProperties("", ShearCentreY * scale, ShearCentreZ * scale); }
    public override StructBaseProperties scale(double scale) { return new StructEllipseProperties("", ShearCentreY * scale, ShearCentreZ * scale); }
 
    protected override void genGeomXSectWorker(bool forceSecCentroid, double tol) {
      // On Plane.WorldYZ the first radius lies along world Y and the second along world Z. The
      // semi-axes are therefore half the width horizontally and half the depth vertically.
      Ellipse e = new Ellipse(Plane.WorldYZ, ShearCentreZ / 2, ShearCentreY / 2);
      Curve c = e.ToNurbsCurve();
      List<Curve> l = new List<Curve> { c };
      mGeom = calcXSectFromCurve(l, null,  forceSecCentroid, tol);
    }
    public override string ToString()
    {
      if (mIsCatalogue)
        return mName;
      return "Ellipse " + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + "mm x " + ShearCentreZ.ToString(valleBex.CurrentNumberFormat) + "mm";
    }

    /// <summary>
    /// Passes half-width then half-depth, each times scale, as the two semi-axes. Width 200, depth
    /// 100 and scale 0.001 give 0.1 and 0.05. The new entity's StepId is appended to exist.
    /// </summary>
    internal override GG.IfcProfileDef CreateProfileDef(GG.DatabaseIfc m, string prop, double scale, List<int> exist)
    {
      GG.IfcEllipseProfileDef sect = new GG.IfcEllipseProfileDef(m, prop, ShearCentreZ / 2 * scale, ShearCentreY / 2 * scale);
      exist.Add(sect.StepId);
      return sect;
    }
  }
    /// <summary>
    /// Asymmetric I with non-sloping flange
    /// </summary>
    public class StructAsymmetricIProperties : StructBasePropertiesTypPerim
    {
        internal double FlangeWidthTop;
        internal double FlangeWidthBottom;
        internal double FlangeThickBottom, FlangeThickTop, SpareValue = double.NaN;

        public StructAsymmetricIProperties(StructAsymmetricIProperties p) : base(p)
        {
            FlangeWidthTop = p.FlangeWidthTop; FlangeWidthBottom = p.FlangeWidthBottom; webThickness = p.WebThickness; FlangeThickBottom = p.FlangeThickBottom; FlangeThickTop = p.FlangeThickTop; SpareValue = p.SpareValue;
        }
        public StructAsymmetricIProperties(string name, double depth, double widthTop, double widthBot, double webThick, double FlangeThickTop, double FlangeThickBot) : base(name)
        {
            ShearCentreY = depth; FlangeWidthTop = widthTop; FlangeWidthBottom = widthBot; webThickness = webThick; this.FlangeThickTop = FlangeThickTop; FlangeThickBottom = FlangeThickBot;
        }

        /// <summary>
        /// Each flange width is interpolated toward the same flange of sect2. Web and flange
        /// thicknesses are carried over unchanged.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
		    // Throws InvalidCastException unless sect2 is also an asymmetric I. Depth and both
		    // widths use the same linear rule; a top width of 150 toward 250 at scale 0.4 gives
		    // 190.
		    StructAsymmetricIProperties section2 = (StructAsymmetricIProperties)sect2;
            double d = ShearCentreY +  (section2.ShearCentreY - ShearCentreY) * scale;
            double w1 = FlangeWidthTop + (section2.FlangeWidthTop - FlangeWidthTop) * scale;
            double w2 = FlangeWidthBottom + (section2.FlangeWidthBottom - FlangeWidthBottom) * scale;
            return new StructAsymmetricIProperties("", d, w1, w2, WebThickness, FlangeThickTop, FlangeThickBottom);
        }
        /// <summary>
        /// Depth and widths scale while web and flange thicknesses stay fixed. scale below
        /// multiplies them all.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale) { return new StructAsymmetricIProperties("", ShearCentreY * scale, FlangeWidthTop * scale, FlangeWidthBottom * scale, WebThickness, FlangeThickTop, FlangeThickBottom); }
        public override StructBaseProperties scale(double scale) { return new StructAsymmetricIProperties("", ShearCentreY * scale, FlangeWidthTop * scale, FlangeWidthBottom * scale, WebThickness * scale, FlangeThickTop * scale, FlangeThickBottom * scale); }

        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol) {
            // Twelve corners are walked from the top-left corner across the top, down the right
            // side, across the bottom and up the left, with the first point repeated to close. The
            // flange undersides sit at depth/2 − FlangeThickTop and −depth/2 + FlangeThickBottom,
            // so depth 400, top 20 and bottom 15 give z = 180 and z = −185.
            PolylineCurve p1 = new PolylineCurve(new List<Point3d>() { new Point3d(0, -FlangeWidthTop / 2, ShearCentreY / 2), new Point3d(0, FlangeWidthTop / 2, ShearCentreY/2),new Point3d(0,FlangeWidthTop/2,ShearCentreY/2-FlangeThickTop)
                ,new Point3d(0,WebThickness/2,ShearCentreY/2-FlangeThickTop),new Point3d(0,WebThickness/2,-ShearCentreY/2+FlangeThickBottom),new Point3d(0,FlangeWidthBottom/2,-ShearCentreY/2+FlangeThickBottom),new Point3d(0,FlangeWidthBottom/2,-ShearCentreY/2),new Point3d(0,-FlangeWidthBottom/2,-ShearCentreY/2)
                ,new Point3d(0,-FlangeWidthBottom/2,-ShearCentreY/2+FlangeThickBottom),new Point3d(0,-WebThickness/2,-ShearCentreY/2+FlangeThickBottom),new Point3d(0,-WebThickness/2,ShearCentreY/2-FlangeThickTop),new Point3d(0,-FlangeWidthTop/2,ShearCentreY/2-FlangeThickTop),new Point3d(0, -FlangeWidthTop / 2, ShearCentreY / 2)});
            List<Curve> l = new List<Curve> { p1 };
            mGeom = calcXSectFromCurve(l, null, forceSecCentroid, tol);
        }
        internal override bool ComputeFilletMeshes(double scale, ref Mesh po, ref Mesh po1, ref Mesh t2, ref Mesh ex)
        {
            // Same twelve vertices as the outline without the closing repeat, indexed 0 to 11.
            List<Point3d> vs = new List<Point3d>(12) { new Point3d(0,-FlangeWidthTop / 2, ShearCentreY / 2), new Point3d(0,FlangeWidthTop / 2, ShearCentreY / 2),new Point3d(0, FlangeWidthTop / 2, ShearCentreY / 2 - FlangeThickTop),new Point3d(0,WebThickness / 2, ShearCentreY / 2 - FlangeThickTop) ,
                new Point3d(0,WebThickness / 2, -ShearCentreY / 2 + FlangeThickBottom),new Point3d(0, FlangeWidthBottom / 2, -ShearCentreY / 2 + FlangeThickBottom),new Point3d(0, FlangeWidthBottom / 2, -ShearCentreY / 2),new Point3d(0,-FlangeWidthBottom / 2, -ShearCentreY / 2),new Point3d(0, -FlangeWidthBottom / 2, -ShearCentreY / 2 + FlangeThickBottom)
                ,new Point3d(0,-WebThickness / 2, -ShearCentreY / 2 + FlangeThickBottom) ,new Point3d(0,-WebThickness / 2,ShearCentreY / 2 - FlangeThickTop),new Point3d(0,-FlangeWidthTop / 2, ShearCentreY / 2 - FlangeThickTop) };
            // peri visits the vertices by level from top to bottom, pairing across the section.
            // The order is top edge (0, 1), top-flange underside tips (2, 11), web top (10, 3),
            // web bottom (4, 9), bottom-flange tips (8, 5) and bottom edge (6, 7). sct lists the
            // twelve outline edges as index pairs, ending with 11-0.
            List<int> peri = new List<int> { 0, 1, 2, 11, 10, 3, 4, 9, 8, 5, 6, 7 }, pt2 = new List<int>() { },
              sct = new List<int> { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 0 };
            Mesh g = GeomXsect.BuildStructMesh(new StructSectMesh(vs, peri, sct), 1);
            Mesh t1 = GeomXsect.BuildStructMesh(new StructSectMesh(vs, pt2, sct), 1);
            // t2 and ex are separate copies of the two built meshes, and the method returns true.
            po = g;po1 = t1;
            t2 = g.DuplicateMesh(); ex = t1.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            return "AsyI " + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + "mm x " + FlangeWidthTop.ToString(valleBex.CurrentNumberFormat) + "mm x " + FlangeWidthBottom.ToString(valleBex.CurrentNumberFormat) 
                + "mm x " + WebThickness.ToString(valleBex.CurrentNumberFormat) + "mm x " + FlangeThickTop.ToString(valleBex.CurrentNumberFormat) + "mm x " + FlangeThickBottom.ToString(valleBex.CurrentNumberFormat);
        }
        internal override GG.IfcProfileDef CreateProfileDef(GG.DatabaseIfc m, string prop, double scale, List<int> exist)
        {
            // Passes bottom flange width, Depth, web thickness, bottom flange thickness and top
            // flange width, each times scale. The top flange thickness is set only when it differs
            // from the bottom one by more than m.Tolerance, or by more than 0.00001 when m is
            // null. The comparison uses unscaled values, so top 20 and bottom 15 set 20 × scale.
            GG.IfcAsymmetricIShapeProfileDef sect = new GG.IfcAsymmetricIShapeProfileDef(m, prop, FlangeWidthBottom * scale, Depth * scale, WebThickness * scale, FlangeThickBottom * scale, FlangeWidthTop * scale);
            if (Math.Abs(FlangeThickTop - FlangeThickBottom) > (m == null ? 0.00001 : m.Tolerance))
                sect.TopFlangeThickness = FlangeThickTop * scale;
            return sect;
        }
    }
}
