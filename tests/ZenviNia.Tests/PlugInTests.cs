/*
 * Loads the plug-in through the one shared RhinoHost and checks what loading registers. It then
 * checks how the two licence commands end: RequestLicense fails and reports an ArgumentException
 * in its output, and UpdateLicense fails both with no file and with an unsigned one. The licence
 * checker must not report Licensed. Command runs share the host's state.
 */
using System.IO;
using Rhino.Commands;
using Xunit;

namespace ZenviNia.Tests
{
  public class PlugInTests
  {
    [Fact]
    public void LoadCreatesTheLicenceCheckerAndRegistersBothCommands()
    {
      var host = Host.Rhino;
      Assert.Equal(Rhino.PlugIns.LoadReturnCode.Success, host.LoadResult);
      Assert.NotNull(LicenseChecker.Instance);
      // the product prefix is a hidden string, so the names are plain; UpdateLicense's Id cannot be read
      Assert.Contains("RequestLicense", host.Commands.Keys);
      Assert.Contains("UpdateLicense", host.Commands.Keys);
    }

    [Fact]
    public void RequestLicenseStopsWhereTheRequestIsBuiltAndTheHostGoesOn()
    {
      Result result = Result.Success;
      string output = Host.Capture(() => result = Host.Rhino.RunCommand("RequestLicense"));
      Assert.Equal(Result.Failure, result);
      // CreateXmlDeclaration rejects the hidden (empty) XML version
      Assert.Contains("RequestLicense error: ArgumentException", output);
    }

    [Fact]
    public void UpdateLicenseFailsWhenCancelledAndWhenTheFileIsNotALicence()
    {
      // With no file given, the command ends in Failure.
      Assert.Equal(Result.Failure, Host.Rhino.RunCommand("UpdateLicense"));
      string file = Path.GetTempFileName();
      File.WriteAllText(file, "<licence>not signed</licence>");
      Assert.Equal(Result.Failure, Host.Rhino.RunCommand("UpdateLicense", file));
    }

    [Fact]
    public void LicenceCheckDoesNotAnswerLicensed()
    {
      // Reading Host.Rhino starts the host and loads the plug-in, which creates
      // LicenseChecker.Instance; without it, Instance may not exist if this test runs first.
      var host = Host.Rhino;
      string message = "";
      Assert.NotEqual(LicenseChecker.LicenseStatus.Licensed, LicenseChecker.Instance.GetLicenseStatus(ref message));
    }
  }
}
