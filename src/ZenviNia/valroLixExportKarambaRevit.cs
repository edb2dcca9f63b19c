/*
 * Grasshopper component labelled as a Karamba-to-Revit export. When enabled, its solve confirms a
 * supported Karamba install through telviRaDetect and then reports the error Must be running Rhino
 * Inside Revit. It carries the same Vertical As Columns menu toggle as the IFC export component,
 * persisted under the same VerticalColumns key.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;


namespace ZenviNia
{
    public class valroLixExportKarambaRevit : GH_Component
    {
        bool mVerticalColumns = true;
        public valroLixExportKarambaRevit() : base("telviRaExportRevit", "telviRaRevit", "Rhino Inside Revit Only.  Export Karamba model to Revit", telviRaDetect.category, telviRaDetect.subcategory){ Hidden = true; }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Enabled", "E", "Enabled", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("Model", "M", "Karamaba Model", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Log", "L", "Log", GH_ParamAccess.item);
        }

        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            // Log stays Disabled unless Enabled is true; any exception thrown inside is caught and
            // its message plus stack trace become the log.
            string log = "Disabled";
            try
            {
                bool enabled = false;
                if(DA.GetData(0, ref enabled) && enabled)
                {
                    log = "";
                    // The returned KarambaReference is not kept; only whether log comes back empty
                    // matters, and on failure the method returns before SetData.
                    telviRaDetect.CheckKaramba(ref log);
                    if (!string.IsNullOrEmpty(log))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, log);
                        return;
                    }
                    // Reached after a successful check, with log still empty, so the Log output
                    // becomes an empty string.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Must be running Rhino Inside Revit!");
                }
            }
            catch (Exception e) { log = e.Message + " " + e.StackTrace; }
            DA.SetData(0, log);
        }
        public override Guid ComponentGuid { get { return new Guid("{D3FB714B-979B-4704-A0A1-CAAE45C57526}"); } }
        protected override Bitmap Icon { get { return Properties.Resources.SSI_IFC; } }

        #region Additional
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Vertical As Columns", new EventHandler(ToggleColumns), true, mVerticalColumns);
        }
        /// <summary>
        /// Flips the flag only; the change is written out with the document by Write.
        /// </summary>
        protected void ToggleColumns(object sender, EventArgs e)
        {
            mVerticalColumns = !mVerticalColumns;
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("VerticalColumns", mVerticalColumns);
            return base.Write(writer);
        }
        /// <summary>
        /// A missing VerticalColumns key leaves mVerticalColumns at its current value.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            bool verticalColumns = false;
            if (reader.TryGetBoolean("VerticalColumns", ref verticalColumns))
                mVerticalColumns = verticalColumns;
            return base.Read(reader);
        }
        #endregion
    }
}
