/*
 * A Rhino command that opens the license request flow and reports success once ShowLicenseRequest
 * returns. Its name comes from ggAssembly.RequestLicenseName.
 */
using System;
using Rhino;
using Rhino.Commands;

namespace ZenviNia
{
	public class SSIRequestLicense : Command
	{
		public override Guid Id => new Guid("0322731a-c865-4948-9803-a70a7296c4e0");

		public override string EnglishName => ZenviNia.ggAssembly.RequestLicenseName;

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			LicenseChecker.ShowLicenseRequest();
			return Result.Success;
		}
	}
}
