using System;
using System.Collections;
using System.IO;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for Visual Studio's solution build (EnvDTE.SolutionBuild) and its active
	/// solution configuration (EnvDTE.SolutionConfiguration, "Debug"). A build compiles nothing:
	/// each project's output file, as it is when the build begins, is written again after
	/// OnBuildBegin, where a compiler would write it, and then OnBuildDone is raised.
	/// </summary>
	public class SolutionBuild : EnvDTE.SolutionBuild
	{
		private Dte dte;
		private ArrayList started = null;
		private EnvDTE.vsBuildAction startedAction;
		private EnvDTE.vsBuildState state = EnvDTE.vsBuildState.vsBuildStateNotStarted;

		public SolutionBuild(Dte dte)
		{
			this.dte = dte;
		}

		public EnvDTE.SolutionConfiguration ActiveConfiguration { get { return new VSStandIn.SolutionConfiguration("Debug"); } }
		public EnvDTE.vsBuildState BuildState { get { return state; } }

		/// <summary>
		/// Builds the project whose UniqueName is given; unless WaitForBuildToFinish is set, the
		/// build runs after the call returns, as in Visual Studio.
		/// </summary>
		public void BuildProject(string SolutionConfiguration, string ProjectUniqueName, bool WaitForBuildToFinish)
		{
			ArrayList projects = new ArrayList();
			foreach (VSStandIn.Project project in ((VSStandIn.Solution)dte.Solution).ProjectList)
			{
				if (project.UniqueName == ProjectUniqueName)
					projects.Add(project);
			}
			Start(projects, EnvDTE.vsBuildAction.vsBuildActionBuild);
			if (WaitForBuildToFinish)
				RunStartedBuild();
		}

		internal void Start(ArrayList projects, EnvDTE.vsBuildAction action)
		{
			started = new ArrayList(projects);
			startedAction = action;
			state = EnvDTE.vsBuildState.vsBuildStateInProgress;
		}

		/// <summary>
		/// Runs the build that a command started. Visual Studio runs it from its message loop
		/// once the command has returned; the host calls this where that loop would run it.
		/// </summary>
		public void RunStartedBuild()
		{
			if (started == null)
				return;
			ArrayList projects = started;
			started = null;
			ArrayList outputs = new ArrayList();
			foreach (VSStandIn.Project project in projects)
			{
				string output = project.OutputFile;
				outputs.Add(File.Exists(output) ? File.ReadAllBytes(output) : null);
			}
			dte.EventSource.Build.RaiseBegin(EnvDTE.vsBuildScope.vsBuildScopeProject, startedAction);
			for (int i = 0; i < projects.Count; i++)
			{
				if (outputs[i] != null)
				{
					string output = ((VSStandIn.Project)projects[i]).OutputFile;
					Directory.CreateDirectory(Path.GetDirectoryName(output));
					File.WriteAllBytes(output, (byte[])outputs[i]);
				}
			}
			state = EnvDTE.vsBuildState.vsBuildStateDone;
			dte.EventSource.Build.RaiseDone(EnvDTE.vsBuildScope.vsBuildScopeProject, startedAction);
		}

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public EnvDTE.Solution Parent { get { throw new NotImplementedException(); } }
		public EnvDTE.BuildDependencies BuildDependencies { get { throw new NotImplementedException(); } }
		public int LastBuildInfo { get { throw new NotImplementedException(); } }
		public object StartupProjects { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.SolutionConfigurations SolutionConfigurations { get { throw new NotImplementedException(); } }
		public void Build(bool WaitForBuildToFinish) { throw new NotImplementedException(); }
		public void Debug() { throw new NotImplementedException(); }
		public void Deploy(bool WaitForDeployToFinish) { throw new NotImplementedException(); }
		public void Clean(bool WaitForCleanToFinish) { throw new NotImplementedException(); }
		public void Run() { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for a solution configuration (EnvDTE.SolutionConfiguration).
	/// </summary>
	public class SolutionConfiguration : EnvDTE.SolutionConfiguration
	{
		private string name;

		public SolutionConfiguration(string name)
		{
			this.name = name;
		}

		public string Name { get { return name; } }

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public EnvDTE.SolutionConfigurations Collection { get { throw new NotImplementedException(); } }
		public EnvDTE.SolutionContexts SolutionContexts { get { throw new NotImplementedException(); } }
		public void Delete() { throw new NotImplementedException(); }
		public void Activate() { throw new NotImplementedException(); }
	}
}
