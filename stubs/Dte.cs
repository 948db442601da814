/*
 * Stands in for the DTE root around one solution, one event source and a fixed main window; apart
 * from the members its callers use, each member throws NotImplementedException.
 */
using System;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for Visual Studio's automation root, the DTE object (DTE / _DTE). It holds one
	/// solution, runs the two commands its callers execute (Build.RebuildSelection, File.SaveAll)
	/// and raises the build events.
	/// </summary>
	public class Dte : EnvDTE._DTE
	{
		private string registryRoot;
		private bool suppressUI = false;
		private VSStandIn.Solution solution;
		private VSStandIn.Events events = new VSStandIn.Events();
		private VSStandIn.Window mainWindow = new VSStandIn.Window("Microsoft Visual Studio");

		/// <summary>
		/// registryRoot is the hive the IDE reads, e.g. Software\Microsoft\VisualStudio\9.0.
		/// </summary>
		public Dte(string registryRoot)
		{
			this.registryRoot = registryRoot;
			this.solution = new VSStandIn.Solution(this);
		}

		public EnvDTE.Solution Solution { get { return solution; } }
		public EnvDTE.Events Events { get { return events; } }
		public EnvDTE.Window MainWindow { get { return mainWindow; } }
		public EnvDTE.Commands Commands { get { return new VSStandIn.Commands(this); } }
		public EnvDTE.ItemOperations ItemOperations { get { throw new NotImplementedException(); } }
		/// <summary>
		/// Returns the hive given to the constructor, where Visual Studio reports the hive of the
		/// running instance.
		/// </summary>
		public string RegistryRoot { get { return registryRoot; } }
		public bool SuppressUI { get { return suppressUI; } set { suppressUI = value; } }

		/// <summary>
		/// The projects selected in Solution Explorer: here every project of the solution.
		/// </summary>
		public object ActiveSolutionProjects
		{
			get { return solution.ProjectList.ToArray(); }
		}

		/// <summary>
		/// Runs a command as its menu item does. A command that is unknown or not available throws.
		/// Build.RebuildSelection starts a rebuild of the selected projects; like Visual Studio's
		/// build it runs after the command returns (SolutionBuild.RunStartedBuild).
		/// </summary>
		public void ExecuteCommand(string CommandName, string CommandArgs)
		{
			// CommandArgs is ignored here, unlike Visual Studio, which passes it on to the
			// command.
			VSStandIn.Command command = (VSStandIn.Command)Commands.Item(CommandName, -1);
			if (!command.IsAvailable)
				throw new ArgumentException("Command \"" + CommandName + "\" is not available.");
			if (CommandName == "Build.RebuildSelection")
			{
				solution.Build.Start(solution.ProjectList, EnvDTE.vsBuildAction.vsBuildActionRebuildAll);
			}
			else
			{
				// Visual Studio's Save All also saves open documents and the solution; here it
				// only saves each project through Project.Save.
				foreach (VSStandIn.Project project in solution.ProjectList)
					project.Save(String.Empty);
			}
		}

		internal VSStandIn.Events EventSource
		{
			get { return events; }
		}

		public string Name { get { throw new NotImplementedException(); } }
		public string FileName { get { throw new NotImplementedException(); } }
		public string Version { get { throw new NotImplementedException(); } }
		public object CommandBars { get { throw new NotImplementedException(); } }
		public EnvDTE.Windows Windows { get { throw new NotImplementedException(); } }
		public EnvDTE.AddIns AddIns { get { throw new NotImplementedException(); } }
		public EnvDTE.Window ActiveWindow { get { throw new NotImplementedException(); } }
		public EnvDTE.vsDisplay DisplayMode { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		EnvDTE.Properties EnvDTE.DTE.get_Properties(string Category, string Page) { throw new NotImplementedException(); }
		public EnvDTE.SelectedItems SelectedItems { get { throw new NotImplementedException(); } }
		public string CommandLineArguments { get { throw new NotImplementedException(); } }
		bool EnvDTE.DTE.get_IsOpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public int LocaleID { get { throw new NotImplementedException(); } }
		public EnvDTE.WindowConfigurations WindowConfigurations { get { throw new NotImplementedException(); } }
		public EnvDTE.Documents Documents { get { throw new NotImplementedException(); } }
		public EnvDTE.Document ActiveDocument { get { throw new NotImplementedException(); } }
		public EnvDTE.Globals Globals { get { throw new NotImplementedException(); } }
		public EnvDTE.StatusBar StatusBar { get { throw new NotImplementedException(); } }
		public string FullName { get { throw new NotImplementedException(); } }
		public bool UserControl { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.ObjectExtenders ObjectExtenders { get { throw new NotImplementedException(); } }
		public EnvDTE.Find Find { get { throw new NotImplementedException(); } }
		public EnvDTE.vsIDEMode Mode { get { throw new NotImplementedException(); } }
		public EnvDTE.UndoContext UndoContext { get { throw new NotImplementedException(); } }
		public EnvDTE.Macros Macros { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE MacrosIDE { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE Application { get { throw new NotImplementedException(); } }
		public EnvDTE.ContextAttributes ContextAttributes { get { throw new NotImplementedException(); } }
		public EnvDTE.SourceControl SourceControl { get { throw new NotImplementedException(); } }
		public EnvDTE.Debugger Debugger { get { throw new NotImplementedException(); } }
		public string Edition { get { throw new NotImplementedException(); } }
		public void Quit() { throw new NotImplementedException(); }
		public object GetObject(string Name) { throw new NotImplementedException(); }
		public EnvDTE.Window OpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
		public EnvDTE.wizardResult LaunchWizard(string VSZFile, ref object[] ContextParams) { throw new NotImplementedException(); }
		public string SatelliteDllPath(string Path, string Name) { throw new NotImplementedException(); }
	}
}
