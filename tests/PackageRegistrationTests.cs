/*
 * Each test writes into a fresh registry folder, runs the example's register and unregister modes
 * through Example, and reads the keys back through RegistryFiles. The tests check what
 * registration writes for each Visual Studio version, which versions a flag selects, and that
 * unregistering removes only what registration added.
 */
using System;
using Xunit;

/// <summary>
/// Job 1 of the wizard library: ADXIEPackage.PackageRegister / PackageUnregister, called by the
/// example as the COM registrar calls them, each run with a registry folder of its own.
/// </summary>
public class PackageRegistrationTests
{
	const string VS = @"Software\Microsoft\VisualStudio\";
	const string PackageGuid = "{5553163E-0342-415F-BB96-6068F4F44CA7}";
	const string Package = @"Packages\" + PackageGuid;
	const string Product = @"InstalledProducts\ObroVik 2009 .NET for Internet Explorer";
	const string AutoLoad = @"AutoLoadPackages\{F1536EF8-92EC-443C-9ED7-FDADF150DA82}";

	/// <summary>
	/// Fails the test with the example's printed output as the message when the exit code is not 0,
	/// so every call here expects success.
	/// </summary>
	static string Example(string registry, params string[] args)
	{
		string output;
		int exitCode = TestHost.Run("ObroVik.Example.exe", registry, out output, args);
		Assert.True(exitCode == 0, output);
		return output;
	}

	[Fact]
	public void RegisterWritesThePackageIntoBothFlaggedHivesAndUnregisterRemovesIt()
	{
		string registry = TestHost.NewFolder();
		string output = Example(registry, "register", "VS2005=1", "VS2008=1");
		// The message lists the versions written, 8.0 and 9.0, one for each flag set to 1.
		Assert.Contains("registered under HKLM\\Software\\Microsoft\\VisualStudio\\ 8.0, 9.0.", output);
		foreach (string version in new string[] { "8.0\\", "9.0\\" })
		{
			Assert.Equal("ObroVik 2009 .NET for Internet Explorer", RegistryFiles.Value(registry, VS + version + Package, ""));
			Assert.Equal("ObroVik.IE.Wizard.ADXIEPackage", RegistryFiles.Value(registry, VS + version + Package, "Class"));
			Assert.EndsWith("ObroVik.IEWizard.dll", RegistryFiles.Value(registry, VS + version + Package, "CodeBase"));
			Assert.Equal("ObroVik.IEWizardUI.dll", RegistryFiles.Value(registry, VS + version + Package + "\\SatelliteDll", "DllName"));
			// Values are compared as strings; a number written as an integer reads back as its
			// text, as the 0 set in UnregisterLeavesKeysItDidNotWrite and read back as "0" shows.
			Assert.Equal("207", RegistryFiles.Value(registry, VS + version + Package, "ID"));
			Assert.Equal(PackageGuid, RegistryFiles.Value(registry, VS + version + Product, "Package"));
			Assert.Equal("1", RegistryFiles.Value(registry, VS + version + Product, "UseInterface"));
			Assert.Equal(", 1000, 1", RegistryFiles.Value(registry, VS + version + "Menus", PackageGuid));
			Assert.Equal("0", RegistryFiles.Value(registry, VS + version + AutoLoad, PackageGuid));
		}

		output = Example(registry, "unregister");
		Assert.Contains("was registered under 8.0, 9.0, now under none.", output);
		foreach (string version in new string[] { "8.0\\", "9.0\\" })
		{
			// Unregister deletes the package and product keys whole, but in the shared Menus and
			// AutoLoad keys it removes only the value named by the package GUID.
			Assert.False(RegistryFiles.KeyExists(registry, VS + version + Package));
			Assert.False(RegistryFiles.KeyExists(registry, VS + version + Product));
			Assert.Null(RegistryFiles.Value(registry, VS + version + "Menus", PackageGuid));
			Assert.Null(RegistryFiles.Value(registry, VS + version + AutoLoad, PackageGuid));
		}
	}

	[Fact]
	public void AHiveIsWrittenOnlyForAFlagEqualToOne()
	{
		string registry = TestHost.NewFolder();
		Example(registry, "register", "VS2005=2", "VS2008=1");
		// A flag of 2 is not 1, so not even the 8.0 version key is created.
		Assert.False(RegistryFiles.KeyExists(registry, VS + "8.0"));
		Assert.True(RegistryFiles.KeyExists(registry, VS + "9.0\\" + Package));
	}

	[Fact]
	public void TheResourcesKeyIsThePackageGuidWithItsLastBytePlusOne()
	{
		string registry = TestHost.NewFolder();
		Example(registry, "register", "VS2005=1");
		// The package GUID ends in A7; adding one to that last byte gives A8, the key checked
		// here.
		string resources = VS + @"8.0\Packages\{5553163E-0342-415F-BB96-6068F4F44CA8}";
		Assert.Equal(PackageGuid, RegistryFiles.Value(registry, resources, "Package"));
		Assert.EndsWith("1033\\ObroVik.IEWizardUI.dll", RegistryFiles.Value(registry, resources, "InprocServer32"));
	}

	[Fact]
	public void UnregisterLeavesKeysItDidNotWrite()
	{
		string registry = TestHost.NewFolder();
		string other = "{0C0FFEE0-0000-0000-0000-000000000001}";
		// Another package's entries are put into each key that registration touches, before
		// register runs, so unregister must remove the package's own keys and values around them.
		RegistryFiles.SetValue(registry, VS + @"8.0\Packages\" + other, "Class", "Other.Package");
		RegistryFiles.SetValue(registry, VS + @"8.0\InstalledProducts\Other", "Package", other);
		RegistryFiles.SetValue(registry, VS + @"8.0\Menus", other, ", 1, 1");
		RegistryFiles.SetValue(registry, VS + @"8.0\" + AutoLoad, other, 0);
		Example(registry, "register", "VS2005=1");
		Example(registry, "unregister");

		Assert.False(RegistryFiles.KeyExists(registry, VS + @"8.0\" + Package));
		Assert.Equal("Other.Package", RegistryFiles.Value(registry, VS + @"8.0\Packages\" + other, "Class"));
		Assert.Equal(other, RegistryFiles.Value(registry, VS + @"8.0\InstalledProducts\Other", "Package"));
		Assert.Equal(", 1, 1", RegistryFiles.Value(registry, VS + @"8.0\Menus", other));
		Assert.Equal("0", RegistryFiles.Value(registry, VS + @"8.0\" + AutoLoad, other));
	}
}
