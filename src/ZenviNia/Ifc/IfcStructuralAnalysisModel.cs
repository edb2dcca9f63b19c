/*
 * Builds and serializes an IFC structural analysis model, and derives its analytical nodes, bars
 * and shells from physical building elements. The model keeps load groups, result groups and a
 * shared placement, sets their inverse links, and writes and reads them through STEP, JSON and XML
 * using one field order. Nodes are reused through an octree lookup, so member creation first
 * searches for an existing node within a tolerance before it makes a new one. Detection runs
 * through MemberClassifier: ClassifyElement sorts elements into columns, beams, braces,
 * restraints, slabs and walls. BuildMembers then splits lines at their intersections and creates
 * shells and bars, snapping every corner and node through a PlaneDetectionContext built from
 * grids, storeys and user planes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
		[Serializable]
		public partial class IfcStructuralAnalysisModel : IfcSystem
		{
		/// <summary>
		/// Backing field. The JSON, STEP and XML readers write it directly, so the release check in
		/// the property setter is not applied to values read from a file.
		/// </summary>
		private IfcAnalysisModelTypeEnum mPredefinedType;
		/// <summary>
		/// The setter passes the value through validPredefinedType for the model's release, or for
		/// IFC4X3 while the object is not attached to a model.
		/// </summary>
		public IfcAnalysisModelTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcAxis2Placement3D mOrientationOf2DPlane = null;
		public IfcAxis2Placement3D OrientationOf2DPlane { get { return mOrientationOf2DPlane; } set  { mOrientationOf2DPlane = value; } }
		/// <summary>
		/// Load groups applied to this model. Fill it through AddLoadGroup so that each group also
		/// records this model.
		/// </summary>
		internal ZenviNia.STEP.SET<IfcStructuralLoadGroup> mLoadedBy = new ZenviNia.STEP.SET<IfcStructuralLoadGroup>();
		public ZenviNia.STEP.SET<IfcStructuralLoadGroup> LoadedBy { get { return mLoadedBy; } }
		/// <summary>
		/// Result groups of this model. AddResultGroup makes this model the group's single owner.
		/// </summary>
		internal ZenviNia.STEP.SET<IfcStructuralResultGroup> mHasResults = new ZenviNia.STEP.SET<IfcStructuralResultGroup>();
		public ZenviNia.STEP.SET<IfcStructuralResultGroup> HasResults { get { return mHasResults; } }
		internal IfcObjectPlacement mSharedPlacement = null;
		/// <summary>
		/// Setting a placement also adds this model to the placement's inverse list. Setting null
		/// clears only this side of the link.
		/// </summary>
		public IfcObjectPlacement SharedPlacement { get { return mSharedPlacement; } set { mSharedPlacement = value; if (value != null) value.mPlacesAnalysisModels.Add(this); } }
		/// <summary>
		/// Numbered registries of the nodes, bars and shells created here. FindFreeId on each of
		/// them picks the identifier for a new item.
		/// </summary>
		internal ZenviNia.Structure.StructureArray<IfcStructuralPointConnection> mPoints = new ZenviNia.Structure.StructureArray<IfcStructuralPointConnection>(1);
		internal ZenviNia.Structure.StructureArray<IfcStructuralCurveMember> mCurveMembers = new ZenviNia.Structure.StructureArray<IfcStructuralCurveMember>(1);
		internal ZenviNia.Structure.StructureArray<IfcStructuralSurfaceMember> mSurfaceMembers = new ZenviNia.Structure.StructureArray<IfcStructuralSurfaceMember>(1);
		/// <summary>
		/// Spatial index of node locations that FindPointNear and RemovePointNode search. Each
		/// entry holds a step id, which is resolved through the ModelContext indexer.
		/// </summary>
		internal ZenviNia.Geometry.NodeOctree mOcTree = new ZenviNia.Geometry.NodeOctree(0.001);
		#region Inner Classes
		/// <summary>
		/// Tolerances and planes for detecting an analytical model from physical elements. Lengths
		/// are given in SI units and the constructor converts them to model units.
		/// </summary>
		public class DetectOptions
		{
			/// <summary>
			/// Plan distance within which a point snaps to a grid node or to a projection plane. It
			/// is also the node search radius for members that are not braces.
			/// </summary>
			public double NodeSeekTolerance = 0.2;
			/// <summary>
			/// Height band for snapping to storey or horizontal planes, and for merging nodes along
			/// a vertical line.
			/// </summary>
			public double VerticalTolerance = 0.5;
			public bool ProjectNodesToStories;
			/// <summary>
			/// Wider search radius used for braces. It is also the distance from a host's ends
			/// inside which a brace does not split that host.
			/// </summary>
			public double BraceNodeSeekTolerance = 0.8;
			public double FlexTolerance = 0.2;
			public bool UseElementAxis;
			public double OpeningThresholdTolerance = 0.8;
			/// <summary>
			/// When false, no member is split at intersections or at levels, so each element yields
			/// one bar or one stack of strips.
			/// </summary>
			public bool SplitMembersToElements = true;
			/// <summary>
			/// User vertical planes, which PlaneDetectionContext merges with planes through grid
			/// axes. HorizontalPlanes adds snapping levels, and RestraintPlanes is copied into the
			/// context.
			/// </summary>
			public List<ProjectionPlaneCurve> ProjectionPlanes = new List<ProjectionPlaneCurve>();
			public List<ProjectionPlaneCurve> HorizontalPlanes = new List<ProjectionPlaneCurve>();
			public List<ProjectionPlaneCurve> RestraintPlanes = new List<ProjectionPlaneCurve>();

			/// <summary>
			/// Each length tolerance is divided by scaleSI. For example, with scaleSI = 0.001,
			/// NodeSeekTolerance 0.2 becomes 200 and VerticalTolerance 0.5 becomes 500.
			/// </summary>
			public DetectOptions(double scaleSI)
			{
				NodeSeekTolerance /= scaleSI;
				FlexTolerance /= scaleSI;
				OpeningThresholdTolerance /= scaleSI;
				VerticalTolerance /= scaleSI;
				BraceNodeSeekTolerance /= scaleSI;
			}
		}
		/// <summary>
		/// Settings for converting building elements into an analysis model: include and exclude
		/// filters, detection tolerances and mapping file names.
		/// </summary>
		public class ConvertFromIfcOptions
		{

			public bool GenerateFiniteElements = false;
			public DetectOptions mDetect;
			/// <summary>
			/// With an empty include list, ShouldIncludeProduct falls back to members, beams,
			/// columns, walls and slabs.
			/// </summary>
			public List<ClassFilter> includedFilterList = new List<ClassFilter>();
			public List<ClassFilter> excludedFilterList = new List<ClassFilter>();
			public bool AnalysisMembersOnly = true;
			public string MappingMaterialsFilename = "";
			public string MappingProfilesFilename = "";
			public ConvertFromIfcOptions(double scaleSI)
			{
				mDetect = new DetectOptions(scaleSI);
			}
			public ConvertFromIfcOptions(DetectOptions detect)
			{
				mDetect = detect;
			}
			/// <summary>
			/// Matches products by an applicable class and optional substring lists. When all four
			/// lists are empty, the class alone decides.
			/// </summary>
			public class ClassFilter
			{
				public ApplicableFilter filterClass;
				public List<String> nameContains = new List<string>();
				public List<string> typeContains = new List<string>();
				public List<string> descContains = new List<string>();
				public List<string> tagContains = new List<string>();
				public ClassFilter() { }
				public ClassFilter(ApplicableFilter af) { filterClass = af; }
				public ClassFilter(ApplicableFilter af, List<string> nameCont, List<string> typeCont, List<string> descCont, List<string> tagCont)
				{ filterClass = af; nameContains = nameCont; typeContains = typeCont; descContains = descCont; tagContains = tagCont; }
				/// <summary>
				/// The copy shares the source's list instances, so editing a list through either
				/// filter changes both.
				/// </summary>
				public ClassFilter(ClassFilter cf)
				{ filterClass = cf.filterClass; nameContains = cf.nameContains; typeContains = cf.typeContains; descContains = cf.descContains; tagContains = cf.tagContains; }
			}
		}
		#endregion
	#region Functions

		#region Internal
		/// <summary>
		/// Parameterless form for readers that fill the fields afterwards through parse,
		/// SetFromJson or ReadXml.
		/// </summary>
		internal IfcStructuralAnalysisModel() : base() { }
		/// <summary>
		/// Copies into db. The type and orientation are always copied, load and result groups only
		/// when DuplicateDownstream is set, and the placement last through SharedPlacement so the
		/// copy's inverse link is set.
		/// </summary>
		internal IfcStructuralAnalysisModel(DatabaseIfc db, IfcStructuralAnalysisModel ss, DuplicateOptions options) : base(db, ss, options)
		{
			PredefinedType = ss.PredefinedType;
			if (ss.mOrientationOf2DPlane != null)
				OrientationOf2DPlane = db.Factory.Duplicate(ss.OrientationOf2DPlane);
			if (options.DuplicateDownstream)
			{
				ss.LoadedBy.ToList().ForEach(x => AddLoadGroup(db.Factory.Duplicate(x)));
				ss.HasResults.ToList().ForEach(x => AddResultGroup(db.Factory.Duplicate(x)));
			}
			if (ss.mSharedPlacement != null)
				SharedPlacement = db.Factory.Duplicate(ss.SharedPlacement);
		}
		#endregion
		/// <summary>
		/// Creates a model under a facility. In IFC2x3 and earlier the facility's own placement is
		/// shared. Later releases get a new local placement relative to the facility, using the
		/// factory's XY plane placement.
		/// </summary>
		public IfcStructuralAnalysisModel(IfcSpatialElement facility, string name, IfcAnalysisModelTypeEnum type) : base(facility, name)
		{
			PredefinedType = type;
			if (ModelContext.Release <= ReleaseVersion.IFC2x3)
				SharedPlacement = facility.ObjectPlacement;
			else
				SharedPlacement = new IfcLocalPlacement(facility.ObjectPlacement, ModelContext.Factory.XYPlanePlacement);
		}
		/// <summary>
		/// AddItem reports whether the group was new, so adding a group a second time does not give
		/// it a second back-reference.
		/// </summary>
		internal void AddLoadGroup(IfcStructuralLoadGroup lg) { if (mLoadedBy.AddItem(lg)) lg.mLoadGroupFor.Add(this); }
		/// <summary>
		/// The result group records this model as its only owner, replacing any earlier owner.
		/// </summary>
		internal void AddResultGroup(IfcStructuralResultGroup rg) { mHasResults.Add(rg); rg.mResultGroupFor = this; }

		/// <summary>
		/// Appends whatever each load group and result group extracts to the base result, so a
		/// search over the model also reaches its loads and results.
		/// </summary>
		protected override List<T> Extract<T>(Type type)
		{
			List<T> list = base.Extract<T>(type);
			foreach (IfcStructuralLoadGroup rg in LoadedBy)
				list.AddRange(rg.Extract<T>());
			foreach (IfcStructuralResultGroup rg in HasResults)
				list.AddRange(rg.Extract<T>());
			return list;
		}
		#region json
		/// <summary>
		/// Reads the keys that setJSON writes. Groups go through the Add methods so that their
		/// inverse links are set.
		/// </summary>
		internal override void SetFromJson(Newtonsoft.Json.Linq.JObject jSection)
		{
			base.SetFromJson(jSection);
			JToken token = jSection[JSON_PREDEFINEDTYPE];
			if (token != null)
				Enum.TryParse<IfcAnalysisModelTypeEnum>(token.GetValue<string>(), true, out mPredefinedType);
			JObject jOrientation  = jSection["OrientationOf2DPlane"] as JObject;
			if(jOrientation != null)
				OrientationOf2DPlane = ModelContext.ParseJsonObject<IfcAxis2Placement3D>(jOrientation);
			ModelContext.ExtractJsonArray<IfcStructuralLoadGroup>(jSection["LoadedBy"] as JArray).ForEach(x => AddLoadGroup(x));
			ModelContext.ExtractJsonArray<IfcStructuralResultGroup>(jSection["HasResults"] as JArray).ForEach(x => AddResultGroup(x));
			SharedPlacement = ModelContext.ParseJsonObject<IfcObjectPlacement>(jSection["SharedPlacement"] as JObject);
		}
		/// <summary>
		/// NOTDEFINED type, a missing orientation and a missing placement are left out of the JSON.
		/// The two groups are written as arrays through createArray.
		/// </summary>
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mPredefinedType != IfcAnalysisModelTypeEnum.NOTDEFINED)
				obj["PredefinedType"] = mPredefinedType.ToString();
			if (mOrientationOf2DPlane != null)
				obj["OrientationOf2DPlane"] = OrientationOf2DPlane.getJson(this, options);
			createArray(obj, "LoadedBy", LoadedBy, this, options);
			createArray(obj, "HasResults", HasResults, this, options);
			if (mSharedPlacement != null)
				obj["SharedPlacement"] = SharedPlacement.getJson(this, options);
		}
		#endregion
		#region Step
		/// <summary>
		/// After the base attributes this writes type, orientation, load groups and results, then
		/// the shared placement only for releases after IFC2x3. For example, with nothing set it
		/// appends ",.NOTDEFINED.,$,$,$", and with load groups #5 and #7 the middle part becomes
		/// "$,(#5,#7),$".
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + ",." + mPredefinedType.ToString() + ".,"
					+ (mOrientationOf2DPlane == null ? "$" : "#" + mOrientationOf2DPlane.StepId.ToString())
					+ (mLoadedBy.Count == 0 ? ",$," : (",(" + string.Join(",", mLoadedBy.Select(x => ("#" + x.StepId.ToString())).ToArray()) + "),"))
					+ (mHasResults.Count == 0 ? "$" : ("(" + string.Join(",", mHasResults.Select(x => ("#" + x.StepId.ToString())).ToArray()) + ")"))
					+ (release <= ReleaseVersion.IFC2x3 ? "" : "," + ParserSTEP.ObjToLinkString(mSharedPlacement));
		}

		/// <summary>
		/// Reads fields in the order BuildStringSTEP writes them, and each Strip call moves pos
		/// past one field.
		/// </summary>
		internal override void parse(string line, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(line, ref pos, release, len, dictionary);
			// The enumeration arrives as a dotted token such as ".NAME.", so the dots are removed
			// before parsing.
			Enum.TryParse<IfcAnalysisModelTypeEnum>(ParserSTEP.StripField(line, ref pos, len).Replace(".", ""), true, out mPredefinedType);
			mOrientationOf2DPlane = dictionary[ParserSTEP.StripLink(line, ref pos, len)] as IfcAxis2Placement3D;
			// Load groups go through AddLoadGroup so they record this model. Result groups are
			// added straight to the set.
			foreach (IfcStructuralLoadGroup rg in ParserSTEP.StripListLink(line, ref pos, len).Select(x => dictionary[x] as IfcStructuralLoadGroup))
				AddLoadGroup(rg);
			HasResults.AddRange(ParserSTEP.StripListLink(line, ref pos, len).Select(x => dictionary[x] as IfcStructuralResultGroup));
			// IFC2x3 lines have no shared placement field, so nothing more is read for them.
			if(release > ReleaseVersion.IFC2x3)
				SharedPlacement = dictionary[ParserSTEP.StripLink(line, ref pos, len)] as IfcObjectPlacement;
		}
		#endregion
		#region XML
		/// <summary>
		/// Reads the predefined type attribute and the lowercase child elements that WriteXml
		/// produces. The groups are nested under a collection element.
		/// </summary>
		internal override void ReadXml(System.Xml.XmlElement node)
		{
			base.ReadXml(node);
			if(node.HasAttribute(JSON_PREDEFINEDTYPE))
				Enum.TryParse<IfcAnalysisModelTypeEnum>(node.Attributes[JSON_PREDEFINEDTYPE].Value, true, out mPredefinedType);
			foreach(System.Xml.XmlNode subNode in node.ChildNodes)
			{
				string lowerName = subNode.Name;
				// Names are matched case-sensitively, so child elements must be lowercase, as
				// WriteXml writes them.
				if (string.Compare(lowerName, "orientationof2dplane") == 0)
					OrientationOf2DPlane = ModelContext.ParseXml<IfcAxis2Placement3D>(subNode as System.Xml.XmlElement);
				else if (string.Compare(lowerName, "loadedby") == 0)
				{
					// Each child of the collection is parsed as one load group, and null results
					// are skipped.
					foreach(System.Xml.XmlNode n2 in subNode.ChildNodes)
					{
						IfcStructuralLoadGroup lg = ModelContext.ParseXml<IfcStructuralLoadGroup>(n2 as System.Xml.XmlElement);
						if (lg != null)
							AddLoadGroup(lg);
					}
				}
				else if (string.Compare(lowerName, "hasresults") == 0)
				{
					foreach (System.Xml.XmlNode n2 in subNode.ChildNodes)
					{
						IfcStructuralResultGroup lg = ModelContext.ParseXml<IfcStructuralResultGroup>(n2 as System.Xml.XmlElement);
						if (lg != null)
							AddResultGroup(lg);
					}
				}
				else if (string.Compare(lowerName, "sharedplacement") == 0)
					SharedPlacement = ModelContext.ParseXml<IfcObjectPlacement>(subNode as System.Xml.XmlElement);
			}
		}
		/// <summary>
		/// Writes the same names that ReadXml matches: the type as a lowercase attribute and the
		/// child elements in lowercase.
		/// </summary>
		internal override void WriteXml(System.Xml.XmlElement node, BaseClassIfc host, Dictionary<string, System.Xml.XmlElement> instances)
		{
			base.WriteXml(node, host, instances);
			if (mPredefinedType != IfcAnalysisModelTypeEnum.NOTDEFINED)
				node.SetAttribute(JSON_PREDEFINEDTYPE, mPredefinedType.ToString().ToLower());
			if (mOrientationOf2DPlane != null)
				node.AppendChild(mOrientationOf2DPlane.GetXML(node.OwnerDocument, "orientationof2dplane", this, instances));
			// The collection element is created only when there are groups. Each group inside it
			// is written with an empty tag name.
			if(mLoadedBy.Count > 0)
			{
				System.Xml.XmlElement collection = node.OwnerDocument.CreateElement("loadedby", ModelContext.mXmlNamespace);
				node.AppendChild(collection);
				foreach(IfcStructuralLoadGroup lg in mLoadedBy)
					collection.AppendChild(lg.GetXML(node.OwnerDocument, "", this, instances));
			}
			if (mHasResults.Count > 0)
			{
				System.Xml.XmlElement collection = node.OwnerDocument.CreateElement("hasresults", ModelContext.mXmlNamespace);
				node.AppendChild(collection);
				foreach (IfcStructuralResultGroup lg in mHasResults)
					collection.AppendChild(lg.GetXML(node.OwnerDocument, "", this, instances));
			}
			if (mSharedPlacement != null)
				node.AppendChild(SharedPlacement.GetXML(node.OwnerDocument, "sharedplacement", this, instances));
		}
		#endregion
		#region Spatial functions
		/// <summary>
		/// Transform of a member relative to the shared placement. The same placement gives
		/// identity. A placement without a parent gives its own transform. A placement relative to
		/// the shared one gives only its relative part. Any other placement gives its full
		/// transform, and no placement gives identity.
		/// </summary>
		internal Rhino.Geometry.Transform GetMemberTransform(IfcStructuralMember ism)
		{
			IfcObjectPlacement cont = ism.ObjectPlacement;
			IfcLocalPlacement l = cont as IfcLocalPlacement;
			if (l != null && mSharedPlacement != null)
			{
				if (l.StepId == mSharedPlacement.StepId)
					return Rhino.Geometry.Transform.Identity;
				if (l.PlacementRelTo == null)
					return l.Transform();

				if (l.PlacementRelTo.StepId == mSharedPlacement.StepId)
					return l.RelativePlacement.Transform();
			}
			if (cont != null)
				return cont.Transform();
			return Rhino.Geometry.Transform.Identity;
		}
		#endregion
		/// <summary>
		/// For IFC2x3 and earlier this returns a new local placement relative to the shared one on
		/// each call, matching BuildStringSTEP, which writes no shared placement for those
		/// releases.
		/// </summary>
		internal IfcObjectPlacement GetPlacementForRelease()
		{
			if (ModelContext.Release <= ReleaseVersion.IFC2x3)
				return new IfcLocalPlacement(mSharedPlacement, ModelContext.Factory.XYPlanePlacement);
			return mSharedPlacement;
		}
		#region Extraction
		/// <summary>
		/// Flattens the related objects of every grouping relation and keeps the structural items.
		/// ToList takes a snapshot of the relations before enumeration.
		/// </summary>
		internal IEnumerable<IfcStructuralItem> StructuralItems { get { return mIsGroupedBy.ToList().SelectMany(x => x.RelatedObjects).OfType<IfcStructuralItem>(); } }

		/// <summary>
		/// Removes the octree entry at the node's exact coordinates, if there is one.
		/// </summary>
		internal void RemovePointNode(IfcStructuralPointConnection pt)
		{
			ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> n = mOcTree.FindPoint(pt.Coordinates);
			if (n != null)
				mOcTree.RemoveNode(n);
		}

		#endregion
		/// <summary>
		/// A positive tol overrides the model tolerance. If both are zero or negative, no search is
		/// done and null is returned. A hit whose step id is not a point connection also yields
		/// null.
		/// </summary>
		internal IfcStructuralPointConnection FindPointNear(Point3d pt3, double tol)
		{
			double lt = ModelContext.Tolerance;
			if (tol > 0)
				lt = tol;
			if (lt > 0)
			{
				ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> n = mOcTree.FindPointWithTolerance(pt3, lt);
				if (n != null)
					return ModelContext[n.Item] as IfcStructuralPointConnection;
			}
			return null;
		}
		/// <summary>
		/// Public form without a detection context: the point is not snapped, and the list of
		/// created step ids is discarded.
		/// </summary>
		public IfcStructuralPointConnection FindOrCreatePoint(Point3d pt, IfcBoundaryNodeCondition optBC, double tol, int id)
		{
			return FindOrCreatePointCore(pt, optBC, tol, id, null, new List<int>());
		}
		/// <summary>
		/// With rd set, the point is first snapped to a shared cartesian point, so coincident nodes
		/// share geometry. A node found within tol gets optBC only when optBC is non-null, and it
		/// is not added to referenced. A new node takes the first free id from id onwards and is
		/// added to mPoints and referenced. If tol is zero or negative, a new node is always
		/// created.
		/// </summary>
		internal IfcStructuralPointConnection FindOrCreatePointCore(Point3d pt, IfcBoundaryNodeCondition optBC, double tol, int id, PlaneDetectionContext rd, List<int> referenced)
		{
			Point3d pt3 = pt;
			IfcCartesianPoint icp = null;
			if (rd != null)
			{
				icp = rd.GetOrCreatePointAt(pt);
				if (icp != null)
					pt3 = icp.Location;
			}
			IfcStructuralPointConnection ssp = tol > 0 ? FindPointNear(pt3, tol) : null;
			if (ssp != null)
			{
				if (optBC != null)
					ssp.AppliedCondition = optBC;
				return ssp;
			}
			if (icp == null)
				icp = new IfcCartesianPoint(ModelContext, pt3);
			int nodeId = mPoints.FindFreeId(id);
			ssp = new IfcStructuralPointConnection(this, new IfcVertexPoint(icp), nodeId, new List<int>()) { AppliedCondition = optBC };
			mPoints.Add(ssp);
			referenced.Add(ssp.StepId);
			return ssp;
		}
		internal List<Point3d> GetOctreePoints(double mintol, double maxtol)
		{
			return mOcTree.FindAllWithin(mintol, maxtol).ConvertAll(x => x.vertex.Location);
		}
		/// <summary>
		/// Creates one shell per mesh face. Vertex nodes are found or created within tol, and each
		/// vertex's preferred id starts one past the previous node's id. Separate cartesian points
		/// built from the mesh vertices form the face loops. Each face is linked to its three or
		/// four corner nodes, and every created step id is added to referenced.
		/// </summary>
		internal List<IfcStructuralSurfaceMember> CreateSurfaceMembersFromMesh(string name, string desc, Mesh m, IfcStructuralSurfaceMemberTypeEnum ssmt, double thickness, IfcMaterial mat, double tol, int sId, int mId, List<int> referenced)
		{
			int vertexcount = m.Vertices.Count;
			int faceCount = m.Faces.Count;
			List<IfcStructuralPointConnection> points = new List<IfcStructuralPointConnection>(vertexcount);
			List<IfcCartesianPoint> cps = new List<IfcCartesianPoint>(vertexcount);
			List<Point3d> meshPts = new List<Point3d>(vertexcount);
			List<IfcStructuralSurfaceMember> ssms = new List<IfcStructuralSurfaceMember>(faceCount);
			int pid = mId;
			for (int i = 0; i < vertexcount; i++)
			{
				Point3d pt = m.Vertices[i];
				IfcStructuralPointConnection sp = FindOrCreatePointCore(pt, null, tol, pid, null, referenced);
				// Only nodes without a description get a label, so a reused node keeps the
				// description it already had.
				if (string.IsNullOrEmpty(sp.Description))
					sp.Description = "MESHVERTEX" + i.ToString();
				points.Add(sp);
				meshPts.Add(pt);
				// Chains ids. If vertex 0 becomes node 7, vertex 1 asks FindFreeId for 8 onwards.
				pid = sp.ID + 1;
				cps.Add(new IfcCartesianPoint(ModelContext, pt, referenced));
			}
			int sm = sId;
			for (int i = 0; i < faceCount; i++)
			{
				MeshFace mf = m.Faces.GetFace(i);
				List<IfcCartesianPoint> cpoints = new List<IfcCartesianPoint>(4);
				cpoints.Add(cps[mf.A]);
				cpoints.Add(cps[mf.B]);
				cpoints.Add(cps[mf.C]);
				if (mf.IsQuad)
					cpoints.Add(cps[mf.D]);
				IfcPolyLoop ipl = new IfcPolyLoop(cpoints);
				referenced.Add(ipl.StepId);
				IfcFaceOuterBound fob = new IfcFaceOuterBound(ipl, true);
				referenced.Add(fob.StepId);
				// The face plane passes through the first three corners; the fourth corner of a
				// quad does not affect it.
				IfcFaceSurface fs = new IfcFaceSurface(fob, new IfcPlane(ModelContext, new Plane(meshPts[mf.A], meshPts[mf.B], meshPts[mf.C]), referenced), true);
				referenced.Add(fs.StepId);
				IfcStructuralSurfaceMember ssm = new IfcStructuralSurfaceMember(this, fs, ssmt, thickness, mat, sm, referenced) { Name = "PlantMesh", Description = i.ToString() };

				ssms.Add(ssm);
				// Member ids chain the same way as node ids, starting from sId.
				sm = ssm.ID + 1;
				IfcRelConnectsStructuralMember sssm = new IfcRelConnectsStructuralMember(ssm, points[mf.A]) { Name = "PlantMesh", Description = "Start" };
				referenced.Add(sssm.StepId);
				sssm = new IfcRelConnectsStructuralMember(ssm, points[mf.B]) { Name = "PlantMesh", Description = "A->B" };
				referenced.Add(sssm.StepId);
				sssm = new IfcRelConnectsStructuralMember(ssm, points[mf.C]) { Name = "PlantMesh", Description = "B->C" };
				referenced.Add(sssm.StepId);
				// Quads get a fourth connection, so a triangle has three relations and a quad has
				// four.
				if (mf.IsQuad)
				{
					sssm = new IfcRelConnectsStructuralMember(ssm, points[mf.D]) { Name = "PlantMesh", Description = "C->D" };
					referenced.Add(sssm.StepId);
				}
			}
			return ssms;
		}
		/// <summary>
		/// Returns null for a null curve. Each end is first looked up within 0.001, then found or
		/// created within options.Tolerance. A straight curve gives a member directly between the
		/// nodes. Any other curve becomes an edge curve built from a converted bounded curve.
		/// </summary>
		internal IfcStructuralCurveMember CreateCurveMember(Curve c, IfcMaterialProfile mp, Vector3d orientation, IfcStructuralCurveMember.CreationOptions options, List<int> referenced)
		{
			if (c == null)
				return null;
			double tol = options.Tolerance;
			IfcStructuralPointConnection start = FindPointNear(c.PointAtStart, 0.001);
			IfcStructuralPointConnection end = FindPointNear(c.PointAtEnd, 0.001);
			if (start == null)
				start = FindOrCreatePointCore(c.PointAtStart, null, tol, options.NodeId, null, referenced);
			if (end == null)
				end = FindOrCreatePointCore(c.PointAtEnd, null, tol, options.NodeId, null, referenced);
			// Offsets between the curve ends and their nodes. They are nonzero when a nearby
			// existing node was reused.
			Vector3d dStart = c.PointAtStart - start.Coordinates;
			Vector3d dEnd = c.PointAtEnd - end.Coordinates;
			IfcStructuralCurveMember.ExtremityAttributes ea = new IfcStructuralCurveMember.ExtremityAttributes(options.StartAttributes);
			IfcStructuralCurveMember.ExtremityAttributes eb = new IfcStructuralCurveMember.ExtremityAttributes(options.EndAttributes);
			// Offsets longer than twice the model tolerance become end eccentricities. For
			// example, with tolerance 0.001 a node 0.005 away records (dx, dy, dz), while one
			// 0.0015 away records none.
			if (dStart.Length > ModelContext.Tolerance * 2)
				ea.Eccentricity = new Tuple<double, double, double>(dStart.X, dStart.Y, dStart.Z);
			if (dEnd.Length > ModelContext.Tolerance * 2)
				eb.Eccentricity = new Tuple<double, double, double>(dEnd.X, dEnd.Y, dEnd.Z);

			IfcStructuralCurveMember result = null;
			int memberId = mCurveMembers.FindFreeId(options.MemberId);
			if (c.IsLinear(ModelContext.Tolerance))
				result = new IfcStructuralCurveMember(this, start, ea, end, eb, mp, orientation, memberId, referenced) { PredefinedType = options.PredefinedType };
			else
			{
				IfcEdgeCurve edge = new IfcEdgeCurve(start.Vertex, end.Vertex, IfcBoundedCurve.Construct(ModelContext, c, new ZenviNia.Ifc.IfcRepresentationItem.ConvertCurveOptions(ModelContext.Tolerance, ModelContext.Tolerance, Rhino.RhinoMath.DefaultAngleTolerance), referenced), true);
				referenced.Add(edge.StepId);
				result = new IfcStructuralCurveMember(this, edge, start, ea, end, eb, mp, orientation, memberId, referenced) { PredefinedType = options.PredefinedType };
			}
			return result;
		}
		/// <summary>
		/// Uses tol for both search and creation, asks for id 1 for nodes and member, and sets no
		/// eccentricity or orientation. The new member is added to the objects associated through
		/// the profile's first property relation; First throws if the profile has none.
		/// </summary>
		internal IfcStructuralCurveMember CreateSimpleCurveMember(Curve c, IfcStructuralCurveMemberTypeEnum sct, IfcProfileDef  profile, IfcMaterialProfile mp, double tol, List<int> referenced)
		{
			IfcStructuralPointConnection start = FindPointNear(c.PointAtStart, tol);
			IfcStructuralPointConnection end = FindPointNear(c.PointAtEnd, tol);
			if (start == null)
				start = FindOrCreatePointCore( c.PointAtStart, null, tol, 1, null, referenced);
			if (end == null)
				end = FindOrCreatePointCore(c.PointAtEnd, null, tol, 1, null, referenced);
			IfcStructuralCurveMember ncm = new IfcStructuralCurveMember(this, start, null, end, null, mp, Vector3d.Unset, 1, referenced) { PredefinedType = sct };
			profile.mHasProperties.First().mAssociates.mRelatedObjects.Add(ncm);
			return ncm;
		}
		
		/// <summary>
		/// Union of the boxes of all structural items. The result stays empty when there are none.
		/// </summary>
		public Rhino.Geometry.BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			BoundingBox union = BoundingBox.Empty;
			foreach (IfcStructuralItem m in StructuralItems)
				union.Union(m.GetBoundingBox(accurate, tol));
			return union;
		}
		/// <summary>
		/// Builds finite elements for the shells. Distinct node locations go into a new octree
		/// whose resolution is limitArea. Walls, sorted by their lowest Z, run through one overload
		/// and then through a storey-aware overload, and all other shells follow. Every pass shares
		/// oct1, so later elements reuse the points earlier ones added.
		/// </summary>
		internal void ConnectSurfaceMembers(double limitArea, double flagThickness, List<IfcBuildingStorey> stories, double tol)
		{
			BoundingBox bb = GetBoundingBox(false, tol);
			ZenviNia.Geometry.NodeOctree oct1 = new ZenviNia.Geometry.NodeOctree(limitArea, bb);
			foreach (IfcStructuralPointConnection ssp in StructuralItems.OfType<IfcStructuralPointConnection>())
			{
				if (ssp.Vertex == null)
					continue;
				Point3d pt = ssp.Vertex.Location;
				ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> n = oct1.FindPoint(pt);
				// A location already in the octree is not added again, so coincident nodes keep
				// the first step id.
				if (n == null)
					oct1.AddPoint(ssp.StepId, pt);
			}
			List<IfcStructuralSurfaceMember> walls = new List<IfcStructuralSurfaceMember>();
			List<IfcStructuralSurfaceMember> notWalls = new List<IfcStructuralSurfaceMember>();
			foreach (IfcStructuralSurfaceMember ssm in StructuralItems.OfType<IfcStructuralSurfaceMember>())
			{
				if (ssm.associatedElement() is IfcWall)
					walls.Add(ssm);
				else
					notWalls.Add(ssm);
			}
			walls = walls.OrderBy(x => x.GetBoundingBox(false, tol).Min.Z).ToList();
			foreach (IfcStructuralSurfaceMember ssm in walls)
				ssm.CreateFiniteElements(limitArea, flagThickness, oct1);
			foreach (IfcStructuralSurfaceMember ssm in walls)
				ssm.CreateFiniteElements(limitArea, bb, stories, this, oct1);
			foreach (IfcStructuralSurfaceMember ssm in notWalls)
				ssm.CreateFiniteElements(limitArea, flagThickness, oct1);
		}
		#region detect
		/// <summary>
		/// Snapping context for detection. NodeOctree holds plan grid nodes at z = 0 and
		/// PointOctree holds created cartesian points. The plane lists hold vertical projection
		/// planes, horizontal levels and restraint planes.
		/// </summary>
		internal class PlaneDetectionContext
		{
			internal DatabaseIfc Database;
			private List<IfcBuildingStorey> mStoreys;
			internal ZenviNia.Geometry.NodeOctree NodeOctree;
			internal ZenviNia.Geometry.NodeOctree PointOctree;
			internal List<ProjectionPlaneCurve> ProjectionPlanes2 = new List<ProjectionPlaneCurve>();
			internal List<ProjectionPlaneCurve> HorizontalPlanes2 = new List<ProjectionPlaneCurve>();
			internal List<ProjectionPlaneCurve> RestraintPlanes2 = new List<ProjectionPlaneCurve>();
			internal List<IfcBuildingStorey> Storeys { get { return mStoreys; } }
			/// <summary>
			/// Storey planes plus horizontal planes, sorted by elevation. Column and strip
			/// splitting walks this list upwards.
			/// </summary>
			internal List<ProjectionPlaneCurve> GetAllProjectionPlanes()
			{
				List<ProjectionPlaneCurve> ret = mStoreys == null ? new List<ProjectionPlaneCurve>() : mStoreys.ConvertAll(x => new ProjectionPlaneCurve(x.mPlacementPlane, Options.VerticalTolerance));
				ret.AddRange(HorizontalPlanes2);
				return ret.OrderBy(x => x.Plane.OriginZ).ToList();
			}
			internal DetectOptions Options;
			/// <summary>
			/// Setup order: storeys sorted by height, bounds, octrees, planes through grid axes,
			/// storey levels, then grid nodes from plane intersections.
			/// </summary>
			internal PlaneDetectionContext(IfcSpatialStructureElement ss, DetectOptions options)
			{
				DatabaseIfc model = Database = ss.ModelContext;
				// Twice the model tolerance, used for grid axis curves and for plane coincidence.
				double tol = 1 * 2 * model.Tolerance;
				double angularTol = Math.PI / 180;
				mStoreys = ss.Extract<IfcBuildingStorey>().OrderBy(x => x.mPlacementPlane.OriginZ).ToList();
				Options = options;
				ProjectionPlanes2 = Options.ProjectionPlanes;
				RestraintPlanes2 = Options.RestraintPlanes;
				// The box is inflated by a tenth of its diagonal and extended down to z = -1 /
				// ScaleSI, which is -1000 when ScaleSI is 0.001.
				Rhino.Geometry.BoundingBox box = ss.GetBoundingBox(false, tol);
				box.Inflate(box.Diagonal.Length / 10);
				box.Union(new Point3d(box.Center.X, box.Center.Y, -1 / Database.ScaleSI));
				Rhino.Geometry.BoundingBox oct2Size = Rhino.Geometry.BoundingBox.Empty;
				// The octree resolution, e.g. 1 model unit when ScaleSI is 0.001.
				double octTol = 1 / 1000.0 / Database.ScaleSI;
				// NodeOctree covers the plan extent and a thin Z band around zero, because it
				// stores only plan positions at z = 0.
				oct2Size.Union(new Point3d(box.Min.X, box.Min.Y, -2 / Database.ScaleSI));
				oct2Size.Union(new Point3d(box.Max.X, box.Max.Y, 1 / Database.ScaleSI));
				NodeOctree = new ZenviNia.Geometry.NodeOctree(octTol, oct2Size);
				PointOctree = new ZenviNia.Geometry.NodeOctree(octTol, box);
				// Each straight grid axis gives a vertical plane through it. An existing
				// projection plane that passes through the axis start and is parallel within one
				// degree is disabled by setting it to Unset, so the axis plane replaces it.
				foreach (IfcGrid ig in ss.Extract<IfcGrid>())
				{
					List<IfcGridAxis> axes = ig.UAxes.ToList();
					axes.AddRange(ig.VAxes);
					axes.AddRange(ig.WAxes);
					foreach (IfcGridAxis iga in axes)
					{
						Curve cc = iga.Axis(tol);
						if (!cc.IsLinear(tol))
							continue;
						Point3d pt = cc.PointAtStart;
						Plane axPl = new Plane(pt, cc.PointAtEnd, pt + Vector3d.ZAxis);
						if (axPl.IsValid)
						{
							foreach (ProjectionPlaneCurve pl in ProjectionPlanes2)
							{
								Point3d pe;
								pl.Plane.RemapToPlaneSpace(pt, out pe);
								if (Math.Abs(pe.Z) < tol && pl.Plane.XAxis.IsParallelTo(axPl.XAxis, angularTol) != 0)
								{
									pl.Plane = Plane.Unset;
									break;
								}
							}
						}
						if (axPl.IsValid)
							ProjectionPlanes2.Add(new ProjectionPlaneCurve(axPl, Options.NodeSeekTolerance));
					}
				}
				// With ProjectNodesToStories, every storey elevation becomes a snapping level.
				if (options.ProjectNodesToStories)
					foreach (IfcBuildingStorey b in mStoreys)
						HorizontalPlanes2.Add(new ProjectionPlaneCurve(b.mPlacementPlane, Options.VerticalTolerance));
				if(options.HorizontalPlanes != null)
					HorizontalPlanes2.AddRange(options.HorizontalPlanes);
				// Intersects each pair of projection planes once. For vertical planes the line is
				// vertical, so its plan position becomes a grid node when it lies inside the box
				// and within both planes' extents. Ids start at 1.
				int id = 1;
				for (int i = 0; i < ProjectionPlanes2.Count; i++)
				{
					ProjectionPlaneCurve pl0 = ProjectionPlanes2[i];
					for (int j = i + 1; j < ProjectionPlanes2.Count; j++)
					{
						Line ln = Line.Unset;
						ProjectionPlaneCurve pl1 = ProjectionPlanes2[j];
						if (Rhino.Geometry.Intersect.Intersection.PlanePlane(pl0.Plane, pl1.Plane, out ln))
						{
							Point3d pt = new Point3d(ln.FromX, ln.FromY, 0);
							if (box.Contains(pt) && pl0.IsWithinTolerance(pt) && pl1.IsWithinTolerance(pt))
								NodeOctree.AddPoint(id++, pt);
						}
					}
				}
			}
			/// <summary>
			/// Returns an existing point within tol in plan and vtol vertically. Otherwise it
			/// creates one and indexes it, so later calls return the same entity.
			/// </summary>
			private IfcCartesianPoint FindOrCreateCartesianPoint(Point3d pt, double tol, double vtol)
			{
				ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> n = PointOctree.FindPointInRange(pt, tol, vtol);
				if (n != null)
					return Database[n.Item] as IfcCartesianPoint;
				IfcCartesianPoint pp = new IfcCartesianPoint(Database, pt);
				PointOctree.AddPoint(pp.StepId, pt);
				return pp;
			}
			/// <summary>
			/// Snaps in stages. The elevation snaps to the first horizontal plane within the
			/// vertical tolerance whose region contains the point. Then a grid node within seek
			/// range fixes the plan position. For example, (5.1, 2.05, 2.9) with a level at 3, vtol
			/// 0.5, seekTol 0.2 and a node at (5, 2) gives (5, 2, 3).
			/// </summary>
			internal IfcCartesianPoint GetOrCreatePointAt(Point3d pt)
			{
				double elevation = pt.Z;
				double verticalTol = Options.VerticalTolerance;
				double seekTol = Options.NodeSeekTolerance;
				foreach (ProjectionPlaneCurve pb in HorizontalPlanes2)
				{
					if (Math.Abs(pb.Plane.OriginZ - elevation) < verticalTol && pb.IsWithinTolerance(pt))
					{
						elevation = pb.Plane.OriginZ;
						break;
					}
				}
				ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> n = NodeOctree.FindPointInRange(new Point3d(pt.X, pt.Y, 0), seekTol, verticalTol);
				if (n != null)
					return FindOrCreateCartesianPoint(new Point3d(n.vertex.Location.X,n.vertex.Location.Y,elevation), seekTol, verticalTol);
				int count = 0;
				Point3d req = new Point3d(pt.X, pt.Y, elevation);
				Point3d per = Point3d.Unset;
				foreach (ProjectionPlaneCurve pl in ProjectionPlanes2)
				{
					if (pl.Plane.RemapToPlaneSpace(pt, out per))
					{
						// Each nearby plane moves req onto it along its normal. After the second
						// plane, req lies on both, and its plan position is stored as a new grid
						// node so later points snap to it.
						if (Math.Abs(per.Z) < Options.NodeSeekTolerance && pl.IsWithinTolerance(pt))
						{
							req -= per.Z* pl.Plane.Normal;
							if (++count == 2)
							{
								if (NodeOctree.FindPointInRange(new Point3d(req.X, req.Y, 0), seekTol, verticalTol) == null)
									NodeOctree.AddPoint(NodeOctree.NextIndex + 1, new Point3d(req.X, req.Y, 0));
								return FindOrCreateCartesianPoint(req, seekTol, verticalTol);
							}
						}
					}
				}
				// With fewer than two planes, req is snapped to at most one plane. Its plan
				// position is still registered as a grid node before the point is created.
				if(NodeOctree.FindPointInRange(new Point3d(req.X, req.Y, 0), seekTol, verticalTol) == null)
					NodeOctree.AddPoint(NodeOctree.NextIndex + 1, new Point3d(req.X, req.Y, 0));
				return FindOrCreateCartesianPoint(req, seekTol, verticalTol);
			}
		}
		/// <summary>
		/// An element with its axis curve, profile and orientation. Split parameters are collected
		/// in Parameters by SplitMembersAtIntersections.
		/// </summary>
		internal class MemberCandidate
		{
			internal IfcElement Element;
			internal Curve Curve;
			internal IfcMaterialProfile Profile;
			internal bool IsBrace;
			/// <summary>
			/// Stays Unset for curved axes, and the split tests skip candidates whose AxisLine is
			/// not valid.
			/// </summary>
			internal Line AxisLine = Line.Unset;
			internal Vector3d Orientation = Vector3d.Unset;
			internal List<double> Parameters = new List<double>();
			internal MemberCandidate(IfcElement element, Curve c, Vector3d orientation, IfcMaterialProfile prof)
			{
				Element = element;
				if (c != null)
				{
					Curve = c;
					if (c is Rhino.Geometry.LineCurve || (c.IsLinear(element.ModelContext.Tolerance)))
						AxisLine = new Line(c.PointAtStart, c.PointAtEnd);
				}
				Orientation = orientation;
				Profile = prof;
			}
		}
		/// <summary>
		/// Gathers elements by category and then builds analytical members. Call ClassifyElement,
		/// or AddClassifiedMember, for each element before BuildMembers.
		/// </summary>
		internal class MemberClassifier
		{
			internal enum MemberCategory
			{
				Column,
				Beam,
				Girder,
				Restraint,
				Brace
			}
			internal List<IfcBuildingStorey> Storeys = new List<IfcBuildingStorey>();
			protected List<MemberCandidate> Columns = new List<MemberCandidate>();
			protected List<MemberCandidate> Beams = new List<MemberCandidate>();
			protected List<MemberCandidate> Girders = new List<MemberCandidate>();
			protected List<MemberCandidate> Braces = new List<MemberCandidate>();
			protected List<MemberCandidate> Restraints = new List<MemberCandidate>();
			internal List<IfcSlab> Slabs = new List<IfcSlab>();
			internal List<IfcWall> Walls = new List<IfcWall>();
			internal List<IfcGrid> Grids = new List<IfcGrid>();
			internal MemberClassifier() { }
			/// <summary>
			/// Any category other than Beam, Girder, Column or Restraint goes to Braces, but
			/// IsBrace stays false.
			/// </summary>
			internal void AddClassifiedMember(IfcElement element, MemberCategory category, Curve c, Vector3d orientation, IfcMaterialProfile profile)
			{
				MemberCandidate candidate = new MemberCandidate(element, c, orientation, profile);
				if (category == MemberCategory.Beam)
					Beams.Add(candidate);
				else if (category == MemberCategory.Girder)
					Girders.Add(candidate);
				else if (category == MemberCategory.Column)
					Columns.Add(candidate);
				else if (category == MemberCategory.Restraint)
					Restraints.Add(candidate);
				else
					Braces.Add(candidate);
			}
			/// <summary>
			/// Only IfcElements can pass. With filters, a match in any list of an applicable filter
			/// includes the element and jumps to the exclusions. Each non-matching string sets the
			/// result to false, so a later applicable filter with lists and no match clears an
			/// earlier inclusion. Substring tests are case-sensitive.
			/// </summary>
			internal bool ShouldIncludeProduct(IfcProduct ip, ConvertFromIfcOptions options) 
			{
				bool ret = false;
				IfcElement e = ip as IfcElement;
				if (e != null)
				{
					if (options.includedFilterList.Count == 0)
					{
						if (ip is IfcMember || ip is IfcBeam || ip is IfcColumn || ip is IfcWall || ip is IfcSlab)
							ret = true;
					}
					else
					{
						foreach (ConvertFromIfcOptions.ClassFilter cf in options.includedFilterList)
						{
							if (cf.filterClass.IsApplicable(ip))
							{
								if (cf.typeContains.Count == 0 && cf.nameContains.Count == 0 && cf.tagContains.Count == 0 && cf.descContains.Count == 0)
									ret = true;
								else
								{
									foreach (string s in cf.typeContains)
									{
										if (e.ObjectType.Contains(s))
											{ ret = true; goto checkExcluded; }
										ret = false;
									}
									foreach (string s in cf.nameContains)
									{
										if (e.Name.Contains(s))
											{ ret = true; goto checkExcluded; }
										ret = false;
									}
									foreach (string s in cf.tagContains)
									{
										if (e.Tag.Contains(s))
											{ ret = true; goto checkExcluded; }
										ret = false;
									}
									foreach (string s in cf.descContains)
									{
										if (e.Description.Contains(s))
											{ ret = true; goto checkExcluded; }
										ret = false;
									}
								}
							}
						}
					}
					// Exclusions apply however inclusion was reached. An applicable exclude filter
					// with no lists, or with any matching substring, removes the element.
					checkExcluded:
					foreach (ConvertFromIfcOptions.ClassFilter cf in options.excludedFilterList)
					{
						if (cf.filterClass.IsApplicable(ip))
						{
							if (cf.typeContains.Count == 0 && cf.nameContains.Count == 0 && cf.tagContains.Count == 0 && cf.descContains.Count == 0)
							{
								ret = false;
							}
							else
							{
								foreach (string s in cf.typeContains)
								{
									if (e.ObjectType.Contains(s))
										ret = false;
								}
								foreach (string s in cf.nameContains)
								{
									if (e.Name.Contains(s))
										ret = false;
								}
								foreach (string s in cf.tagContains)
								{
									if (e.Tag.Contains(s))
										ret = false;
								}
								foreach (string s in cf.descContains)
								{
									if (e.Description.Contains(s))
										ret = false;
								}
							}
						}
					}
				}
				return ret;
			}
			/// <summary>
			/// Decomposed elements and elements that already have analytical members are skipped.
			/// Slabs and walls are stored whole. Other elements need an extruded solid, whose axis
			/// is moved by the element placement and then the model transform, and axes shorter
			/// than tol are dropped. The orientation is the transformed profile plane's Y axis.
			/// </summary>
			internal void ClassifyElement(IfcElement e, IfcObjectDefinition.SolidsData rd, double tol, Rhino.Geometry.Transform modelTransform)
			{
				if (e.mIsDecomposedBy.Count > 0)
					return;
				List<IfcStructuralMember> bars = e.AnalyticalMembers;
				if (bars != null && bars.Count > 0)
					return;
				IfcSlab slab = e as IfcSlab;
				if (slab != null)
				{
					Slabs.Add(slab);
					return;
				}
				IfcWall wall = e as IfcWall;
				if(wall != null)
				{
					Walls.Add(wall);
					return;
				}
				IfcSweptAreaSolid profile = null; List<IfcBooleanOperand> clippers = new List<IfcBooleanOperand>();
				Rhino.Geometry.Plane plane = Rhino.Geometry.Plane.WorldXY;
				e.find(ref plane, ref profile, clippers);
				IfcExtrudedAreaSolid extrusion = profile as IfcExtrudedAreaSolid;
				if (extrusion == null)
					return;
				Line ln = extrusion.ExtrusionLine;
				Rhino.Geometry.Transform ttfm = e.PlacementTransform();
				ln.Transform(ttfm);
				ln.Transform(modelTransform);
				if (ln.Length < tol)
					return;
				plane.Transform(ttfm);
				plane.Transform(modelTransform);
				LineCurve lc = new LineCurve(ln.From,ln.To);
				IfcMaterialProfile profile2 = e.getMaterialProfile(profile, rd);
				Vector3d orientation = plane.YAxis;
				IfcColumn c = e as IfcColumn;
				if (c != null)
				{
					Columns.Add(new MemberCandidate(c, lc, orientation, profile2));
					return;
				}
				if (e is IfcBeam || e is IfcMember)
				{
					string name = e.Name.ToLower();
					string typ = e.ObjectType;
					string pdt = e.GetPredefinedType(true);
					string pdt2 = string.IsNullOrEmpty(pdt) ? "" : pdt.ToString().ToLower();
					string pset = "undefined";
					IfcPropertySingleValue ipsv = e.FindProperty("Pset_MemberCommon");
					if (ipsv != null)
						pset = ipsv.NominalValue.ValueString.ToLower();
					// Name keywords are lowercased before matching, ObjectType is compared as it
					// is, the predefined type is lowercased, and the Pset value is checked only
					// for "kicker".
					if (name.Contains("rafter") || name.Contains("herringbone"))
						Restraints.Add(new MemberCandidate(e, lc, orientation, profile2));
					else if (name.Contains("brace") || name.Contains("kicker") || typ.Contains("brace") || typ.Contains("kicker") || pdt2.Contains("brace") || pdt2.Contains("kicker") || pset.Contains("kicker"))
						Braces.Add(new MemberCandidate(e, lc, orientation, profile2) { IsBrace = true });
					else
						Beams.Add(new MemberCandidate(e, lc, orientation, profile2));
				}
				// A discrete accessory that has an extrusion is treated as a beam.
				if (e is IfcDiscreteAccessory)
					Beams.Add(new MemberCandidate(e, lc, orientation, profile2));
			}
			/// <summary>
			/// Splitting runs first, so split parameters and intersection points exist before any
			/// bar is made. The model transform is combined with a change of basis between world XY
			/// and the shared placement plane. Walls, columns, slabs and line members then share
			/// one detection context, so their nodes merge.
			/// </summary>
			internal void BuildMembers(IfcStructuralAnalysisModel ssm, IfcObjectDefinition.SolidsData data, Rhino.Geometry.Transform modelTransform)
			{
				double tol = ssm.ModelContext.Tolerance;
				SplitMembersAtIntersections(data, tol);
				Plane plane = ssm.SharedPlacement == null ? Plane.WorldXY : ssm.SharedPlacement.GetPlane();
				Rhino.Geometry.Transform transform = modelTransform * Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, plane);
				CreateWallSurfaces(ssm, data.DetectionContext, transform, tol);
				CreateColumns(ssm, data, transform, tol);
				CreateSlabs(ssm, data, transform, tol);
				CreateAllMembers(ssm, data, transform);
			}
			/// <summary>
			/// Columns split beams, girders and braces. Beams split later beams (j &gt; i, so each
			/// pair is tested once), girders, braces and restraints, and curved beams do this
			/// through a fitted arc. Girders split later girders, braces and restraints.
			/// </summary>
			internal void SplitMembersAtIntersections(IfcObjectDefinition.SolidsData data, double tol)
			{
				if (!data.DetectionContext.Options.SplitMembersToElements)
					return;
				foreach (MemberCandidate column in Columns)
				{
					if (!column.AxisLine.IsValid)
						continue;
					Line line = column.AxisLine;
					foreach (MemberCandidate beam in Beams)
						SplitAtLine(column, beam, line, data);
					foreach (MemberCandidate girder in Girders)
						SplitAtLine(column, girder, line, data);
					foreach (MemberCandidate brace in Braces)
						SplitAtLine(column, brace, line, data);
				}
				for (int i = 0; i < Beams.Count; i++)
				{
					MemberCandidate beam = Beams[i];
					if (!beam.AxisLine.IsValid)
					{
						Arc arc = Arc.Unset;
						if (CurveUtilities.TryFitArc(beam.Curve, tol, out arc))
						{
							for (int j = i + 1; j < Beams.Count; j++)
								SplitAtArc(beam, Beams[j], arc, data);
							foreach (MemberCandidate girder in Girders)
								SplitAtArc(beam, girder, arc, data);
							foreach (MemberCandidate brace in Braces)
								SplitAtArc(beam, brace, arc, data);
							foreach (MemberCandidate restraint in Restraints)
								SplitAtArc(beam, restraint, arc, data);
						}
					}
					else
					{
						Line line = beam.AxisLine;
						for (int j = i + 1; j < Beams.Count; j++)
							SplitAtLine(beam, Beams[j], line, data);
						foreach (MemberCandidate girder in Girders)
							SplitAtLine(beam, girder, line, data);
						foreach (MemberCandidate brace in Braces)
							SplitAtLine(beam, brace, line, data);
						foreach (MemberCandidate restraint in Restraints)
							SplitAtLine(beam, restraint, line, data);
					}
				}
				for (int i = 0; i < Girders.Count; i++)
				{
					MemberCandidate girder = Girders[i];
					if (girder.AxisLine.IsValid)
					{
						Line line = girder.AxisLine;
						for (int j = i + 1; j < Girders.Count; j++)
							SplitAtLine(girder, Girders[j], line, data);
						foreach (MemberCandidate brace in Braces)
							SplitAtLine(girder, brace, line, data);
						foreach (MemberCandidate restraint in Restraints)
							SplitAtLine(girder, restraint, line, data);
					}
				}
			}
			/// <summary>
			/// Adds parameters only to the host. Each parameter is measured on the chord between
			/// the host curve's ends, the line that analyzeIfcLineData later splits.
			/// </summary>
			private void SplitAtArc(MemberCandidate host, MemberCandidate other, Arc arc, IfcObjectDefinition.SolidsData data)
			{
				double tol = data.DetectionContext.Options.NodeSeekTolerance;
				if (!other.AxisLine.IsValid)
					return;
				Line line = other.AxisLine;
				Line chord = new Line(host.Curve.PointAtStart, host.Curve.PointAtEnd);
				Point3d pt = arc.ClosestPoint(line.From);
				if (pt.DistanceTo(line.From) < tol)
					host.Parameters.Add(chord.ClosestParameter(pt));
				pt = arc.ClosestPoint(line.To);
				if (pt.DistanceTo(line.To) < tol)
					host.Parameters.Add(chord.ClosestParameter(pt));
			}
			/// <summary>
			/// Checks run in order, and the first hit wins: the other's start on the host, the
			/// other's end, the host's start on the other, then the host's end. A hit records a
			/// parameter on the touched line and creates a snapped point there. A brace end near
			/// the host's ends returns without any split.
			/// </summary>
			private void SplitAtLine(MemberCandidate host, MemberCandidate other, Line line, IfcObjectDefinition.SolidsData data)
			{
				double t0 = 0, t1 = 0;
				double tol = data.DetectionContext.Options.NodeSeekTolerance;
				double braceTol = data.DetectionContext.Options.BraceNodeSeekTolerance;
				Line otherLine = other.AxisLine;
				if (!other.AxisLine.IsValid)
					return;
				Point3d pt = line.ClosestPoint(otherLine.From, true);
				// For example, with braceTol 0.8, a brace end landing 0.5 from a column's base
				// splits nothing, so the brace meets the column's existing end node.
				if (other.IsBrace && (pt.DistanceTo(line.From) < braceTol || pt.DistanceTo(line.To) < braceTol))
					return;
				if (pt.DistanceTo(otherLine.From) < tol)
				{
					double t = line.ClosestParameter(pt);
					host.Parameters.Add(t);
					data.DetectionContext.GetOrCreatePointAt(line.PointAt(t));
					return;
				}
				pt = line.ClosestPoint(otherLine.To, true);
				if (other.IsBrace && (pt.DistanceTo(line.From) < braceTol || pt.DistanceTo(line.To) < braceTol))
					return;
				if (pt.DistanceTo(otherLine.To) < tol)
				{
					double t = line.ClosestParameter(pt);
					host.Parameters.Add(t);
					data.DetectionContext.GetOrCreatePointAt(line.PointAt(t));
					return;
				}
				pt = otherLine.ClosestPoint(line.From, true);
				if (other.IsBrace && (pt.DistanceTo(line.From) < braceTol || pt.DistanceTo(line.To) < braceTol))
					return;
				if (pt.DistanceTo(line.From) < tol)
				{
					double t = otherLine.ClosestParameter(pt);
					other.Parameters.Add(t);
					data.DetectionContext.GetOrCreatePointAt(otherLine.PointAt(t));
					return;
				}
				pt = otherLine.ClosestPoint(line.To, true);
				if (other.IsBrace && (pt.DistanceTo(line.From) < braceTol || pt.DistanceTo(line.To) < braceTol))
					return;
				if (pt.DistanceTo(line.To) < tol)
				{
					double t = otherLine.ClosestParameter(pt);
					other.Parameters.Add(t);
					data.DetectionContext.GetOrCreatePointAt(otherLine.PointAt(t));
					return;
				}
				// Tests the infinite lines, then requires that the closest points on both segments
				// agree within tol. True crossings between braces are ignored.
				if (host.IsBrace || other.IsBrace || !Rhino.Geometry.Intersect.Intersection.LineLine(line, otherLine, out t0, out t1, tol, false))
					return;
				Point3d onHost = line.ClosestPoint(otherLine.PointAt(t1), true);
				Point3d onOther = otherLine.ClosestPoint(line.PointAt(t0), true);
				if (!onHost.IsValid || !onOther.IsValid || !(onHost.DistanceTo(onOther) < tol))
					return;
				// A parameter is added only where the crossing lies away from that member's own
				// ends.
				if (onHost.DistanceTo(line.From) > tol && onHost.DistanceTo(line.To) > tol)
					host.Parameters.Add(t0);
				if (onOther.DistanceTo(otherLine.From) > tol && onOther.DistanceTo(otherLine.To) > tol)
					other.Parameters.Add(t1);
			}
			/// <summary>
			/// Each wall axis becomes one quad shell from the axis up to the wall height, with
			/// corners snapped through dr. The shell is attached to the wall and given id -1.
			/// </summary>
			internal void CreateWallSurfaces(IfcStructuralAnalysisModel ssm, PlaneDetectionContext dr, Rhino.Geometry.Transform modelTransform, double tol)
			{
				double height = 0, thickness = 0, offset = 0;
				bool alongX = true;
				IfcStructuralSurfaceMemberTypeEnum ssmt = IfcStructuralSurfaceMemberTypeEnum.SHELL;
				foreach (IfcWall wall in Walls)
				{
					// GetAxisCurve fills height, offset, thickness and direction for the current
					// wall through the ref arguments.
					Curve crv = wall.GetAxisCurve(ref height, ref offset, ref thickness, ref alongX, tol);
					if (crv != null)
					{
						crv.Transform(modelTransform);
						IfcMaterial im = wall.Material();
						IfcCartesianPoint start = dr.GetOrCreatePointAt(crv.PointAtStart);
						IfcCartesianPoint end = dr.GetOrCreatePointAt(crv.PointAtEnd);
						IfcCartesianPoint c4 = dr.GetOrCreatePointAt(end.Location + height * Vector3d.ZAxis);
						IfcCartesianPoint c3 = dr.GetOrCreatePointAt(start.Location + height * Vector3d.ZAxis);
						IfcFaceOuterBound bound = new IfcFaceOuterBound(new IfcPolyLoop(new List<IfcCartesianPoint>() { start, end, c4, c3 }), true);
						wall.AddMember(new IfcStructuralSurfaceMember(ssm, new IfcFace(bound), ssmt, thickness, im, -1));
					}
				}
			}
			/// <summary>
			/// The longer side of the fitted rectangle gives the strip direction and the shorter
			/// side the thickness. For example, a 3.0 × 0.2 rectangle runs from centre -1.5X to
			/// centre +1.5X and is 0.2 thick. The run is then cut at the levels crossed.
			/// </summary>
			private void CreateWallStrips(IfcElement element, Plane plane, Rectangle3d rect, double length, IfcStructuralAnalysisModel ssm, PlaneDetectionContext dr, List<ProjectionPlaneCurve> planes, IfcMaterial material)
			{
				Point3d start = Point3d.Origin;
				Point3d end = Point3d.Origin;
				double thickness = rect.Y.Length;
				double vtol = dr.Options.VerticalTolerance;
				if (rect.X.Length > rect.Y.Length)
				{
					Vector3d half = rect.X.Length / 2 * Vector3d.XAxis;
					start = rect.Center - half;
					end = rect.Center + half;
				}
				else
				{
					Vector3d half = rect.Y.Length / 2 * Vector3d.YAxis;
					start = rect.Center - half;
					end = rect.Center + half;
					thickness = rect.X.Length;
				}
				IfcCartesianPoint p1 = dr.GetOrCreatePointAt(plane.PointAt(start.X, start.Y));
				IfcCartesianPoint p2 = dr.GetOrCreatePointAt(plane.PointAt(end.X, end.Y));
				List<double> levels = new List<double>() { plane.OriginZ };
				if (dr.Options.SplitMembersToElements && planes.Count > 0)
				{
					int i = 0;
					// Skips levels more than vtol below the base, then collects levels up to vtol
					// above the top whose region contains the element origin in plan.
					while (i < planes.Count && planes[i].Plane.OriginZ + vtol < plane.OriginZ)
						i++;
					for (; i < planes.Count && planes[i].Plane.OriginZ - vtol < plane.OriginZ + length; i++)
					{
						if (planes[i].IsWithinTolerance(new Point3d(plane.OriginX, plane.OriginY, planes[i].Plane.OriginZ)))
							levels.Add(planes[i].Plane.OriginZ);
					}
				}
				IfcStructuralSurfaceMemberTypeEnum ssmt = IfcStructuralSurfaceMemberTypeEnum.SHELL;
				// The top is appended as the last level. A gap under vtol is skipped without
				// moving previousLevel, so levels 0, 0.1, 3 with vtol 0.5 give one strip 3 high.
				levels.Add(plane.OriginZ + length);
				double previousLevel = levels[0];
				for (int i = 1; i < levels.Count; i++)
				{
					double height = levels[i] - previousLevel;
					if (height < vtol)
						continue;
					IfcCartesianPoint p3 = dr.GetOrCreatePointAt(p2.Location + height * Vector3d.ZAxis);
					IfcCartesianPoint p4 = dr.GetOrCreatePointAt(p1.Location + height * Vector3d.ZAxis);
					IfcFaceOuterBound bound = new IfcFaceOuterBound(new IfcPolyLoop(new List<IfcCartesianPoint>() { p1, p2, p3, p4 }), true);
					element.AddMember(new IfcStructuralSurfaceMember(ssm, new IfcFace(bound), ssmt, thickness, material, -1));
					// The top corners become the next strip's bottom, so stacked strips share
					// nodes.
					p1 = p4;
					p2 = p3;
					previousLevel = levels[i];
				}
			}
			/// <summary>
			/// Columns are built from the lowest upwards.
			/// </summary>
			internal virtual void CreateColumns(IfcStructuralAnalysisModel ssm, IfcObjectDefinition.SolidsData data, Rhino.Geometry.Transform modelTransform, double tol)
			{
				foreach (MemberCandidate column in Columns.OrderBy(x => x.Element.GetBoundingBox(false, tol).Min.Z))
					CreateMemberFromProfile(column.Element, column.Profile.mProfile, new Line(column.Curve.PointAtStart, column.Curve.PointAtEnd), column.Orientation, ssm, data);
			}
			/// <summary>
			/// The plane has its origin at the base, X = orientation × axis, and Y perpendicular to
			/// both; its Y axis becomes the bar orientation. Profiles more than 4:1 become wall
			/// strips. Other arbitrary profiles are replaced by their fitted rectangle, and hollow
			/// rectangles are kept as they are.
			/// </summary>
			internal void CreateMemberFromProfile(IfcElement element, IfcProfileDef profile, Line line, Vector3d orientation, IfcStructuralAnalysisModel ssm, IfcObjectDefinition.SolidsData data)
			{
				double ratio = 4;
				double tol = profile.ModelContext.Tolerance;
				Vector3d xAxis = Vector3d.CrossProduct(orientation, line.To - line.From);
				PlaneDetectionContext dr = data.DetectionContext;
				Plane plane = new Plane(line.From, xAxis, Vector3d.CrossProduct(line.From - line.To, xAxis));
				List<ProjectionPlaneCurve> planes = dr.GetAllProjectionPlanes();
				IfcRectangleProfileDef rectangle = profile as IfcRectangleProfileDef;
				IfcMaterial material = element.Material();
				if (rectangle == null)
				{
					IfcArbitraryClosedProfileDef arbitrary = profile as IfcArbitraryClosedProfileDef;
					if (arbitrary != null)
					{
						Rectangle3d rect = arbitrary.FitRectangle(tol);
						if (rect.IsValid)
						{
							// For example, 1.0 × 0.2 gives 1.0 > 0.8 and so strips, while 0.6 ×
							// 0.2 gives a bar with a 0.6 × 0.2 rectangle profile.
							if (rect.X.Length > ratio * rect.Y.Length || rect.Y.Length > ratio * rect.X.Length)
							{
								CreateWallStrips(element, plane, rect, line.Length, ssm, dr, planes, material);
								return;
							}
							profile = new IfcRectangleProfileDef(profile.ModelContext, "", rect.X.Length, rect.Y.Length);
						}
					}
				}
				else if (!(rectangle is IfcRectangleHollowProfileDef))
				{
					if (rectangle.XDim > rectangle.YDim * ratio || rectangle.YDim > rectangle.XDim * ratio)
					{
						Rectangle3d rect = new Rectangle3d(Plane.WorldXY, new Point3d(-rectangle.XDim / 2, -rectangle.YDim / 2, 0), new Point3d(rectangle.XDim / 2, rectangle.YDim / 2, 0));
						CreateWallStrips(element, plane, rect, line.Length, ssm, dr, planes, material);
						return;
					}
				}
				IfcMaterialProfile materialProfile = null;
				foreach (IfcMaterialProfile mp in data.MaterialProfiles)
				{
					if (mp.Profile.IsEquivalentTo(profile, tol))
					{
						// A material profile is reused only if the profiles are equivalent and
						// either both materials are null or their names match, ignoring case.
						if ((material == null && mp.Material == null) || (material != null && mp.Material != null && string.Compare(material.Name, mp.Material.Name, true) == 0))
						{
							materialProfile = mp;
							break;
						}
					}
				}
				if (materialProfile == null)
				{
					// An unnamed profile gets a string-table prefix followed by its step id. The
					// new material profile's name joins the material name, a string-table
					// separator and the profile name.
					if (string.IsNullOrEmpty(profile.Name))
						profile.Name = StringTable.GetString(92688) + profile.StepId.ToString();
					materialProfile = new IfcMaterialProfile((material == null ? "" : material.Name + StringTable.GetString(92721)) + profile.Name, material, profile);
					data.MaterialProfiles.Add(materialProfile);
				}
				Point3d start = line.From, end = line.To;
				double planDistance = new Point3d(start.X, start.Y, 0).DistanceTo(new Point3d(end.X, end.Y, 0));
				double vtol = dr.Options.VerticalTolerance;
				double seekTol = dr.Options.NodeSeekTolerance;
				// Ends more than seekTol apart in plan make an inclined member: one bar between
				// the snapped end nodes, or none if both ends snap to the same node.
				if (planDistance > seekTol)
				{
					IfcStructuralPointConnection startNode = ssm.FindOrCreatePointCore(start, null, seekTol, -1, dr, new List<int>());
					IfcStructuralPointConnection endNode = ssm.FindOrCreatePointCore(end, null, seekTol, -1, dr, new List<int>());
					if (startNode.StepId != endNode.StepId)
						element.AddMember(new IfcStructuralCurveMember(ssm, startNode, null, endNode, null, materialProfile, plane.YAxis, -1));
					return;
				}
				// The top is snapped only for its side effect of registering the point. Every node
				// uses the base's plan x and y, so the column stays plumb.
				IfcCartesianPoint basePoint = dr.GetOrCreatePointAt(line.From);
				dr.GetOrCreatePointAt(line.To);
				double x = basePoint.Location.X;
				double y = basePoint.Location.Y;
				List<double> levels = new List<double>() { line.FromZ };
				if (dr.Options.SplitMembersToElements && planes.Count > 0)
				{
					int i = 0;
					while (i < planes.Count && planes[i].Plane.OriginZ + vtol < line.FromZ)
						i++;
					for (; i < planes.Count && planes[i].Plane.OriginZ - vtol < line.ToZ; i++)
					{
						if (planes[i].IsWithinTolerance(new Point3d(x, y, planes[i].Plane.OriginZ)))
							levels.Add(planes[i].Plane.OriginZ);
					}
				}
				// For example, a column from 0 to 6 with levels 0, 3 and 6 and vtol 0.5 gives 0,
				// 0, 3, 6 and then 6. Near-duplicates are skipped, which leaves bars 0–3 and 3–6.
				levels.Sort();
				levels.Add(line.ToZ);
				Point3d previous = new Point3d(x, y, line.FromZ);
				IfcStructuralPointConnection previousNode = ssm.FindOrCreatePointCore(previous, null, vtol, -1, dr, new List<int>());
				for (int i = 1; i < levels.Count; i++)
				{
					Point3d pt = new Point3d(x, y, levels[i]);
					if (pt.DistanceTo(previous) < vtol)
						continue;
					IfcStructuralPointConnection node = ssm.FindOrCreatePointCore(pt, null, vtol, -1, dr, new List<int>());
					// Points that snap to the previous node make no bar.
					if (node.StepId == previousNode.StepId)
						continue;
					element.AddMember(new IfcStructuralCurveMember(ssm, previousNode, null, node, null, materialProfile, plane.YAxis, -1));
					previousNode = node;
					previous = pt;
				}
			}
			/// <summary>
			/// Braces are processed last, so their wider search radius can find nodes the other
			/// members have already made.
			/// </summary>
			internal void CreateAllMembers(IfcStructuralAnalysisModel ssm, IfcObjectDefinition.SolidsData data, Rhino.Geometry.Transform modelTransform)
			{
				analyzeIfcLineData(Beams, ssm, data, modelTransform);
				analyzeIfcLineData(Girders, ssm, data, modelTransform);
				analyzeIfcLineData(Restraints, ssm, data, modelTransform);
				analyzeIfcLineData(Braces, ssm, data, modelTransform);
			}

			/// <summary>
			/// For each candidate, the ends are snapped and the line is rebuilt between the snapped
			/// points. The sorted split parameters are applied to that line, so split points shift
			/// with the snap. Bars join consecutive distinct nodes.
			/// </summary>
			protected internal virtual void analyzeIfcLineData(List<MemberCandidate> collection, IfcStructuralAnalysisModel ssm, IfcObjectDefinition.SolidsData data, Rhino.Geometry.Transform modelTransform)
			{
				PlaneDetectionContext rd = data.DetectionContext;
				foreach (MemberCandidate candidate in collection)
				{
					IfcElement member = candidate.Element;
					Line ln = new Line(candidate.Curve.PointAtStart, candidate.Curve.PointAtEnd);
					double searchtol = candidate.IsBrace ? rd.Options.BraceNodeSeekTolerance : rd.Options.NodeSeekTolerance;
					IfcCartesianPoint start = rd.GetOrCreatePointAt(ln.From);
					IfcCartesianPoint end = rd.GetOrCreatePointAt(ln.To);
					ln = new Line(start.Location, end.Location);
					List<Point3d> pts = new List<Point3d>() { ln.From };
					if (rd.Options.SplitMembersToElements)
					{
						List<double> parameters = new List<double>();
						parameters.AddRange(candidate.Parameters);
						parameters.Sort();
						if (parameters.Count > 0)
						{
							if (ln.PointAt(parameters[0]).DistanceTo(ln.From) < searchtol)
								parameters.RemoveAt(0);
						}
						if (parameters.Count > 0)
						{
							if (ln.PointAt(parameters[parameters.Count - 1]).DistanceTo(ln.To) < searchtol)
								parameters.RemoveAt(parameters.Count - 1);
						}
						foreach (double d in parameters)
							pts.Add(ln.PointAt(d));
					}
					pts.Add(ln.To);
					IfcStructuralPointConnection sp1 = ssm.FindOrCreatePointCore(pts[0], null, searchtol, -1, rd, new List<int>());
					Point3d ptj = pts[0];
					for (int i = 1; i < pts.Count; i++)
					{
						Point3d p = pts[i];
						// Points closer than searchtol to the last used point are skipped, and ptj
						// moves only when a bar is made.
						if (p.DistanceTo(ptj) >= searchtol)
						{
							IfcStructuralPointConnection sp2 = ssm.FindOrCreatePointCore(pts[i], null, searchtol, -1, rd, new List<int>());
							if (sp2.StepId != sp1.StepId)
							{
								member.AddMember(new IfcStructuralCurveMember(ssm, sp1, null, sp2, null, candidate.Profile, candidate.Orientation, -1));
								sp1 = sp2;
								ptj = p;
							}
						}
					}
				}
			}
			/// <summary>
			/// Each slab builds its own analytical model, sharing the detection context so its
			/// nodes merge with the rest.
			/// </summary>
			internal virtual void CreateSlabs(IfcStructuralAnalysisModel ssm, IfcObjectDefinition.SolidsData data, Rhino.Geometry.Transform modelTransform, double tol)
			{
				foreach (IfcSlab ifs in Slabs)
					ifs.CreateAnalyticModel(ssm, data.DetectionContext, modelTransform, tol);
			}
		}
		#endregion
		/// <summary>
		/// A plane with an optional boundary curve that limits the region where snapping applies.
		/// </summary>
		public class ProjectionPlaneCurve
		{
			internal Plane Plane;
			Curve mCurve;
			internal double InPlaneTolerance = 1 / 1000.0;
			internal double OutPlaneTolerance = 1 / 1000.0;
			public ProjectionPlaneCurve() { }
			/// <summary>
			/// This form uses one tolerance both across and within the plane, and has no boundary
			/// curve.
			/// </summary>
			public ProjectionPlaneCurve(Plane plane, double tol) { Plane = plane; InPlaneTolerance = OutPlaneTolerance = tol; }
			public ProjectionPlaneCurve(Plane plane, Curve curve, double inPlaneTol, double outPlaneTol) : this(plane, curve, inPlaneTol)
			{
				OutPlaneTolerance = outPlaneTol;
			}
			public ProjectionPlaneCurve(Plane plane, Curve curve, double inPlaneTol)
			{
				Plane = plane;
				InPlaneTolerance = OutPlaneTolerance = inPlaneTol;
				mCurve = curve;
			}
			/// <summary>
			/// The point must lie within OutPlaneTolerance of the plane. With no curve that is
			/// enough. Otherwise its projection must be inside the curve or on it within
			/// InPlaneTolerance.
			/// </summary>
			internal bool IsWithinTolerance(Point3d pt)
			{
				Point3d pt2 = Plane.ClosestPoint(pt);
				if (pt2.DistanceTo(pt) > OutPlaneTolerance)
					return false;
				if (mCurve == null)
					return true;
				PointContainment pc = mCurve.Contains(pt2, Plane, InPlaneTolerance);
				return (pc == PointContainment.Coincident || pc == PointContainment.Inside);
			}

		}
		#endregion Functions
	}
}
