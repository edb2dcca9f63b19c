/*
 * Declares a hidden Grasshopper component, filed under the import subcategory. It takes one text
 * item holding an IFC profile description and offers a list output for sections. What is defined
 * here is its registration: inputs, outputs, tab group, icon and a fixed component GUID.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using ZenviNia.Structure;
using ZenviNia.Ifc;
using System;
using System.Runtime.Remoting.Metadata.W3cXsd2001;

namespace ZenviNia
{
    public class valroLixConvertProfile : GH_Component
    {
        public valroLixConvertProfile() : base("ggProfileToKaramba", "ggProfileToKaramba", "Import gg Profile into Karamba", telviRaDetect.category, telviRaDetect.subcategoryImport) { Hidden = true; }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Profile", "P", "ProfileDescription in IFC format", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Section", "S", "Section", GH_ParamAccess.list);
        }

        /// <summary>
        /// Grasshopper matches saved documents to this component through this GUID, so changing it
        /// would orphan instances in existing definitions.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{073F374F-7019-42A0-8C6C-2BFD047185ED}"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.props; } }
    }
}
