/*
 * Runs PelteLor.exe in a child Mono process on a fresh temp folder whose "reg" subfolder is that
 * run's whole registry; RegistryFiles seeds the keys beforehand and reads back what the run left.
 * The Install and Uninstall jobs take the folder and two flags, and the tests check the exit code,
 * the typed registry values and which files and key folders remain. VisualStudio seeds two version
 * keys whose template folders hold the product's templates plus one foreign file, so each test can
 * tell removed entries from kept ones. Two tests call InstallWorkflow's members directly through
 * reflection.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

/// <summary>
/// PelteLor run as an installer runs it, each run on its own registry and temp folders,
/// then the rules under the jobs. The registry a run finds is written straight into Mono's
/// registry files (one folder per key, lower case, values in values.xml).
/// </summary>
public class PelteLorTests
{
	const string Exe = "PelteLor.exe";
	const string Product = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer";
	const string UserProduct = @"SOFTWARE\ObroVik\User Settings\ObroVik 2009 for Internet Explorer";
	/// <summary>
	/// TestHost.Run points HOME at the registry folder, so the child keeps current-user keys under
	/// reg/.mono/registry/CurrentUser; passing this as the hive to KeyDir gives that path.
	/// </summary>
	const string HKCU = ".mono/registry/CurrentUser";
	/// <summary>
	/// The last entry is not one of the product's templates; uninstall checks expect it to survive
	/// in both folders, and the nested names produce the ObroVikItems subfolders.
	/// </summary>
	static readonly string[] Templates = new string[] { "ADXIEModuleWiz.vsz", "CSharpADXIEItems.vsdir", "ObroVikItems/ObroVikIEItems.vsdir", "ObroVikItems/IE/ObroVikIEItems.vsdir", "Other.vsz" };

	[Fact]
	public void InstallWritesTheFlagThenEndsAtTheExtractorWithBothFilesRemoved()
	{
		string dir = TestHost.NewFolder();
		string reg = Path.Combine(dir, "reg");
		Directory.CreateDirectory(Path.Combine(dir, "Bin"));
		string output;
		// With flags "1" and "0", VS2005 gets an int 1 and VS2008 is never written, as the
		// assertions below check.
		int code = TestHost.Run(Exe, reg, out output, "Install", dir, "1", "0");
		// Process.Start of the quoted extract.exe fails under Mono; the error box then throws
		// without a display.
		Assert.Equal(1, code);
		Assert.Contains("MessageBox.Show", output);
		Assert.Equal("int:1", RegistryFiles.TypedValue(reg, Product, "VS2005"));
		Assert.Null(RegistryFiles.TypedValue(reg, Product, "VS2008"));
		// Directory.GetFiles throws if Bin itself is gone, so this also asserts that the folder
		// survives.
		Assert.Empty(Directory.GetFiles(Path.Combine(dir, "Bin")));
	}

	/// <summary>
	/// Another product's folder in the shared ObroVikItems stays, with its files.
	/// </summary>
	[Fact]
	public void UninstallRemovesTemplatesUtilsKeysLibraryAndTheProductKeys()
	{
		string dir = TestHost.NewFolder();
		string reg = Path.Combine(dir, "reg");
		string[] items = VisualStudio(dir, reg);
		// KeyDir lower-cases key names, so the absence checks further down use lower-case paths.
		Key(reg, "ClassesRoot", "ADXIEUtils.WizardGenerator");
		Key(reg, "ClassesRoot", @"CLSID\{AD1D8F68-EC50-4C74-8EF9-A7A2B6BE441A}");
		// A string "1" is seeded here, while Install writes an int, so uninstall is tested against
		// a string-typed flag.
		RegistryFiles.SetValue(reg, Product, "VS2005", "1");
		Key(reg, HKCU, UserProduct);
		File.WriteAllText(Path.Combine(dir, "Bin/ObroVik.IE.dll"), "");
		// This other product's folder exists only under the second template folder, which is why
		// the two folders are checked differently below.
		string other = Path.Combine(items[1], "ObroVikItems/Other");
		Directory.CreateDirectory(other);
		File.WriteAllText(Path.Combine(other, "Other.vsz"), "");
		string output;
		Assert.Equal(0, TestHost.Run(Exe, reg, out output, "Uninstall", dir, "1", "1"));

		// In the first folder the whole ObroVikItems tree goes, because it held only product
		// files.
		Assert.Equal(new string[] { Path.Combine(items[0], "Other.vsz") }, Directory.GetFileSystemEntries(items[0]));
		// GetFiles rather than GetFileSystemEntries, because ObroVikItems stays here for the other
		// product.
		Assert.Equal(new string[] { Path.Combine(items[1], "Other.vsz") }, Directory.GetFiles(items[1]));
		// Inside ObroVikItems, IE and the product's vsdir are removed and only the other product's
		// folder is left.
		Assert.Equal(new string[] { other }, Directory.GetFileSystemEntries(Path.Combine(items[1], "ObroVikItems")));
		Assert.True(File.Exists(Path.Combine(other, "Other.vsz")));
		Assert.False(Directory.Exists(Path.Combine(reg, "ClassesRoot/adxieutils.wizardgenerator")));
		Assert.False(Directory.Exists(Path.Combine(reg, "ClassesRoot/clsid/{ad1d8f68-ec50-4c74-8ef9-a7a2b6be441a}")));
		Assert.False(File.Exists(Path.Combine(dir, "Bin/ObroVik.IE.dll")));
		// The whole obrovik key is gone because no other product key was seeded under it.
		Assert.False(Directory.Exists(Path.Combine(reg, "LocalMachine/software/obrovik")));
		Assert.False(Directory.Exists(Path.Combine(reg, HKCU + "/software/obrovik")));
	}

	[Fact]
	public void UninstallStripsHashFromTheFlags()
	{
		string dir = TestHost.NewFolder();
		string reg = Path.Combine(dir, "reg");
		string[] items = VisualStudio(dir, reg);
		string output;
		// The result is one entry left in the first folder and all four (three files plus
		// ObroVikItems) in the second, so "#1#" counts as 1 and "#0" as 0.
		Assert.Equal(0, TestHost.Run(Exe, reg, out output, "Uninstall", dir, "#1#", "#0"));
		Assert.Single(Directory.GetFileSystemEntries(items[0]));
		Assert.Equal(4, Directory.GetFileSystemEntries(items[1]).Length);
	}

	[Theory]
	[InlineData("Yes", "yES", true)]
	[InlineData("1", "0", false)]
	public void FlagsAreComparedIgnoringCase(string flag, string expected, bool equal)
	{
		// GetMethod with no flags finds only a public method, and Invoke with a null target
		// requires it to be static.
		MethodInfo compare = Workflow.GetMethod("CompareOBDELIXStrings");
		Assert.Equal(equal, compare.Invoke(null, new object[] { flag, expected }));
	}

	[Fact]
	public void UninstallKeepsTheKeysOfAnotherProduct()
	{
		string dir = TestHost.NewFolder();
		string reg = Path.Combine(dir, "reg");
		Directory.CreateDirectory(Path.Combine(dir, "Bin"));
		RegistryFiles.SetValue(reg, Product, "VS2005", "1");
		Key(reg, "LocalMachine", @"SOFTWARE\ObroVik\InstalledProducts\Other Product");
		Key(reg, HKCU, UserProduct);
		Key(reg, HKCU, @"SOFTWARE\ObroVik\User Settings\Other Product");
		string output;
		Assert.Equal(0, TestHost.Run(Exe, reg, out output, "Uninstall", dir, "1", "0"));
		// Unlike the full uninstall test, sibling product keys keep the shared parent keys alive.
		Assert.False(Directory.Exists(RegistryFiles.KeyDir(reg, Product)));
		Assert.True(Directory.Exists(Path.Combine(reg, "LocalMachine/software/obrovik/installedproducts/other product")));
		Assert.False(Directory.Exists(RegistryFiles.KeyDir(reg, HKCU, UserProduct)));
		Assert.True(Directory.Exists(Path.Combine(reg, HKCU + "/software/obrovik/user settings/other product")));
	}

	[Fact]
	public void RenderFileReplacesInOrderWritesALinePerSemicolonAndCreatesTheFolder()
	{
		string path = Path.Combine(TestHost.NewFolder(), "ObroVikItems/IE/ObroVikIEItems.vsdir");
		MethodInfo render = Workflow.GetMethod("RenderFile", BindingFlags.NonPublic | BindingFlags.Static);
		// The pairs apply in order: %A% becomes %B%, then each %B% becomes b, so "a;%A%;%B%"
		// becomes "a;b;b", one line per semicolon; the IE folder does not exist beforehand.
		object written = render.Invoke(null, new object[] { "a;%A%;%B%", path, new string[] { "%A%", "%B%" }, new string[] { "%B%", "b" } });
		Assert.Equal(path, written);
		Assert.Equal(new string[] { "a", "b", "b" }, File.ReadAllLines(path));
	}

	static Type Workflow
	{
		// InstallWorkflow is not public, so it is fetched by name; GetType returns null if the
		// name is absent.
		get { return typeof(PelteLor.MainClass).Assembly.GetType("PelteLor.InstallWorkflow"); }
	}

	/// <summary>
	/// VS 8.0 and 9.0 with InstallDir and the C# ItemTemplatesDir, each holding the product's
	/// template files and one other; returns the two template folders.
	/// </summary>
	static string[] VisualStudio(string dir, string reg)
	{
		Directory.CreateDirectory(Path.Combine(dir, "Bin"));
		string[] items = new string[] { Path.Combine(dir, "VS8"), Path.Combine(dir, "VS9") };
		string[] versions = new string[] { "8.0", "9.0" };
		for (int i = 0; i < items.Length; i++)
		{
			// With no hive given, RegistryFiles puts these keys under LocalMachine.
			string key = @"SOFTWARE\Microsoft\VisualStudio\" + versions[i];
			RegistryFiles.SetValue(reg, key, "InstallDir", items[i]);
			// ItemTemplatesDir points at the same folder as InstallDir, so both lookups land on
			// the seeded templates.
			RegistryFiles.SetValue(reg, key + @"\Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", "ItemTemplatesDir", items[i]);
			foreach (string name in Templates)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(items[i], name)));
				File.WriteAllText(Path.Combine(items[i], name), "");
			}
		}
		return items;
	}

	static void Key(string reg, string hive, string key)
	{
		// Only the folder is created, with no values.xml, giving a key without values.
		Directory.CreateDirectory(RegistryFiles.KeyDir(reg, hive, key));
	}
}
