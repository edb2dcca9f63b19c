/*
 * Converts structural models between Karamba and the IFC structural analysis schema in both
 * directions, and also turns IFC profile text into cross sections. Both directions first pass a
 * license check. Import reads an IfcStructuralAnalysisModel in stages: grouped point connections
 * become nodes and supports, curve and surface members become beam and shell builders that share
 * caches of materials, cross sections, joints and meshes, and last the LOAD_CASE groups become
 * loads that find their nodes, elements and meshes by STEP id. Export runs KarambaExporter over a
 * GH_Model, writing units, gravity, materials, profiles, point loads, supports and then shells and
 * bar members with their loads, each stage reading dictionaries the earlier ones filled. Lengths
 * pass through a scale factor, and most force and stiffness values are divided by 1000 on import
 * and multiplied by 1000 on metric export.
 */
using ZenviNia.Ifc;
using ZenviNia.Structure;
using Karamba.CrossSections;
using Karamba.GHopper.Materials;
using Karamba.GHopper.Models;
using Karamba.GHopper.Supports;
using Karamba.Joints;
using Karamba.Supports;
using Newtonsoft.Json;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ZenviNia
{
    /// <summary>
    /// Static entry points for the round trip. The class holds no state, so every import builds
    /// fresh dictionaries and every export builds a fresh KarambaExporter with its own database.
    /// </summary>
    public class telviRa
    {
        public static KarambaVersion Version { get { return KarambaVersion.v2_2; } }

        #region export
        /// <summary>
        /// Returns an IFC database built from a model object, which is cast with as to GH_Model
        /// before Export. Nothing is exported unless the license status is Licensed: a Failed
        /// status throws with the checker's message alone, and any other non-licensed status
        /// appends string-table text and the log file path to that message.
        /// </summary>
        public static DatabaseIfc exportKaramba(object karambaModel, ExportOptions options)
        {
            string modelError = "";
            // modelError is passed by ref so that the checker can fill in the text used by both
            // exceptions below.
            LicenseChecker.LicenseStatus status = new LicenseChecker().GetLicenseStatus(ref modelError);
            if (status != LicenseChecker.LicenseStatus.Licensed)
            {
                if (status == LicenseChecker.LicenseStatus.Failed)
                    throw new Exception(modelError);
                throw new Exception(modelError + StringTable.hdl(9574) + AppInfo.LogFilePath + StringTable.hdl(9586));
            }
            // A new exporter per call, so its load-case cache and its database never carry over
            // from one export to the next.
            return new KarambaExporter(options).Export(karambaModel as GH_Model);
        }
        /// <summary>
        /// Writes the exported database to path and returns WriteFile's result; a failed license
        /// check surfaces as an exception from exportKaramba, not as a false result.
        /// </summary>
        public static bool exportKarambaToFile(object karambaModel, ExportOptions options, string path)
        {
            return exportKaramba(karambaModel, options).WriteFile(path);
        }
        #endregion export
        #region import
        /// <summary>
        /// Unlike export, a failed license check here is reported through valleBex.printMessage and
        /// yields null instead of throwing, so callers must handle a null model. A file that holds
        /// no structural analysis model gives an empty telviRaModel rather than null.
        /// </summary>
        public static Structure.telviRaModel importKarambaIFC(string filePath)
        {
            string modelError = "";
            if (LicenseChecker.Instance.GetLicenseStatus(ref modelError) != LicenseChecker.LicenseStatus.Licensed)
            {
                valleBex.printMessage(modelError);
                return null;
            }
            DatabaseIfc database = new DatabaseIfc(filePath);
            IfcStructuralAnalysisModel sam = database.Project.RootElement().FindStructAnalysisModel(true);
            if (sam == null)
                return new Structure.telviRaModel();
            return importKarambaIFC(sam);
        }
        /// <summary>
        /// Builds the model in stages that depend on each other: nodes must exist before members
        /// are linked to them, and members and meshes must exist before loads can find their
        /// targets by STEP id. Errors in single members are reported and skipped, so a partly
        /// readable model still imports.
        /// </summary>
        public static Structure.telviRaModel importKarambaIFC(IfcStructuralAnalysisModel sam)
        {
            // ScaleSI turns file lengths into SI lengths; it is applied to node positions, shell
            // vertices and profile dimensions, not to loads or material values.
            double scale = sam.ModelContext.ScaleSI; ;
            // Nodes are keyed by the STEP id of their point connection, so curve members and point
            // loads can find the node made for a given connection, while each node's own index is
            // its position in creation order.
            Dictionary<int, Karamba.Nodes.Node> nodes = new Dictionary<int, Karamba.Nodes.Node>();
            List<Karamba.Supports.Support> supports = new List<Karamba.Supports.Support>();
            List<IfcStructuralCurveMember> curveMembers = new List<IfcStructuralCurveMember>();
            List< IfcStructuralSurfaceMember > surfaceMembers = new List<IfcStructuralSurfaceMember>();
            // Grouped objects are sorted in one pass: connections become nodes at once, members
            // are only collected, so every grouped node exists before any member is read. Other
            // grouped object types are ignored.
            foreach (IfcObjectDefinition o in sam.IsGroupedBy.SelectMany((a) => a.RelatedObjects))
            {
                if (o is IfcStructuralPointConnection)
                    importKarambaIFCPointConnection(o as IfcStructuralPointConnection, supports, scale, nodes);
                else if (o is IfcStructuralCurveMember)
                    curveMembers.Add(o as IfcStructuralCurveMember);
                else if (o is IfcStructuralSurfaceMember)
                    surfaceMembers.Add(o as IfcStructuralSurfaceMember);
            }
            // Caches shared by all members: materials and cross sections by name, joints by their
            // release key, and elements and shell meshes by the member's STEP id, which is the key
            // the load stage uses.
            Dictionary<string, Karamba.Materials.FemMaterial> materials = new Dictionary<string, Karamba.Materials.FemMaterial>();
            Dictionary<string, Karamba.CrossSections.CroSec> crosecs = new Dictionary<string, Karamba.CrossSections.CroSec>();
            Dictionary<string, Joint> joints = new Dictionary<string, Joint>();
            Dictionary<int, Karamba.Elements.BuilderElement> elements = new Dictionary<int, Karamba.Elements.BuilderElement>();
            Dictionary<int, Karamba.Geometry.IMesh> meshes = new Dictionary<int, Karamba.Geometry.IMesh>();
            // Each member is wrapped on its own, so one member that throws, for example one with
            // fewer than two point connections, is reported and the rest still import.
            foreach (IfcStructuralCurveMember csm in curveMembers)
            {
                try
                {
                    importKarambaIFCCurveMember(csm, materials, crosecs, elements, nodes, supports, joints, scale);
                }
                catch (Exception e)
                {
                    valleBex.printMessage(e.Message);
                }
            }
            // Surface members follow curve members; a surface that fails or is dropped leaves no
            // element and no mesh, and planar loads aimed at it later add nothing.
            foreach (IfcStructuralSurfaceMember ssm in surfaceMembers)
            {
                try
                {
                    importKarambaIFCSurfaceMember(ssm, materials, crosecs, elements, nodes, supports, scale, meshes);
                }
                catch (Exception e)
                {
                    valleBex.printMessage(e.Message);
                }
            }
            List<Karamba.Loads.Load> loads = new List<Karamba.Loads.Load>();
            // Only load groups whose type is LOAD_CASE are read; the group's name becomes the
            // category of every load made from it, which is what ties each load to its case.
            foreach (IfcStructuralLoadGroup lg in sam.LoadedBy)
            {
                if (lg.PredefinedType != IfcLoadGroupTypeEnum.LOAD_CASE)
                    continue;
                string category = lg.Name;
                if (lg is IfcStructuralLoadCase sp)
                {
                    // A self-weight vector that is valid and longer than 0.1 becomes a GravityLoad
                    // with the same components; shorter or invalid vectors mean no gravity for
                    // this case.
                    Rhino.Geometry.Vector3d sw = sp.SelfWeightVector;
                    if (sw.IsValid && sw.Length > 0.1)
                        loads.Add(new Karamba.Loads.GravityLoad(new Karamba.Geometry.Vector3(sw.X, sw.Y, sw.Z), category));
                }
                // Actions in the group are matched to nodes, elements and meshes by the STEP id of
                // the item they are assigned to; actions with no match add nothing.
                foreach (IfcStructuralAction sa in lg.IsGroupedBy.SelectMany((a) => a.RelatedObjects).OfType<IfcStructuralAction>())
                    importKarambaIFCLoad(sa, category, loads, nodes, elements, meshes);
            }
            // Output assembly: points come from node positions that were already scaled to SI, and
            // every other list wraps the Karamba objects in their GH_ wrapper types.
            Structure.telviRaModel model = new Structure.telviRaModel();
            foreach (Karamba.Nodes.Node n in nodes.Values)
                model.mPoints.Add(new Rhino.Geometry.Point3d(n.pos.X, n.pos.Y, n.pos.Z));
            model.mElements.AddRange(elements.Values.ToList().ConvertAll((a) => new Karamba.GHopper.Elements.GH_Element(a)));
            model.mSupports.AddRange(supports.ConvertAll((a) => new GH_Support(a)));
            model.mLoads.AddRange(loads.ConvertAll((a) => new Karamba.GHopper.Loads.GH_Load(a)));
            model.mSections.AddRange(crosecs.Values.ToList().ConvertAll((a) => new Karamba.GHopper.CrossSections.GH_CrossSection(a)));
            model.mMaterials.AddRange(materials.Values.ToList().ConvertAll((a) => new Karamba.GHopper.Materials.GH_FemMaterial(a)));
            model.mJoints.AddRange(joints.Values.ToList().ConvertAll((a) => new Karamba.GHopper.Joints.GH_Joint(a)));
            return model;
        }
        /// <summary>
        /// Turns one curve member into a BuilderBeam between the nodes of its first two
        /// connections, records any end releases as a shared Joint and its profile as a shared
        /// cross section, and registers the element under the member's STEP id so loads can find it
        /// later.
        /// </summary>
        static Karamba.Elements.BuilderBeam importKarambaIFCCurveMember(IfcStructuralCurveMember member, Dictionary<string, Karamba.Materials.FemMaterial> karambaMaterials, Dictionary<string, Karamba.CrossSections.CroSec> karambaCrosecs
            , Dictionary<int, Karamba.Elements.BuilderElement> karambaElements, Dictionary<int, Karamba.Nodes.Node> karambaNodes, List<Karamba.Supports.Support> karambaSupports
            , Dictionary<string, Joint> karambaJoints, double scale)
        {
            int memberId = member.ID;
            // The element id is "gg_" plus the member's ID, or, when ID is 0, the number of
            // elements stored so far plus one; e.g. ID 0 with three elements already stored gives
            // "gg_4".
            string idstr = "gg_" + (memberId == 0 ? karambaElements.Count + 1 : memberId).ToString();
            List<Karamba.Nodes.Node> ptsNodes = new List<Karamba.Nodes.Node>();
            // Twelve release slots, six per end, at index 6*j+k: j is 0 for the first connection
            // and 1 for the second, k is 0-2 for translation X-Z and 3-5 for rotation X-Z, so the
            // second end's rotation about Y lands in slot 10. A slot left null means rigid or
            // unspecified.
            double?[] bounds = new double?[12];
            List<IfcRelConnectsStructuralMember> connections = member.ConnectedBy.ToList();
            // Only the first two connections are read and taken as start and end; any further
            // connections are ignored.
            for (int j = 0; j < Math.Min(2, connections.Count); j++)
            {
                IfcRelConnectsStructuralMember connection = connections[j];
                    if(connection.RelatedStructuralConnection is IfcStructuralPointConnection psc)
                        {
                        // Reuses the node made during the grouping pass; a connection that was not
                        // grouped in the analysis model is converted here, which also records its
                        // support if it has one.
                        if (karambaNodes.ContainsKey(psc.StepId))
                            ptsNodes.Add(karambaNodes[psc.StepId]);
                        else ptsNodes.Add(importKarambaIFCPointConnection(psc, karambaSupports, scale, karambaNodes));
                    }
                // A non-rigid component gets its stiffness value, or 0 when the stiffness is
                // missing or NaN, so 0 marks a fully free release while a nonzero value marks a
                // spring; rigid or absent components leave the slot null.
                if (connection.AppliedCondition is IfcBoundaryNodeCondition bc)
                {
                    if (bc.TranslationalStiffnessX != null && !bc.TranslationalStiffnessX.Rigid)
                        bounds[6 * j] = bc.TranslationalStiffnessX.Stiffness == null || double.IsNaN(bc.TranslationalStiffnessX.Stiffness.Measure) ? 0 : bc.TranslationalStiffnessX.Stiffness.Measure;
                    if (bc.TranslationalStiffnessY != null && !bc.TranslationalStiffnessY.Rigid)
                        bounds[6 * j + 1] = bc.TranslationalStiffnessY.Stiffness == null || double.IsNaN(bc.TranslationalStiffnessY.Stiffness.Measure) ? 0 : bc.TranslationalStiffnessY.Stiffness.Measure;
                    if (bc.TranslationalStiffnessZ != null && !bc.TranslationalStiffnessZ.Rigid)
                        bounds[6 * j + 2] = bc.TranslationalStiffnessZ.Stiffness == null || double.IsNaN(bc.TranslationalStiffnessZ.Stiffness.Measure) ? 0 : bc.TranslationalStiffnessZ.Stiffness.Measure;
                    if (bc.RotationalStiffnessX != null && !bc.RotationalStiffnessX.Rigid)
                        bounds[6 * j + 3] = bc.RotationalStiffnessX.Stiffness == null || double.IsNaN(bc.RotationalStiffnessX.Stiffness.Measure) ? 0 : bc.RotationalStiffnessX.Stiffness.Measure;
                    if (bc.RotationalStiffnessY != null && !bc.RotationalStiffnessY.Rigid)
                        bounds[6 * j + 4] = bc.RotationalStiffnessY.Stiffness == null || double.IsNaN(bc.RotationalStiffnessY.Stiffness.Measure) ? 0 : bc.RotationalStiffnessY.Stiffness.Measure;
                    if (bc.RotationalStiffnessZ != null && !bc.RotationalStiffnessZ.Rigid)
                        bounds[6 * j + 5] = bc.RotationalStiffnessZ.Stiffness == null || double.IsNaN(bc.RotationalStiffnessZ.Stiffness.Measure) ? 0 : bc.RotationalStiffnessZ.Stiffness.Measure;
                }
            }
            // The builder refers to nodes by their sequential indices, not by STEP ids.
            Karamba.Elements.BuilderBeam builder = new Karamba.Elements.BuilderBeam(ptsNodes[0].ind, ptsNodes[1].ind) { id = idstr };
            // A joint is made only if at least one of the twelve slots was set by a non-rigid
            // component.
            if (bounds[4] != null || bounds[5] != null || bounds[10] != null || bounds[11] != null
                    || bounds[0] != null || bounds[1] != null || bounds[2] != null || bounds[3] != null || bounds[6] != null || bounds[7] != null || bounds[8] != null || bounds[9] != null)
            {
                // The key joins all twelve slots with "@", nulls printing as empty text, so
                // members with identical releases share one Joint; e.g. only the end rotation
                // about Z freed without stiffness gives eleven "@" followed by "0".
                string joint = bounds[0] + "@" + bounds[1] + "@" + bounds[2] + "@" + bounds[3] +
                    "@" + bounds[4] + "@" + bounds[5] + "@" + bounds[6] + "@" + bounds[7] +
                    "@" + bounds[8] + "@" + bounds[9] + "@" + bounds[10] + "@" + bounds[11];
                // New joints are named from the count of joints so far plus one, so the third
                // distinct key gives Joint_3; the member's id is then added whether the joint was
                // new or reused.
                if (!karambaJoints.TryGetValue(joint, out Joint j))
                {
                    j = new Joint(bounds) { name = "Joint_" + (karambaJoints.Count + 1).ToString() };
                    karambaJoints.Add(joint, j);
                }
                j.AddElemId(idstr);
            }
            // These four member types are built without bending stiffness; every other type keeps
            // the builder's default.
            if (member.PredefinedType == IfcStructuralCurveMemberTypeEnum.CABLE || member.PredefinedType == IfcStructuralCurveMemberTypeEnum.COMPRESSION_MEMBER
                    || member.PredefinedType == IfcStructuralCurveMemberTypeEnum.PIN_JOINED_MEMBER || member.PredefinedType == IfcStructuralCurveMemberTypeEnum.TENSION_MEMBER)
                builder.bending_stiff = false;
            IfcMaterial csMaterial = null;
            IfcProfileDef csProfile = null;
            // MaterialProfile fills both out parameters; an exception while converting the
            // material is swallowed, so the member still imports, only with a null material.
            member.MaterialProfile(out csMaterial, out csProfile);
            Karamba.Materials.FemMaterial material = null;
            try { material = importKarambaIFCMaterial(csMaterial, karambaMaterials); }
            catch (Exception) { }
            Karamba.CrossSections.CroSec crosec = null;
            // Cross sections are cached by profile name, so the first member with a given name
            // decides the section's material and dimensions and later members only add their ids;
            // a profile with no name gives no cross section.
            if (csProfile != null && !string.IsNullOrEmpty(csProfile.Name))
            {
                if (!karambaCrosecs.ContainsKey(csProfile.Name))
                {
                    crosec = importKarambaIFCProfile(csProfile, scale, material);
                    if (crosec != null)
                        karambaCrosecs[csProfile.Name] = crosec;
                }
                else
                    crosec = karambaCrosecs[csProfile.Name];
            }
            if (crosec != null)
                crosec.AddElemId(idstr);
            karambaElements.Add(member.StepId, builder);
            return builder;
        }
        /// <summary>
        /// Builds a triangle-mesh shell from the member's faces, stores the mesh for planar loads
        /// and gives it a shell cross section keyed by thickness. Returns null without registering
        /// anything when a face has more than one bound or when no triangle results.
        /// </summary>
        static Karamba.Elements.BuilderShell importKarambaIFCSurfaceMember(IfcStructuralSurfaceMember member, Dictionary<string, Karamba.Materials.FemMaterial> karambaMaterials, Dictionary<string, Karamba.CrossSections.CroSec> karambaCrosecs
            , Dictionary<int, Karamba.Elements.BuilderElement> karambaElements, Dictionary<int, Karamba.Nodes.Node> karambaNodes, List<Karamba.Supports.Support> karambaSupports
            , double scale, Dictionary<int, Karamba.Geometry.IMesh> karambaMeshes)
        {
            int memberId = member.ID;
            string idstr = "gg_" + (memberId == 0 ? karambaElements.Count + 1 : memberId).ToString();
            // Thickness is nullable; when it is null the comparison with the tolerance further
            // down is false and no cross section is attached.
            double? thickness = member.Thickness;
            // Only a material assigned directly as an IfcMaterial is used; any other material
            // select yields null here.
            IfcMaterial material = member.MaterialSelect as IfcMaterial;

            Karamba.Geometry.Mesh3 mesh = new Karamba.Geometry.Mesh3();
            // Only the first bound of each face counts, and only when it is a poly loop; loops of
            // three or four points become one or two triangles, and longer loops are skipped
            // silently.
            foreach (IfcFace face in member.Representation.Extract<IfcFace>())
            {
                STEP.SET<IfcFaceBound> bounds = face.Bounds;
                // A face with more than one bound stops the whole member, not just that face.
                if (bounds.Count > 1)
                    return null;
                if (bounds.First().Bound is IfcPolyLoop loop)
                {
                    List<Rhino.Geometry.Point3d> pts = loop.Polygon.ToList().ConvertAll((a) => a.Location);
                    if (pts.Count <= 4)
                    {
                        // n is the index of the first vertex this face adds; vertices are not
                        // shared between faces, so each face appends its own scaled copies.
                        int n = mesh.Vertices.Count;
                        foreach (Rhino.Geometry.Point3d pt in pts)
                            mesh.AddVertex(pt.X * scale, pt.Y * scale, pt.Z * scale);
                        // A quad is split along the diagonal from its first corner: with n = 4 the
                        // faces are (4,5,6) and (4,6,7).
                        if (pts.Count == 4)
                        {
                            mesh.AddFace(n, n + 1, n + 2);
                            mesh.AddFace(n, n + 2, n + 3);
                        }
                        else
                            mesh.AddFace(n, n + 1, n + 2);
                    }
                }
            }
            // If nothing was triangulated the member is dropped, and because it was never stored
            // its loads are dropped as well.
            if (mesh.Faces.Count < 1)
                return null;
            // The mesh is stored before the thickness check, so planar loads can attach even to a
            // shell that receives no cross section.
            karambaMeshes.Add(member.StepId, mesh);
            if (thickness > member.ModelContext.Tolerance)
            {
                // The key is "EK" plus the thickness text, e.g. 0.2 gives "EK0.2", so all shells
                // of equal thickness share one cross section whose material comes from the first
                // of them.
                string csKey = "EK" + thickness.ToString();
                Karamba.CrossSections.CroSec crosec = null;
                if (!karambaCrosecs.TryGetValue(csKey, out crosec))
                {
                    List<Karamba.CrossSections.CroSec_Shell_ElemData> csData = new List<Karamba.CrossSections.CroSec_Shell_ElemData>();
                    // If no material converts, the shell cross section is still created, with an
                    // empty layer list.
                    Karamba.Materials.FemMaterial fm = importKarambaIFCMaterial(material, karambaMaterials);
                    if (fm != null)
                        csData.Add(new Karamba.CrossSections.CroSec_Shell_ElemData((double)thickness, 0, fm));
                    crosec = new Karamba.CrossSections.CroSec_Shell("", csKey, "", System.Drawing.Color.Empty , csData);
                    if (crosec != null)
                        karambaCrosecs.Add(csKey, crosec);
                }
                if (crosec != null)
                    crosec.AddElemId(idstr);
            }
            // The shell element wraps the whole mesh and is stored under the member's STEP id for
            // the load stage.
            Karamba.Elements.BuilderShell builder = new Karamba.Elements.BuilderShell(mesh) { id = idstr };
            karambaElements.Add(member.StepId, builder);
            return builder;
        }

        /// <summary>
        /// Converts an IFC material into an isotropic FemMaterial, cached by name so each name is
        /// converted once and later calls return the same object; a null material gives null.
        /// </summary>
        static Karamba.Materials.FemMaterial importKarambaIFCMaterial(IfcMaterial material, Dictionary<string, Karamba.Materials.FemMaterial> karambaMaterials)
        {
            if (material == null)
                return null;
            if (!karambaMaterials.TryGetValue(material.Name, out Karamba.Materials.FemMaterial mat))
            {
                StructMaterial sm = material.convert();
                // When the shear modulus is below 1e-05 it is derived from Young's modulus and
                // Poisson's ratio as E / (2(1 + ν)); e.g. E = 210000 and ν = 0.3 give about
                // 80769.2.
                double g = sm.ShearModulus;
                if (sm.ShearModulus < 1e-05)
                    g = sm.YoungsModulus / (2 * (1 + sm.ν));
                // Moduli and yield are divided by 1000, both shear arguments receive g, the weight
                // argument is density times 9.806 over 1000 (7850 gives about 76.98), and the flow
                // hypothesis is fixed to the max principal stress criterion.
                mat = new Karamba.Materials.FemMaterial_Isotrop("", material.Name, sm.YoungsModulus / 1000, g / 1000, g / 1000, sm.ρ*9.806/1000, sm.Yield / 1000, 0, Karamba.Materials.FemMaterial.FlowHypothesis.max_principal_stress_criterion, sm.α, System.Drawing.Color.Empty);
                karambaMaterials[material.Name] = mat;
            }
            return mat;
        }
        /// <summary>
        /// Makes a node at the scaled vertex position with an index equal to the number of nodes
        /// stored before it, so indices run 0, 1, 2 in creation order; e.g. the fourth connection
        /// gets index 3. A connection with an applied condition also adds a support at that index.
        /// </summary>
        static Karamba.Nodes.Node importKarambaIFCPointConnection(IfcStructuralPointConnection psc, List<Karamba.Supports.Support> karambaSupports, double scale, Dictionary<int, Karamba.Nodes.Node> karambaNodes)
        {
            // The count is read before the Add below, which keeps node indices zero-based and
            // without gaps as long as every node passes through this method.
            int n = karambaNodes.Count;
            Rhino.Geometry.Point3d pt = psc.Vertex.VertexGeometry.Location;
            Karamba.Nodes.Node node = new Karamba.Nodes.Node(n, new Karamba.Geometry.Point3(pt.X, pt.Y, pt.Z)*scale);
            karambaNodes.Add(psc.StepId, node);
            IfcBoundaryNodeCondition bc = psc.AppliedCondition;
            if (bc != null)
                karambaSupports.Add(importKarambaIFCBoundaryNodeCondition(bc, n));
            return node;
        }
        /// <summary>
        /// Builds a support from six flags, translation X-Z then rotation X-Z, each true only when
        /// that component exists and is rigid; stiffness values are dropped, so a spring component
        /// imports as free. The support plane is the global XY plane at the origin.
        /// </summary>
        static Karamba.Supports.Support importKarambaIFCBoundaryNodeCondition(IfcBoundaryNodeCondition bnc, int ind)
        {
            List<bool> cons = new List<bool>();
            cons.Add(bnc.TranslationalStiffnessX != null && bnc.TranslationalStiffnessX.Rigid);
            cons.Add(bnc.TranslationalStiffnessY != null && bnc.TranslationalStiffnessY.Rigid);
            cons.Add(bnc.TranslationalStiffnessZ != null && bnc.TranslationalStiffnessZ.Rigid);
            cons.Add(bnc.RotationalStiffnessX != null && bnc.RotationalStiffnessX.Rigid);
            cons.Add(bnc.RotationalStiffnessY != null && bnc.RotationalStiffnessY.Rigid);
            cons.Add(bnc.RotationalStiffnessZ != null && bnc.RotationalStiffnessZ.Rigid);
            return new Karamba.Supports.Support(ind, cons, new Karamba.Geometry.Plane3(Karamba.Geometry.Point3.Zero, Karamba.Geometry.Vector3.XAxis, Karamba.Geometry.Vector3.YAxis));
        }
        #endregion import
        #region helper
        /// <summary>
        /// Turns profile text into a GH_CrossSection, choosing the parser by the first character:
        /// '#' for a STEP line, '{' for JSON, '&lt;' for XML. Returns null for null or empty text,
        /// for any other first character, or when no profile definition is parsed; the section is
        /// built without a material.
        /// </summary>
        public static object Convert(string profileDef)
        {
            if (string.IsNullOrEmpty(profileDef))
                return null;
            // Units not listed in the switch, metres among them, keep the factor 1; the factor is
            // later multiplied by 100 inside importKarambaIFCProfile.
            double scale = 1;
            switch(Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem)
            {
                case Rhino.UnitSystem.Centimeters:
                    scale = 0.01;
                    break;
                case Rhino.UnitSystem.Feet:
                    scale = IfcUnitAssignment.FeetToMetre;
                    break;
                case Rhino.UnitSystem.Inches:
                    scale = 0.0254;
                    break;
                case Rhino.UnitSystem.Millimeters:
                    scale = 0.001;
                    break;
            }
            IfcProfileDef pd = null;
            // A STEP line is parsed against IFC2x3 without a database.
            if (profileDef[0] == '#')
				pd = ParserIfc.Parse(profileDef, ReleaseVersion.IFC2x3, null) as IfcProfileDef;
			else if (profileDef[0] == '{')
            {
                Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(profileDef);
                if(o != null)
				{
					// JSON and XML each parse into a new database that is discarded once the
					// profile has been taken from it.
					DatabaseIfc db = new DatabaseIfc(false, ModelView.Ifc4NotAssigned);
					pd = db.ParseJsonObject<IfcProfileDef>(o);
                }
            }
            else if (profileDef[0] == '<')
            {
                DatabaseIfc db = new DatabaseIfc(false, ModelView.Ifc4NotAssigned);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(profileDef);
                db.ReadXMLDoc(doc);
                // For XML only the entity with STEP id 1 is taken, and only if it is a profile
                // definition.
                if (db[1] is IfcProfileDef prodef)
                    pd = prodef;
            }
            if (pd == null)
                return null;
            return new Karamba.GHopper.CrossSections.GH_CrossSection(importKarambaIFCProfile(pd, scale, null)); 
        }
        /// <summary>
        /// Maps an IFC profile to a beam cross section with dimensions multiplied by scale times
        /// 100, so with scale 0.001 a depth of 300 becomes 30, and with scale 1 a depth of 0.3 also
        /// becomes 30. I, rectangle and circle shapes with their hollow subtypes are mapped by
        /// shape; any other profile gets a solid circle of diameter 50. Named single-value
        /// properties then override section values.
        /// </summary>
        static Karamba.CrossSections.CroSec_Beam importKarambaIFCProfile(IfcProfileDef csProfile, double scale, Karamba.Materials.FemMaterial material)
        {
            double csScale = scale * 100;
            Karamba.CrossSections.CroSec_Beam crosec = null;
            System.Drawing.Color clrCs = System.Drawing.Color.Empty;
            if (csProfile is IfcIShapeProfileDef is_def)
                crosec = new Karamba.CrossSections.CroSec_I("", csProfile.Name, "", clrCs, material, is_def.OverallDepth * csScale, is_def.OverallWidth * csScale, is_def.OverallWidth * csScale
                    , is_def.FlangeThickness * csScale, is_def.FlangeThickness * csScale, is_def.WebThickness * csScale, is_def.FilletRadius * csScale, 0, 0);
            else if (csProfile is IfcRectangleProfileDef rect_def)
            {
            // A hollow rectangle uses its wall thickness for every wall and its outer fillet
            // radius; a solid rectangle gets zero for both. YDim gives the height and XDim both
            // widths.
            IfcRectangleHollowProfileDef ir_def = csProfile as IfcRectangleHollowProfileDef;
            double tout = ir_def == null ? 0 : ir_def.WallThickness * csScale;
            crosec = new Karamba.CrossSections.CroSec_Box("", csProfile.Name, "", clrCs, material, rect_def.YDim * csScale, rect_def.XDim * csScale, rect_def.XDim * csScale, tout, tout, tout, ir_def == null ? 0 : ir_def.OuterFilletRadius * csScale, -1);
            }
            else if (csProfile is IfcCircleProfileDef circ)
            {
                IfcCircleHollowProfileDef ic_def = csProfile as IfcCircleHollowProfileDef;
                // The diameter is twice the radius; a solid circle gets wall thickness 0.
                crosec = new Karamba.CrossSections.CroSec_Circle("", csProfile.Name, "", clrCs, material, circ.Radius * 2 * csScale, ic_def == null ? 0 : ic_def.WallThickness * csScale);
            }
            else
                crosec = new Karamba.CrossSections.CroSec_Circle("", csProfile.Name, "", clrCs, material, 50d, 0);
            // Properties from the profile's property sets override section values by
            // case-insensitive name; a value of the wrong measure type makes the as-cast yield
            // null, the access then throws, and the catch reports it and moves on to the next
            // property.
            foreach (IfcPropertySingleValue ppsv in csProfile.HasProperties.SelectMany(a => a.Properties).OfType<IfcPropertySingleValue>().ToList())
            {
                try{ 
                    if(string.Compare(ppsv.Name, "Area", true)==0)
                    {
                        IfcAreaMeasure AreaSingle = ppsv.NominalValue as IfcAreaMeasure;
                        crosec.A = AreaSingle.Measure;
                    }
                    if(string.Compare(ppsv.Name, "g_g_23", true)==0)
                    {
                        IfcMomentOfInertiaMeasure iSingle = ppsv.NominalValue as IfcMomentOfInertiaMeasure;
                        crosec.Iyy = iSingle.Measure;
                    }
                    if(string.Compare(ppsv.Name, "g_g_26", true)==0)
                    {
                        IfcMomentOfInertiaMeasure iSingle = ppsv.NominalValue as IfcMomentOfInertiaMeasure;
                        crosec.Izz = iSingle.Measure;
                    }
                    if(string.Compare(ppsv.Name, "g_g_27", true)==0)
                    {
                        IfcMomentOfInertiaMeasure iSingle = ppsv.NominalValue as IfcMomentOfInertiaMeasure;
                        crosec.Ipp = iSingle.Measure;
                    }
                    if(string.Compare(ppsv.Name, "g_g_15", true)==0)
                    {
                        IfcAreaMeasure shearSingle = ppsv.NominalValue as IfcAreaMeasure;
                        crosec.Az = shearSingle.Measure;
                    }
                    if(string.Compare(ppsv.Name, "g_g_16", true)==0)
                    {
                        IfcAreaMeasure shearSingle = ppsv.NominalValue as IfcAreaMeasure;
                        crosec.Ay = shearSingle.Measure;
                    }
                }
                catch(Exception ex)
                {
                    valleBex.printMessage(ex.Message);
                }
            }
            return crosec;
        }
        /// <summary>
        /// Turns one structural action into a Karamba load in the given category and adds it to
        /// karambaLoads. Point forces on nodes, linear forces on curve members and planar forces on
        /// shell meshes are handled; any other combination, or a target that was not imported, adds
        /// nothing. The caller ignores the return value, so only the list matters.
        /// </summary>
        static Karamba.Loads.Load importKarambaIFCLoad(IfcStructuralAction sa, string category, List<Karamba.Loads.Load> karambaLoads
            , Dictionary<int, Karamba.Nodes.Node> karambaNodes, Dictionary<int, Karamba.Elements.BuilderElement> karambaElements, Dictionary<int, Karamba.Geometry.IMesh> karambaMeshes)
        {
            if (sa == null)
                return null;
                // GLOBAL maps to global orientation and any other value maps to local.
                Karamba.Loads.LoadOrientation orientation = sa.GlobalOrLocal == IfcGlobalOrLocalEnum.GLOBAL ? Karamba.Loads.LoadOrientation.global : Karamba.Loads.LoadOrientation.local;
                IfcRelConnectsStructuralActivity cs = sa.AssignedToStructuralItem;
                if (cs == null)
                    return null;
                IfcStructuralActivityAssignmentSelect item = cs.RelatingElement;
                IfcStructuralLoad sl = sa.AppliedLoad;
                // A point action needs a node made for its connection and a single-force load;
                // forces and moments are divided by 1000, so a force of 5000 becomes 5.
                if (item is IfcStructuralPointConnection pc)
                {
                    Karamba.Nodes.Node node = null;
                    if (karambaNodes.TryGetValue(pc.StepId, out node))
                    {
                        if (sl is IfcStructuralLoadSingleForce ssf)
                        {
                            Karamba.Loads.PointLoad pload = new Karamba.Loads.PointLoad(node.ind, new Karamba.Geometry.Vector3(ssf.ForceX/1000, ssf.ForceY/1000, ssf.ForceZ/1000), new Karamba.Geometry.Vector3(ssf.MomentX/1000, ssf.MomentY/1000, ssf.MomentZ/1000), category, false);
                            karambaLoads.Add(pload);
                            return pload;
                        }
                    }
                }
                // Curve and planar actions find their element by the STEP id of the member they
                // are assigned to, the key used when members were imported.
                Karamba.Elements.BuilderElement builder = null;
                if (!karambaElements.TryGetValue(item.StepId, out builder))
                    return null;

                if (sa is IfcStructuralCurveAction)
                {
                    if (sa is IfcStructuralLinearAction)
                    {
                        IfcStructuralLoadLinearForce slinear = sl as IfcStructuralLoadLinearForce;
                        if (slinear != null)
                        {
                            // A linear force is divided by 1000 and applied along the whole
                            // element in the action's orientation.
                            Rhino.Geometry.Vector3d v = (slinear.LinearForce)/1000;
                            Karamba.Loads.Beam.UniformlyDistLoad_OLD uniform = new Karamba.Loads.Beam.UniformlyDistLoad_OLD(builder.id, new Karamba.Geometry.Vector3(v.X, v.Y, v.Z), orientation, category);
                            karambaLoads.Add(uniform);
                            return uniform;
                        }
                    }
                    IfcStructuralLoadSingleForce sforce = sl as IfcStructuralLoadSingleForce;
                    if (sforce != null)
                    {
                        Karamba.Loads.StrainLoad load = new Karamba.Loads.StrainLoad(builder.id, new Karamba.Geometry.Vector3(-sforce.ForceX, -sforce.ForceY, -sforce.ForceZ), new Karamba.Geometry.Vector3(0, 0, 0), category);
                        karambaLoads.Add(load);
                        return load ;
                    }
                    return null;
                }
                if (sa is IfcStructuralPlanarAction)
                {
                    IfcStructuralLoadPlanarForce forcePlanar = sl as IfcStructuralLoadPlanarForce;
                    if (forcePlanar != null)
                    {
                        // The stored mesh is required because the planar force is first spread
                        // over it by MeshUnitLoad; a shell whose mesh was not stored gets no load.
                        if (karambaMeshes.ContainsKey(item.StepId))
                        {
                            Karamba.Geometry.IMesh mesh = karambaMeshes[item.StepId];
                            Rhino.Geometry.Vector3d vec = forcePlanar.PlanarForce / 1000;
                            Karamba.Loads.MeshUnitLoad mul = new Karamba.Loads.MeshUnitLoad(mesh, orientation, new List<Karamba.Geometry.Vector3>() { new Karamba.Geometry.Vector3(vec.X, vec.Y, vec.Z) } , new List<bool>() { false, true });
                            // calculateMeshVertexLoads runs before the unit load is attached to
                            // the MeshLoad, so the stored load carries the already computed unit
                            // load.
                            mul.calculateMeshVertexLoads();
                            Karamba.Loads.MeshLoad ml = new Karamba.Loads.MeshLoad(new List<Karamba.Geometry.Vector3>() { new Karamba.Geometry.Vector3(vec.X, vec.Y, vec.Z) }, category);
                            ml.SetModelUnitLoads(new Karamba.Loads.ModelUnitLoads(new List<Karamba.Geometry.Point3>(), new List<string>(), mul));
                            karambaLoads.Add(ml);
                        }
                    }
                    return null;
                }
            return null;
        }
        #endregion helper

        /// <summary>
        /// Writes one model into one IFC database. The database and the load-case cache are created
        /// with the instance and live in its fields, and Export fills both.
        /// </summary>
        internal class KarambaExporter
        {
            private DatabaseIfc mDatabase;
            private ExportOptions mOptions;
            /// <summary>
            /// Load cases by load-case name, so every load with the same LcName lands in one
            /// IfcStructuralLoadCase, whatever its kind.
            /// </summary>
            private Dictionary<string, IfcStructuralLoadCase> mLoadCases = new Dictionary<string, IfcStructuralLoadCase>();

            internal KarambaExporter(ExportOptions options)
            {
                // The IFC4 option selects IFC4A1, otherwise IFC2x3; the release later decides how
                // trapezoid sections are written.
                ReleaseVersion release = options.IFC4 ? ReleaseVersion.IFC4A1 : ReleaseVersion.IFC2x3;
                mDatabase = new DatabaseIfc(true, release);
                mOptions = options;
            }
            /// <summary>
            /// Returns the case cached under the load's LcName, or creates one in the analysis
            /// model and caches it; e.g. a gravity load and a point load both named "LC1" share one
            /// case.
            /// </summary>
            private IfcStructuralLoadCase GetLoadCase(IfcStructuralAnalysisModel analysisModel, Karamba.Loads.Load load)
            {
                string name = load.LcName;
                if (mLoadCases.TryGetValue(name, out IfcStructuralLoadCase loadCase))
                    return loadCase;
                loadCase = new IfcStructuralLoadCase(analysisModel, name);
                mLoadCases[name] = loadCase;
                return loadCase;
            }
            /// <summary>
            /// Maps a joint value to an IFC stiffness select: null gives true (rigid), a magnitude
            /// below tol gives false (free), and anything else the stiffness value itself. This
            /// reverses the import, where a free component without stiffness became 0.
            /// </summary>
            private static IfcTranslationalStiffnessSelect translationalRelease(double? stiffness, double tol)
            {
                if (!stiffness.HasValue)
                    return new IfcTranslationalStiffnessSelect(true);
                if (Math.Abs(stiffness.Value) < tol)
                    return new IfcTranslationalStiffnessSelect(false);
                return new IfcTranslationalStiffnessSelect(stiffness.Value);
            }
            /// <summary>
            /// Same mapping as translationalRelease, for rotational components.
            /// </summary>
            private static IfcRotationalStiffnessSelect rotationalRelease(double? stiffness, double tol)
            {
                if (!stiffness.HasValue)
                    return new IfcRotationalStiffnessSelect(true);
                if (Math.Abs(stiffness.Value) < tol)
                    return new IfcRotationalStiffnessSelect(false);
                return new IfcRotationalStiffnessSelect(stiffness.Value);
            }
            /// <summary>
            /// Builds the IFC content in dependent stages; later stages look up what earlier ones
            /// stored in local dictionaries, materials and profiles by GUID and connections by node
            /// index plus one, so reordering the stages breaks those lookups.
            /// </summary>
            internal DatabaseIfc Export(GH_Model ghModel)
            {
                DatabaseIfc db = mDatabase;
                // The database tolerance is set to 0.0005 and reused as the geometric tolerance;
                // load magnitudes below 1e-06 count as zero. The angle tolerance defaults to one
                // degree and is replaced by the active document's value when a document is open.
                double tol = db.Tolerance = 0.0005;
                double loadTol = 1e-06;
                double angleTol = Math.PI / 180;
                Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
                if (doc != null)
                    angleTol = doc.ModelAngleToleranceRadians;
                // Building and project names come from the string table.
                IfcBuilding building = new IfcBuilding(db, StringTable.hdl(9675));
                bool imperial = false;
                string lengthUnit = "";
                double scale = 1;
                // The unit system comes from the INI settings, a second key being tried when the
                // first is empty; only a case-insensitive match with one string-table entry
                // selects the imperial branch, and an empty setting keeps metric.
                Karamba.Utilities.INIReader ini = Karamba.Utilities.INIReader.Instance();
                string unitSystem = ini.asString(StringTable.hdl(9711), "");
                if (string.IsNullOrEmpty(unitSystem))
                    unitSystem = ini.asString(StringTable.hdl(9611), "");
                lengthUnit = ini.asString(StringTable.hdl(8488), "");
                if (!string.IsNullOrEmpty(unitSystem))
                    imperial = string.Compare(unitSystem, StringTable.hdl(8641), true) == 0;
                IfcProject project = null;
                // Imperial: the unit assignment is assembled explicitly and the coordinate scale
                // stays 1, so lengths and loads are written as the model holds them.
                if (imperial)
                {
                    List<IfcUnit> units = new List<IfcUnit>();
                    IfcConversionBasedUnit foot = db.Factory.ConversionUnit(IfcConversionBasedUnit.CommonUnitName.foot);
                    units.Add(foot);
                    units.Add(new IfcSIUnit(db, IfcUnitEnum.PLANEANGLEUNIT, IfcSIPrefix.NONE, IfcSIUnitName.RADIAN));
                    IfcConversionBasedUnit squareFoot = db.Factory.ConversionUnit(IfcConversionBasedUnit.CommonUnitName.square_foot);
                    units.Add(squareFoot);
                    IfcConversionBasedUnit cubicFoot = db.Factory.ConversionUnit(IfcConversionBasedUnit.CommonUnitName.cubic_foot);
                    units.Add(cubicFoot);
                    IfcSIUnit kilogram = db.Factory.SIUnit(IfcUnitEnum.MASSUNIT, IfcSIPrefix.KILO, IfcSIUnitName.GRAM);
                    IfcConversionBasedUnit slug = new IfcConversionBasedUnit(IfcUnitEnum.MASSUNIT, StringTable.hdl(8583), new IfcMeasureWithUnit(new IfcMassMeasure(14.5939), kilogram));
                    units.Add(slug);
                    // Derived units are built from the named units above, e.g. mass density as
                    // slug to the power 1 times cubic foot to the power -1.
                    units.Add(new IfcDerivedUnit(new IfcDerivedUnitElement(slug, 1), new IfcDerivedUnitElement(cubicFoot, -1), IfcDerivedUnitEnum.MASSDENSITYUNIT));
                    IfcNamedUnit newton = new IfcSIUnit(db, IfcUnitEnum.FORCEUNIT, IfcSIPrefix.NONE, IfcSIUnitName.NEWTON);
                    // The kip is defined in newtons as the inverse of the force factor that Units
                    // reports for kip.
                    IfcMeasureWithUnit kipMeasure = new IfcMeasureWithUnit(new IfcForceMeasure(1 / Units.getForceUnitFactor(Units.Force.kip)), newton);
                    IfcConversionBasedUnit kip = new IfcConversionBasedUnit(IfcUnitEnum.FORCEUNIT, StringTable.hdl(8588), kipMeasure);
                    units.Add(kip);
                    IfcConversionBasedUnit inch = new IfcConversionBasedUnit(IfcUnitEnum.LENGTHUNIT, StringTable.hdl(8597), new IfcMeasureWithUnit(new IfcLengthMeasure(0.0254), db.Factory.SILength));
                    units.Add(new IfcDerivedUnit(new IfcDerivedUnitElement(kip, 1), new IfcDerivedUnitElement(inch, -2), IfcDerivedUnitEnum.MODULUSOFELASTICITYUNIT));
                    IfcDerivedUnitElement kipElement = new IfcDerivedUnitElement(kip, 1);
                    units.Add(new IfcDerivedUnit(kipElement, new IfcDerivedUnitElement(foot, 1), IfcDerivedUnitEnum.TORQUEUNIT));
                    units.Add(new IfcDerivedUnit(kipElement, new IfcDerivedUnitElement(foot, -1), IfcDerivedUnitEnum.LINEARFORCEUNIT));
                    units.Add(new IfcDerivedUnit(kipElement, new IfcDerivedUnitElement(foot, -2), IfcDerivedUnitEnum.PLANARFORCEUNIT));
                    IfcSIUnit kelvin = new IfcSIUnit(db, IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT, IfcSIPrefix.NONE, IfcSIUnitName.KELVIN);
                    IfcConversionBasedUnit fahrenheit = new IfcConversionBasedUnit(IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT, StringTable.hdl(8594), new IfcMeasureWithUnit(new IfcThermodynamicTemperatureMeasure(5.0 / 9), kelvin));
                    units.Add(fahrenheit);
                    units.Add(new IfcDerivedUnit(new IfcDerivedUnitElement(fahrenheit, -1), IfcDerivedUnitEnum.THERMALEXPANSIONCOEFFICIENTUNIT));
                    project = new IfcProject(building, StringTable.hdl(8639)) { UnitsInContext = new IfcUnitAssignment(units) };
                }
                else
                {
                    // Metric: the project uses metres with structural units, and the length
                    // setting picks the coordinate scale: one string-table match gives 0.01,
                    // another 0.001, anything else 1. E.g. with 0.001 a node at x = 2500 is
                    // written at 2.5.
                    project = new IfcProject(building, StringTable.hdl(8639), IfcUnitAssignment.Length.Metre);
                    project.SetStructuralUnits();
                    if (string.Compare(lengthUnit, StringTable.hdl(11332), true) == 0)
                        scale = 0.01;
                    else if (string.Compare(lengthUnit, StringTable.hdl(11370), true) == 0)
                        scale = 0.001;
                }
                // The analysis model is created or found under the building, and every structural
                // entity below is added to it.
                IfcStructuralAnalysisModel analysisModel = building.CreateOrFindStructAnalysisModel();
                // The Karamba model is read through reflection from a GH_Model property whose name
                // comes from the string table.
                Karamba.Models.Model model = typeof(GH_Model).GetProperty(StringTable.hdl(11466)).GetValue(ghModel) as Karamba.Models.Model;

                Dictionary<Guid, IfcMaterial> materials = new Dictionary<Guid, IfcMaterial>();
                // A gravity load only sets the self-weight vector of its load case, copied without
                // scaling.
                foreach (Karamba.Loads.GravityLoad gravity in model.gravities.Values)
                    GetLoadCase(analysisModel, gravity).SelfWeightVector = new Rhino.Geometry.Vector3d(gravity.force.X, gravity.force.Y, gravity.force.Z);
                // Each FemMaterial becomes an IfcMaterial stored under its GUID, with Poisson's
                // ratio fixed at 0.3 and E, G and thermal expansion read at index 0.
                foreach (Karamba.Materials.FemMaterial femMaterial in model.materials)
                {
                    IfcMaterial material = new IfcMaterial(db, femMaterial.name);
                    material.Category = femMaterial.family;
                    double poisson = 0.3;
                    double youngs = femMaterial.E(0);
                    double shear = femMaterial.G3(0);
                    double gamma = femMaterial.gamma();
                    double expansion = femMaterial.alphaT(0);
                    // Density is the specific weight (in kN, as on import) times 1000 over g =
                    // 9.806. The imperial branch uses 32.2 instead.
                    double density = gamma * 1000 / 9.806;
                    // Imperial: both moduli are scaled by 0.00694444, expansion by 5/9, and
                    // density is computed with 32.2 in place of 9.806.
                    if (imperial)
                    {
                        youngs *= 0.00694444;
                        shear *= 0.00694444;
                        expansion *= 5.0 / 9;
                        density = gamma * 1000 / 32.2;
                    }
                    else
                    {
                        // Metric: moduli are multiplied by 1000, the inverse of the division on
                        // import, so 21000 becomes 21000000.
                        youngs *= 1000;
                        shear *= 1000;
                    }
                    material.SetMechanical(0, youngs, shear, poisson, expansion, density, new List<int>());
                    // Stored by GUID so that shells and bar members can reach it through their
                    // cross section's material.
                    materials[femMaterial.guid] = material;
                }

                // Profiles are keyed by cross-section GUID for the member types; spring sections
                // produce a property set instead, keyed by the spring's GUID.
                Dictionary<Guid, IfcProfileDef> profiles = new Dictionary<Guid, IfcProfileDef>();
                Dictionary<Guid, IfcPropertySet> springProperties = new Dictionary<Guid, IfcPropertySet>();
                foreach (CroSec crosec in model.crosecs)
                {
                    IfcProfileDef profile = null;
                    string name = crosec.name;
                    if (crosec is CroSec_I iSection)
                    {
                        if (crosec is CroSec_Box box)
                        {
                            if (crosec is CroSec_Trapezoid trapezoid)
                            {
                                // Equal flange widths within tolerance give a plain rectangle;
                                // e.g. widths 20 and 20.0001 with tolerance 0.0005 give a
                                // rectangle of width lf_width times scale.
                                if (Math.Abs(trapezoid.lf_width - trapezoid.uf_width) < tol)
                                {
                                    // Unnamed sections get names built from their unscaled
                                    // dimensions joined by string-table separators.
                                    string rectangleName = string.IsNullOrEmpty(name) ? trapezoid._height.ToString() + StringTable.hdl(11490) + trapezoid.uf_width.ToString() : name;
                                    profile = new IfcRectangleProfileDef(db, rectangleName, trapezoid.lf_width * scale, trapezoid._height * scale);
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(name))
                                        name = StringTable.hdl(11500) + trapezoid._height.ToString() + StringTable.hdl(11490) + trapezoid.uf_width.ToString() + StringTable.hdl(11513) + trapezoid.lf_width.ToString();
                                    // For IFC2x3 and earlier a bare IfcProfileDef carrying only
                                    // the name is written; later releases get a trapezium profile
                                    // with the bottom and top widths and the height.
                                    if (db.Release <= ReleaseVersion.IFC2x3)
                                        profile = new IfcProfileDef(db, name);
                                    else
                                        profile = new IfcTrapeziumProfileDef(db, name, trapezoid.lf_width * scale, trapezoid.uf_width * scale, trapezoid._height * scale, 0);
                                }
                            }
                            else
                            {
                                string boxName = string.IsNullOrEmpty(name) ? StringTable.hdl(11434) + box._height.ToString() + StringTable.hdl(11490) + box.uf_width.ToString() + StringTable.hdl(11490) + box.uf_thick.ToString() : name;
                                // The box is written from its upper flange width, height and upper
                                // flange thickness, all scaled.
                                profile = new IfcRectangleHollowProfileDef(db, boxName, box.uf_width * scale, box._height * scale, box.uf_thick * scale);
                            }
                        }
                        else
                        {
                            string iName = string.IsNullOrEmpty(name) ? StringTable.hdl(11646) + iSection._height.ToString() + StringTable.hdl(11490) + iSection.uf_width.ToString() + StringTable.hdl(11490) + iSection.w_thick.ToString() + StringTable.hdl(11490) + iSection.uf_thick.ToString() : name;
                            profile = new IfcIShapeProfileDef(db, iName, iSection.uf_width * scale, iSection._height * scale, iSection.w_thick * scale, iSection.uf_thick * scale) { FilletRadius = iSection.fillet_r * scale };
                        }
                    }
                    else if (crosec is CroSec_Circle circle)
                    {
                        // A scaled wall thickness above the tolerance gives a hollow circle,
                        // otherwise a solid one; both take the radius, half the scaled height.
                        double diameter = circle.getHeight() * scale;
                        double thickness = circle.getThickness() * scale;
                        if (thickness > db.Tolerance)
                            profile = new IfcCircleHollowProfileDef(db, string.IsNullOrEmpty(name) ? StringTable.hdl(12023) + diameter.ToString() + StringTable.hdl(11490) + thickness.ToString() : name, diameter / 2, thickness);
                        else
                            profile = new IfcCircleProfileDef(db, string.IsNullOrEmpty(name) ? StringTable.hdl(11640) + diameter.ToString() : name, diameter / 2);
                    }
                    else if (crosec is CroSec_Spring spring)
                    {
                        // A spring section becomes a property set: its name as a label, then one
                        // stiffness per non-null entry of props, entries 0-2 as linear and 3-5 as
                        // rotational stiffness. It gets no profile.
                        List<IfcProperty> properties = new List<IfcProperty>();
                        properties.Add(new IfcPropertySingleValue(db, StringTable.hdl(12019), new IfcLabel(crosec.name)));
                        if (spring.props != null)
                        {
                            double?[] props = spring.props;
                            if (props[0].HasValue)
                                properties.Add(new IfcPropertySingleValue(db, StringTable.hdl(12027), new IfcLinearStiffnessMeasure(props[0].Value)));
                            if (props[1].HasValue)
                                properties.Add(new IfcPropertySingleValue(db, StringTable.hdl(11943), new IfcLinearStiffnessMeasure(props[1].Value)));
                            if (props[2].HasValue)
                                properties.Add(new IfcPropertySingleValue(db, StringTable.hdl(11953), new IfcLinearStiffnessMeasure(props[2].Value)));
                            if (props[3].HasValue)
                                properties.Add(new IfcPropertySingleValue(db, StringTable.hdl(12122), new IfcRotationalStiffnessMeasure(props[3].Value)));
                            if (props[4].HasValue)
                                properties.Add(new IfcPropertySingleValue(db, StringTable.hdl(12139), new IfcRotationalStiffnessMeasure(props[4].Value)));
                            if (props[5].HasValue)
                                properties.Add(new IfcPropertySingleValue(db, StringTable.hdl(12072), new IfcRotationalStiffnessMeasure(props[5].Value)));
                        }
                        springProperties[spring.guid] = new IfcPropertySet(StringTable.hdl(12092), properties);
                    }
                    // Only sections with a profile are stored. When a props array exists, its
                    // entries 1, 2, 3, 4, 9 and 13 fill area, shear areas Y and Z, moments of
                    // inertia Y and Z and the torsional constant of Pset_ProfileMechanical,
                    // without scaling.
                    if (profile != null)
                    {
                        profiles[crosec.guid] = profile;
                        if (crosec.props != null)
                        {
                            Pset_ProfileMechanical mechanical = new Pset_ProfileMechanical(profile);
                            mechanical.CrossSectionArea = crosec.props[1].Value;
                            mechanical.ShearAreaY = crosec.props[2].Value;
                            mechanical.ShearAreaZ = crosec.props[3].Value;
                            mechanical.MomentOfInertiaY = crosec.props[4].Value;
                            mechanical.MomentOfInertiaZ = crosec.props[9].Value;
                            mechanical.TorsionalConstantX = crosec.props[13].Value;
                        }
                    }
                }

                // Node positions keyed by node index plus one and scaled; null entries in the node
                // list are skipped. The +1 offset is used for every connection index below, so
                // node 0 is key 1.
                Dictionary<int, Rhino.Geometry.Point3d> points = new Dictionary<int, Rhino.Geometry.Point3d>();
                // Connections are created lazily, only for nodes that carry a point load, a
                // support or an element end, so nodes used by none of these are not exported.
                StructureArray<IfcStructuralPointConnection> connections = new StructureArray<IfcStructuralPointConnection>(1);
                foreach (Karamba.Nodes.Node node in model.nodes)
                {
                    if (node != null)
                        points[node.ind + 1] = new Rhino.Geometry.Point3d(node.pos.X * scale, node.pos.Y * scale, node.pos.Z * scale);
                }
                // Point loads below 1e-06 are skipped, and only the force is written, not moments.
                // Metric forces are multiplied by 1000, so a Z force of -5 becomes -5000.
                foreach (Karamba.Loads.PointLoad pointLoad in model.ploads)
                {
                    if (pointLoad.force.Length < loadTol)
                        continue;
                    int index = pointLoad.node_ind + 1;
                    IfcStructuralPointConnection connection = connections[index];
                    if (connection == null)
                        connections[index] = connection = analysisModel.FindOrCreatePoint(points[index], null, tol, index);
                    if (connection != null)
                        new IfcStructuralPointAction(GetLoadCase(analysisModel, pointLoad), connection, new IfcStructuralLoadSingleForce(db) { Force = new Rhino.Geometry.Vector3d(pointLoad.force.X, pointLoad.force.Y, pointLoad.force.Z) * (imperial ? 1 : 1000) }, true);
                }
                // Supports reuse or create the connection at their node and give it a boundary
                // condition, plus a coordinate system when the support plane is rotated.
                foreach (Karamba.Supports.Support support in model.supports)
                {
                    int index = support.node_ind + 1;
                    IfcStructuralPointConnection connection = connections[index];
                    if (connection == null)
                        connections[index] = connection = analysisModel.FindOrCreatePoint(points[index], null, db.Tolerance, index);
                    if (connection == null)
                        continue;
                    // Each component starts as rigid or free from the support's condition; a free
                    // component whose prescribed displacement exceeds tol is written with that
                    // displacement as its value, so a free Z with displacement 0.01 is written as
                    // 0.01.
                    IfcTranslationalStiffnessSelect x = new IfcTranslationalStiffnessSelect(support.Condition[0]);
                    IfcTranslationalStiffnessSelect y = new IfcTranslationalStiffnessSelect(support.Condition[1]);
                    IfcTranslationalStiffnessSelect z = new IfcTranslationalStiffnessSelect(support.Condition[2]);
                    if (!support.Condition[0] && Math.Abs(support._displacement[0]) > tol)
                        x = new IfcTranslationalStiffnessSelect(support._displacement[0]);
                    if (!support.Condition[1] && Math.Abs(support._displacement[1]) > tol)
                        y = new IfcTranslationalStiffnessSelect(support._displacement[1]);
                    if (!support.Condition[2] && Math.Abs(support._displacement[2]) > tol)
                        z = new IfcTranslationalStiffnessSelect(support._displacement[2]);
                    IfcRotationalStiffnessSelect rx = new IfcRotationalStiffnessSelect(support.Condition[3]);
                    IfcRotationalStiffnessSelect ry = new IfcRotationalStiffnessSelect(support.Condition[4]);
                    IfcRotationalStiffnessSelect rz = new IfcRotationalStiffnessSelect(support.Condition[5]);
                    if (!support.Condition[3] && Math.Abs(support._displacement[3]) > tol)
                        rx = new IfcRotationalStiffnessSelect(support._displacement[3]);
                    if (!support.Condition[4] && Math.Abs(support._displacement[4]) > tol)
                        ry = new IfcRotationalStiffnessSelect(support._displacement[4]);
                    if (!support.Condition[5] && Math.Abs(support._displacement[5]) > tol)
                        rz = new IfcRotationalStiffnessSelect(support._displacement[5]);
                    // The support plane is rebuilt as a Rhino plane; a coordinate system is
                    // written only when its X axis is not parallel to global X or its Y axis not
                    // parallel to global Y within the angle tolerance, an axis pointing the
                    // opposite way counting as parallel.
                    Karamba.Geometry.Plane3 supportPlane = support.plane();
                    Rhino.Geometry.Plane plane = new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(supportPlane.Origin.X, supportPlane.Origin.Y, supportPlane.Origin.Z),
                        new Rhino.Geometry.Vector3d(supportPlane.XAxis.X, supportPlane.XAxis.Y, supportPlane.XAxis.Z), new Rhino.Geometry.Vector3d(supportPlane.YAxis.X, supportPlane.YAxis.Y, supportPlane.YAxis.Z));
                    connection.AppliedCondition = db.Factory.FindOrCreateBoundaryNodeCondition(true, new Triple<IfcTranslationalStiffnessSelect>(x, y, z), new Triple<IfcRotationalStiffnessSelect>(rx, ry, rz));
                    if (plane.IsValid && (plane.XAxis.IsParallelTo(Rhino.Geometry.Vector3d.XAxis, angleTol) == 0 || plane.YAxis.IsParallelTo(Rhino.Geometry.Vector3d.YAxis, angleTol) == 0))
                        connection.ConditionCoordinateSystem = new IfcAxis2Placement3D(db, plane);
                }

                // Caches keyed by (material GUID, cross-section GUID), so elements sharing both
                // reuse one material layer, column type or beam type; an element without a section
                // uses Guid.Empty for both. layerNames holds the layer names already given out.
                Dictionary<Tuple<Guid, Guid>, IfcMaterialLayer> materialLayers = new Dictionary<Tuple<Guid, Guid>, IfcMaterialLayer>();
                Dictionary<Tuple<Guid, Guid>, IfcColumnType> columnTypes = new Dictionary<Tuple<Guid, Guid>, IfcColumnType>();
                Dictionary<Tuple<Guid, Guid>, IfcBeamType> beamTypes = new Dictionary<Tuple<Guid, Guid>, IfcBeamType>();
                HashSet<string> layerNames = new HashSet<string>();
                foreach (Karamba.Elements.ModelElement element in model.elems)
                {
                    // Inactive elements are not exported.
                    if (!element.IsActive)
                        continue;
                    string crosecName = "";
                    Guid materialGuid = Guid.Empty;
                    Guid crosecGuid = Guid.Empty;
                    if (element.crosec != null)
                    {
                        crosecName = element.crosec.name;
                        if (element.crosec.material != null)
                            materialGuid = element.crosec.material.guid;
                        crosecGuid = element.crosec.guid;
                    }
                    Tuple<Guid, Guid> key = new Tuple<Guid, Guid>(materialGuid, crosecGuid);
                    if (element is Karamba.Elements.ModelShell shell)
                    {
                        IfcMaterialLayer layer = null;
                        // The shell thickness is the section height. Each key gets its layer once:
                        // an unnamed section gives the material name, a separator and the
                        // thickness, and a named section whose name is already a layer name gets
                        // the material name and a separator in front.
                        double thickness = shell.crosec.getHeight();
                        if (!materialLayers.TryGetValue(key, out layer))
                        {
                            string layerName = string.IsNullOrEmpty(crosecName) ? shell.crosec.material.name + StringTable.hdl(12266) + thickness.ToString() :
                                (layerNames.Contains(crosecName) ? shell.crosec.material.name + StringTable.hdl(12264) : "") + crosecName;
                            layerNames.Add(layerName);
                            layer = new IfcMaterialLayer(materials[materialGuid], thickness, layerName);
                            materialLayers[key] = layer;
                        }
                        // The triangles come from the FE mesh of the element's fe_id, so the
                        // analysis mesh, not the input surface, is written.
                        feb.ShellMesh shellMesh = model.febmodel.triMesh(element.fe_id);
                        // Compliant mode writes every triangle as its own surface member whose
                        // corners are shared point connections; otherwise each shell becomes one
                        // surface member over a triangulated face set.
                        if (mOptions.Compliant)
                        {
                            for (int count = shellMesh.numberOfElems(), i = 0; i < count; i++)
                            {
                                feb.TriMembrane3D triangle = shellMesh.elem(i);
                                feb.Node node0 = triangle.node(0);
                                feb.Node node1 = triangle.node(1);
                                feb.Node node2 = triangle.node(2);
                                int index0 = node0.ind() + 1;
                                int index1 = node1.ind() + 1;
                                int index2 = node2.ind() + 1;
                                // Corner connections are keyed by the FE node index plus one and
                                // created on first use at the scaled node position.
                                IfcStructuralPointConnection connection0 = connections[index0];
                                if (connection0 == null)
                                    connections[index0] = connection0 = analysisModel.FindOrCreatePoint(new Rhino.Geometry.Point3d(node0.x() * scale, node0.y() * scale, node0.z() * scale), null, db.Tolerance, index0);
                                IfcStructuralPointConnection connection1 = connections[index1];
                                if (connection1 == null)
                                    connections[index1] = connection1 = analysisModel.FindOrCreatePoint(new Rhino.Geometry.Point3d(node1.x() * scale, node1.y() * scale, node1.z() * scale), null, db.Tolerance, index1);
                                IfcStructuralPointConnection connection2 = connections[index2];
                                if (connection2 == null)
                                    connections[index2] = connection2 = analysisModel.FindOrCreatePoint(new Rhino.Geometry.Point3d(node2.x() * scale, node2.y() * scale, node2.z() * scale), null, db.Tolerance, index2);
                                // A triangle whose corners resolve to the same connection is
                                // reported with the element's fe_id and the triangle index, and
                                // skipped.
                                if (connection0.StepId == connection1.StepId || connection1.StepId == connection2.StepId || connection2.StepId == connection0.StepId)
                                    valleBex.printMessage(StringTable.hdl(12278) + element.fe_id.ToString() + StringTable.hdl(12264) + i.ToString());
                                else
                                {
                                    IfcFace face = new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(new List<IfcCartesianPoint>() { connection0.Vertex.VertexGeometry as IfcCartesianPoint, connection1.Vertex.VertexGeometry as IfcCartesianPoint, connection2.Vertex.VertexGeometry as IfcCartesianPoint }), true));
                                    new IfcStructuralSurfaceMember(analysisModel, analysisModel.SharedPlacement, face, IfcStructuralSurfaceMemberTypeEnum.SHELL, layer, shell.ind);
                                }
                            }
                        }
                        else
                        {
                            List<Rhino.Geometry.Point3d> vertices = new List<Rhino.Geometry.Point3d>();
                            Dictionary<int, int> vertexIndices = new Dictionary<int, int>();
                            List<Tuple<int, int, int>> faces = new List<Tuple<int, int, int>>();
                            // Adds each FE node once and returns its 1-based position, as the face
                            // set indices are 1-based: the first new node returns 1, the second 2,
                            // and a repeated node returns its stored number.
                            int vertexIndex(feb.Node node)
                            {
                                int ind = node.ind();
                                if (!vertexIndices.TryGetValue(ind, out int index))
                                {
                                    vertices.Add(new Rhino.Geometry.Point3d(node.x() * scale, node.y() * scale, node.z() * scale));
                                    index = vertices.Count;
                                    vertexIndices.Add(ind, index);
                                }
                                return index;
                            }
                            for (int count = shellMesh.numberOfElems(), i = 0; i < count; i++)
                            {
                                feb.TriMembrane3D triangle = shellMesh.elem(i);
                                feb.Node node0 = triangle.node(0);
                                feb.Node node1 = triangle.node(1);
                                feb.Node node2 = triangle.node(2);
                                int ind0 = node0.ind(), ind1 = node1.ind(), ind2 = node2.ind();
                                // Degenerate triangles are detected by FE node index before any
                                // vertex is added, so they leave no unused vertices behind.
                                if (ind0 == ind1 || ind1 == ind2 || ind2 == ind0)
                                {
                                    valleBex.printMessage(StringTable.hdl(12278) + element.fe_id.ToString() + StringTable.hdl(12264) + i.ToString());
                                    continue;
                                }
                                faces.Add(new Tuple<int, int, int>(vertexIndex(node0), vertexIndex(node1), vertexIndex(node2)));
                            }
                            // The face set lists only the vertices that triangles use, in order of
                            // first use.
                            IfcTriangulatedFaceSet faceSet = new IfcTriangulatedFaceSet(new IfcCartesianPointList3D(db, vertices), faces);
                            new IfcStructuralSurfaceMember(analysisModel, faceSet, IfcStructuralSurfaceMemberTypeEnum.SHELL, layer, shell.ind);
                        }
                    }
                    else if (element.node_inds.Count == 2)
                    {
                        int startIndex = element.node_inds[0] + 1;
                        int endIndex = element.node_inds[1] + 1;
                        IfcStructuralPointConnection start = connections[startIndex];
                        IfcStructuralPointConnection end = connections[endIndex];
                        // A missing end connection is created from the node's position; if the
                        // node had no position the element is reported with the offending index
                        // and skipped.
                        if (start == null)
                        {
                            if (points.TryGetValue(startIndex, out Rhino.Geometry.Point3d startPoint))
                                connections[startIndex] = start = analysisModel.FindOrCreatePoint(startPoint, null, db.Tolerance, startIndex);
                            else
                            {
                                valleBex.printMessage(StringTable.hdl(12201) + element.id + StringTable.hdl(10321) + startIndex.ToString());
                                continue;
                            }
                        }
                        if (end == null)
                        {
                            if (points.TryGetValue(endIndex, out Rhino.Geometry.Point3d endPoint))
                                connections[endIndex] = end = analysisModel.FindOrCreatePoint(endPoint, null, db.Tolerance, endIndex);
                            else
                            {
                                valleBex.printMessage(StringTable.hdl(12201) + element.id + StringTable.hdl(10349) + endIndex.ToString());
                                continue;
                            }
                        }
                        IfcStructuralCurveMember.ExtremityAttributes startAttributes = new IfcStructuralCurveMember.ExtremityAttributes();
                        IfcStructuralCurveMember.ExtremityAttributes endAttributes = new IfcStructuralCurveMember.ExtremityAttributes();
                        IfcStructuralCurveMember curveMember = null;
                        // Members default to rigid-joined; trusses become pin-joined and springs
                        // user-defined below.
                        IfcStructuralCurveMemberTypeEnum memberType = IfcStructuralCurveMemberTypeEnum.RIGID_JOINED_MEMBER;
                        Rhino.Geometry.Vector3d eccentricity = Rhino.Geometry.Vector3d.Zero;
                        // Eccentricity is written only when the local one is tiny and the global
                        // one is not; then both ends get the global offset and the analytical line
                        // is shifted by it.
                        if (element.ecce_loc.IsTiny(1e-12) && !element.ecce_glo.IsTiny(1e-12))
                        {
                            eccentricity = new Rhino.Geometry.Vector3d(element.ecce_glo.X, element.ecce_glo.Y, element.ecce_glo.Z);
                            startAttributes.Eccentricity = endAttributes.Eccentricity = new Tuple<double, double, double>(eccentricity.X, eccentricity.Y, eccentricity.Z);
                        }
                        Rhino.Geometry.Line line = new Rhino.Geometry.Line(start.Coordinates + eccentricity, end.Coordinates + eccentricity);
                        Karamba.Geometry.Point3 reference = element.referencePointOnZAxis(model);
                        // The z-axis direction is the vector from the line's start to the
                        // element's reference point on its local z axis.
                        Rhino.Geometry.Vector3d zAxis = new Rhino.Geometry.Point3d(reference.X, reference.Y, reference.Z) - line.From;
                        if (element is Karamba.Elements.ModelBeam beam)
                        {
                            // For a beam with a joint, each end gets a boundary condition only
                            // when at least one of its six values is set; c_condition(0) is the
                            // start and 1 the end, and each value goes through the release helpers
                            // with tolerance 1e-06.
                            Joint joint = beam.joint;
                            if (joint != null)
                            {
                                double stiffnessTol = 1e-06;
                                for (int extremity = 0; extremity < 2; extremity++)
                                {
                                    List<double?> conditions = joint.c_condition(extremity);
                                    double? tx = conditions[0], ty = conditions[1], tz = conditions[2];
                                    double? rx = conditions[3], ry = conditions[4], rz = conditions[5];
                                    if (tx.HasValue || ty.HasValue || tz.HasValue || rx.HasValue || ry.HasValue || rz.HasValue)
                                    {
                                        IfcBoundaryNodeCondition condition = db.Factory.FindOrCreateBoundaryNodeCondition(false,
                                            new Triple<IfcTranslationalStiffnessSelect>(translationalRelease(tx, stiffnessTol), translationalRelease(ty, stiffnessTol), translationalRelease(tz, stiffnessTol)),
                                            new Triple<IfcRotationalStiffnessSelect>(rotationalRelease(rx, stiffnessTol), rotationalRelease(ry, stiffnessTol), rotationalRelease(rz, stiffnessTol)));
                                        if (extremity == 0)
                                            startAttributes.BoundaryCondition = condition;
                                        else
                                            endAttributes.BoundaryCondition = condition;
                                    }
                                }
                            }
                        }
                        else if (element is Karamba.Elements.ModelTruss)
                        {
                            memberType = IfcStructuralCurveMemberTypeEnum.PIN_JOINED_MEMBER;
                            // Both truss ends share one boundary condition found or created by the
                            // factory.
                            startAttributes.BoundaryCondition = endAttributes.BoundaryCondition = db.Factory.FindOrCreateBoundaryNodeCondition(false, true, false, false, false, false, false);
                        }
                        else if (element is Karamba.Elements.ModelSpring)
                        {
                            // A spring gets a curve member without material profile or end
                            // attributes, is tied to its section's spring property set, and skips
                            // the column, beam and load steps.
                            memberType = IfcStructuralCurveMemberTypeEnum.USERDEFINED;
                            curveMember = new IfcStructuralCurveMember(analysisModel, start, end, new IfcDirection(db, zAxis), element.ind) { PredefinedType = memberType, ObjectType = StringTable.hdl(10678) };
                            IfcPropertySet springPset = springProperties[crosecGuid];
                            if (springPset != null)
                                springPset.RelateObjectDefinition(curveMember);
                            continue;
                        }
                        IfcMaterialProfile materialProfile = null;
                        // With GenerateVerticalColumns set, a member within one degree of the
                        // global Z axis, pointing either way, becomes an IfcColumn; all others
                        // become IfcBeam. Types are made once per key and declared on the project,
                        // and later members reuse the first material profile of the type's set.
                        if (mOptions.GenerateVerticalColumns && Rhino.Geometry.Vector3d.ZAxis.IsParallelTo(line.To - line.From, Math.PI / 180) != 0)
                        {
                            if (!columnTypes.TryGetValue(key, out IfcColumnType columnType))
                            {
                                materialProfile = new IfcMaterialProfile(crosecName, materials[materialGuid], profiles[crosecGuid]);
                                columnType = columnTypes[key] = new IfcColumnType(crosecName, materialProfile, IfcColumnTypeEnum.COLUMN);
                                project.AddDeclared(columnType);
                            }
                            else
                                materialProfile = columnType.getMaterialProfileSet().MaterialProfiles[0];
                            // The physical column is placed on the same line and z axis, and the
                            // structural member is added to it, linking the two.
                            IfcColumn column = new IfcColumn(building, columnType, line, zAxis, IfcCardinalPointReference.MID, (List<Rhino.Geometry.Plane>)null);
                            curveMember = new IfcStructuralCurveMember(analysisModel, start, startAttributes, end, endAttributes, materialProfile, zAxis, element.ind) { PredefinedType = memberType };
                            column.AddMember(curveMember);
                        }
                        else
                        {
                            if (!beamTypes.TryGetValue(key, out IfcBeamType beamType))
                            {
                                materialProfile = new IfcMaterialProfile(crosecName, materials[materialGuid], profiles[crosecGuid]);
                                beamType = beamTypes[key] = new IfcBeamType(crosecName, materialProfile, IfcBeamTypeEnum.BEAM);
                                project.AddDeclared(beamType);
                            }
                            else
                                materialProfile = beamType.getMaterialProfileSet().MaterialProfiles[0];
                            // Same pairing for beams: the IfcBeam is placed on the member's line
                            // and the structural member is added to it.
                            IfcBeam ifcBeam = new IfcBeam(building, beamType, line, zAxis, IfcCardinalPointReference.MID, (List<Rhino.Geometry.Plane>)null);
                            curveMember = new IfcStructuralCurveMember(analysisModel, start, startAttributes, end, endAttributes, materialProfile, zAxis, element.ind) { PredefinedType = memberType };
                            ifcBeam.AddMember(curveMember);
                        }
                        // Element loads go to the load case of their LcName and act on the curve
                        // member just made; loads of other kinds are passed over.
                        foreach (Karamba.Loads.ElementLoad elementLoad in element.Elem_loads.ToList())
                        {
                            IfcStructuralLoadCase loadCase = GetLoadCase(analysisModel, elementLoad);
                            if (loadCase == null)
                                continue;
                            if (elementLoad is Karamba.Loads.Beam.DistributedLoad)
                            {
                                if (elementLoad is Karamba.Loads.Beam.DistributedForce distributed)
                                {
                                    List<double> positions = new List<double>();
                                    List<double> values = new List<double>();
                                    for (int i = 0; i < distributed.Positions.Count; i++)
                                    {
                                        positions.Add(distributed.Positions[i]);
                                        values.Add(distributed.Values[i]);
                                    }
                                    // Trailing points at the same position as their predecessor
                                    // within tol are dropped when their value is zero or equals
                                    // the predecessor's; the loop stops at index 2, so the first
                                    // two points always stay. E.g. positions 0, 1, 1 with values
                                    // 5, 5, 5 reduce to 0, 1 with 5, 5.
                                    if (positions.Count > 2)
                                    {
                                        for (int i = positions.Count - 1; i > 1; i--)
                                        {
                                            if (Math.Abs(positions[i] - positions[i - 1]) < tol)
                                            {
                                                double value = values[i];
                                                if (Math.Abs(value) < loadTol || Math.Abs(value - values[i - 1]) < loadTol)
                                                {
                                                    positions.RemoveAt(i);
                                                    values.RemoveAt(i);
                                                }
                                            }
                                        }
                                    }
                                    // Only a load that reduces to two points is exported; any
                                    // other count produces no action.
                                    if (positions.Count == 2)
                                    {
                                        double startPosition = distributed.Positions[0];
                                        double endPosition = distributed.Positions[1];
                                        double startValue = distributed.Values[0];
                                        double endValue = distributed.Values[1];
                                        Karamba.Geometry.Vector3 direction = distributed.Direction;
                                        // The direction is multiplied by 1000 on metric export and
                                        // then by each point's value, so direction (0,0,-1) with
                                        // value 2 gives a metric force of (0,0,-2000).
                                        Rhino.Geometry.Vector3d unitForce = new Rhino.Geometry.Vector3d(direction.X, direction.Y, direction.Z) * (imperial ? 1 : 1000);
                                        // Global orientation sets the global flag, projected
                                        // orientation sets the projected flag, and any other
                                        // orientation leaves both false.
                                        bool global = distributed.LoadOrientation == Karamba.Loads.LoadOrientation.global;
                                        bool projected = distributed.LoadOrientation == Karamba.Loads.LoadOrientation.proj;
                                        // A load spanning the whole element, 0 to 1 within 1e-06,
                                        // with equal values becomes a constant action; any other
                                        // becomes a linear action whose positions are the relative
                                        // positions times the line length, so 0.25 on a line of
                                        // length 4 is 1.
                                        if (Math.Abs(startPosition) < loadTol && Math.Abs(endPosition - 1) < loadTol && values.Count == 2 && Math.Abs(startValue - endValue) < loadTol)
                                        {
                                            IfcStructuralLoadLinearForce linearForce = new IfcStructuralLoadLinearForce(db) { LinearForce = unitForce * startValue };
                                            new IfcStructuralCurveAction(loadCase, curveMember, linearForce, global, projected, IfcStructuralCurveActivityTypeEnum.CONST);
                                        }
                                        else
                                        {
                                            IfcStructuralLoadLinearForce startForce = new IfcStructuralLoadLinearForce(db) { LinearForce = unitForce * startValue };
                                            IfcStructuralLoadLinearForce endForce = new IfcStructuralLoadLinearForce(db) { LinearForce = unitForce * endValue };
                                            IfcStructuralLoadConfiguration configuration = new IfcStructuralLoadConfiguration(startForce, startPosition * line.Length, endForce, endPosition * line.Length);
                                            new IfcStructuralCurveAction(loadCase, curveMember, configuration, global, projected, IfcStructuralCurveActivityTypeEnum.LINEAR);
                                        }
                                    }
                                }
                            }
                            else if (elementLoad is Karamba.Loads.Beam.UniformlyDistLoad_OLD uniform)
                            {
                                // Uniform loads below the tolerance are skipped; others become
                                // constant actions scaled like distributed ones, with the same
                                // orientation flags.
                                if (!(uniform.Load.Length < loadTol))
                                {
                                    IfcStructuralLoadLinearForce linearForce = new IfcStructuralLoadLinearForce(db) { LinearForce = new Rhino.Geometry.Vector3d(uniform.Load.X, uniform.Load.Y, uniform.Load.Z) * (imperial ? 1 : 1000) };
                                    new IfcStructuralCurveAction(loadCase, curveMember, linearForce, uniform.LoadOrientation == Karamba.Loads.LoadOrientation.global, uniform.LoadOrientation == Karamba.Loads.LoadOrientation.proj, IfcStructuralCurveActivityTypeEnum.CONST);
                                }
                            }
                            else if (elementLoad is Karamba.Loads.Beam.ConcentratedForce concentrated)
                            {
                                // Concentrated forces below the tolerance are skipped; others
                                // become single-force actions placed at their relative position
                                // times the line length.
                                Karamba.Geometry.Vector3 force = concentrated.Values;
                                if (!(force.Length < loadTol))
                                {
                                    IfcStructuralLoadSingleForce singleForce = new IfcStructuralLoadSingleForce(db) { Force = new Rhino.Geometry.Vector3d(force.X, force.Y, force.Z) * (imperial ? 1 : 1000) };
                                    new IfcStructuralCurveAction(loadCase, curveMember, singleForce, concentrated.Position * line.Length, true);
                                }
                            }
                        }
                    }
                }
                // Returns the database held in mDatabase, now filled, for the caller to use or
                // write.
                return db;
            }
        }
    }
}
