/*
 * A Rhino command that imports a license file through the shared LicenseChecker instance. A false
 * import result becomes Failure, and true becomes Success.
 */
using System;
using Rhino;
using Rhino.Commands;

namespace ZenviNia
{
    public class SSIUpdateLicense : Command
    {
        /// <summary>
        /// The Id is parsed from a table string on every read.
        /// </summary>
        public override Guid Id => new Guid(StringTable2.ed(25503));

        public override string EnglishName => ZenviNia.ggAssembly.ProductName + "UpdateLicense";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!LicenseChecker.Instance.ImportLicenseFile())
            {
                return Result.Failure;
            }
            return Result.Success;
        }
    }
}
