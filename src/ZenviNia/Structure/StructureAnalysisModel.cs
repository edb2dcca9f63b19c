/*
 * Holds the settings of a structural analysis model. The tolerance is passed up to StructureModel,
 * and the model also carries title information and options for baking output. Those options
 * include an optional clipboard text buffer and a scratch text buffer. SolveOptions holds no
 * settings.
 */
using System.Text;

namespace ZenviNia.Structure
{
   public class StructureAnalysisModel : StructureModel
   {
      internal bool IsUpdated;
      internal ModelInformation Information = new ModelInformation();
      internal bool IsActive = true;
      internal int FormatVersion = 1;
      /// <summary>
      /// The default tolerance is 0.001.
      /// </summary>
      internal StructureAnalysisModel() : this(0.001) { }
      /// <summary>
      /// StructureModel takes this tolerance and also assigns a new ModelId from its static
      /// counter, so every construction uses up one id.
      /// </summary>
      internal StructureAnalysisModel(double tolerance) : base(tolerance) { }
      #region ModelInformation Class
      public class ModelInformation
      {
         public string Title { get { return title; } set { title = value; } }
         public string SubTitle { get { return subTitle; } set { subTitle = value; } }
         public string JobNumber { get { return jobNumber; } set { jobNumber = value; } }
         /// <summary>
         /// These start as empty strings, so the properties return "" rather than null until they
         /// are set; the setters accept null.
         /// </summary>
         private string title = "";
         private string subTitle = "";
         private string jobNumber = "";
         public ModelInformation()
         {
         }
      }
      #endregion
      public class BakeOptions
      {

         /// <summary>
         /// The four-argument constructor leaves this false; only the copy constructor carries a
         /// value over.
         /// </summary>
         public bool PlaceInClipboard = false;
         public bool ComBake { get { return _mComBake; } set { _mComBake = value; } }
         private bool _mComBake = false;

         public bool BakeAll = true;
         public bool NewFile = true;
         public string DocumentPath = "";
         public string TemplatePath = "";
         internal System.Text.StringBuilder ClipboardBuffer = null;
         /// <summary>
         /// Every constructor ends with a fresh, empty scratch buffer, so scratch text never passes
         /// between options instances.
         /// </summary>
         internal System.Text.StringBuilder ScratchBuffer = new System.Text.StringBuilder();
         public BakeOptions() { }
         /// <summary>
         /// The clipboard buffer is created only on request; a null ClipboardBuffer means output
         /// does not go to the clipboard.
         /// </summary>
         internal BakeOptions(bool comBake, bool newFile, bool useClipboardBuffer, bool bakeAll)
            : this()
         {
            // The field initializers have already run through this(), so only the four given
            // settings change here.
            ComBake = comBake;
            if (useClipboardBuffer)
               ClipboardBuffer = new System.Text.StringBuilder();
            NewFile = newFile;
            BakeAll = bakeAll;
            ScratchBuffer = new System.Text.StringBuilder();
         }
         /// <summary>
         /// Copies settings but not buffer contents: a clipboard buffer is recreated empty if the
         /// source had one, and the scratch buffer is always new.
         /// </summary>
         public BakeOptions(BakeOptions options)
         {
            ComBake = options.ComBake;
            PlaceInClipboard = options.PlaceInClipboard;
            NewFile = options.NewFile;
            BakeAll = options.BakeAll;
            if (options.ClipboardBuffer != null)
               ClipboardBuffer = new System.Text.StringBuilder();
            ScratchBuffer = new System.Text.StringBuilder();
            DocumentPath = options.DocumentPath;
            TemplatePath = options.TemplatePath;
         }
      }
   }

   public class SolveOptions
   {
      public SolveOptions()
      {
      }
   }
}
