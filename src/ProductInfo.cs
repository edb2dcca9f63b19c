/*
 * The static constructor fills the product identity fields once. Both service addresses are built
 * by appending paths to ProductName, so changing ProductName moves both.
 */
using System;

internal class ProductInfo
{
	internal static string ProductName;

	public static Guid ProductId;

	internal static string SettingsFileName;

	internal static string ProductFolder;

	internal static string LicenseFolder;

	static ProductInfo()
	{
		ProductName = "https://ZenviNia.example";
		ProductId = new Guid("442D382D-7A4F-453F-8CF1-9BE05DE663CD");
		SettingsFileName = StringTable2.ed(26346);
		ProductFolder = ProductName + "/ggRetrieveLicense.aspx";
		LicenseFolder = ProductName + "/GG_Service.svc";
	}
}
