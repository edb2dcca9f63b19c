/*
 * Hidden Grasshopper component with Enabled, Model and FilePath inputs and a single Log output.
 * Unlike the main IFC export component, its FilePath input is registered without a default value,
 * and it offers no zip, IFC4 or compliance options.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;



namespace ZenviNia
{
    public class valroLixExportKarambaSS : GH_Component
    {
        /// <summary>
        /// Uses the same names as valroLixExportKaramba but has its own ComponentGuid, so the two stay
        /// separate.
        /// </summary>
        public valroLixExportKarambaSS() : base("telviRaExport", "telviRaIFC", "Export Karamba model to IFC", telviRaDetect.category, telviRaDetect.subcategory) { Hidden = true; }

        /// <summary>
        /// Hidden exposure keeps it off the toolbar while documents that already contain it can
        /// still load it.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Enabled", "E", "Enabled", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("Model", "M", "Karamaba Model", GH_ParamAccess.item);
            pManager.AddTextParameter("FilePath", "F", "FilePath for generated file", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Log", "L", "Log", GH_ParamAccess.item);
        }

        /// <summary>
        /// This GUID is what keeps saved instances bound to this class rather than to
        /// valroLixExportKaramba.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{80ABA34B-CF56-468C-B8FA-5E76330F10FB}"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.SSI_IFC; } }
    }
}
