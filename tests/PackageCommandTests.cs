using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using ObroVik.IE.Wizard;
using VSStandIn;
using Xunit;

/// <summary>
/// Only one test at a time may run in this collection: one of them lends a display to an
/// AppDomain of its own while the others wait.
/// </summary>
[CollectionDefinition("Display", DisableParallelization = true)]
public class DisplayCollection
{
}

/// <summary>
/// The package's menu commands, run as the example's package mode runs them: the stand-in opens
/// a project folder, a new package is sited with the stand-in's service provider and gets Exec.
/// The build a command starts runs only where a test runs it, so no test reaches the package's
/// message boxes.
/// </summary>
[Collection("Display")]
public class PackageCommandTests
{
	/// <summary>
	/// Locate starts Windows Explorer: its stand-in in stubs/ comes first on PATH, as the README
	/// runs it, for this process and the examples it starts.
	/// </summary>
	static PackageCommandTests()
	{
		string stubs = Path.GetFullPath(Path.Combine(TestHost.BinDir, "../../../../stubs"));
		Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
	}

	const uint Register = 0x100, Unregister = 0x101, Locate = 0x102;

	/// <summary>
	/// A project folder like examples/SampleAddon, with the given references, Debug output path
	/// and kind (file extension); built puts an output file into bin/Debug.
	/// </summary>
	public static string NewProject(string extension, string references, string outputPath, bool built)
	{
		string folder = TestHost.NewFolder();
		string items = string.Empty;
		foreach (string name in references.Split(';'))
			items += name == string.Empty ? string.Empty : "<Reference Include=\"" + name + "\" />";
		File.WriteAllText(Path.Combine(folder, "SampleAddon" + extension),
			"<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><OutputType>Library</OutputType><AssemblyName>SampleAddon</AssemblyName></PropertyGroup>" +
			"<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' \"><OutputPath>" + outputPath + "</OutputPath></PropertyGroup>" +
			"<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' \"><OutputPath>bin/Release/</OutputPath></PropertyGroup>" +
			"<ItemGroup>" + items + "</ItemGroup></Project>");
		Directory.CreateDirectory(Path.Combine(folder, "Loader"));
		File.WriteAllText(Path.Combine(folder, "Loader", "adxloader.dll"), "loader");
		File.WriteAllText(Path.Combine(folder, "Loader", "adxloader.IEProject1.dll"), "named loader");
		if (built)
		{
			Directory.CreateDirectory(Path.Combine(folder, "bin", "Debug"));
			File.WriteAllText(Path.Combine(folder, "bin", "Debug", "SampleAddon.dll"), "output");
		}
		return folder;
	}

	/// <summary>
	/// Opens the folder's project (if any) in a new stand-in, sites a new package and runs the
	/// command; the build the command starts is left to the caller.
	/// </summary>
	public static ADXIEPackage Run(string folder, uint command, out Dte dte)
	{
		dte = new Dte(@"Software\Microsoft\VisualStudio\9.0");
		foreach (string file in Directory.GetFiles(folder, "SampleAddon.*"))
			dte.Solution.AddFromFile(file, true);
		ADXIEPackage package = new ADXIEPackage();
		((IVsPackage)package).SetSite(new VSStandIn.ServiceProvider(dte));
		Guid group = new Guid("{B52D81E6-35F6-4a0e-85A3-5C333A8933A9}");
		Assert.Equal(0, ((IOleCommandTarget)package).Exec(ref group, command, 0, IntPtr.Zero, IntPtr.Zero));
		return package;
	}

	static object Field(ADXIEPackage package, string name)
	{
		return typeof(ADXIEPackage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(package);
	}

	[Theory]
	[InlineData(Register, ".csproj", "<RegisterForComInterop>true</RegisterForComInterop>", "Register")]
	[InlineData(Unregister, ".csproj", "<RegisterForComInterop>false</RegisterForComInterop>", "Unregister")]
	[InlineData(Register, ".oxygene", null, "Register")]
	public void RegisterAndUnregisterSaveTheFlagAndStartARebuildOfTheOutput(uint command, string extension, string flag, string mode)
	{
		string folder = NewProject(extension, "ObroVik.IE", "bin/Debug/", true);
		Dte dte;
		ADXIEPackage package = Run(folder, command, out dte);

		string text = File.ReadAllText(Path.Combine(folder, "SampleAddon" + extension));
		if (flag == null)
			Assert.DoesNotContain("RegisterForComInterop", text);
		else
			Assert.InRange(text.IndexOf(flag), text.IndexOf("bin/Debug/"), text.IndexOf("bin/Release/"));
		Assert.Equal(EnvDTE.vsBuildState.vsBuildStateInProgress, dte.Solution.SolutionBuild.BuildState);
		Assert.Equal(mode, Field(package, "mode").ToString());
		Assert.Equal(Path.Combine(folder, "bin", "Debug", "SampleAddon.dll"), Field(package, "primaryOutput"));
	}

