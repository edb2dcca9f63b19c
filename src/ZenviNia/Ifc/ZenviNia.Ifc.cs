/*
 * Provides static entry points for opening IFC files, picking paths through file dialogs and
 * comparing two IFC files. OpenModel and DiffIFC check the license before anything else. Both fall
 * back on SeekOpenPath, which uses SeekPaths, when they need a path. DiffIFC ends by writing the
 * difference to a path chosen through SeekSavePath.
 */
using System;

namespace ZenviNia.Ifc
{
	public class UtilityIFC
	{
		internal static bool UseDefaultFilter = false;
		/// <summary>
		/// Open dialogs use this string-table filter; save dialogs use the literal filter from
		/// GetIfcFileFilter.
		/// </summary>
		private static string fileFilter = StringTable.hdl(70291);

		internal double ScaleFactor = 1;
		internal UtilityIFC()
		{
		}
		internal UtilityIFC(ReleaseVersion release, Boolean skel)
		{
		}
		/// <summary>
		/// Without a filename the user is asked for one, and cancelling returns null instead of a
		/// context.
		/// </summary>
		public static IfcContext OpenModel(string filename)
		{
			LicenseChecker.LicenseStatus status = LicenseChecker.Instance.CheckLicense();
			if(status != LicenseChecker.LicenseStatus.Licensed)
				throw new Exception(StringTable.hdl(68822));
			string fileString = filename;
			if(string.IsNullOrEmpty(fileString))
				fileString = SeekOpenPath();
			if(string.IsNullOrEmpty(fileString))
				return null;
			DatabaseIfc db = new DatabaseIfc(fileString);
			return db.Context;
		}
		internal static string GetIfcFileFilter()
		{
			// Entries alternate between description and pattern; the first entry matches .ifc,
			// .ifczip and .ifcxml together.
			return "BIM (*.ifc; *.ifczip,*.ifcxml)|*.ifc;*.ifczip;*.ifcxml|ifcXML (*.ifcxml)|*.ifcxml|ifcZIP (*.ifczip)|*.ifczip|IFC (*.ifc)|*.ifc|STEP file (*.step)|*.step";
		}
		public static Rhino.UI.SaveFileDialog SaveIFCDialog()
		{
			return new Rhino.UI.SaveFileDialog() { Filter = UtilityIFC.GetIfcFileFilter()};
		}
		public static string SeekSavePath()
		{
			var gSaveDialog = SaveIFCDialog();
			// The while acts as an if: a confirmed dialog returns its file name and a cancelled
			// one returns an empty string.
			while(gSaveDialog.ShowSaveDialog())
				return gSaveDialog.FileName;
			return "";
		}
		public static string[] SeekFiles()
		{
			// Unlike SeekPaths, this dialog has no owner window and always allows multiple
			// selection; cancelling returns null.
			System.Windows.Forms.OpenFileDialog gOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			gOpenFileDialog.CheckFileExists = true;
			gOpenFileDialog.Filter = fileFilter;
			gOpenFileDialog.Multiselect = true;
			if (gOpenFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return null;
			return gOpenFileDialog.FileNames;
		}
		public static string SeekOpenPath()
		{
			var paths = SeekPaths(false, fileFilter);
			// A cancel (null) and an empty selection both give an empty string; otherwise the
			// first chosen path is returned.
			while(paths != null)
				if(paths.Length == 0)
					break;
				else
					return paths[0];
			return "";
		}
		public static string[] SeekOpenPaths()
		{
			return SeekPaths(true, fileFilter);
		}
		internal static string SeekOpenPathWithFilter(string filter)
		{
			var paths = SeekPaths(false, filter);
			while(paths != null)
				if(paths.Length == 0)
					break;
				else
					return paths[0];
			return "";
		}
		internal static string[] SeekPaths(bool multiselect, string filter)
		{
			System.Windows.Forms.OpenFileDialog gOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			gOpenFileDialog.CheckFileExists = true;
			gOpenFileDialog.Filter = filter;

			gOpenFileDialog.Multiselect = multiselect;
			System.Windows.Forms.DialogResult result;
			// When valleBex.MainWindow is non-null, the dialog is shown modal to it.
			System.Windows.Forms.IWin32Window parent = valleBex.MainWindow;
			if (parent != null)
				result = gOpenFileDialog.ShowDialog(parent);
			else
				result = gOpenFileDialog.ShowDialog();
			if (result != System.Windows.Forms.DialogResult.OK)
				return null;
			return gOpenFileDialog.FileNames;
		}
		/// <summary>
		/// Asks for a reference file and then a revised one, loads both, and stores in diff the
		/// difference of revised against reference. Returns false on any cancel or failure. Returns
		/// true when no difference is found or after writing the difference file.
		/// </summary>
		public static bool DiffIFC(ref DatabaseIfc revised, ref DatabaseIfc diff)
		{
			LicenseChecker.LicenseStatus status = LicenseChecker.Instance.CheckLicense();
			if(status != LicenseChecker.LicenseStatus.Licensed)
				throw new Exception(StringTable.hdl(68782));
			valleBex.printMessage("Set the reference design before generation, set the revised design after generation.");
			valleBex.printMessage(StringTable.hdl(68889));
			string referencePath = SeekOpenPath();
			if(string.IsNullOrEmpty(referencePath))
				return false;
			valleBex.printMessage("the revised file is generated during comparison");
			string revisedPath = SeekOpenPath();
			if(string.IsNullOrEmpty(revisedPath))
				return false;
			DatabaseIfc dbRef = new DatabaseIfc(referencePath);
			DatabaseIfc dbRevised = new DatabaseIfc(revisedPath);
			if(dbRef == null || dbRevised == null)
			{
				valleBex.printMessage("No database generated");
				return false;
			}
			IfcContext contextRef = dbRef.Context;
			IfcContext contextRevised = dbRevised.Context;
			if(contextRef == null || contextRevised == null)
			{
				valleBex.printMessage("No context generated");
				return false;
			}
			IfcOwnerHistory ohRef = contextRef.OwnerHistory;
			IfcOwnerHistory ohRevised = contextRevised.OwnerHistory;
			// For example, if the reference file was created later than the revised one, the user
			// is asked and on Yes the two databases are swapped before comparing.
			if(ohRef != null && ohRevised != null && ohRef.CreationDate > ohRevised.CreationDate)
			{
				if(System.Windows.Forms.MessageBox.Show("Are revised and reference the wrong way around", "", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
				{
					DatabaseIfc tmp = dbRef;
					dbRef = dbRevised;
					dbRevised = tmp;
				}
			}

			// revised is set before the difference is computed, so the caller gets it even when
			// the comparison throws.
			revised = dbRevised;
			try
			{ diff = dbRevised.CalculateDiff(dbRef); }
			catch(Exception x)
			{
				valleBex.printMessage(x.Message);
				return false;
			}
			// When there is no difference, nothing is written and no save dialog appears.
			if(diff == null)
			{
				valleBex.printMessage("No differences found");
				return true;
			}
			// Cancelling the save dialog returns false, although revised and diff are already
			// filled.
			var fileString = SeekSavePath();
			if(string.IsNullOrEmpty(fileString))
				return false;
			diff.WriteFile(fileString);
			return true;
		}
	}
}
