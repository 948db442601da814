/*
 * Only build events work in this stub: BuildEvents always hands back one shared object whose begin
 * and done events are raised by internal calls, while every other event source throws
 * NotImplementedException, unlike Visual Studio, which returns an event object for each.
 */
using System;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for Visual Studio's automation events (EnvDTE.Events); only the build events are
	/// served, always the same object.
	/// </summary>
	public class Events : EnvDTE.Events
	{
		private VSStandIn.BuildEvents buildEvents = new VSStandIn.BuildEvents();

		public EnvDTE.BuildEvents BuildEvents { get { return buildEvents; } }

		internal VSStandIn.BuildEvents Build
		{
			get { return buildEvents; }
		}

		EnvDTE.CommandBarEvents EnvDTE.Events.get_CommandBarEvents(object CommandBarControl) { throw new NotImplementedException(); }
		EnvDTE.CommandEvents EnvDTE.Events.get_CommandEvents(string Guid, int ID) { throw new NotImplementedException(); }
		public EnvDTE.SelectionEvents SelectionEvents { get { throw new NotImplementedException(); } }
		public EnvDTE.SolutionEvents SolutionEvents { get { throw new NotImplementedException(); } }
		EnvDTE.WindowEvents EnvDTE.Events.get_WindowEvents(EnvDTE.Window WindowFilter) { throw new NotImplementedException(); }
		EnvDTE.OutputWindowEvents EnvDTE.Events.get_OutputWindowEvents(string Pane) { throw new NotImplementedException(); }
		public EnvDTE.FindEvents FindEvents { get { throw new NotImplementedException(); } }
		EnvDTE.TaskListEvents EnvDTE.Events.get_TaskListEvents(string Filter) { throw new NotImplementedException(); }
		public EnvDTE.DTEEvents DTEEvents { get { throw new NotImplementedException(); } }
		EnvDTE.DocumentEvents EnvDTE.Events.get_DocumentEvents(EnvDTE.Document Document) { throw new NotImplementedException(); }
		public EnvDTE.ProjectItemsEvents SolutionItemsEvents { get { throw new NotImplementedException(); } }
		public EnvDTE.ProjectItemsEvents MiscFilesEvents { get { throw new NotImplementedException(); } }
		public EnvDTE.DebuggerEvents DebuggerEvents { get { throw new NotImplementedException(); } }
		EnvDTE.TextEditorEvents EnvDTE.Events.get_TextEditorEvents(EnvDTE.TextDocument TextDocumentFilter) { throw new NotImplementedException(); }
		public object GetObject(string Name) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for Visual Studio's build events (EnvDTE.BuildEvents). SolutionBuild raises
	/// OnBuildBegin and OnBuildDone around each build it runs.
	/// </summary>
	public class BuildEvents : EnvDTE.BuildEvents
	{
		public event EnvDTE._dispBuildEvents_OnBuildBeginEventHandler OnBuildBegin;
		public event EnvDTE._dispBuildEvents_OnBuildDoneEventHandler OnBuildDone;
		/// <summary>
		/// These two events are never raised here, whereas Visual Studio raises them for each
		/// project configuration it builds.
		/// </summary>
		public event EnvDTE._dispBuildEvents_OnBuildProjConfigBeginEventHandler OnBuildProjConfigBegin;
		public event EnvDTE._dispBuildEvents_OnBuildProjConfigDoneEventHandler OnBuildProjConfigDone;

		internal void RaiseBegin(EnvDTE.vsBuildScope scope, EnvDTE.vsBuildAction action)
		{
			if (OnBuildBegin != null)
				OnBuildBegin(scope, action);
		}

		internal void RaiseDone(EnvDTE.vsBuildScope scope, EnvDTE.vsBuildAction action)
		{
			if (OnBuildDone != null)
				OnBuildDone(scope, action);
		}
	}
}
