using ZenviNia.Structure;

internal class ModelHost
{
   internal static string DefaultName;
   internal static string DefaultFolder;
   internal static StructureModel Model;
   /// <summary>
   /// The shared model is built once on first use of ModelHost, with a 0.0001 tolerance.
   /// </summary>
   static ModelHost()
   {
      DefaultName = StringTable.hdl(8671);
      DefaultFolder = StringTable.hdl(8685);
      Model = new StructureModel(0.0001);
   }
}
