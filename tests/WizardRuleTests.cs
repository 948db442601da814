using System;
using System.Reflection;
using Microsoft.Win32;
using ObroVik.IE.Wizard;
using Xunit;

/// <summary>
/// Rules of the new-project wizard behind the template generator, called through reflection on
/// ADXIEWizard: FindPIA's choice of the type library version the interop assemblies are made
/// from, and GetChromeTemplate's Oxygene project file per Visual Studio version.
/// </summary>
public class WizardRuleTests
{
	/// <summary>
	/// The tests use key names of their own in the test process's one registry folder.
	/// </summary>
	static WizardRuleTests()
	{
		TestHost.ShareRegistry();
	}

	static object Call(string method, object[] args)
	{
		MethodInfo info = typeof(ADXIEWizard).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
		return info.Invoke(new ADXIEWizard(), args);
	}

	/// <summary>
	/// Registers a type library version as COM does: the file under LCID 0\win32, FLAGS and
	/// HELPDIR beside it, and the PIA's name on the version key when one is given.
	/// </summary>
	static string NewTypeLib(params string[] versionFilePia)
	{
		string guid = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
		using (RegistryKey lib = Registry.ClassesRoot.CreateSubKey(@"TypeLib\" + guid))
		{
			for (int i = 0; i < versionFilePia.Length; i += 3)
			{
				using (RegistryKey version = lib.CreateSubKey(versionFilePia[i]))
				{
					version.CreateSubKey(@"0\win32").SetValue("", versionFilePia[i + 1]);
					version.CreateSubKey("FLAGS").SetValue("", "0");
					version.CreateSubKey("HELPDIR").SetValue("", @"C:\Windows\system32");
					if (versionFilePia[i + 2] != null)
						version.SetValue("PrimaryInteropAssemblyName", versionFilePia[i + 2]);
				}
			}
		}
		return guid;
	}

	[Fact]
	public void FindPIAPicksTheNewestVersionOfTheTypeLibrary()
	{
		// Versions are hexadecimal: "10.0" is 16.0, newer than "4.0" though it sorts before it.
		string guid = NewTypeLib(
			"1.1", @"C:\Windows\system32\old.tlb", "Old.Interop, Version=1.1.0.0, Culture=neutral, PublicKeyToken=0123456789abcdef",
			"10.0", @"C:\Windows\system32\new.dll\1", "New.Interop, Version=16.0.0.0, Culture=neutral, PublicKeyToken=fedcba9876543210",
			"4.0", @"C:\Windows\system32\mid.tlb", null);
		object[] args = new object[] { guid, null, null, null, null, null, null };

		Assert.True((bool)Call("FindPIA", args));
		Assert.Equal(@"C:\Windows\system32\new.dll\1", args[1]);
		Assert.Equal(guid, args[2]);
		Assert.Equal(16, args[3]);
		Assert.Equal(0, args[4]);
		Assert.Equal(0, args[5]);
		Assert.Equal("New.Interop, Version=16.0.0.0, Culture=neutral, PublicKeyToken=fedcba9876543210", args[6]);
	}

	/// <summary>
	/// GeneratePIA runs tlbimp only for an empty PIA name (not null); the callers skip it when
	/// FindPIA returns false.
	/// </summary>
	[Fact]
	public void FindPIAGivesAnEmptyPIANameWithoutOneAndFalseForAnUnregisteredLibrary()
	{
		string guid = NewTypeLib("1.0", @"C:\Windows\system32\only.tlb", null);
		object[] args = new object[] { guid, null, null, null, null, null, null };
		Assert.True((bool)Call("FindPIA", args));
		Assert.Equal(@"C:\Windows\system32\only.tlb", args[1]);
		Assert.Equal(1, args[3]);
		Assert.Equal("", args[6]);

		args = new object[] { "{" + Guid.NewGuid().ToString() + "}", null, null, null, null, null, null };
		Assert.False((bool)Call("FindPIA", args));
	}

	[Theory]
	[InlineData("8.0", "<Project DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">")]
	[InlineData("9.0", "<Project DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" ToolsVersion=\"3.5\">")]
	[InlineData("7.1", null)]
	public void GetChromeTemplateGivesTheOxygeneProjectOfTheVersion(string version, string root)
	{
		string text = (string)Call("GetChromeTemplate", new object[] { version });
		if (root == null)
		{
			Assert.Equal("", text);
			return;
		}
		string[] lines = text.Split('^');
		Assert.Equal(root, lines[0]);
		Assert.Contains("    <AssemblyName>%PROJECTNAME%</AssemblyName>", lines);
		Assert.Contains("    <Reference Include=\"System.Windows.Forms\">", lines);
		Assert.Contains("  <Import Project=\"$(MSBuildExtensionsPath)\\RemObjects Software\\Oxygene\\RemObjects.Oxygene.targets\" />", lines);
		Assert.Equal("</Project>", lines[lines.Length - 2]);
		Assert.Equal("", lines[lines.Length - 1]);
	}
}
