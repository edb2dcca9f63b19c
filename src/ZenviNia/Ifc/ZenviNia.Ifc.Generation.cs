/*
 * Caches the IFC entities created while exporting Rhino content, so repeated inputs reuse one
 * instance. Representation maps are keyed by Guid, materials by upper-cased name, surface styles
 * by object colour, Rhino material or layer, and layer assignments by layer Id. Each getter checks
 * its dictionary first and only creates and stores an entity on a miss. CollectInstances then
 * hands every cached entity to the caller's list. The independent flag given at construction
 * decides whether styles come from Rhino materials or from display colours. The remaining classes
 * are plain parameter holders for structural curve and surface members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZenviNia.Ifc
{
	public class GenerationFactory
	{
		/// <summary>
		/// Entries are only added for a non-empty Guid; see AddRepresentationMap.
		/// </summary>
		Dictionary<Guid, IfcRepresentationMap> mRepresentationMaps = new Dictionary<Guid, IfcRepresentationMap>();
		/// <summary>
		/// Keys are upper-cased, so names that differ only in case share one material.
		/// </summary>
		internal Dictionary<String, IfcMaterial> materialsByName = new Dictionary<string, IfcMaterial>();
		Dictionary<System.Drawing.Color, IfcStyleAssignmentSelect> mColors = new Dictionary<System.Drawing.Color, IfcStyleAssignmentSelect>();
		Dictionary<Guid, IfcStyleAssignmentSelect> mMaterialStyles = new Dictionary<Guid, IfcStyleAssignmentSelect>();
		Dictionary<Guid, IfcStyleAssignmentSelect> mLayerStyles = new Dictionary<Guid, IfcStyleAssignmentSelect>();
		Dictionary<Guid, IfcPresentationLayerAssignment> presentationLayers = new Dictionary<Guid, IfcPresentationLayerAssignment>();
		internal HashSet<int> usedIds = new HashSet<int>();
		internal List<IfcPropertySetTemplate> propertySetTemplates = new List<IfcPropertySetTemplate>();
		/// <summary>
		/// When true, GetStyleAssignment derives styles from the object's Rhino material and
		/// ignores the colour source settings.
		/// </summary>
		bool independent = false;
		/// <summary>
		/// Appends, without clearing l, the cached maps, materials, colour styles, material styles
		/// and layer styles, then the layer assignments. Each cached style must be a BaseClassIfc
		/// for the cast to succeed.
		/// </summary>
		internal void CollectInstances(List<BaseClassIfc> l)
		{
			foreach (IfcRepresentationMap item in mRepresentationMaps.Values)
				l.Add(item);
			foreach(IfcMaterial m in materialsByName.Values)
				l.Add(m);
			foreach(IfcStyleAssignmentSelect item in mColors.Values)
				l.Add((BaseClassIfc)item);
			foreach(IfcStyleAssignmentSelect item in mMaterialStyles.Values)
				l.Add((BaseClassIfc)item);
			foreach(IfcStyleAssignmentSelect item in mLayerStyles.Values)
				l.Add((BaseClassIfc)item);
			foreach(IfcPresentationLayerAssignment item in presentationLayers.Values)
				l.Add(item);
		}
		internal GenerationFactory(bool indep) { independent = indep; }
		internal IfcPresentationLayerAssignment GetLayerAssignment(DatabaseIfc db, Rhino.DocObjects.Layer layer)
		{
			IfcPresentationLayerAssignment result;
			if(presentationLayers.TryGetValue(layer.Id, out result))
				return result;
			// The layer Guid as text becomes the Identifier. Because the key is the layer Id, two
			// layers with the same name still get separate assignments.
			result = new IfcPresentationLayerAssignment(db, layer.Name) { Identifier = layer.Id.ToString() };
			presentationLayers[layer.Id] = result;
			return result;
		}
		internal IfcMaterial GetOrCreateMaterial(DatabaseIfc model, Rhino.DocObjects.Material rhinoMaterial)
		{
			if(rhinoMaterial == null)
				return null;
			// A null or empty name becomes RhinoMaterial; the loop body runs at most once, since
			// that value is never empty.
			string name = rhinoMaterial.Name;
			while(string.IsNullOrEmpty(name))
				name = "RhinoMaterial";
			string key = name.ToUpper();
			IfcMaterial material = null;
			// Lookup is by name only, so a second Rhino material with the same name but another
			// colour reuses the first material and its style.
			if(materialsByName.TryGetValue(key, out material))
				return material;
			material = new IfcMaterial(model, name);
			materialsByName[key] = material;
			List<IfcStyledRepresentation> styledReps = new List<IfcStyledRepresentation>();
			System.Drawing.Color colour = rhinoMaterial.DiffuseColor;
			// An empty diffuse colour yields a surface style with no shading entry.
			IfcSurfaceStyleShading shader = colour != System.Drawing.Color.Empty ? new IfcSurfaceStyleShading(new IfcColourRgb(model, colour)) : null;
			IfcSurfaceStyle surfaceStyle = new IfcSurfaceStyle(name, IfcSurfaceSide.BOTH, shader);
			IfcStyledItem styledItem = new IfcStyledItem(surfaceStyle) { Name = name };
			IfcMaterialDefinitionRepresentation materialDefRep = new IfcMaterialDefinitionRepresentation(new IfcStyledRepresentation(styledItem),
					material) { Name = name };
			return material;
		}
		internal IfcStyleAssignmentSelect GetStyleAssignment(DatabaseIfc model, Rhino.DocObjects.RhinoObject rhinoObject, Rhino.DocObjects.ObjectAttributes attributes, Rhino.RhinoDoc doc)
		{
			if(independent)
			{
				Rhino.DocObjects.Material mat = null;
				if(attributes != null)
				{
					// Layer-sourced materials use the layer's render material, simulated with
					// textures disallowed. Any other source reads the document material table by
					// MaterialIndex. Without attributes, the object's own material lookup is used.
					if(attributes.MaterialSource == Rhino.DocObjects.ObjectMaterialSource.MaterialFromLayer)
					{
						Rhino.DocObjects.Layer layer = doc.Layers[attributes.LayerIndex];
						if(layer != null)
						{
							Rhino.Render.RenderMaterial mat2 = layer.RenderMaterial;
							if(mat2 != null)
							{
								mat = mat2.SimulatedMaterial(Rhino.Render.RenderTexture.TextureGeneration.Disallow);
							}
						}
					}
					else
						mat = doc.Materials[attributes.MaterialIndex];
				}
				else if(rhinoObject != null)
					mat = rhinoObject.GetMaterial(true);
				if(mat == null)
					return null;
				IfcStyleAssignmentSelect matStyle = null;
				// Styles are cached by Rhino material Id, and in this mode the surface style is
				// returned directly in every IFC release.
				if(mMaterialStyles.TryGetValue(mat.Id, out matStyle))
					return matStyle;
				IfcSurfaceStyle ss = new IfcSurfaceStyle(new IfcSurfaceStyleShading(new IfcColourRgb(model, mat.DiffuseColor)))
					{ Name = mat.Name };
				mMaterialStyles[mat.Id] = ss;
				return ss;
			}
			if(attributes != null)
			{
				IfcStyleAssignmentSelect style = null;
				// Only object and layer colour sources produce a style; any other colour source
				// falls through to null.
				if(attributes.ColorSource == Rhino.DocObjects.ObjectColorSource.ColorFromObject)
				{
					// Styles are cached by colour, so two objects with the same object colour
					// share one style.
					if(mColors.TryGetValue(attributes.ObjectColor, out style))
						return style;
					IfcStyleAssignmentSelect result;
					IfcSurfaceStyle surfaceStyle = new IfcSurfaceStyle(new IfcSurfaceStyleShading(new IfcColourRgb(model, attributes.ObjectColor)))
					{ Name = attributes.ObjectColor.Name};
					// Releases before IFC4 wrap the surface style in an
					// IfcPresentationStyleAssignment and cache the wrapper. IFC4 and later cache
					// and return the surface style itself.
					if(model.Release < ReleaseVersion.IFC4)
					{
						style = new IfcPresentationStyleAssignment(surfaceStyle);
						result = mColors[attributes.ObjectColor] = style;
					}
					else
					{
						style = surfaceStyle;
						result = mColors[attributes.ObjectColor] = style;
					}
					return result;
				}
				else if(attributes.ColorSource == Rhino.DocObjects.ObjectColorSource.ColorFromLayer)
				{
					Rhino.DocObjects.Layer layer = null;
					// An invalid layer index is swallowed here and treated like a missing layer,
					// so null is returned.
					try { layer = doc.Layers[attributes.LayerIndex]; }
					catch { }
					if(layer == null)
						return null;
					// Styles are cached per layer Id, so all objects that take one layer's colour
					// share a style.
					if(mLayerStyles.TryGetValue(layer.Id, out style))
						return style;
					IfcSurfaceStyle surfaceStyle = new IfcSurfaceStyle(new IfcSurfaceStyleShading(new IfcColourRgb(model, layer.Color)))
					{ Name = attributes.ObjectColor.Name };
					IfcStyleAssignmentSelect result;
					if(model.Release < ReleaseVersion.IFC4)
					{
						style = new IfcPresentationStyleAssignment(surfaceStyle);
						result = mLayerStyles[layer.Id] = style;
					}
					else
					{
						style = surfaceStyle;
						result = mLayerStyles[layer.Id] = style;
					}
					return result;
				}
			}
			return null;
		}
		internal void AddRepresentationMap(IfcRepresentationMap irm, Guid guid)
		{
			// Maps registered with an empty Guid are not cached, so they are neither found later
			// nor collected.
			if(guid != Guid.Empty)
				mRepresentationMaps[guid] = irm;
		}
		/// <summary>
		/// Returns null for an empty or unregistered Guid; the loop runs at most once and works as
		/// an if.
		/// </summary>
		internal IfcRepresentationMap GetRepresentationMap(Guid guid)
		{
			while(guid != Guid.Empty)
			{
				IfcRepresentationMap result;
				if(mRepresentationMaps.TryGetValue(guid, out result))
					return result;
				return null;
			}
			return null;
		}
	}
   /// <summary>
   /// Holds the inputs for a structural curve member. The counts start at 1 and both extremities
   /// start as fresh attribute objects.
   /// </summary>
   public class StructuralCurveMemberParams
   {
      internal IfcStructuralCurveMemberTypeEnum MemberType;
      internal IfcStructuralCurveMember.ExtremityAttributes StartExtremity = new IfcStructuralCurveMember.ExtremityAttributes();
      internal IfcStructuralCurveMember.ExtremityAttributes EndExtremity = new IfcStructuralCurveMember.ExtremityAttributes();
      internal int PointCount = 1, CurveCount = 1, SupportCount = 1;
      internal double Rotation;
      internal List<Rhino.Geometry.Point3d> Points = new List<Rhino.Geometry.Point3d>();
      internal List<Rhino.Geometry.Curve> Curves = new List<Rhino.Geometry.Curve>();
      
      internal StructuralCurveMemberParams() { }
      internal StructuralCurveMemberParams(IfcStructuralCurveMemberTypeEnum memberType, 
            IfcStructuralCurveMember.ExtremityAttributes startExtremity, 
            IfcStructuralCurveMember.ExtremityAttributes endExtremity, 
            int pointCount, int curveCount, int supportCount, double rotation, 
            List<Rhino.Geometry.Point3d> points, List<Rhino.Geometry.Curve> curves)
      {
         this.MemberType = memberType;
         // Null extremities keep those defaults instead of being stored.
         if (startExtremity != null)
            this.StartExtremity = startExtremity;
         if (endExtremity != null)
            this.EndExtremity = endExtremity;
         this.PointCount = pointCount;
         this.CurveCount = curveCount;
         this.SupportCount = supportCount;
         this.Rotation = rotation;
         // Points and curves are copied into the holder's own lists, so later changes to the
         // caller's lists do not show here.
         this.Points.AddRange(points);
         this.Curves.AddRange(curves);
      }
   }
   /// <summary>
   /// Holds the boundary condition, connection condition, offset and placement for one edge of a
   /// structural surface member.
   /// </summary>
   public class StructuralSurfaceMemberEdgeParams
   {
      internal IfcBoundaryCondition BoundaryCondition;
      internal IfcStructuralConnectionCondition connectionCondition;
      internal double Offset;
      internal IfcAxis2Placement3D Placement;
      internal StructuralSurfaceMemberEdgeParams() { }
      internal StructuralSurfaceMemberEdgeParams(IfcBoundaryCondition boundaryCondition, IfcStructuralConnectionCondition connectionCondition, 
            double offset, IfcAxis2Placement3D placement)
      {
         this.BoundaryCondition = boundaryCondition;
         this.connectionCondition = connectionCondition;
         this.Offset = offset;
         this.Placement = placement;
      }
   }
   /// <summary>
   /// Holds the inputs for a structural surface member, defaulting to planar, order 1 and an empty
   /// edge list.
   /// </summary>
   public class StructuralSurfaceMemberParams
   {
      internal IfcStructuralSurfaceMemberTypeEnum MemberType;
      internal IfcBoundaryFaceCondition FaceCondition;
      internal List<StructuralSurfaceMemberEdgeParams> Edges = new List<StructuralSurfaceMemberEdgeParams>();
      internal int Order = 1;
      internal bool IsPlanar = true;
      internal StructuralSurfaceMemberParams() { }
      internal StructuralSurfaceMemberParams(IfcStructuralSurfaceMemberTypeEnum memberType, bool isPlanar,
            List<StructuralSurfaceMemberEdgeParams> edges, int order, IfcBoundaryFaceCondition faceCondition)
      {
         this.MemberType = memberType;
         this.IsPlanar = isPlanar;
         this.Order = order;
         // Unlike the curve holder, this stores the caller's edge list as is, so the list stays
         // shared and a null argument leaves Edges null.
         this.Edges = edges;
         this.FaceCondition = faceCondition;
      }
   }
}
