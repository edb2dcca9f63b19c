/*
 * Describes an I-section whose flanges have sloped inner faces. It holds the section's dimensions,
 * its catalogue values and four points that shape each flange corner. Instances are filled from
 * another instance, from plain dimensions or from a catalogue row. The two extrapSect2d overloads
 * and scale each build a new instance from these fields. genGeomXSectWorker turns the fields into
 * one closed outline in the YZ plane, hands it to calcXSectFromCurve and stores the result in
 * mGeom. Depth is kept in ShearCentreY and width in ShearCentreZ throughout.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.Collections;

using GG = ZenviNia.Ifc;
using GS = ZenviNia.Structure;

namespace ZenviNia.Structure.Props
{
  public class StructINUFlange: StructIProperties
  {
    /// <summary>
    /// DWeb is the straight part of the web between the upper and lower root fillets, running from
    /// z = −DWeb/2 to z = DWeb/2 in the outline.
    /// </summary>
    internal double Radius2, DWeb, XFlangeLoc;
    /// <summary>
    /// Each ArcN pair is a Y,Z point in the upper-right quadrant, and genGeomXSectWorker flips
    /// their signs for the other three quadrants. Arc1 ends the root fillet, Arc1 to Arc2 is the
    /// sloped inner flange face, and the toe arc runs from Arc2 through Arc3 to Arc4.
    /// </summary>
    internal double Arc1Y, Arc1Z, Arc2Y, Arc2Z, Arc3Y, Arc3Z, Arc4Y, Arc4Z;
    public StructINUFlange(StructINUFlange p) : base(p) { Radius2 = p.Radius2; DWeb = p.DWeb; XFlangeLoc = p.XFlangeLoc; Arc1Y = p.Arc1Y; Arc1Z = p.Arc1Z; Arc2Y = p.Arc2Y; Arc2Z = p.Arc2Z; Arc3Y = p.Arc3Y; Arc3Z = p.Arc3Z; Arc4Y = p.Arc4Y; Arc4Z = p.Arc4Z; }
    /// <summary>
    /// Fills only the geometric fields, putting depth in ShearCentreY and width in ShearCentreZ.
    /// The arc points stay 0 until the caller sets them, as the extrapSect2d and scale methods do
    /// right after construction.
    /// </summary>
    public StructINUFlange(double  depth, double width, double webThick, double FlangeThick, double rad1, double rad2, double dweb, double xFlangeLoc)
    {
      ShearCentreY = depth; ShearCentreZ = width; webThickness = webThick; flangeThickness = FlangeThick; RootRadiusValue = rad1; Radius2 = rad2; DWeb = dweb; XFlangeLoc = xFlangeLoc;
    }
    /// <summary>
    /// The row needs at least 30 entries or indexing throws IndexOutOfRangeException. Index 0 is
    /// weight, indices 1 to 8 follow the dimensional constructor's order, 9 to 21 are section
    /// values, and 22 to 29 are the four arc points as Y,Z pairs.
    /// </summary>
    public StructINUFlange(string name, double[] dims)
    {
      mName = name; weight = dims[0]; ShearCentreY = dims[ 1]; ShearCentreZ = dims[ 2]; webThickness = dims[ 3]; flangeThickness = dims[ 4]; RootRadiusValue = dims[ 5]; Radius2 = dims[ 6]; DWeb = dims[ 7]; XFlangeLoc = dims[ 8]; CrossSectionArea = dims[ 9]; MomentOfInertiaY = dims[10]; Welyy = dims[11]; Wplyy = dims[12]; RadiusOfGyrationY = dims[13]; ShearAreaZ = dims[14]; MomentOfInertiaZ = dims[15]; Welzz = dims[16];
      PlasticSectionModulusZ = dims[17]; RadiusOfGyrationZ = dims[18]; SectionShapeFactor = dims[19]; TorsionalConstant = dims[20]; WarpingConstant = dims[21]; Arc1Y = dims[22]; Arc1Z = dims[23]; Arc2Y = dims[24]; Arc2Z = dims[25]; Arc3Y = dims[26]; Arc3Z = dims[27]; Arc4Y = dims[28]; Arc4Z = dims[29];
    }

    /// <summary>
    /// Interpolates depth, width and the flange shape toward sect2. Web, flange, radii and DWeb are kept from
    /// this section. At scale 0 the result matches this section, and at scale 1 it takes sect2's
    /// depth and width.
    /// </summary>
    public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
    {
		  // Throws InvalidCastException when sect2 is not a StructIProperties. A scale beyond 1
		  // extrapolates: depth 200 toward 300 at scale 1.5 gives 200 + 100 × 1.5 = 350.
		  StructIProperties section2 = (StructIProperties)sect2;
		  double d = ShearCentreY +  (section2.ShearCentreY - ShearCentreY) * scale;
		  double b = ShearCentreZ + (section2.ShearCentreZ - ShearCentreZ) * scale;
      // The arc points and XFlangeLoc are interpolated toward sect2's when it is also a
      // sloped-flange section, and are otherwise kept from this section.
      StructINUFlange s2 = sect2 as StructINUFlange ?? this;
      StructINUFlange r = new StructINUFlange(d, b, webThickness, flangeThickness, RootRadiusValue, Radius2, DWeb, XFlangeLoc + (s2.XFlangeLoc - XFlangeLoc) * scale);
      r.Arc1Y = Arc1Y + (s2.Arc1Y - Arc1Y) * scale; r.Arc1Z = Arc1Z + (s2.Arc1Z - Arc1Z) * scale; r.Arc2Y = Arc2Y + (s2.Arc2Y - Arc2Y) * scale; r.Arc2Z = Arc2Z + (s2.Arc2Z - Arc2Z) * scale;
      r.Arc3Y = Arc3Y + (s2.Arc3Y - Arc3Y) * scale; r.Arc3Z = Arc3Z + (s2.Arc3Z - Arc3Z) * scale; r.Arc4Y = Arc4Y + (s2.Arc4Y - Arc4Y) * scale; r.Arc4Z = Arc4Z + (s2.Arc4Z - Arc4Z) * scale;
      return r;
    }
    /// <summary>
    /// Only depth and width are scaled; thicknesses, radii and the arc points stay the same.
    /// </summary>
    public override StructBaseProperties extrapSect2d(double scale) { StructINUFlange r = new StructINUFlange(ShearCentreY * scale, ShearCentreZ * scale, webThickness, flangeThickness, RootRadiusValue, Radius2, DWeb, (ShearCentreZ * scale - webThickness)/4);
      r.Arc1Y = Arc1Y; r.Arc1Z = Arc1Z; r.Arc2Y = Arc2Y; r.Arc2Z = Arc2Z; r.Arc3Y = Arc3Y; r.Arc3Z = Arc3Z; r.Arc4Y = Arc4Y; r.Arc4Z = Arc4Z; return r; }
    /// <summary>
    /// Scales every dimension uniformly, the arc points included.
    /// </summary>
    public override StructBaseProperties scale(double scale) { StructINUFlange r = new StructINUFlange(ShearCentreY * scale, ShearCentreZ * scale, webThickness * scale, flangeThickness * scale, RootRadiusValue * scale, Radius2 * scale, DWeb * scale, XFlangeLoc * scale);
      r.Arc1Y = Arc1Y * scale; r.Arc1Z = Arc1Z * scale; r.Arc2Y = Arc2Y * scale; r.Arc2Z = Arc2Z * scale; r.Arc3Y = Arc3Y * scale; r.Arc3Z = Arc3Z * scale; r.Arc4Y = Arc4Y * scale; r.Arc4Z = Arc4Z * scale; return r; }

    /// <summary>
    /// Starts at the right web face (webThickness/2, −DWeb/2) and goes anticlockwise through the
    /// upper-right, upper-left, lower-left and lower-right quadrants. Each segment begins where the
    /// previous one ended, so the append order keeps the curve continuous.
    /// </summary>
    protected override void genGeomXSectWorker(bool forceSecCentroid, double tol) {
      PolyCurve c = new PolyCurve();
      Point3d p0 = new Point3d(0, webThickness / 2, -DWeb / 2);
      Point3d p1 = new Point3d(0, webThickness / 2, DWeb / 2);
      c.Append(new LineCurve(p0, p1));
      // Each root fillet is a three-point arc. Its middle point is offset RootRadiusValue × fac
      // from the web face, and sits at height DWeb/2 + radius − radius × fac; web 8 and radius 12
      // give (4 + 12·fac, DWeb/2 + 12 − 12·fac).
      double fac = MathConstants.InsetFraction;
      double x = webThickness / 2 + RootRadiusValue * fac;
      double z = DWeb / 2 + RootRadiusValue - RootRadiusValue * fac;
      Arc arc;
      Point3d p2, p3, p4= new Point3d(0, x, z);
      p2 = new Point3d(0, Arc1Y, Arc1Z);
      arc = new Arc(p1, p4, p2);
      c.Append(new ArcCurve(arc));
      p0 = p2;
      p1 = new Point3d(0, Arc2Y, Arc2Z);
      c.Append(new LineCurve(p0, p1));
      p0 = p1;
      p2 = new Point3d(0, Arc3Y, Arc3Z);
      p3 = new Point3d(0, Arc4Y, Arc4Z);
      arc = new Arc(p0, p2, p3);
      c.Append(new ArcCurve(arc));
      p0 = p3;
      // From the toe the outline goes straight to the flange tip at (width/2, depth/2), then
      // across the top face.
      p1 = new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2);
      c.Append(new LineCurve(p0, p1));
      p0 = p1;
      p1 = new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2);
      c.Append(new LineCurve(p0, p1));
      p0 = p1;
      // The upper-left quadrant mirrors the upper-right with Y negated and is walked in reverse:
      // Arc4, toe arc back to Arc2, sloped face to Arc1, then the fillet to the web.
      p1 = new Point3d(0, -Arc4Y, Arc4Z);
      c.Append(new LineCurve(p0, p1));
      p0 = p1;
      p2 = new Point3d(0, -Arc3Y, Arc3Z);
      p3 = new Point3d(0, -Arc2Y, Arc2Z);
      arc = new Arc(p0, p2, p3);
      c.Append(new ArcCurve(arc));
      p0 = p3;
      p1 = new Point3d(0, -Arc1Y, Arc1Z);
      c.Append(new LineCurve(p0, p1));
      // p1 still holds (−Arc1Y, Arc1Z) and is used as this fillet's start.
      p2 = new Point3d(0, -webThickness / 2 - RootRadiusValue * fac, DWeb / 2 + RootRadiusValue - RootRadiusValue * fac);
      p3 = new Point3d(0, -webThickness / 2, DWeb / 2);
      arc = new Arc(p1, p2, p3);
      c.Append(new ArcCurve(arc));
      p0 = p3;
      p1 = new Point3d(0, -webThickness / 2, -DWeb / 2);
      c.Append(new LineCurve(p0, p1));
      // The lower half also negates Z, using (−ArcNY, −ArcNZ) on the left and (ArcNY, −ArcNZ) on
      // the right.
      p2 = new Point3d(0, -webThickness / 2 - RootRadiusValue * fac, -DWeb / 2 - RootRadiusValue + RootRadiusValue * fac);
      p3 = new Point3d(0, -Arc1Y, -Arc1Z);
      arc = new Arc(p1, p2, p3);
      c.Append(new ArcCurve(arc));
      p0 = p3;
      p1 = new Point3d(0, -Arc2Y, -Arc2Z);
      c.Append(new LineCurve(p0, p1));
      p0 = p1;
      p2 = new Point3d(0, -Arc3Y, -Arc3Z);
      p3 = new Point3d(0, -Arc4Y, -Arc4Z);
      arc = new Arc(p0, p2, p3);
      c.Append(new ArcCurve(arc));
      p0 = p3;
      p1 = new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2);
      c.Append(new LineCurve(p0, p1));
      p0 = p1;
      p1 = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2);
      c.Append(new LineCurve(p0, p1));
      p0 = p1;
      p1 = new Point3d(0, Arc4Y, -Arc4Z);
      c.Append(new LineCurve(p0, p1));
      p0 = p1;
      p2 = new Point3d(0, Arc3Y, -Arc3Z);
      p3 = new Point3d(0, Arc2Y, -Arc2Z);
      arc = new Arc(p0, p2, p3);
      c.Append(new ArcCurve(arc));
      p0 = p3;
      p1 = new Point3d(0, Arc1Y, -Arc1Z);
      c.Append(new LineCurve(p0, p1));
      p2 = new Point3d(0, webThickness / 2 + RootRadiusValue * fac, -DWeb / 2 - RootRadiusValue + RootRadiusValue * fac);

      // Ends on the start point (webThickness/2, −DWeb/2), which closes the outline.
      arc = new Arc(p1, p2, new Point3d(0, webThickness / 2, -DWeb / 2));
      c.Append(new ArcCurve(arc));
      List<Curve> l = new List<Curve> { c };
      mGeom = calcXSectFromCurve(l, null,  forceSecCentroid, tol);
    }  
  }
}
