using System;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for Visual Studio's command table (EnvDTE.Commands). It knows the two commands
	/// its callers look up; any other name throws, as an unknown name does in Visual Studio.
	/// </summary>
	public class Commands : EnvDTE.Commands
	{
		private Dte dte;

		public Commands(Dte dte)
		{
			this.dte = dte;
		}

		public EnvDTE.Command Item(object index, int ID)
		{
			string name = Convert.ToString(index);
			if (name != "Build.RebuildSelection" && name != "File.SaveAll")
				throw new ArgumentException("Value does not fall within the expected range.");
			return new VSStandIn.Command(dte, name);
		}

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE Parent { get { throw new NotImplementedException(); } }
		public int Count { get { throw new NotImplementedException(); } }
		public void Add(string Guid, int ID, ref object Control) { throw new NotImplementedException(); }
		public void Raise(string Guid, int ID, ref object CustomIn, ref object CustomOut) { throw new NotImplementedException(); }
		public void CommandInfo(object CommandBarControl, out string Guid, out int ID) { throw new NotImplementedException(); }
		public System.Collections.IEnumerator GetEnumerator() { throw new NotImplementedException(); }
		public EnvDTE.Command AddNamedCommand(EnvDTE.AddIn AddInInstance, string Name, string ButtonText, string Tooltip, bool MSOButton, int Bitmap, ref object[] ContextUIGUIDs, int vsCommandDisabledFlagsValue) { throw new NotImplementedException(); }
		public object AddCommandBar(string Name, EnvDTE.vsCommandBarType Type, object CommandBarParent, int Position) { throw new NotImplementedException(); }
		public void RemoveCommandBar(object CommandBar) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for one Visual Studio command (EnvDTE.Command).
	/// </summary>
	public class Command : EnvDTE.Command
	{
		private Dte dte;
		private string name;

		public Command(Dte dte, string name)
		{
			this.dte = dte;
			this.name = name;
		}

		public string Name { get { return name; } }

		/// <summary>
		/// Rebuild Selection is available while a project is selected and no build is under way;
		/// Save All always is.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				if (name != "Build.RebuildSelection")
					return true;
				return ((Array)dte.ActiveSolutionProjects).Length > 0 && dte.Solution.SolutionBuild.BuildState != EnvDTE.vsBuildState.vsBuildStateInProgress;
			}
		}

		public EnvDTE.Commands Collection { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public string Guid { get { throw new NotImplementedException(); } }
		public int ID { get { throw new NotImplementedException(); } }
		public object Bindings { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string LocalizedName { get { throw new NotImplementedException(); } }
		public object AddControl(object Owner, int Position) { throw new NotImplementedException(); }
		public void Delete() { throw new NotImplementedException(); }
	}
}
