using ZenviNia.Ifc;
using ZenviNia.Structure;
using Karamba.Materials;
using KarambaCommon.Toolkit;

namespace ZenviNia
{
    public class telviRaDSTV
    {
        /// <summary>
        /// Returns null when the licence is not valid and prints the licence message. A null model
        /// from the database yields an empty telviRaModel.
        /// </summary>
        public static telviRaModel importKarambaDSTV(string filePath)
        {
            string message = "";
            // The licence check runs before the file is read, so nothing is imported without a
            // valid licence.
            LicenseChecker.LicenseStatus status = LicenseChecker.Instance.GetLicenseStatus(ref message);
            if (status != LicenseChecker.LicenseStatus.Licensed)
            {
                valleBex.printMessage(message);
                return null;
            }
            IfcStructuralAnalysisModel model = new DSTV.DatabaseDSTV(filePath).BuildStructuralModel(ReleaseVersion.IFC4);
            if (model == null)
                return new telviRaModel();
            return telviRa.importKarambaIFC(model);
        }
    }
}
