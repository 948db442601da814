using System;
using System.Collections;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for the solution open in Visual Studio (EnvDTE.Solution / _Solution) and its
	/// project list (EnvDTE.Projects). Projects are opened from their project files on disk.
	/// </summary>
	public class Solution : EnvDTE.Solution
	{
		private Dte dte;
		internal ArrayList ProjectList = new ArrayList();
		internal VSStandIn.SolutionBuild Build;

		public Solution(Dte dte)
		{
			this.dte = dte;
			this.Build = new VSStandIn.SolutionBuild(dte);
		}

		public EnvDTE.DTE DTE { get { return dte; } }
		public string FullName { get { throw new NotImplementedException(); } }
		public EnvDTE.SolutionBuild SolutionBuild { get { return Build; } }
		public EnvDTE.Projects Projects { get { return new VSStandIn.Projects(ProjectList); } }

		/// <summary>
		/// Opens a project file in the solution; Exclusive closes the solution's projects first.
		/// </summary>
		public EnvDTE.Project AddFromFile(string FileName, bool Exclusive)
		{
			if (Exclusive)
				ProjectList.Clear();
			VSStandIn.Project project = new VSStandIn.Project(dte, FileName);
			ProjectList.Add(project);
			return project;
		}

		public EnvDTE.Project AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive) { throw new NotImplementedException(); }
		public void SaveAs(string FileName) { throw new NotImplementedException(); }
		/// <summary>
		/// Enumerating the solution throws here, unlike EnvDTE, which yields its projects; the same
		/// holds for Projects.GetEnumerator below, so callers must use Count and Item.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() { throw new NotImplementedException(); }
		public EnvDTE.DTE Parent { get { throw new NotImplementedException(); } }
		public int Count { get { throw new NotImplementedException(); } }
		public string FileName { get { throw new NotImplementedException(); } }
		public EnvDTE.Properties Properties { get { throw new NotImplementedException(); } }
		public bool IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		string EnvDTE._Solution.get_TemplatePath(string ProjectType) { throw new NotImplementedException(); }
		public bool Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.Globals Globals { get { throw new NotImplementedException(); } }
		public EnvDTE.AddIns AddIns { get { throw new NotImplementedException(); } }
		object EnvDTE._Solution.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public bool IsOpen { get { throw new NotImplementedException(); } }
		public EnvDTE.Project Item(object index) { throw new NotImplementedException(); }
		public void Open(string FileName) { throw new NotImplementedException(); }
		public void Close(bool SaveFirst) { throw new NotImplementedException(); }
		public void Remove(EnvDTE.Project proj) { throw new NotImplementedException(); }
		public void Create(string Destination, string Name) { throw new NotImplementedException(); }
		public EnvDTE.ProjectItem FindProjectItem(string FileName) { throw new NotImplementedException(); }
		public string ProjectItemsTemplatePath(string ProjectKind) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for the solution's project list (EnvDTE.Projects); Item takes a 1-based number
	/// or a project name.
	/// </summary>
	public class Projects : EnvDTE.Projects
	{
		private ArrayList list;

		public Projects(ArrayList list)
		{
			this.list = list;
		}

		public int Count { get { return list.Count; } }

		public EnvDTE.Project Item(object index)
		{
			if (index is int)
				return (EnvDTE.Project)list[(int)index - 1];
			foreach (VSStandIn.Project project in list)
			{
				if (project.Name == Convert.ToString(index))
					return project;
			}
			throw new ArgumentException("Value does not fall within the expected range.");
		}

		public EnvDTE.DTE Parent { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public EnvDTE.Properties Properties { get { throw new NotImplementedException(); } }
		public string Kind { get { throw new NotImplementedException(); } }
		public System.Collections.IEnumerator GetEnumerator() { throw new NotImplementedException(); }
	}
}
