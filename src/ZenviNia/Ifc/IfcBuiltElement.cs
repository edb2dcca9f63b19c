/*
 * Defines an IFC built element that turns Rhino geometry into IFC profiles, extrusions and
 * placements, along with the part and part-type classes that write and read a predefined type in
 * STEP. The getAreaProfile overloads fit a local plane to a face, polyline or curve and return the
 * profile in that plane's coordinates. As a side effect they set ObjectPlacement, either on their
 * own or relative to the host. setStandardCase extrudes a profile by a material layer set's
 * thickness, optionally clips it with half-spaces and then replaces the placement. BuildAxisLine
 * and SplitAtHeights read the existing representation, through findAxis or the single extruded
 * solid, to get a structural axis or stacked copies. For the part classes, parse reads the
 * predefined type at the same field position where BuildStringSTEP appends it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{   
   [Serializable]
   public partial class IfcBuiltElement : IfcElement
   {
      protected IfcBuiltElement() : base() { }
      public IfcBuiltElement(DatabaseIfc db) : base(db) { }
      protected IfcBuiltElement(DatabaseIfc db, IfcBuiltElement e, DuplicateOptions options) : base(db, e, options) { }
      public IfcBuiltElement(IfcObjectDefinition host, IfcObjectPlacement p, IfcProductDefinitionShape r) : base(host, p, r) { }
      public IfcBuiltElement(IfcProduct host, IfcMaterialProfileSetUsage profile, IfcAxis2Placement3D placement, double length) : base(host, profile, placement, length) { }
      public IfcBuiltElement(IfcProduct host, IfcMaterialProfileSetUsage profile, IfcAxis2Placement3D placement, Tuple<double, double> arcOrigin, double arcAngle) : base(host, profile, placement, arcOrigin, arcAngle) { }

      /// <summary>
      /// Acts only on beams, members, columns and piles. If findAxis finds an extrusion with an
      /// arbitrary closed profile, a profile name comes from the profile itself, or else from an
      /// "Area Profile" property. Otherwise every shape model made entirely of faceted breps is
      /// checked for that same property.
      /// </summary>
      internal void OptimizeRepresentation()
      {
         if (this is IfcBeam || this is IfcMember || this is IfcColumn || this is IfcPile)
         {
            IfcSweptAreaSolid sas = null;
            Plane pln = Plane.Unset;
            List<IfcBooleanOperand> clippings = new List<IfcBooleanOperand>();
            // findAxis fills the plane and swept solid through its ref arguments and adds any
            // boolean operands it meets to the clippings list.
            findAxis(ref pln, ref sas, clippings);
            if(sas is IfcExtrudedAreaSolid)
            {
               IfcArbitraryClosedProfileDef arb = (sas as IfcExtrudedAreaSolid).SweptArea as IfcArbitraryClosedProfileDef;
               if(arb != null)
               {
                  string name = arb.Name;
                  if (string.IsNullOrEmpty(name))
                  {
                     // The first property whose name matches "Area Profile", ignoring case,
                     // supplies the name as the string form of its nominal value.
                     foreach(IfcPropertySingleValue psv in Extract<IfcPropertySingleValue>())
                     {
                        if(string.Compare(psv.Name, "Area Profile", true) == 0)
                        {
                           name = psv.NominalValue.Value.ToString();
                           break;
                        }
                     }
                  }
               }
            }
            else
            {
               foreach(IfcShapeModel sm in Representation.Representations)
               {
                  List<IfcFacetedBrep> lfb = new List<IfcFacetedBrep>(sm.Items.Count);
                  foreach(IfcRepresentationItem ri in sm.Items)
                  {
                     IfcFacetedBrep fb = ri as IfcFacetedBrep;
                     if (fb != null)
                        lfb.Add(fb);
                  }
                  // A model qualifies only if it is non-empty and every item in it is a faceted
                  // brep. One mesh item mixed with one non-mesh item fails the count test.
                  if(lfb.Count > 0 && lfb.Count == sm.Items.Count)
                  {
                     string name = "";
                     foreach(IfcPropertySingleValue psv in Extract<IfcPropertySingleValue>())
                     {
                        if(string.Compare(psv.Name, "Area Profile", true) == 0)
                        {
                           name = psv.NominalValue.Value.ToString();
                           break;
                        }
                     }
                     if(!string.IsNullOrEmpty(name))
                     {
                        IfcRepresentationItem.GeometryOptimizeOptions options = new IfcRepresentationItem.GeometryOptimizeOptions(ModelContext);
                     }
                  }
               }
            }
         }
      }

      protected IfcBuiltElement(IfcObjectDefinition host, IfcTypeProduct type, Line l, Vector3d orient, IfcCardinalPointReference ip, List<Plane> clippings, List<int> genData)
         : base(host, type, l, orient, ip, clippings, genData) { }

      protected IfcBuiltElement(IfcObjectDefinition host, IfcTypeProduct type, Arc a, Vector3d orient, IfcCardinalPointReference ip, List<Plane> clippings, List<int> genData)
        : base(host, type, a, orient, ip, clippings, genData) { }

      protected IfcBuiltElement(IfcObjectDefinition host, IfcTypeProduct type, Curve c, Vector3d orient, IfcCardinalPointReference ip, List<Plane> clippings, IfcRepresentationItem.ConvertCurveOptions options, List<int> genData)
       : base(host, type, c, orient, ip, clippings, options, genData) { }

      /// <summary>
      /// Throws unless the brep has exactly one face; nature only labels the error message.
      /// FromBrep returns the profile and sets pln through its out argument. An offset larger than
      /// the tolerance then moves the plane along its unit normal. For example, offset 0.2 with
      /// normal (0,0,2) raises the origin by 0.2. The profile itself stays unchanged; only the
      /// placement moves.
      /// </summary>
      protected IfcProfileDef getAreaProfile(DatabaseIfc db, string name, Brep face, double offset, string nature, IfcRepresentationItem.ConvertCurveOptions options, Vector3d guidance, List<int> genData, ref Plane pln)
      {
         if (face.Faces.Count != 1)
            throw new Exception(nature + " must be single face");
         IfcProfileDef prof = IfcArbitraryClosedProfileDef.FromBrep(db, name, face, options, guidance, genData, out pln);
         if (Math.Abs(offset) > options.Tolerance)
         {
            Vector3d v = pln.ZAxis;
            v.Unitize();
            pln = new Plane(pln.Origin + offset * v, pln.XAxis, pln.YAxis);
         }
         IfcProduct p = getHost();
         // With no host, the element gets a standalone local placement at pln. With a host, the
         // host's getInsertPoint builds the placement from the same plane.
         ObjectPlacement = p == null ? new IfcLocalPlacement(new IfcAxis2Placement3D(db, pln, genData), genData) : p.getInsertPoint(pln, genData);
         return prof;
      }

      /// <summary>
      /// The fitted plane's normal is oriented before the profile is built. Flipping YAxis also
      /// flips ZAxis, since Z is X cross Y, while XAxis stays put.
      /// </summary>
      protected IfcProfileDef getAreaProfile(DatabaseIfc db, string name, Polyline p, double offset, bool forceUp, Vector3d guidance, List<int> genData, ref Plane pln)
      {
         pln = CurveUtilities.FitPolylinePlane(p, ModelContext.Tolerance);
         if (forceUp)
         {
            // With forceUp, only a near-vertical normal (|Z| above 0.5) that points down is
            // flipped. A normal of (1,0,0) is left as it is. Without forceUp, a valid guidance
            // vector more than 90 degrees from the normal triggers the flip.
            if (Math.Abs(pln.ZAxis.Z) > 0.5)
            {
               Vector3d z = pln.ZAxis;
               if(z.Z < 0)               
                  pln = new Plane(pln.Origin, pln.XAxis, -pln.YAxis);
            }
         }
         else if (guidance.IsValid && ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(pln.ZAxis, guidance) > Math.PI / 2)            
            pln = new Plane(pln.Origin, pln.XAxis, -pln.YAxis);

         // The polyline is copied and then mapped from world coordinates into pln's own frame, so
         // the profile lies in local XY. The plane is offset only afterwards, so the offset moves
         // the placement and not the profile points.
         Polyline pls = new Polyline(p);
         pls.Transform(Transform.ChangeBasis(Plane.WorldXY, pln));
         if (Math.Abs(offset) > ModelContext.Tolerance)
         {
            Vector3d z = pln.ZAxis;
            z.Unitize();
            pln = new Plane(pln.Origin + offset * z, pln.XAxis, pln.YAxis);
         }
         IfcProduct pr = getHost();
         ObjectPlacement = pr == null ? new IfcLocalPlacement(new IfcAxis2Placement3D(db, pln, genData), genData) : pr.getInsertPoint(pln, genData);
         return new IfcArbitraryClosedProfileDef(db, name, pls, genData);
      }

      /// <summary>
      /// Returns null when the curve does not yield a valid plane, and in that case leaves
      /// ObjectPlacement untouched. Unlike the polyline overload, any downward normal is flipped
      /// here, with no threshold.
      /// </summary>
      protected IfcProfileDef getAreaProfile(DatabaseIfc db, string name, Curve c, double offset, string nature, IfcRepresentationItem.ConvertCurveOptions options, List<int> genData, ref Plane pln)
      {
         double tol = options.Tolerance;
         pln = CurveUtilities.GetCurvePlane(c, tol);
         if (pln.IsValid)
         {
            if (pln.ZAxis.Z < 0)            
               pln = new Plane(pln.Origin, pln.XAxis, -pln.YAxis);
            // The curve is duplicated so that the caller's curve is not transformed into local
            // coordinates.
            Curve f = c.DuplicateCurve();
            f.Transform(Transform.ChangeBasis(Plane.WorldXY, pln));
            if (Math.Abs(offset) > tol)
            {
               Vector3d v = pln.ZAxis;
               v.Unitize();
               pln = new Plane(pln.Origin + offset * v, pln.XAxis, pln.YAxis);
            }
            IfcProduct pr = getHost();
            ObjectPlacement = pr == null ? new IfcLocalPlacement(new IfcAxis2Placement3D(db, pln, genData), genData) : pr.getInsertPoint(pln, genData);
            return IfcProfileDef.defineProfile(db, name, f, options, genData);
         }
         else
         {
            return null;
         }
      }

      /// <summary>
      /// Takes the first IfcRelAssociatesMaterial on the type whose relating material is a layer
      /// set. Other association kinds give null through the as casts and are skipped. Throws if
      /// none is found. Unlike the overload taking a type below, it does not set the relating type.
      /// </summary>
      protected void setStandardCaseAreaExtrusion(IfcProfileDef pd, IfcBuiltElementType type, double offset, bool positive, Plane pln, List<Plane> clippings, List<int> genData)
      {
         IfcMaterialLayerSet layerset = null;
         foreach (IfcRelAssociates ra in type.mHasAssociations)
         {
            layerset = (ra as IfcRelAssociatesMaterial)?.RelatingMaterial as IfcMaterialLayerSet;
            if (layerset != null)
               break;
         }
         if (layerset == null)
            throw new Exception("RelatingType not set for standard case extrusion " + type.ToString());
         setStandardCase(pd, layerset, offset, positive, pln, clippings, genData);
      }

      /// <summary>
      /// The layer set usage runs along AXIS3, the extrusion direction, with the given sense and
      /// offset. It is associated with this element, and its step id is recorded in genData along
      /// with every other entity created here.
      /// </summary>
      protected void setStandardCase(IfcProfileDef pd, IfcMaterialLayerSet ls, double offset, bool positive, Plane pln, List<Plane> clippings, List<int> genData)
      {
         IfcMaterialLayerSetUsage mlsu = new IfcMaterialLayerSetUsage(ls, IfcLayerSetDirectionEnum.AXIS3, positive? IfcDirectionSenseEnum.POSITIVE : IfcDirectionSenseEnum.NEGATIVE, offset);
         genData.Add(mlsu.StepId);
         mlsu.Associate(this);

         // The solid is built in the local frame (WorldXY), with depth equal to the layer set's
         // total thickness, so pln only enters through the placement set at the end.
         IfcExtrudedAreaSolid s = new IfcExtrudedAreaSolid(pd, Plane.WorldXY, ls.TotalThickness, genData);
         if (clippings != null && clippings.Count > 0)
         {
            // Each clipping plane is given in world coordinates. It is rebuilt from its origin and
            // the tips of its X and Y axes after mapping all three into pln's frame, which keeps
            // the plane's orientation through the transform.
            List<Plane> clips = new List<Plane>(clippings.Count);
            if (clippings != null)
            {
               Transform transform = Transform.ChangeBasis(Plane.WorldXY, pln);
               for(int icounter = 0; icounter < clippings.Count; icounter++)
               {
                  Plane rp = clippings[icounter];
                  Point3d origin = rp.Origin, dx = origin + rp.XAxis, dy = origin + rp.YAxis;
                  origin.Transform(transform);
                  dx.Transform(transform);
                  dy.Transform(transform);
                  rp = new Plane(origin, dx, dy);
                  clips.Add(rp);
               }
            }
            // Clippings are chained: the first cuts the extrusion and each later one cuts the
            // previous result. With three planes the representation holds the outermost of three
            // nested clipping results.
            IfcBooleanClippingResult b = new IfcBooleanClippingResult(s, new IfcHalfSpaceSolid(ModelContext, clips[0], false, genData));
            genData.Add(b.StepId);

            for (int icounter = 1; icounter < clips.Count; icounter++)
            {
               b = new IfcBooleanClippingResult(b, new IfcHalfSpaceSolid(ModelContext, clips[icounter], false, genData));
               genData.Add(b.StepId);
            }
            IfcShapeRepresentation sr = new IfcShapeRepresentation(b);
            genData.Add(sr.StepId);
            Representation = new IfcProductDefinitionShape(sr);
            genData.Add(Representation.StepId);
         }
         else
         {
            IfcShapeRepresentation sr = new IfcShapeRepresentation(s);
            genData.Add(sr.StepId);
            Representation = new IfcProductDefinitionShape(sr);
            genData.Add(Representation.StepId);
         }
         // The old placement is detached from this element and disposed before the new one is
         // created from pln.
         IfcObjectPlacement sp = ObjectPlacement;
         if (sp != null)
         {
            sp.mPlacesObject.Remove(this);
            sp.Dispose(true);
         }
         IfcProduct p = getHost();
         ObjectPlacement = p == null ? new IfcLocalPlacement(new IfcAxis2Placement3D(ModelContext, pln, genData), genData) : p.getInsertPoint(pln, genData);
      }

      /// <summary>
      /// setRelatingType runs before the layer set check, so the type link is already made when the
      /// exception for a missing layer set is thrown.
      /// </summary>
      protected void setStandardCase(IfcProfileDef pd, IfcBuiltElementType type, double offset, bool positive, Plane pln, List<Plane> clippings, List<int> genData)
      {
         IfcMaterialLayerSet layerset = null;
         foreach (IfcRelAssociates ra in type.mHasAssociations)
         {
            layerset = (ra as IfcRelAssociatesMaterial)?.RelatingMaterial as IfcMaterialLayerSet;
            if (layerset != null)
               break;
         }
         setRelatingType(type);
         if (layerset == null)
            throw new Exception("RelatingType not set for standard case extrusion " + type.ToString());
         setStandardCase(pd, layerset, offset, positive, pln, clippings, genData);
      }

      /// <summary>
      /// Returns null when neither an axis curve nor a swept solid can be found. Otherwise the
      /// returned axis is a straight line between the world-space start and end of the axis. A
      /// curved axis is therefore reduced to its chord.
      /// </summary>
      internal IfcStructuralMember.MemberAxis BuildAxisLine(double elementSize)
      {
         Plane pln = Plane.Unset;
         IfcSweptAreaSolid sweep = null;
         List<IfcBooleanOperand> clippings = new List<IfcBooleanOperand>();
         IfcBoundedCurve curve = findAxis(ref pln, ref sweep, clippings);

         var c = this as IfcColumn;
         // Only for columns with no axis or sweep: the representation is converted with face-based
         // options built from the model tolerances, and findAxis is retried once.
         if(c != null && curve == null && sweep == null)
         {
            IfcProductDefinitionShape s = Representation;
            if(s != null)
            {
               s.updateFaceBased(new IfcRepresentationItem.GeometryOptimizeOptions(ModelContext.Tolerance, ModelContext.Tolerance, ModelContext.ToleranceAngleRadians) { ExtrusionFaceBased = HasFaceBasedExtrusion});
               curve = findAxis(ref pln, ref sweep, clippings);
            }
         }
         if (curve == null && sweep == null)
            return null;
         // PlacementTransform takes local geometry to world coordinates and is applied to the axis
         // curve. For the sweep, the transform is passed into GetTransformedCurve instead.
         Transform transform = PlacementTransform();
         IfcStructuralMember.MemberAxis m = new IfcStructuralMember.MemberAxis(this);
         if (curve != null)
         {
            Curve cc = curve.ToRhinoCurve(elementSize, elementSize);
            if(cc != null)
            {
               cc.Transform(transform);
               m.mLine = new Line(cc.PointAtStart, cc.PointAtEnd);
            }
         }

         // The swept solid's curve is used only when the axis curve gave no valid line.
         if (!m.mLine.IsValid && sweep != null)
         {
            Curve cc = sweep.GetTransformedCurve(transform, elementSize);
            if (cc != null)
            {
               m.mLine = new Line(cc.PointAtStart, cc.PointAtEnd);
            }         
         }
         return m;
      }

      /// <summary>
      /// Works only when the representation has one item and that item is an extruded area solid.
      /// Any other case returns null. The extrusion must run vertically upward in world
      /// coordinates, or an exception is thrown. heights are absolute world Z values. This element
      /// keeps the lowest piece, and each copy takes the next one.
      /// </summary>
      public List<IfcBuiltElement> SplitAtHeights(List<double> heights, IfcRepresentationItem.GeometryGenerateOptions options)
      {
         DatabaseIfc db = ModelContext;
         IfcProductDefinitionShape ips = Representation;
         if (ips == null)
            return null;
         IfcRepresentationItem.GeometryToIfcOptions gToIFCOptions = new IfcRepresentationItem.GeometryToIfcOptions(options.DeviationTolerance, ModelContext);
         gToIFCOptions.DetectExtrusions = false;
         double tol = ModelContext.Tolerance;

         Plane pln = ObjectPlacement.GetPlane();
         Transform trans = ObjectPlacement.Transform();
         List<IfcBuiltElement> els = new List<IfcBuiltElement>();
         IfcShapeModel sm = ips.freeShapeModel();

         if (sm.Items.Count == 1)
         {
            IfcRepresentationItem ri = sm.Items.First();
            IfcStyledItem style = ri.StyledByItem;
            // For a boolean result, the style is taken from the swept solid found inside it, if
            // there is one.
            if (ri is IfcBooleanResult)
            {
               IfcBooleanResult br = ri as IfcBooleanResult;
               IfcSweptAreaSolid sa = br.childSweptAreaSolid(new List<IfcBooleanOperand>());
               if (sa != null)
                  style = sa.StyledByItem;
            }
            if (ri is IfcExtrudedAreaSolid)
            {
               IfcExtrudedAreaSolid extr = ri as IfcExtrudedAreaSolid;
               extr.getConfigurationWorld();
               Line l = extr.ExtrusionLine;
               l.Transform(trans);
               // The start and end of the world-space extrusion line must match in X and Y within
               // the model tolerance, meaning the axis is vertical.
               Point3d org = new Point3d(l.FromX, l.FromY, 0);
               if (org.DistanceTo(new Point3d(l.ToX, l.ToY, 0)) > tol)
                  throw new Exception("Invalid Extrusion location axis");
               if (l.FromZ > l.ToZ)
                  throw new Exception("Invalid Height order");
               IfcAxis2Placement3D pl = extr.Position;
               if (pl == null)
                  pl = db.Factory.XYPlanePlacement;
               // Worked case: with a bottom at Z 3, depth 6 and heights {5, 7}, the first piece
               // gets depth 5-3=2. The loop adds a copy of depth 7-2-3=2 at local Z+2, so s
               // becomes 4. The remainder 6-4=2 exceeds the tolerance, so a third piece is added
               // at Z+4. Three elements are returned. First() throws on an empty list.
               double current = heights.First() - l.FromZ;
               double max = extr.Depth;
               IfcExtrudedAreaSolid extr2 = new IfcExtrudedAreaSolid(extr.SweptArea, current);
               extr2.Position = pl;
               Representation = new IfcProductDefinitionShape(new IfcShapeRepresentation(extr2));
               if (style != null)
                  new IfcStyledItem(extr2, style.Styles);
               representationModified();
               double s = current;
               Point3d origin = pl.mLocation;
               string ent = GlobalId;
               els.Add(this);
               int stepId = 1;
               foreach (double dbl in heights.Skip(1))
               {
                  // Before each duplicate, this element gets a new Guid. The copy then receives a
                  // GlobalId hashed from the original id plus a running counter 1, 2, and so on.
                  // At the end the original GlobalId is restored to this element.
                  Guid = Guid.NewGuid();
                  IfcBuiltElement ele = db.Factory.ForcedDuplicate(this, new DuplicateOptions(db.Tolerance), "");
                  ele.GlobalId = ParserIfc.HashGlobalID(ent + stepId.ToString());
                  stepId++;
                  double next = dbl - s - l.FromZ;
                  extr2 = new IfcExtrudedAreaSolid(extr.SweptArea, next);
                  // Each copy reuses the original swept area and axes. Only the origin is raised
                  // by the accumulated depth s.
                  IfcCartesianPoint cp = new IfcCartesianPoint(db, origin.X, origin.Y, origin.Z + s);
                  extr2.Position = new IfcAxis2Placement3D(cp) { RefDirection = pl.RefDirection, Axis = pl.Axis };
                  if (style != null)
                     new IfcStyledItem(extr2, style.Styles);
                  ele.Representation = new IfcProductDefinitionShape(new IfcShapeRepresentation(extr2));
                  els.Add(ele);
                  s += next;
               }
               if ((max - s) > tol)
               {
                  Guid = Guid.NewGuid();
                  IfcBuiltElement ele = db.Factory.ForcedDuplicate(this, new DuplicateOptions(db.Tolerance), "");
                  ele.GlobalId = ParserIfc.HashGlobalID(ent + stepId.ToString());
                  stepId++;
                  double next = max - s;
                  extr2 = new IfcExtrudedAreaSolid(extr.SweptArea, next);
                  IfcCartesianPoint cp = new IfcCartesianPoint(db, origin.X, origin.Y, origin.Z + s);
                  extr2.Position = new IfcAxis2Placement3D(cp) { RefDirection = pl.RefDirection, Axis = pl.Axis };
                  if (style != null)
                     new IfcStyledItem(extr2, style.Styles);
                  ele.Representation = new IfcProductDefinitionShape(new IfcShapeRepresentation(extr2));
                  els.Add(ele);
               }
               GlobalId = ent;
               return els;
            }
            else
            {
               Brep brep = ri.CreateBrep(options);
               if (brep != null && brep.IsValid && brep.IsSolid)
               {
                  // For other solid items, clipping planes at each height relative to the
                  // placement origin and an inflated bounding box are computed. The method still
                  // returns null after this.
                  List<Plane> clips = heights.ConvertAll<Plane>(x => new Plane(new Point3d(0, 0, x - pln.OriginZ), Vector3d.XAxis, Vector3d.YAxis));
                  BoundingBox bb = brep.GetBoundingBox(false);
                  bb.Inflate(bb.Diagonal.Length / 10);
               }
            }
         }
         return null;
      }
   }
   /// <summary>
   /// Marked obsolete and, per its attribute, deleted in IFC4; it only adds a protected
   /// constructor.
   /// </summary>
   [Obsolete("DELETED IFC4", false)]
   public abstract class IfcBuildingElementComponent : IfcBuiltElement
   {
      protected IfcBuildingElementComponent() : base() { }
   }

   [Serializable]
   public class IfcBuildingElementPart : IfcElementComponent
   {
      /// <summary>
      /// Starts as NOTDEFINED. This is the value that BuildStringSTEP writes as $.
      /// </summary>
      private IfcBuildingElementPartTypeEnum mPredefinedType = IfcBuildingElementPartTypeEnum.NOTDEFINED;

      /// <summary>
      /// The setter passes the value through validPredefinedType, checking it against the model's
      /// release, or against IFC4X3 when the element has no model.
      /// </summary>
      public IfcBuildingElementPartTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = this.validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }

      internal IfcBuildingElementPart() : base() { }
      internal IfcBuildingElementPart(DatabaseIfc db, IfcBuildingElementPart o, DuplicateOptions options) : base(db, o, options) { PredefinedType = o.PredefinedType; }
      public IfcBuildingElementPart(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }

      /// <summary>
      /// Only IFC4 and later get the extra field. NOTDEFINED is written as $, and any other value
      /// as the enum name between dots, such as .NAME.
      /// </summary>
      protected override string BuildStringSTEP(ReleaseVersion release)
      {
         string s = base.BuildStringSTEP(release);
         if (release >= ReleaseVersion.IFC4)
            s += mPredefinedType == IfcBuildingElementPartTypeEnum.NOTDEFINED ? ",$" : ",." + mPredefinedType.ToString() + ".";
         return s;
      }
      /// <summary>
      /// No field is read for IFC2x3. Only dotted values are parsed, ignoring case, so $ keeps the
      /// current value. If Enum.TryParse fails, it sets the field to the enum's zero value.
      /// </summary>
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
      {
         base.parse(str, ref pos, release, len, dictionary);
         if(release != ReleaseVersion.IFC2x3)
         {
            string value = ParserSTEP.StripField(str, ref pos, len);
            if (value.StartsWith("."))
               Enum.TryParse(value.Replace(".", ""), true, out mPredefinedType);
         }
      }
   }

   [Serializable]
   public class IfcBuildingElementPartType : IfcElementComponentType
   {
      /// <summary>
      /// Has no initializer, so until it is set it holds the enum's zero value.
      /// </summary>
      private IfcBuildingElementPartTypeEnum mPredefinedType;// : IfcBuildingElementPartTypeEnum;	Enumeration from the type IfcBuildingElementPartTypeEnum
      public IfcBuildingElementPartTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = this.validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }

      internal IfcBuildingElementPartType() : base() { }
      internal IfcBuildingElementPartType(DatabaseIfc db, IfcBuildingElementPartType o, DuplicateOptions options) : base(db, o, options) { PredefinedType = o.PredefinedType; }
      public IfcBuildingElementPartType(DatabaseIfc db, string name, IfcBuildingElementPartTypeEnum type) 
         : base(db) 
      {
         Name = name;
         PredefinedType = type;
      }

      /// <summary>
      /// Writes the enum between dots in every release, including NOTDEFINED, with no $ case.
      /// </summary>
      protected override string BuildStringSTEP(ReleaseVersion release)
      {
         string s = base.BuildStringSTEP(release);
         s += ",." + mPredefinedType.ToString() + ".";
         return s;
      }
      /// <summary>
      /// Reads the field in every release. As in the part class, only dotted values are parsed, and
      /// a failed parse leaves the enum's zero value.
      /// </summary>
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
      {
         base.parse(str, ref pos, release, len, dictionary);
         string enumeration = ParserSTEP.StripField(str, ref pos, len);
         if (enumeration.StartsWith("."))
            Enum.TryParse(enumeration.Replace(".", ""), true, out mPredefinedType);
      }
   }

}
