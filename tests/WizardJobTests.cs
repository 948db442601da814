using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using Microsoft.CSharp;
using ObroVik.IE.Wizard;
using VSStandIn;
using Xunit;

/// <summary>
/// The wizard's jobs run as a user runs them: ObroVik.Example.exe wizard-new / wizard-add, which
/// plays Visual Studio's part on the stand-in. Every run ends here where the template generator
/// can't be activated (COM), at the wizard's error box, which throws without a display; the
/// example then prints the exception and the stand-in's projects. The tests assert what the run
/// left before that point. Then the exceptions Execute throws (in-process: no box on them).
/// </summary>
public class WizardJobTests
{
	const string Exe = "ObroVik.Example.exe";
	const string NewProjectContext = "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}";
	const string AddItemContext = "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}";

	/// <summary>
	/// A stand-in for the product's runtime ObroVik.IE.dll (not in this repository): the module
	/// base class only.
	/// </summary>
	static readonly string Runtime = CompileRuntime();

	/// <summary>
	/// Execute reads the registry: the test process's one folder.
	/// </summary>
	static WizardJobTests()
	{
		TestHost.ShareRegistry();
	}

	static string CompileRuntime()
	{
		string folder = TestHost.NewFolder();
		CompilerParameters options = new CompilerParameters();
		options.OutputAssembly = Path.Combine(folder, "ObroVik.IE.dll");
		CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, "namespace ObroVik.IE { public class ADXIEModule { } }");
		Assert.Empty(results.Errors);
		return folder;
	}

	/// <summary>
	/// Runs the example with a registry where the product's installer has registered the folder
	/// of ObroVik.IE.dll as an assembly folder.
	/// </summary>
	static string Run(params string[] args)
	{
		string registry = TestHost.NewFolder();
		RegistryFiles.SetValue(registry, @"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders\ObroVik .NET for Internet Explorer", "", Runtime);
		string output;
		Assert.Equal(1, TestHost.Run(Exe, registry, out output, args));
		return output;
	}

	/// <summary>
	/// The run ended in the error box of DoError, called from the wizard's method.
	/// </summary>
	static void AssertEndedInDoError(string output, string method)
	{
		Assert.Matches(@"Globals\.DoError [^\n]*\n\s*at ObroVik\.IE\.Wizard\.ADXIEWizard\." + method + " ", output);
	}

	[Fact]
	public void NewProjectCreatesTheDestinationAndEndsAtTheTemplateGenerator()
	{
		string destination = Path.Combine(TestHost.NewFolder(), "IEProject1");
		string output = Run("wizard-new", destination, "IEBAR");

		AssertEndedInDoError(output, "NewProject");
		Assert.Empty(Directory.GetFileSystemEntries(destination));
		Assert.DoesNotContain("Project: ", output);
	}

	/// <summary>
	/// A project like examples/SampleAddon of the given kind; the C++ one in Visual C++'s own
	/// project format.
	/// </summary>
	static string NewProject(string extension, bool module)
	{
		string folder = PackageCommandTests.NewProject(extension == ".vcproj" ? ".csproj" : extension, "ObroVik.IE", "bin/Debug/", false);
		string project = Path.Combine(folder, "SampleAddon" + extension);
		File.WriteAllText(Path.Combine(folder, "Module1.cs"), "namespace SampleAddon\n{\n\tpublic class Module1 : ObroVik.IE.ADXIEModule\n\t{\n\t}\n}\n");
		if (module)
			File.WriteAllText(project, File.ReadAllText(project).Replace("<ItemGroup>", "<ItemGroup><Compile Include=\"Module1.cs\" />"));
		if (extension == ".vcproj")
		{
			File.Delete(Path.Combine(folder, "SampleAddon.csproj"));
			File.WriteAllText(project, "<?xml version=\"1.0\"?><VisualStudioProject ProjectType=\"Visual C++\" Version=\"9.00\" Name=\"SampleAddon\">" +
				"<Configurations><Configuration Name=\"Debug|Win32\" ConfigurationType=\"2\" /></Configurations><Files /></VisualStudioProject>");
		}
		return folder;
	}

	[Theory]
	[InlineData(".csproj", "IEMODULE", "RenderTemplateCSharp")]
	[InlineData(".vbproj", "IEMODULE", "RenderTemplateVB")]
	[InlineData(".vcproj", "IEMODULE", "RenderTemplateCpp")]
	[InlineData(".vjsproj", "IEMODULE", "RenderTemplateJSharp")]
	[InlineData(".oxygene", "IECOMMAND", "RenderTemplateChrome")]
	public void AddItemAddsTheRuntimeReferenceAndTheInteropFolderThenEndsAtTheTemplateGenerator(string extension, string kind, string render)
	{
		string folder = NewProject(extension, false);
		string output = Run("wizard-add", folder, kind);

		AssertEndedInDoError(output, render);
		Assert.Contains("  Reference: ObroVik.IE " + Path.Combine(Runtime, "ObroVik.IE.dll") + " CopyLocal=" + (extension == ".oxygene" ? "True" : "False"), output);
		Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(folder, "Interops")));
		Assert.Empty(Directory.GetFiles(folder, "IE*"));
	}

	/// <summary>
	/// A refusal is a warning box shown by the add-item method itself; before it the reference
	/// is added, and the interop folder is made only when the item goes on.
	/// </summary>
	[Theory]
	[InlineData("IEMODULE", true, false)]
	[InlineData("IEBAR", false, false)]
	[InlineData("IEBAR", true, true)]
	public void AModuleIsAddedOnlyOnceAndABarOnlyAfterIt(string kind, bool module, bool goesOn)
	{
		string folder = NewProject(".csproj", module);
		string output = Run("wizard-add", folder, kind);

		Assert.Contains("  Reference: ObroVik.IE " + Path.Combine(Runtime, "ObroVik.IE.dll") + " CopyLocal=False", output);
		Assert.Equal(goesOn, Directory.Exists(Path.Combine(folder, "Interops")));
		if (goesOn)
			AssertEndedInDoError(output, "RenderTemplateCSharp");
		else
			Assert.Matches(@"MessageBox\.Show [^\n]*\n\s*at ObroVik\.IE\.Wizard\.ADXIEWizard\.AddItemToCSharpProject ", output);
	}

	[Theory]
	[InlineData(NewProjectContext, 3, ".csproj", "Wrong length of custom parameters.")]
	[InlineData(AddItemContext, 1, ".csproj", "Wrong length of custom parameters.")]
	[InlineData("{0F90E1D2-4999-11D1-B6D1-00A0C90F2744}", 4, ".csproj", "Unsupported wizard type.")]
	[InlineData(AddItemContext, 2, ".fsproj", "Unsupported project type.")]
	public void ExecuteThrowsForShortCustomParametersAnUnknownContextAndAnUnknownProjectKind(string context, int count, string extension, string message)
	{
		string folder = PackageCommandTests.NewProject(extension, "ObroVik.IE", "bin/Debug/", false);
		Dte dte = new Dte(@"Software\Microsoft\VisualStudio\9.0");
		EnvDTE.Project project = dte.Solution.AddFromFile(Path.Combine(folder, "SampleAddon" + extension), true);
		object[] contextParams = context == NewProjectContext
			? new object[] { context, "IEProject1", "IEProject1", Path.Combine(folder, "IEProject1"), false, folder, false }
			: new object[] { context, "SampleAddon", project.ProjectItems, folder, "IEModule1.cs", folder, false };
		object[] customParams = new object[count];
		Array.Copy(new object[] { "WIZARD_NAME = ADXIEMODULEWIZ", "WIZARD_UI = FALSE", "WIZARD_UI = FALSE", "" }, customParams, count);
		EnvDTE.wizardResult result = EnvDTE.wizardResult.wizardResultFailure;

		Exception thrown = null;
		try
		{
			new ADXIEWizard().Execute(dte, IntPtr.Zero, ref contextParams, ref customParams, ref result);
		}
		catch (Exception e)
		{
			thrown = e;
		}
		Assert.Equal(typeof(Exception), thrown.GetType());
		Assert.Equal(message, thrown.Message);
		Assert.False(Directory.Exists(Path.Combine(folder, "IEProject1")));
	}

	/// <summary>
	/// The last step of adding an Oxygene item, past the template generator: an item added
	/// under another item (a folder, in Visual Studio) is saved with its project.
	/// </summary>
	[Fact]
	public void AnOxygeneItemAddedUnderAnotherItemIsSavedWithItsProject()
	{
		string project = Path.Combine(NewProject(".oxygene", true), "SampleAddon.oxygene");
		string file = Path.Combine(Path.GetDirectoryName(project), "IECommand1.pas");
		File.WriteAllText(file, "");
		EnvDTE.ProjectItems items = new Dte(@"Software\Microsoft\VisualStudio\9.0").Solution.AddFromFile(project, true).ProjectItems.Item(1).ProjectItems;
		MethodInfo add = typeof(ADXIEWizard).GetMethod("AddChromeProjectItem", BindingFlags.Instance | BindingFlags.NonPublic);

		Assert.Equal(EnvDTE.wizardResult.wizardResultSuccess, add.Invoke(new ADXIEWizard(), new object[] { file, items }));
		Assert.Contains("<Compile Include=\"IECommand1.pas\" />", File.ReadAllText(project));
	}
}
