/*
 * Builds a registry folder in which Visual Studio 8.0 and 9.0 point their item template folders
 * (C# under 8.0, Visual Basic under 9.0), and 9.0 its install folder, at folders under one root.
 * It then seeds what an install would have left and runs the example twice. The failing install
 * must undo what it wrote for both versions, and an uninstall of a fresh seed must do the same.
 * Both times AssertCleaned checks that only the package's files and key went, while Visual
 * Studio's own files and the other product's folder stayed.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// Job 2 of the wizard library: the installer class OBDELIXWizardInstaller, driven by the example
/// as installutil drives it, on template folders of the test's own that two Visual Studio
/// versions in the test's registry folder point at.
/// </summary>
public class InstallerTests
{
	const string VS = @"Software\Microsoft\VisualStudio\";
	const string ProductKey = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer";

	/// <summary>
	/// Paths may have subfolders, which Place creates, so ObroVikItems under cs8 holds only this
	/// product's files and must vanish whole.
	/// </summary>
	static readonly string[] CSharpTemplates = new string[] {
		"ADXIEModuleWiz.vsz", "ADXIEToolBandWiz.vsz", "ADXIEBarWiz.vsz", "CSharpADXIEItems.vsdir",
		Path.Combine("ObroVikItems", "ObroVikIEItems.vsdir"), Path.Combine(Path.Combine("ObroVikItems", "IE"), "ObroVikIEItems.vsdir") };
	static readonly string[] BasicTemplates = new string[] { "ADXIEModuleWiz.vsz", "vbprojectADXIEItems.vsdir" };
	static readonly string[] ProjectTemplates = new string[] { "ADXIEModuleWiz.vsz", "ADXIEProjects.vsdir" };

	/// <summary>
	/// What an earlier install left: the templates of both versions, a file of Visual Studio's
	/// own beside them, another product's folder in the shared ObroVikItems, and the product key.
	/// </summary>
	static void Seed(string registry, string root)
	{
		Place(Path.Combine(root, "cs8"), CSharpTemplates);
		Place(Path.Combine(root, "vb9"), BasicTemplates);
		// Another product's folder inside the shared ObroVikItems, so vb9/ObroVikItems keeps a
		// file the cleanup must leave and cannot be removed whole.
		Place(Path.Combine(Path.Combine(Path.Combine(root, "vb9"), "ObroVikItems"), "Other"), new string[] { "Other.vsz" });
		Place(Path.Combine(Path.Combine(root, "vs9"), "SolutionTemplates"), ProjectTemplates);
		RegistryFiles.SetValue(registry, ProductKey, "VS2005", 1);
	}

	static void Place(string folder, string[] files)
	{
		foreach (string file in files)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
			File.WriteAllText(Path.Combine(folder, file), "template");
		}
		// Every placed folder also gets a file that is not the product's; AssertCleaned expects
		// each of them to survive.
		File.WriteAllText(Path.Combine(folder, "VisualStudio.vsdir"), "not ours");
	}

	static void AssertCleaned(string registry, string root)
	{
		foreach (string file in CSharpTemplates)
			Assert.False(File.Exists(Path.Combine(Path.Combine(root, "cs8"), file)), file);
		Assert.False(Directory.Exists(Path.Combine(Path.Combine(root, "cs8"), "ObroVikItems")));
		foreach (string file in BasicTemplates)
			Assert.False(File.Exists(Path.Combine(Path.Combine(root, "vb9"), file)), file);
		foreach (string file in ProjectTemplates)
			Assert.False(File.Exists(Path.Combine(Path.Combine(Path.Combine(root, "vs9"), "SolutionTemplates"), file)), file);
		Assert.True(File.Exists(Path.Combine(Path.Combine(root, "cs8"), "VisualStudio.vsdir")));
		Assert.True(File.Exists(Path.Combine(Path.Combine(Path.Combine(Path.Combine(root, "vb9"), "ObroVikItems"), "Other"), "VisualStudio.vsdir")));
		Assert.True(File.Exists(Path.Combine(Path.Combine(Path.Combine(root, "vs9"), "SolutionTemplates"), "VisualStudio.vsdir")));
		Assert.False(RegistryFiles.KeyExists(registry, ProductKey));
	}

	[Fact]
	public void AFailedInstallIsRolledBackAndUninstallRemovesTheTemplatesOfEveryVersionAndTheProductKey()
	{
		string registry = TestHost.NewFolder();
		string root = TestHost.NewFolder();
		// The 8.0 install folder vs8 is never created, so only 9.0 has a SolutionTemplates folder
		// to clean.
		RegistryFiles.SetValue(registry, VS + "8.0", "InstallDir", Path.Combine(root, "vs8"));
		RegistryFiles.SetValue(registry, VS + @"8.0\Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", "ItemTemplatesDir", Path.Combine(root, "cs8"));
		RegistryFiles.SetValue(registry, VS + "9.0", "InstallDir", Path.Combine(root, "vs9"));
		RegistryFiles.SetValue(registry, VS + @"9.0\Projects\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", "ItemTemplatesDir", Path.Combine(root, "vb9"));
		string installation = Path.Combine(root, "ObroVik");

		Seed(registry, root);
		string output;
		int exitCode = TestHost.Run("ObroVik.Example.exe", registry, out output, "install", installation, "1", "0");
		// The install must fail; the printed output becomes the assertion message.
		Assert.True(exitCode == 1, output);
		Assert.Contains("Install stopped (NotImplementedException: Unmanaged activation is not supported)", output);
		Assert.Contains("(8.0, 9.0), and the product key is gone.", output);
		AssertCleaned(registry, root);

		// Seeding again restores what the rollback removed, so uninstall starts from the same
		// state.
		Seed(registry, root);
		exitCode = TestHost.Run("ObroVik.Example.exe", registry, out output, "uninstall", installation);
		Assert.True(exitCode == 0, output);
		AssertCleaned(registry, root);
	}
}
