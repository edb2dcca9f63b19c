/*
 * Grasshopper component that writes a Karamba model to an IFC or zipped IFC file when its Enabled
 * input is true. SolveInstance first asks telviRaDetect which Karamba generation is present, then
 * resolves the output path from the FilePath input or the saved document's location. It then
 * builds ExportOptions from the inputs plus the Vertical As Columns menu setting, and calls the
 * export method that matches the detected generation. The menu setting lives in mVerticalColumns
 * and is saved with the document through Write and Read.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using ZenviNia.Structure;
using ZenviNia.Ifc;
using System.Windows.Forms;
using System.IO;

namespace ZenviNia
{
    public class valroLixExportKaramba : GH_Component
    {
        /// <summary>
        /// Flipped from the context menu and persisted under the key VerticalColumns; feeds
        /// ExportOptions.GenerateVerticalColumns on every export.
        /// </summary>
        bool mVerticalColumns = true;
        public valroLixExportKaramba() : base("telviRaExport", "telviRaIFC", "Export Karamba model to IFC", telviRaDetect.category, telviRaDetect.subcategory){ Hidden = true; }
        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Enabled", "E", "Enabled", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("Model", "M", "Karamaba Model", GH_ParamAccess.item);
            pManager.AddBooleanParameter("IFC4", "I", "IFC4, IFC2x3 if false", GH_ParamAccess.item, true);
            pManager.AddTextParameter("FilePath", "F", "Optional FilePath for generated file, else gh document name used", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Zip", "Z", "Create ifczip, normal ifc file can be extracted by changing extension to .zip", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Compliant", "C", "Compliant IFC file, else advanced enhancements used by ZenviNia", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Log", "L", "Log", GH_ParamAccess.item);
        }

        /// <summary>
        /// The Log output reads Disabled unless Enabled is true; otherwise it holds the export
        /// result, Succeeded or Failed.
        /// </summary>
        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            bool enabled = false;
            bool ifc4 = true;
            bool zip = false;
            string path = "";
            string log = "Disabled";
            GH_Document doc = OnPingDocument();
            // Supplies both the default folder and the default file name; it is empty when the
            // document has never been saved, which the default-path branch checks before using it.
            string ghFilePath = doc.FilePath;
            if(DA.GetData(0, ref enabled) && enabled)
            {
                log = "";
                KarambaReference kRef = telviRaDetect.CheckKaramba(ref log);
                // CheckKaramba leaves log empty only for a supported Karamba; otherwise the error
                // is shown and the method returns before SetData, so the Log output gets nothing
                // this solve.
                if (!string.IsNullOrEmpty(log))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, log);
                    return;
                }
                DA.GetData(4, ref zip);
                bool compliant = true;
                DA.GetData(2, ref ifc4);
                DA.GetData(5, ref compliant);
                // FilePath defaults to an empty string, so GetData normally succeeds, and an empty
                // value means derive the file from the document.
                if (DA.GetData(3, ref path))
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        if (string.IsNullOrEmpty(ghFilePath))
                            throw (new Exception("GH Document not saved, please do so or define file path"));
                        // Example: a document saved as C:\proj\frame.gh with an empty FilePath
                        // gives C:\proj\frame.ifc.
                        path = Path.Combine(Path.GetDirectoryName(ghFilePath), Path.GetFileNameWithoutExtension(ghFilePath) + ".ifc");
                    }
                    else if (Directory.Exists(path))
                        path = Path.Combine(path, Path.GetFileNameWithoutExtension(ghFilePath) + ".ifc");
                    // A FilePath naming an existing folder gets the document name appended, e.g.
                    // D:\out with frame.gh becomes D:\out\frame.ifc; any other value is used as
                    // given. The parent folder must already exist, since nothing here creates it.
                    string directory = Path.GetDirectoryName(path);
                    if (!Directory.Exists(directory))
                        throw (new Exception("Directory not found! " + directory));

                    Grasshopper.Kernel.Types.IGH_GeometricGoo karamba = null;
                    if (DA.GetData(1, ref karamba))
                    {
                        ExportOptions exportOptions = new ExportOptions() { IFC4 = ifc4, Compliant = compliant, GenerateVerticalColumns = mVerticalColumns}; ;
                        // Zip appends zip to the whole path, so frame.ifc becomes frame.ifczip; a
                        // path without the .ifc extension just gets zip added to its end.
                        path += ((zip) ? "zip" : "");
                        // Each branch ends in the same telviRa.exportKarambaToFile call with the
                        // same arguments; the branch only follows the detected generation.
                        if (kRef == KarambaReference.Latest)
                            log = ExportKaramba(karamba, path, exportOptions);
                        else if (kRef == KarambaReference.Penultimate)
                            log = ExportKarambaPenultimate(karamba, path, exportOptions);
                        else if (kRef == KarambaReference.Antepenultimate)
                            log = ExportKarambaAntepenultimate(karamba, path, exportOptions);
                        else if (kRef == KarambaReference.Preantepenultimate)
                            log = ExportKarambaPreantepenultimate(karamba, path, exportOptions);
                    }
                }
            }
            DA.SetData(0, log);
        }
        public override Guid ComponentGuid { get { return new Guid("{B3CCED28-8BA0-4498-8209-2CAB160684EF}"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.SSI_IFC; } }
        /// <summary>
        /// Turns the boolean from telviRa.exportKarambaToFile into the Succeeded or Failed text
        /// that becomes the Log output.
        /// </summary>
        private string ExportKaramba(Grasshopper.Kernel.Types.IGH_GeometricGoo karamba, string path, ExportOptions exportOptions)
        {
            bool bSucceeded = telviRa.exportKarambaToFile(karamba, exportOptions, path);
            return (bSucceeded) ? "Succeeded" : "Failed";
        }
        private string ExportKarambaPenultimate(Grasshopper.Kernel.Types.IGH_GeometricGoo karamba, string path, ExportOptions exportOptions)
        {
            bool bSucceeded = telviRa.exportKarambaToFile(karamba, exportOptions, path);
            return (bSucceeded) ? "Succeeded" : "Failed";
        }

        private string ExportKarambaAntepenultimate(Grasshopper.Kernel.Types.IGH_GeometricGoo karamba, string path, ExportOptions exportOptions)
        {
            bool bSucceeded = telviRa.exportKarambaToFile(karamba, exportOptions, path);
            return (bSucceeded) ? "Succeeded" : "Failed";
        }

        private string ExportKarambaPreantepenultimate(Grasshopper.Kernel.Types.IGH_GeometricGoo karamba, string path, ExportOptions exportOptions)
        {
            bool bSucceeded = telviRa.exportKarambaToFile(karamba, exportOptions, path);
            return (bSucceeded) ? "Succeeded" : "Failed";
        }
        #region Additional
        /// <summary>
        /// Adds a checked menu item that mirrors mVerticalColumns; clicking it calls ToggleColumns.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Vertical As Columns", new EventHandler(ToggleColumns), true, mVerticalColumns);
        }
        /// <summary>
        /// Only flips the flag and asks for no new solution, so the change takes effect the next
        /// time the component solves.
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
        /// When the key is absent from the stored document, mVerticalColumns keeps its current
        /// value, which is true for a new instance.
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
