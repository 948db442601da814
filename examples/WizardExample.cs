using System;
using System.IO;
using EnvDTE;
using ObroVik.IE.Wizard;
using VSStandIn;

namespace ObroVik.Example
{
	/// <summary>
	/// Plays Visual Studio 2008's part for the wizard, as it runs ADXIEWizard from the product's
	/// .vsz files: a new project in the destination, or a new item in the project of a folder.
	/// Then it prints the wizard's result and the solution's projects, their references and items.
	/// ObroVik.Example.exe wizard-new &lt;destination&gt; IEBAR|IETOOLBAND|IEMODULE [ui]
	/// ObroVik.Example.exe wizard-add &lt;project folder&gt; IEMODULE|IETOOLBAND|IEBAR|IECOMMAND
	/// </summary>
	class WizardExample
	{
		const string NewProjectContext = "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}";
		const string AddItemContext = "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}";

		static readonly string[] Kinds = new string[] { "IEMODULE", "IETOOLBAND", "IEBAR", "IECOMMAND" };
		static readonly string[] ItemNames = new string[] { "IEModule1", "IEToolBand1", "IEBar1", "IECommand1" };

		public static int Run(string[] args)
		{
			if (args.Length < 3 || Array.IndexOf(Kinds, args[2]) < 0)
			{
				Console.WriteLine("Usage: ObroVik.Example.exe wizard-new <destination> IEBAR|IETOOLBAND|IEMODULE [ui]");
				Console.WriteLine("       ObroVik.Example.exe wizard-add <project folder> IEMODULE|IETOOLBAND|IEBAR|IECOMMAND");
				return 2;
			}

			Dte dte = new Dte(@"Software\Microsoft\VisualStudio\9.0");
			string destination = Path.GetFullPath(args[1]);
			// The folder of the .vsz file; the wizard's paths here don't read it.
			string templateDirectory = Path.GetDirectoryName(typeof(ADXIEWizard).Assembly.Location);
			object[] contextParams;
			object[] customParams;
			if (args[0] == "wizard-new")
			{
				// The new-project dialog: project and solution named after the destination folder,
				// not silent, no log file. The .vsz file's lines are the custom parameters; Execute
				// reads the first (the wizard) and the third (the form).
				string name = Path.GetFileName(destination.TrimEnd(Path.DirectorySeparatorChar));
				contextParams = new object[] { NewProjectContext, name, name, destination, false, templateDirectory, false };
				customParams = new object[] { "WIZARD_NAME = ADXIE" + args[2].Substring(2) + "WIZ", String.Empty,
					"WIZARD_UI = " + (args.Length > 3 && args[3] == "ui" ? "TRUE" : "FALSE"), String.Empty };
			}
			else
			{
				// The add-item dialog on the project open in the solution: the project's items, its
				// folder, and the item's default name with the project language's extension.
				string[] files = Directory.GetFiles(destination, "*proj");
				if (files.Length == 0)
					files = Directory.GetFiles(destination, "*.oxygene");
				if (files.Length == 0)
				{
					Console.WriteLine("No project file in " + destination);
					return 2;
				}
				EnvDTE.Project project = dte.Solution.AddFromFile(files[0], true);
				string item = ItemNames[Array.IndexOf(Kinds, args[2])] + Extension(files[0]);
				contextParams = new object[] { AddItemContext, project.Name, project.ProjectItems, destination, item, templateDirectory, false };
				customParams = new object[] { "WIZARD_NAME = " + args[2] + "WIZ", "WIZARD_UI = FALSE" };
			}

			// The wizard names the owner of its dialogs itself, through the DTE's main window.
			int code = 1;
			wizardResult result = wizardResult.wizardResultFailure;
			try
			{
				new ADXIEWizard().Execute(dte, IntPtr.Zero, ref contextParams, ref customParams, ref result);
				Console.WriteLine("wizardResult: " + result);
				if (result == wizardResult.wizardResultSuccess)
					code = 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("The wizard failed: " + e);
			}
			Print(dte);
			return code;
		}

		static string Extension(string projectFile)
		{
			switch (Path.GetExtension(projectFile).ToLower())
			{
				case ".vbproj": return ".vb";
				case ".vcproj": return ".cpp";
				case ".vjsproj": return ".jsl";
				case ".oxygene": return ".pas";
			}
			return ".cs";
		}

		/// <summary>
		/// What Solution Explorer shows: each project with its references and items.
		/// </summary>
		static void Print(Dte dte)
		{
			for (int i = 1; i <= dte.Solution.Projects.Count; i++)
			{
				EnvDTE.Project project = dte.Solution.Projects.Item(i);
				Console.WriteLine("Project: " + project.FullName);
				VSLangProj.References references = ((VSLangProj.VSProject)project.Object).References;
				for (int j = 1; j <= references.Count; j++)
					Console.WriteLine("  Reference: " + references.Item(j).Name + " " + references.Item(j).Path + " CopyLocal=" + references.Item(j).CopyLocal);
				for (int j = 1; j <= project.ProjectItems.Count; j++)
					Console.WriteLine("  Item: " + project.ProjectItems.Item(j).Name);
			}
		}
	}
}
