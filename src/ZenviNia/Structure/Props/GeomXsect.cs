/*
 * Holds one structural cross-section whose profile lies in the world YZ plane, along with the
 * face, solid, surface and mesh forms built from it, each kept in a fillets-true variant and a
 * plain variant. BuildSection takes exterior and optional interior curve lists, flattens them onto
 * the YZ plane, builds the breps, and ends by calling ComputeCardinalOffsets.
 * ComputeCardinalOffsets fills the translation vectors that the getters apply through
 * GetCardinalTransform. Each getter picks a variant by its fillets flag (and solid or surface by
 * cap) and returns a transformed duplicate, so reads never change stored geometry. RotateSection
 * and ApplyTransform change the stored geometry; only RotateSection can recompute the offsets
 * afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
    public class GeomXsect
    {
        /// <summary>
        /// Each offset is a translation that moves one cardinal point of the section's bounding box
        /// to the origin. All start at zero and are set by ComputeCardinalOffsets, except
        /// CentroidOffset, which that method leaves untouched.
        /// </summary>
        internal Vector3d TopLeftOffset = new Vector3d(0.0, 0.0, 0.0);
        internal Vector3d TopMidOffset = new Vector3d(0.0, 0.0, 0.0);
        internal Vector3d TopRightOffset = new Vector3d(0.0, 0.0, 0.0);
        internal Vector3d MidLeftOffset = new Vector3d(0.0, 0.0, 0.0);
        internal Vector3d MidOffset = new Vector3d(0.0, 0.0, 0.0);
        internal Vector3d MidRightOffset = new Vector3d(0.0, 0.0, 0.0);
        internal Vector3d BotLeftOffset = new Vector3d(0.0, 0.0, 0.0);
        internal Vector3d BotMidOffset = new Vector3d(0.0, 0.0, 0.0);
        internal Vector3d BotRightOffset = new Vector3d(0.0, 0.0, 0.0);
        internal Vector3d CentroidOffset = new Vector3d(0.0, 0.0, 0.0);
        /// <summary>
        /// OuterCurves are the profile curves returned when fillets is true, and InnerCurves those
        /// returned when it is false. BuildSection fills InnerCurves with copies of OuterCurves
        /// when it gets no interior curves.
        /// </summary>
        internal List<Curve> OuterCurves = new List<Curve>();
        internal List<Curve> InnerCurves = new List<Curve>();
        /// <summary>
        /// The section* breps and meshes serve fillets-true requests and the plain* ones serve
        /// fillets-false requests. Face is the planar region; solid is what GetBrep and GetMesh
        /// return with cap true, and surface what they return with cap false.
        /// </summary>
        private Brep sectionFace;
        private Brep sectionSolid;
        private Brep plainSectionFace;
        private Brep sectionSurface;
        private Brep plainSectionSolid;
        private Brep plainSectionSurface;
        private Mesh solidMesh;
        private Mesh surfaceMesh;
        private Mesh plainSolidMesh;
        private Mesh plainSurfaceMesh;
        internal string SectionName;

        /// <summary>
        /// Deep copy: every brep, mesh and curve is duplicated, so transforming either instance in
        /// place leaves the other unchanged. Null geometry and null curve lists stay null in the
        /// copy.
        /// </summary>
        internal GeomXsect(GeomXsect xs)
        {
            this.BotRightOffset = xs.BotRightOffset;
            this.MidOffset = xs.MidOffset;
            this.MidLeftOffset = xs.MidLeftOffset;
            this.MidRightOffset = xs.MidRightOffset;
            this.BotMidOffset = xs.BotMidOffset;
            this.BotLeftOffset = xs.BotLeftOffset;
            this.TopLeftOffset = xs.TopLeftOffset;
            this.TopMidOffset = xs.TopMidOffset;
            this.TopRightOffset = xs.TopRightOffset;
            this.CentroidOffset = xs.CentroidOffset;
            if (xs.sectionFace != null)
                this.sectionFace = xs.sectionFace.DuplicateBrep();
            if (xs.sectionSolid != null)
                this.sectionSolid = xs.sectionSolid.DuplicateBrep();
            if (xs.plainSectionFace != null)
                this.plainSectionFace = xs.plainSectionFace.DuplicateBrep();
            if (xs.sectionSurface != null)
                this.sectionSurface = xs.sectionSurface.DuplicateBrep();
            if (xs.plainSectionSolid != null)
                this.plainSectionSolid = xs.plainSectionSolid.DuplicateBrep();
            if (xs.plainSectionSurface != null)
                this.plainSectionSurface = xs.plainSectionSurface.DuplicateBrep();
            if (xs.solidMesh != null)
                this.solidMesh = xs.solidMesh.DuplicateMesh();
            if (xs.surfaceMesh != null)
                this.surfaceMesh = xs.surfaceMesh.DuplicateMesh();
            if (xs.plainSolidMesh != null)
                this.plainSolidMesh = xs.plainSolidMesh.DuplicateMesh();
            if (xs.plainSurfaceMesh != null)
                this.plainSurfaceMesh = xs.plainSurfaceMesh.DuplicateMesh();
            this.OuterCurves = xs.OuterCurves == null ? null : xs.OuterCurves.ConvertAll<Curve>(a => a.DuplicateCurve());
            this.InnerCurves = xs.InnerCurves == null ? null : xs.InnerCurves.ConvertAll<Curve>(a => a.DuplicateCurve());
            this.SectionName = xs.SectionName;
        }

        internal GeomXsect()
        {
        }

        internal GeomXsect(string desc)
        {
            this.SectionName = desc;
        }

        /// <summary>
        /// Stores the given meshes by reference, without copying, so the caller and this instance
        /// share them. The arguments map in order to solid, surface, plain solid and plain surface;
        /// no breps or curves are set.
        /// </summary>
        internal GeomXsect(string desc, Mesh mesh1, Mesh mesh2, Mesh mesh3, Mesh mesh4)
        {
            this.SectionName = desc;
            this.solidMesh = mesh1;
            this.surfaceMesh = mesh2;
            this.plainSolidMesh = mesh3;
            this.plainSurfaceMesh = mesh4;
        }

        /// <summary>
        /// Adds breps by reference on top of the mesh constructor. sectionFace and sectionSolid
        /// stay null, so GetBrepSect with fillets true returns null and GetExtentY/GetExtentZ
        /// cannot be used on such an instance.
        /// </summary>
        internal GeomXsect(string desc, Mesh mesh1, Mesh mesh2, Mesh mesh3, Mesh mesh4, Brep brep1, Brep brep2, Brep brep3, Brep brep4) : this(desc, mesh1, mesh2, mesh3, mesh4)
        {
            this.plainSectionFace = brep1;
            this.sectionSurface = brep2;
            this.plainSectionSolid = brep3;
            this.plainSectionSurface = brep4;
        }

        internal void Initialize()
        {
        }

        /// <summary>
        /// Returns with nothing changed when exteriorCurves is empty. Curves are appended to
        /// OuterCurves and InnerCurves rather than replacing them, so a second call adds to the
        /// first call's curves. The breps are rebuilt each time.
        /// </summary>
        internal void BuildSection(List<Curve> exteriorCurves, List<Curve> interiorCurves, bool convertToCurves, double tolerance)
        {
            int count = exteriorCurves.Count;
            if (count < 1)
                return;
            // The two transforms are inverse changes of basis between the world YZ and XY frames.
            // Copies of the profile curves are moved into the working frame with the first, and
            // the finished breps are brought back to world orientation with the second.
            Transform transform1 = Transform.ChangeBasis(Plane.WorldXY, Plane.WorldYZ);
            Transform transform2 = Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY);
            List<Curve> curveList1 = new List<Curve>(count);
            List<Curve> curveList2 = null;
            for (int index2 = 0; index2 < count; ++index2)
            {
                Curve curve = exteriorCurves[index2];
                Point3d pt;
                // A planar curve whose start point and midpoint both have |X| below tolerance
                // counts as already lying in the YZ plane and is kept unprojected. With tolerance
                // 0.001, a start at X = 0.0004 passes, while X = 0.002 sends the curve on to
                // projection.
                if (curve.IsPlanar(tolerance))
                {
                    pt = curve.PointAtStart;
                    if (Math.Abs(pt.X) < tolerance)
                    {
                        pt = curve.PointAt(curve.Domain.Mid);
                        if (Math.Abs(pt.X) < tolerance)
                        {
                            // The caller's curve object itself is stored here, not a copy, while
                            // only the duplicate is moved into the working frame.
                            this.OuterCurves.Add(curve);
                            curve = curve.DuplicateCurve();
                            curve.Transform(transform1);
                            curveList1.Add(curve);
                            continue;
                        }
                    }
                }
                Polyline polyline;
                // Polylines are projected one vertex at a time: ClosestPoint on the YZ plane
                // zeroes X, so vertex (5, 10, 20) becomes (0, 10, 20). The result stays a polyline
                // rather than becoming NURBS.
                if (curve.TryGetPolyline(out polyline))
                {
                    Polyline polyline2 = new Polyline((polyline.Count));
                    for (int i = 0; i < polyline.Count; i++)
                    {
                        polyline2.Add(Plane.WorldYZ.ClosestPoint(polyline[i]));
                    }
                    PolylineCurve polylineCurve = new PolylineCurve(polyline2);
                    OuterCurves.Add(polylineCurve);
                    curve = polylineCurve.DuplicateCurve();
                    curve.Transform(transform1);
                    curveList1.Add(curve);
                }
                else
                {
                    // Any other curve is converted to NURBS and projected onto the YZ plane, which
                    // also zeroes X.
                    NurbsCurve nurbsCurve = curve.ToNurbsCurve();
                    Transform transform3 = Transform.PlanarProjection(Plane.WorldYZ);
                    nurbsCurve.Transform(transform3);
                    OuterCurves.Add(nurbsCurve);
                    curve = nurbsCurve.DuplicateCurve();
                    curve.Transform(transform1);
                    curveList1.Add(curve);
                }
            }
            // Interior curves get the same start-and-midpoint test. Those that fail go straight to
            // NURBS projection, with no polyline branch.
            if (interiorCurves != null)
            {
                curveList2 = new List<Curve>(interiorCurves.Count);
                for (int index2 = 0; index2 < interiorCurves.Count; ++index2)
                {
                    Curve curve = interiorCurves[index2];
                    Point3d pt;
                    if (curve.IsPlanar())
                    {
                        pt = curve.PointAtStart;
                        if (Math.Abs(pt.X) < tolerance)
                        {
                            pt = curve.PointAt(curve.Domain.Mid);
                            if (Math.Abs(pt.X) < tolerance)
                            {
                                InnerCurves.Add(curve);
                                curve = curve.DuplicateCurve();
                                curve.Transform(transform1);
                                curveList2.Add(curve);
                                continue;
                            }
                        }
                    }
                    NurbsCurve nurbsCurve = curve.ToNurbsCurve();
                    Transform transform3 = Transform.PlanarProjection(Plane.WorldYZ);
                    nurbsCurve.Transform(transform3);
                    InnerCurves.Add(nurbsCurve);
                    curve = nurbsCurve.DuplicateCurve();
                    curve.Transform(transform1);
                    curveList2.Add(curve);
                }
            }
            else
            {
                // With no interior curves, the plain profile is a copy of the outer one and
                // curveList2 stays null. Later steps then make the plain face, solid and surface
                // duplicates of their fillets-true counterparts.
                for (int index1 = 0; index1 < OuterCurves.Count; ++index1)
                    InnerCurves.Add((OuterCurves[index1].DuplicateCurve()));
            }
            if (curveList1.Count > 0)
            {
                // Only the first curve is extruded for the open surface. sectionSurface stays null
                // when CreateExtrusion fails.
                Surface surface = Surface.CreateExtrusion(curveList1[0], Vector3d.YAxis);
                if (surface != null)
                {
                    surface.Transform(transform2);
                    this.sectionSurface = surface.ToBrep();
                }
            }
            if (curveList2 != null)
            {
                if (curveList2.Count > 0)
                {
                    Surface surface = Surface.CreateExtrusion(curveList2[0], Vector3d.YAxis);
                    if (surface != null)
                    {
                        surface.Transform(transform2);
                        this.plainSectionSurface = surface.ToBrep();
                    }
                }
            }
            else if (this.sectionSurface != null)
                this.plainSectionSurface = this.sectionSurface.DuplicateBrep();
            List<Curve> curves1 = curveList1.ConvertAll<Curve>(a => a.DuplicateCurve());
            // All exterior curves go into one planar region, so loops nested inside the outline
            // become holes. A null result means no region could be made and selects the
            // open-extrusion fallback below.
            this.sectionFace = CreatePlanarBrep(curves1, tolerance);
            if (this.sectionFace != null)
            {
                this.sectionFace.Transform(transform2);
                // curves1 is still in the working frame here, since only sectionFace was moved
                // back. The loop with the largest bounding-box diagonal becomes the outer profile,
                // and every other loop becomes a hole. For a 100 x 100 square around an 80 x 80
                // square, the diagonals are about 141 and 113, so the larger square is the
                // outline.
                List<Curve> list = curves1.OrderByDescending<Curve, double>(a =>
                {
                    BoundingBox boundingBox = a.GetBoundingBox(true);
                    return boundingBox.Diagonal.Length;
                }).ToList<Curve>();
                Extrusion extrusion = new Extrusion();
                extrusion.SetOuterProfile(list[0], true);
                foreach (Curve innerProfile in list.Skip<Curve>(1))
                    extrusion.AddInnerProfile(innerProfile);
                // The path runs one unit along Z from the origin in the working frame, so the
                // solid is a unit-length prism, which transform2 then returns to world
                // orientation.
                extrusion.SetPathAndUp(Point3d.Origin, new Point3d(0.0, 0.0, 1.0), Vector3d.YAxis);
                this.sectionSolid = extrusion.ToBrep();
                this.sectionSolid.Transform(transform2);
            }
            else
            {
                // When no planar region forms, the first curve is extruded along Z as an open
                // surface, so sectionSolid has no caps in this case.
                Surface surface = Surface.CreateExtrusion(curveList1[0], Vector3d.ZAxis);
                this.sectionSolid = surface.ToBrep();
                this.sectionSolid.Transform(transform2);
            }
            // An inward-oriented solid is flipped so its normals point outward. Open breps report
            // no solid orientation and are left as they are.
            if (this.sectionSolid != null && this.sectionSolid.SolidOrientation == BrepSolidOrientation.Inward)
                this.sectionSolid.Flip();
            if (curveList2 != null)
            {
                curves1 = curveList2.ConvertAll<Curve>(a => a.DuplicateCurve());
                this.plainSectionFace = CreatePlanarBrep(curves1, tolerance);
                if (this.plainSectionFace != null)
                {
                    // The plain solid comes from ExtrusionBuilder.ExtrudeFacesToBrep applied to
                    // the plain face along Y, then moved back with transform2.
                    this.plainSectionSolid = ExtrusionBuilder.ExtrudeFacesToBrep(this.plainSectionFace, Vector3d.YAxis, true, tolerance);
                    this.plainSectionSolid.Transform(transform2);
                }
                else
                {
                    // Fallback extrudes the first curve of curveList1 along Z and then caps its
                    // planar openings. CapPlanarHoles returns a new brep, or null when capping
                    // fails, which the orientation check below tolerates.
                    Surface surface = Surface.CreateExtrusion(curveList1[0], Vector3d.ZAxis);
                    this.plainSectionSolid = surface.ToBrep();
                    this.plainSectionSolid.Transform(transform2);
                    if (this.plainSectionSolid != null)
                        this.plainSectionSolid = this.plainSectionSolid.CapPlanarHoles(tolerance);
                }
                if (this.plainSectionSolid != null && this.plainSectionSolid.SolidOrientation == BrepSolidOrientation.Inward)
                    this.plainSectionSolid.Flip();
            }
            else
            {
                if (this.sectionFace != null)
                    this.plainSectionFace = this.sectionFace.DuplicateBrep();
                if (this.sectionSolid != null)
                    this.plainSectionSolid = this.sectionSolid.DuplicateBrep();
            }
            // Offsets are computed last because they read the bounding box of sectionFace, which
            // by now is back in world orientation.
            this.ComputeCardinalOffsets(convertToCurves, tolerance);
        }

        /// <summary>
        /// Returns null when no planar region can be made and returns a single region directly.
        /// Several regions are merged into one Brep so callers always hold one object.
        /// </summary>
        private Brep CreatePlanarBrep(IEnumerable<Curve> crvs, double tol)
        {
            Brep[] breps = Brep.CreatePlanarBreps(crvs, tol);
            if (breps == null)
                return null;
            if (breps.Length == 1)
                return breps[0];
            return Brep.MergeBreps(breps, tol);
        }

        /// <summary>
        /// Rotates by angle, in radians, about the world X axis through the origin, which turns the
        /// section within its YZ plane. Each brep and mesh is duplicated before transforming, so
        /// geometry shared with other instances through the reference constructors is left alone.
        /// Always returns true.
        /// </summary>
        internal bool RotateSection(double angle, bool convert, bool cap, double tol)
        {
            Transform transform = Transform.Rotation(angle, new Vector3d(1.0, 0.0, 0.0), new Point3d(0.0, 0.0, 0.0));
            if (this.sectionFace != null)
            {
                Brep duplicate = this.sectionFace.DuplicateBrep();
                duplicate.Transform(transform);
                this.sectionFace = duplicate;
            }
            if (this.plainSectionFace != null)
            {
                Brep duplicate = this.plainSectionFace.DuplicateBrep();
                duplicate.Transform(transform);
                this.plainSectionFace = duplicate;
            }
            if (this.sectionSolid != null)
            {
                Brep duplicate = this.sectionSolid.DuplicateBrep();
                duplicate.Transform(transform);
                this.sectionSolid = duplicate;
            }
            if (this.sectionSurface != null)
            {
                Brep duplicate = this.sectionSurface.DuplicateBrep();
                duplicate.Transform(transform);
                this.sectionSurface = duplicate;
            }
            if (this.plainSectionSolid != null)
            {
                Brep duplicate = this.plainSectionSolid.DuplicateBrep();
                duplicate.Transform(transform);
                this.plainSectionSolid = duplicate;
            }
            if (this.plainSectionSurface != null)
            {
                Brep duplicate = this.plainSectionSurface.DuplicateBrep();
                duplicate.Transform(transform);
                this.plainSectionSurface = duplicate;
            }
            if (this.solidMesh != null)
            {
                Mesh duplicate = this.solidMesh.DuplicateMesh();
                duplicate.Transform(transform);
                this.solidMesh = duplicate;
            }
            if (this.plainSolidMesh != null)
            {
                Mesh duplicate = this.plainSolidMesh.DuplicateMesh();
                duplicate.Transform(transform);
                this.plainSolidMesh = duplicate;
            }
            if (this.surfaceMesh != null)
            {
                Mesh duplicate = this.surfaceMesh.DuplicateMesh();
                duplicate.Transform(transform);
                this.surfaceMesh = duplicate;
            }
            if (this.plainSurfaceMesh != null)
            {
                Mesh duplicate = this.plainSurfaceMesh.DuplicateMesh();
                duplicate.Transform(transform);
                this.plainSurfaceMesh = duplicate;
            }
            // The copy constructor gives each GeomXsect its own OuterCurves and InnerCurves
            // lists, so writing into the lists here changes only this instance.
            if (this.OuterCurves != null)
            {
                for (int index = 0; index < this.OuterCurves.Count; ++index)
                {
                    Curve duplicate = this.OuterCurves[index].DuplicateCurve();
                    duplicate.Transform(transform);
                    this.OuterCurves[index] = duplicate;
                }
            }
            if (this.InnerCurves != null)
            {
                for (int index = 0; index < this.InnerCurves.Count; ++index)
                {
                    Curve duplicate = this.InnerCurves[index].DuplicateCurve();
                    duplicate.Transform(transform);
                    this.InnerCurves[index] = duplicate;
                }
            }
            // The cap flag is passed as ComputeCardinalOffsets' simplify argument; without
            // convert, the offsets still describe the unrotated bounding box.
            if (convert)
                this.ComputeCardinalOffsets(cap, tol);
            return true;
        }

        /// <summary>
        /// With fillets false, InnerCurves are used unless that list is null; otherwise
        /// OuterCurves. Returns null when the chosen list is null. The transform is always applied,
        /// and for DEFAULT or unlisted points it is the identity.
        /// </summary>
        public List<Curve> GetSectCurves(IfcCardinalPointReference ip, bool fillets)
        {
            Transform transform1 = this.GetCardinalTransform(ip);
            List<Curve> curveList1 = this.OuterCurves;
            if (!fillets && this.InnerCurves != null)
                curveList1 = this.InnerCurves;
            if (curveList1 != null)
            {
                List<Curve> curveList2 = new List<Curve>(curveList1.Count);
                for (int index = 0; index < curveList1.Count; ++index)
                {
                    Curve curve = curveList1[index].DuplicateCurve();
                    curve.Transform(transform1);
                    curveList2.Add(curve);
                }
                return curveList2;
            }
            return null;
        }

        /// <summary>
        /// Prefers the plain face when fillets is false, falling back to sectionFace when no plain
        /// face exists. Returns null when neither face exists.
        /// </summary>
        public Brep GetBrepSect(IfcCardinalPointReference ip, bool fillets)
        {
            if (!fillets && this.plainSectionFace != null)
            {
                Brep duplicate = this.plainSectionFace.DuplicateBrep();
                Transform transform = this.GetCardinalTransform(ip);
                duplicate.Transform(transform);
                return duplicate;
            }
            if (this.sectionFace != null)
            {
                Brep duplicate = this.sectionFace.DuplicateBrep();
                Transform transform = this.GetCardinalTransform(ip);
                duplicate.Transform(transform);
                return duplicate;
            }
            return null;
        }

        /// <summary>
        /// Choice order: capped fillets solid, then plain solid, then fillets surface, then plain
        /// surface. Each earlier choice needs its flags set and its brep present. For example, cap
        /// and fillets both true with no sectionSolid falls through to plainSectionSolid, and cap
        /// true with no solids at all falls through to a surface.
        /// </summary>
        public Brep GetBrep(IfcCardinalPointReference ip, bool cap, bool fillets)
        {
            Transform transform = this.GetCardinalTransform(ip);
            Brep brep1 = null;
            if (cap && fillets && this.sectionSolid != null)
                brep1 = this.sectionSolid.DuplicateBrep();
            else if (cap && this.plainSectionSolid != null)
                brep1 = this.plainSectionSolid.DuplicateBrep();
            else if (fillets && this.sectionSurface != null)
                brep1 = this.sectionSurface.DuplicateBrep();
            else if (this.plainSectionSurface != null)
                brep1 = this.plainSectionSurface.DuplicateBrep();
            if (brep1 == null)
                return null;
            brep1.Transform(transform);
            return brep1;
        }

        /// <summary>
        /// Uses the same choice order as GetBrep, but over the four stored meshes.
        /// </summary>
        public Mesh GetMesh(IfcCardinalPointReference ip, bool cap, bool fillets)
        {
            Mesh mesh = null;
            if (cap && fillets && this.solidMesh != null)
                mesh = this.solidMesh.DuplicateMesh();
            else if (cap && this.plainSolidMesh != null)
                mesh = this.plainSolidMesh.DuplicateMesh();
            else if (fillets && this.surfaceMesh != null)
                mesh = this.surfaceMesh.DuplicateMesh();
            else if (this.plainSurfaceMesh != null)
                mesh = this.plainSurfaceMesh.DuplicateMesh();
            if (mesh == null)
                return null;
            // DEFAULT skips the transform, which GetCardinalTransform would make the identity
            // anyway.
            if (ip != IfcCardinalPointReference.DEFAULT)
                mesh.Transform(this.GetCardinalTransform(ip));
            return mesh;
        }

        /// <summary>
        /// Returns only the first curve of the chosen list, as a duplicate, or null when
        /// OuterCurves is null or empty.
        /// </summary>
        public Curve GetOuterProfileCurve(IfcCardinalPointReference ip, bool fillets)
        {
            if (this.OuterCurves == null || this.OuterCurves.Count == 0)
                return null;
            // With fillets false this uses InnerCurves[0], falling back to OuterCurves[0] when
            // InnerCurves is empty.
            Curve curve = fillets || this.InnerCurves == null || this.InnerCurves.Count == 0 ? this.OuterCurves[0].DuplicateCurve() : this.InnerCurves[0].DuplicateCurve();
            if (ip != IfcCardinalPointReference.DEFAULT)
                curve.Transform(this.GetCardinalTransform(ip));
            return curve;
        }

        /// <summary>
        /// Unlike GetSectCurves, there is no null check on the chosen list: a null OuterCurves, or
        /// a null InnerCurves with fillets false, throws. Returned curves are always duplicates.
        /// </summary>
        public List<Curve> getProfileCurves(IfcCardinalPointReference ip, bool fillets)
        {
            List<Curve> curveList1 = new List<Curve>(this.OuterCurves.Count);
            List<Curve> curveList2 = this.OuterCurves;
            if (!fillets)
                curveList2 = this.InnerCurves;
            if (ip == IfcCardinalPointReference.DEFAULT)
            {
                for (int index = 0; index < curveList2.Count; ++index)
                    curveList1.Add(curveList2[index].DuplicateCurve());
            }
            else
            {
                Transform transform = this.GetCardinalTransform(ip);
                for (int index = 0; index < curveList2.Count; ++index)
                {
                    Curve curve = curveList2[index].DuplicateCurve();
                    curve.Transform(transform);
                    curveList1.Add(curve);
                }
            }
            return curveList1;
        }

        /// <summary>
        /// Offsets are derived from the section's bounding box. Y runs left to right from min to
        /// max, and Z runs bottom to top, so each offset is the negated Y and Z of one box point.
        /// </summary>
        private void ComputeCardinalOffsets(bool simplify, double tolerance)
        {
            double num1 = 1.0;
            // Uses the face's tight bounding box, or the first outer curve's when no face exists.
            // An empty OuterCurves with no face throws here.
            BoundingBox boundingBox1 = this.sectionFace == null ? this.OuterCurves[0].GetBoundingBox(true) : this.sectionFace.GetBoundingBox(true);
            Point3d point3d1 = boundingBox1.Center;
            // Vector3d is a struct, so Reverse acts on the field itself. That leaves MidOffset as
            // the negated centre with X included, unlike the other offsets, whose X is zero.
            this.MidOffset = new Vector3d(boundingBox1.Center);
            this.MidOffset.Reverse();
            Point3d min = boundingBox1.Min;
            Point3d max = boundingBox1.Max;
            // Example: a box with Y from -50 to 50 and Z from 0 to 200 has centre (0, 0, 100).
            // TopLeft becomes (0, 50, -200), moving corner (Y -50, Z 200) to the origin. TopMid
            // becomes (0, 0, -200), and BotRight becomes (0, -50, 0).
            this.TopLeftOffset = new Vector3d(0.0, -min.Y, -max.Z) * num1;
            this.TopMidOffset = new Vector3d(0.0, -point3d1.Y, -max.Z) * num1;
            this.TopRightOffset = new Vector3d(0.0, -max.Y, -max.Z) * num1;
            this.MidLeftOffset = new Vector3d(0.0, -min.Y, -point3d1.Z) * num1;
            this.MidRightOffset = new Vector3d(0.0, -max.Y, -point3d1.Z) * num1;
            this.BotLeftOffset = new Vector3d(0.0, -min.Y, -min.Z) * num1;
            this.BotMidOffset = new Vector3d(0.0, -point3d1.Y, -min.Z) * num1;
            this.BotRightOffset = new Vector3d(0.0, -max.Y, -min.Z) * num1;
        }

        /// <summary>
        /// Width of the section face along world Y, from its tight bounding box. Throws when
        /// sectionFace is null.
        /// </summary>
        internal double GetExtentY()
        {
            BoundingBox boundingBox1 = this.sectionFace.GetBoundingBox(true);
            return boundingBox1.Max.Y - boundingBox1.Min.Y;
        }

        /// <summary>
        /// Height of the section face along world Z, with the same non-null sectionFace requirement
        /// as GetExtentY.
        /// </summary>
        internal double GetExtentZ()
        {
            BoundingBox boundingBox1 = this.sectionFace.GetBoundingBox(true);
            return boundingBox1.Max.Z - boundingBox1.Min.Z;
        }

        private Transform GetCardinalTransform(IfcCardinalPointReference ip)
        {
            // Each named cardinal point maps to its stored offset. DEFAULT and any other value get
            // a unit scale, which is the identity transform.
            switch (ip)
            {
                case IfcCardinalPointReference.TOPLEFT:
                    return Transform.Translation(this.TopLeftOffset);
                case IfcCardinalPointReference.TOPMID:
                    return Transform.Translation(this.TopMidOffset);
                case IfcCardinalPointReference.TOPRIGHT:
                    return Transform.Translation(this.TopRightOffset);
                case IfcCardinalPointReference.MIDLEFT:
                    return Transform.Translation(this.MidLeftOffset);
                case IfcCardinalPointReference.MIDRIGHT:
                    return Transform.Translation(this.MidRightOffset);
                case IfcCardinalPointReference.BOTLEFT:
                    return Transform.Translation(this.BotLeftOffset);
                case IfcCardinalPointReference.BOTMID:
                    return Transform.Translation(this.BotMidOffset);
                case IfcCardinalPointReference.BOTRIGHT:
                    return Transform.Translation(this.BotRightOffset);
                case IfcCardinalPointReference.MID:
                    return Transform.Translation(MidOffset);
                case IfcCardinalPointReference.CENTROID:
                    return Transform.Translation(CentroidOffset);
                default:
                    return Transform.Scale(Plane.WorldXY, 1.0, 1.0, 1.0);
            }
        }

        /// <summary>
        /// Turns a face outline plus connectivity into a closed prism of length width along X.
        /// Returns null for a null sm.
        /// </summary>
        internal static Mesh BuildStructMesh(StructBaseProperties.StructSectMesh sm, double width)
        {
            if (sm != null)
            {
                // The first count vertices are the face points flattened to X = 0, and the next
                // count are the same Y and Z at X = width. Vertex i at the start face therefore
                // pairs with vertex i + count at the far face.
                int count = sm.mFacePoints.Count;
                Mesh msh = new Mesh();
                for (int index = 0; index < count; ++index)
                {
                    Point3d mFacePoint = sm.mFacePoints[index];
                    msh.Vertices.Add(new Point3d(0.0, mFacePoint.Y, mFacePoint.Z));
                }
                for (int index = 0; index < count; ++index)
                {
                    Point3d mFacePoint = sm.mFacePoints[index];
                    msh.Vertices.Add(new Point3d(width, mFacePoint.Y, mFacePoint.Z));
                }
                int num1 = sm.mFaceConns.Count;
                // mFaceConns is read in groups of four as quads for the X = 0 face. Its length
                // must be a multiple of four, or the last group indexes past the end.
                for (int index = 0; index < num1; index += 4)
                    msh.Faces.AddFace(sm.mFaceConns[index], sm.mFaceConns[index + 1], sm.mFaceConns[index + 2], sm.mFaceConns[index + 3]);
                int num3 = sm.mSideConns.Count;
                // mSideConns is read in pairs (a, b), each making a side quad a, b, b + count, a +
                // count. For a square with four points, side pairs (0,1)(1,2)(2,3)(3,0) and face
                // quad (0,1,2,3), the mesh has 8 vertices and 6 faces.
                for (int index = 0; index < num3; index += 2)
                    msh.Faces.AddFace(sm.mSideConns[index], sm.mSideConns[index + 1], count + sm.mSideConns[index + 1], count + sm.mSideConns[index]);
                int num4 = sm.mFaceConns.Count;
                // The far face reuses the same quads shifted by count, so it keeps the same vertex
                // order as the X = 0 face.
                for (int index = 0; index < num4; index += 4)
                    msh.Faces.AddFace(count + sm.mFaceConns[index], count + sm.mFaceConns[index + 1], count + sm.mFaceConns[index + 2], count + sm.mFaceConns[index + 3]);
                return msh;
            }
            return null;
        }

        /// <summary>
        /// Transforms in place every brep, mesh and curve, so plain and filleted results stay
        /// aligned afterward. Breps and meshes
        /// shared with another instance through the mesh/brep constructors are changed for both,
        /// and the cardinal offsets are not recomputed.
        /// </summary>
        internal bool ApplyTransform(Transform transform)
        {
            if (this.sectionFace != null)
                this.sectionFace.Transform(transform);
            if (this.sectionSolid != null)
                this.sectionSolid.Transform(transform);
            if (this.sectionSurface != null)
                this.sectionSurface.Transform(transform);
            if (this.solidMesh != null)
                this.solidMesh.Transform(transform);
            if (this.surfaceMesh != null)
                this.surfaceMesh.Transform(transform);
            if (this.plainSectionFace != null)
                this.plainSectionFace.Transform(transform);
            if (this.plainSectionSolid != null)
                this.plainSectionSolid.Transform(transform);
            if (this.plainSectionSurface != null)
                this.plainSectionSurface.Transform(transform);
            if (this.plainSolidMesh != null)
                this.plainSolidMesh.Transform(transform);
            if (this.plainSurfaceMesh != null)
                this.plainSurfaceMesh.Transform(transform);
            // Curves are transformed in place too. Curves that BuildSection stored unprojected are
            // the caller's original objects, so the caller sees them move.
            if (this.OuterCurves != null)
            {
                for (int index = 0; index < this.OuterCurves.Count; ++index)
                    this.OuterCurves[index].Transform(transform);
            }
            if (this.InnerCurves != null)
            {
                for (int index = 0; index < this.InnerCurves.Count; ++index)
                    this.InnerCurves[index].Transform(transform);
            }
            return true;
        }
    }
}