	/// <summary>
	/// Run as a user runs it: the example in a process of its own, with Explorer's stand-in.
	/// A build would write the output again.
	/// </summary>
	[Fact]
	public void LocateOfABuiltProjectSelectsTheOutputInExplorerAndBuildsNothing()
	{
		string folder = NewProject(".csproj", "ObroVik.IE", "bin/Debug/", true);
		string output = Path.Combine(folder, "bin", "Debug", "SampleAddon.dll");
		DateTime written = new DateTime(2009, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		File.SetLastWriteTimeUtc(output, written);
		string printed;

		Assert.Equal(0, TestHost.Run("ObroVik.Example.exe", TestHost.NewFolder(), out printed, "package", folder, "locate"));
		Assert.Contains("explorer.exe: select " + output + "\n", printed);
		Assert.Equal(written, File.GetLastWriteTimeUtc(output));
	}

	[Theory]
	[InlineData(null)]
	[InlineData("System")]
	[InlineData("ObroVik.IE;ObroVik.MSO.2005")]
	public void CommandsAreDisabledWithoutAnObroVikProject(string references)
	{
		string folder = NewProject(".csproj", references == null ? string.Empty : references, "bin/Debug/", true);
		string project = Path.Combine(folder, "SampleAddon.csproj");
		string text = File.ReadAllText(project);
		if (references == null)
			File.Delete(project);
		Dte dte;
		ADXIEPackage package = Run(folder, Register, out dte);

		Assert.Equal(EnvDTE.vsBuildState.vsBuildStateNotStarted, dte.Solution.SolutionBuild.BuildState);
		Assert.Equal("Unknown", Field(package, "mode").ToString());
		if (references != null)
			Assert.Equal(text, File.ReadAllText(project));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void GetPrimaryOutputTakesARootedOutputPathAsItIsAndARelativeOneFromTheProjectFolder(bool rooted)
	{
		string output = rooted ? TestHost.NewFolder() + "/" : "bin/../out/";
		string folder = NewProject(".csproj", "ObroVik.IE", output, false);
		Dte dte = new Dte(@"Software\Microsoft\VisualStudio\9.0");
		EnvDTE.Project project = dte.Solution.AddFromFile(Path.Combine(folder, "SampleAddon.csproj"), true);

		object result = typeof(ADXIEPackage).GetMethod("GetPrimaryOutput", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(new ADXIEPackage(), new object[] { project, dte.Solution.SolutionBuild });
		Assert.Equal(Path.Combine(rooted ? output : Path.Combine(folder, "out"), "SampleAddon.dll"), result);
	}

	[Fact]
	public void AUserBuildClearsAPendingCommand()
	{
		string folder = NewProject(".csproj", "ObroVik.IE", "bin/Debug/", true);
		Dte dte;
		ADXIEPackage package = Run(folder, Locate, out dte);
		dte.ExecuteCommand("Build.RebuildSelection", string.Empty);
		((VSStandIn.SolutionBuild)dte.Solution.SolutionBuild).RunStartedBuild();

		Assert.Equal(string.Empty, Field(package, "primaryOutput"));
		Assert.Null(Field(package, "currentProject"));
		Assert.Empty(Directory.GetFiles(Path.Combine(folder, "bin", "Debug"), "adxloader*"));
	}

	/// <summary>
	/// Build begin of a Register command shows the progress form, which needs a display: an Xvfb
	/// of the test's own serves it to an AppDomain of its own, so the rest of the test process
	/// keeps no display. The build's end (the success box) is not run.
	/// </summary>
	[Fact]
	public void BuildBeginRenamesTheLoaderForTheOutputAndCopiesTheLoaderFiles()
	{
		string folder = NewProject(".csproj", "ObroVik.IE", "bin/Debug/", true);
		File.WriteAllText(Path.Combine(folder, "bin", "Debug", "adxloader.Stale.dll"), "stale");
		ProcessStartInfo info = new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp");
		info.UseShellExecute = false;
		info.RedirectStandardOutput = true;
		using (Process xvfb = Process.Start(info))
		{
			AppDomain domain = null;
			string display = Environment.GetEnvironmentVariable("DISPLAY");
			try
			{
				Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
				domain = AppDomain.CreateDomain("display", null, AppDomain.CurrentDomain.SetupInformation);
				((BuildBegin)domain.CreateInstanceAndUnwrap(typeof(BuildBegin).Assembly.FullName, typeof(BuildBegin).FullName)).Run(folder);
			}
			finally
			{
				Environment.SetEnvironmentVariable("DISPLAY", display);
				if (domain != null)
					AppDomain.Unload(domain);
				xvfb.Kill();
			}
		}

		Assert.Equal(new string[] { "adxloader.SampleAddon.dll", "adxloader.dll" }, Names(Path.Combine(folder, "Loader")));
		Assert.Equal(new string[] { "SampleAddon.dll", "adxloader.SampleAddon.dll", "adxloader.dll" }, Names(Path.Combine(folder, "bin", "Debug")));
		Assert.Equal("named loader", File.ReadAllText(Path.Combine(folder, "bin", "Debug", "adxloader.SampleAddon.dll")));
	}

	static string[] Names(string folder)
	{
		string[] names = Directory.GetFiles(folder);
		for (int i = 0; i < names.Length; i++)
			names[i] = Path.GetFileName(names[i]);
		Array.Sort(names, StringComparer.Ordinal);
		return names;
	}
}

/// <summary>
/// Runs a Register command and then the package's build-begin handler, in the AppDomain that
/// has the display.
/// </summary>
public class BuildBegin : MarshalByRefObject
{
	public void Run(string folder)
	{
		Dte dte;
		ADXIEPackage package = PackageCommandTests.Run(folder, 0x100, out dte);
		typeof(ADXIEPackage).GetMethod("DoBeforeBuild", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(package,
			new object[] { EnvDTE.vsBuildScope.vsBuildScopeProject, EnvDTE.vsBuildAction.vsBuildActionRebuildAll });
	}
}
