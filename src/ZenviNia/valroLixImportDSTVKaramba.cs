/*
 * Registers a hidden Grasshopper component in the import subcategory that takes a DSTV file path
 * as text. It offers seven list outputs in this order: points, elements, supports, loads,
 * sections, materials and joints.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ZenviNia
{
    public class valroLixImportDSTVKaramba : GH_Component
    {
        public valroLixImportDSTVKaramba() : base("ggDSTVToKaramba", "ggDSTVToKaramba", "Import DSTV model into Karamba", telviRaDetect.category, telviRaDetect.subcategoryImport) { Hidden = true; }
        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "P", "FilePath", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points", GH_ParamAccess.list);
            pManager.AddGenericParameter("Elements", "E", "Elements", GH_ParamAccess.list);
            // Supports and Sections share the nickname S, so code reading these outputs must go by
            // index: 2 for supports, 4 for sections.
            pManager.AddGenericParameter("Supports", "S", "Supports", GH_ParamAccess.list);
            pManager.AddGenericParameter("Loads", "L", "Loads", GH_ParamAccess.list);
            pManager.AddGenericParameter("Sections", "S", "Sections", GH_ParamAccess.list);
            pManager.AddGenericParameter("Materials", "M", "Materials", GH_ParamAccess.list);
            pManager.AddGenericParameter("Joints", "J", "Joints", GH_ParamAccess.list);
        }

        /// <summary>
        /// Fixed GUID that saved documents use to find this component.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{9EB13768-7FEA-4420-BEEC-6F75DB7D4C20}"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.props; } }
    }
}
