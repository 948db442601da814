/*
 * The item lists and items are built over elements of the project file, and most other members
 * throw NotImplementedException where Visual Studio answers.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for a project's item list (EnvDTE.ProjectItems): the project's file items, or
	/// the (empty) list under a file item. Item takes a 1-based number or a file name.
	/// </summary>
	public class ProjectItems : EnvDTE.ProjectItems
	{
		private VSStandIn.Project project;
		private object parent;
		private ArrayList items;

		public ProjectItems(VSStandIn.Project project, object parent, ArrayList items)
		{
			this.project = project;
			this.parent = parent;
			this.items = items;
		}

		public object Parent { get { return parent; } }
		public int Count { get { return items.Count; } }
		public EnvDTE.Project ContainingProject { get { return project; } }

		public EnvDTE.ProjectItem Item(object index)
		{
			if (index is int)
				return (EnvDTE.ProjectItem)items[(int)index - 1];
			foreach (VSStandIn.ProjectItem item in items)
			{
				if (String.Compare(item.Name, Convert.ToString(index), true) == 0)
					return item;
			}
			throw new ArgumentException("Value does not fall within the expected range.");
		}

		/// <summary>
		/// Adds an existing file to the project (a code file to compile, any other as None).
		/// </summary>
		public EnvDTE.ProjectItem AddFromFile(string FileName)
		{
			VSStandIn.ProjectItem item = project.AddItem(FileName);
			items.Add(item);
			return item;
		}

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public string Kind { get { throw new NotImplementedException(); } }
		/// <summary>
		/// Enumeration throws in this stub, so a foreach over the list fails, unlike Visual Studio;
		/// callers must loop from 1 to Count and call Item.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() { throw new NotImplementedException(); }
		public EnvDTE.ProjectItem AddFromTemplate(string FileName, string Name) { throw new NotImplementedException(); }
		public EnvDTE.ProjectItem AddFromDirectory(string Directory) { throw new NotImplementedException(); }
		public EnvDTE.ProjectItem AddFolder(string Name, string Kind) { throw new NotImplementedException(); }
		public EnvDTE.ProjectItem AddFromFileCopy(string FilePath) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for a file item of a project (EnvDTE.ProjectItem). C# and VB files have a code
	/// model; opening an item opens a document window on it.
	/// </summary>
	public class ProjectItem : EnvDTE.ProjectItem
	{
		private VSStandIn.Project project;
		private XmlElement element;

		public ProjectItem(VSStandIn.Project project, XmlElement element)
		{
			this.project = project;
			this.element = element;
		}

		public string Name { get { return Path.GetFileName(project.PathOf(element.GetAttribute("Include"))); } set { throw new NotImplementedException(); } }
		/// <summary>
		/// Always an empty list in this stub, so no file shows nested items, unlike Visual Studio,
		/// where files can have dependent items under them.
		/// </summary>
		public EnvDTE.ProjectItems ProjectItems { get { return new VSStandIn.ProjectItems(project, this, new ArrayList()); } }
		public EnvDTE.Project ContainingProject { get { return project; } }

		public EnvDTE.FileCodeModel FileCodeModel
		{
			get
			{
				string file = project.PathOf(element.GetAttribute("Include"));
				string extension = Path.GetExtension(file).ToLower();
				if (extension == ".cs" || extension == ".vb")
					return new VSStandIn.FileCodeModel(file);
				return null;
			}
		}

		public EnvDTE.Window Open(string ViewKind)
		{
			return new VSStandIn.Window(Name);
		}

		public bool IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		string EnvDTE.ProjectItem.get_FileNames(short index) { throw new NotImplementedException(); }
		public short FileCount { get { throw new NotImplementedException(); } }
		public EnvDTE.ProjectItems Collection { get { throw new NotImplementedException(); } }
		public EnvDTE.Properties Properties { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public string Kind { get { throw new NotImplementedException(); } }
		bool EnvDTE.ProjectItem.get_IsOpen(string ViewKind) { throw new NotImplementedException(); }
		public object Object { get { throw new NotImplementedException(); } }
		object EnvDTE.ProjectItem.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public bool Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.ConfigurationManager ConfigurationManager { get { throw new NotImplementedException(); } }
		public EnvDTE.Document Document { get { throw new NotImplementedException(); } }
		public EnvDTE.Project SubProject { get { throw new NotImplementedException(); } }
		public bool SaveAs(string NewFileName) { throw new NotImplementedException(); }
		public void Remove() { throw new NotImplementedException(); }
		public void ExpandView() { throw new NotImplementedException(); }
		public void Save(string FileName) { throw new NotImplementedException(); }
		public void Delete() { throw new NotImplementedException(); }
	}
}
