/*
 * The language-project object, its references and each reference read and write Reference items of
 * the project file; most other members throw NotImplementedException where Visual Studio answers.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for the language-project object of a C#, VB, J# or Oxygene project
	/// (VSLangProj.VSProject): the project's Object.
	/// </summary>
	public class VSProject : VSLangProj.VSProject
	{
		private VSStandIn.Project project;

		public VSProject(VSStandIn.Project project)
		{
			this.project = project;
		}

		public EnvDTE.Project Project { get { return project; } }
		public VSLangProj.References References { get { return new VSStandIn.References(project, this); } }

		public VSLangProj.BuildManager BuildManager { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public EnvDTE.ProjectItem WebReferencesFolder { get { throw new NotImplementedException(); } }
		public string TemplatePath { get { throw new NotImplementedException(); } }
		public bool WorkOffline { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public VSLangProj.Imports Imports { get { throw new NotImplementedException(); } }
		public VSLangProj.VSProjectEvents Events { get { throw new NotImplementedException(); } }
		public EnvDTE.ProjectItem CreateWebReferencesFolder() { throw new NotImplementedException(); }
		public EnvDTE.ProjectItem AddWebReference(string bstrUrl) { throw new NotImplementedException(); }
		public void Refresh() { throw new NotImplementedException(); }
		public void CopyProject(string bstrDestFolder, string bstrDestUNCPath, VSLangProj.prjCopyProjectOption copyProjectOption, string bstrUsername, string bstrPassword) { throw new NotImplementedException(); }
		public void Exec(VSLangProj.prjExecCommand command, int bSuppressUI, object varIn, out object pVarOut) { throw new NotImplementedException(); }
		public void GenerateKeyPairFiles(string strPublicPrivateFile, string strPublicOnlyFile) { throw new NotImplementedException(); }
		public string GetUniqueFilename(object pDispatch, string bstrRoot, string bstrDesiredExt) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for a project's references (VSLangProj.References): the Reference items of the
	/// project file. Item takes a 1-based number or a name; Find takes a name.
	/// </summary>
	public class References : VSLangProj.References
	{
		private VSStandIn.Project project;
		private VSStandIn.VSProject parent;

		public References(VSStandIn.Project project, VSStandIn.VSProject parent)
		{
			this.project = project;
			this.parent = parent;
		}

		public object Parent { get { return parent; } }
		public EnvDTE.Project ContainingProject { get { return project; } }
		public int Count { get { return project.ReferenceElements.Count; } }

		public VSLangProj.Reference Item(object index)
		{
			// An int index past the end gives a Reference over a null element here, since
			// XmlNodeList yields null, instead of the ArgumentException Visual Studio raises, so
			// the failure only shows when a member of that Reference is read.
			if (index is int)
				return new VSStandIn.Reference(project, (XmlElement)project.ReferenceElements[(int)index - 1]);
			VSLangProj.Reference reference = Find(Convert.ToString(index));
			if (reference == null)
				throw new ArgumentException("Value does not fall within the expected range.");
			return reference;
		}

		public VSLangProj.Reference Find(string bstrIdentity)
		{
			foreach (XmlElement element in project.ReferenceElements)
			{
				VSStandIn.Reference reference = new VSStandIn.Reference(project, element);
				if (String.Compare(reference.Name, bstrIdentity, true) == 0)
					return reference;
			}
			return null;
		}

		/// <summary>
		/// Adds a reference to an assembly file. A name without a folder is looked up in the
		/// assembly folders registered under HKLM SOFTWARE\Microsoft\.NETFramework\AssemblyFolders.
		/// A name already referenced gives that reference.
		/// </summary>
		public VSLangProj.Reference Add(string bstrPath)
		{
			string file = File.Exists(bstrPath) ? Path.GetFullPath(bstrPath) : FindInAssemblyFolders(bstrPath);
			if (file == null)
				throw new ArgumentException("A reference to '" + bstrPath + "' could not be added.");
			VSLangProj.Reference reference = Find(Path.GetFileNameWithoutExtension(file));
			if (reference != null)
				return reference;
			XmlElement element = project.NewElement("Reference");
			element.SetAttribute("Include", Path.GetFileNameWithoutExtension(file));
			VSStandIn.Project.SetChild(element, "HintPath", file);
			project.ItemGroup("Reference").AppendChild(element);
			return new VSStandIn.Reference(project, element);
		}

		internal static string FindInAssemblyFolders(string fileName)
		{
			using (RegistryKey folders = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders"))
			{
				if (folders == null)
					return null;
				foreach (string name in folders.GetSubKeyNames())
				{
					using (RegistryKey folder = folders.OpenSubKey(name))
					{
						string file = Path.Combine(Convert.ToString(folder.GetValue(String.Empty, String.Empty)), fileName);
						if (File.Exists(file))
							return file;
					}
				}
			}
			return null;
		}

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		/// <summary>
		/// Enumeration throws in this stub, unlike Visual Studio, so callers must loop from 1 to
		/// Count and call Item instead of using foreach.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() { throw new NotImplementedException(); }
		public VSLangProj.Reference AddActiveX(string bstrTypeLibGuid, int lMajorVer, int lMinorVer, int lLocaleId, string bstrWrapperTool) { throw new NotImplementedException(); }
		public VSLangProj.Reference AddProject(EnvDTE.Project pProject) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for one assembly reference (VSLangProj.Reference, with SpecificVersion as in
	/// VSLangProj80.Reference3): a Reference item of the project file. Name is the assembly name,
	/// Path the HintPath, or else the file found in the assembly folders. CopyLocal is the Private element (true when missing),
	/// SpecificVersion its own element (when missing, whether the name carries a version).
	/// </summary>
	public class Reference : VSLangProj.Reference
	{
		private VSStandIn.Project project;
		private XmlElement element;

		public Reference(VSStandIn.Project project, XmlElement element)
		{
			this.project = project;
			this.element = element;
		}

		public string Name { get { return element.GetAttribute("Include").Split(',')[0].Trim(); } }
		public string Identity { get { throw new NotImplementedException(); } }

		public string Path
		{
			get
			{
				XmlElement hint = VSStandIn.Project.Child(element, "HintPath");
				if (hint != null)
					return project.PathOf(hint.InnerText);
				string file = VSStandIn.References.FindInAssemblyFolders(Name + ".dll");
				return file == null ? String.Empty : file;
			}
		}

		public bool CopyLocal
		{
			get
			{
				XmlElement copy = VSStandIn.Project.Child(element, "Private");
				return copy == null || String.Compare(copy.InnerText, "true", true) == 0;
			}
			set { VSStandIn.Project.SetChild(element, "Private", value ? "True" : "False"); }
		}

		public bool SpecificVersion
		{
			get
			{
				XmlElement specific = VSStandIn.Project.Child(element, "SpecificVersion");
				if (specific == null)
					return element.GetAttribute("Include").IndexOf("Version=") >= 0;
				return String.Compare(specific.InnerText, "true", true) == 0;
			}
			set { VSStandIn.Project.SetChild(element, "SpecificVersion", value ? "True" : "False"); }
		}

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public VSLangProj.References Collection { get { throw new NotImplementedException(); } }
		/// <summary>
		/// Throws in this stub although the reference holds its project; Visual Studio returns the
		/// project.
		/// </summary>
		public EnvDTE.Project ContainingProject { get { throw new NotImplementedException(); } }
		/// <summary>
		/// Throws here; Visual Studio reports the kind of reference, and the type, version, culture
		/// and strong-name members below throw likewise.
		/// </summary>
		public VSLangProj.prjReferenceType Type { get { throw new NotImplementedException(); } }
		public string Description { get { throw new NotImplementedException(); } }
		public string Culture { get { throw new NotImplementedException(); } }
		public int MajorVersion { get { throw new NotImplementedException(); } }
		public int MinorVersion { get { throw new NotImplementedException(); } }
		public int RevisionNumber { get { throw new NotImplementedException(); } }
		public int BuildNumber { get { throw new NotImplementedException(); } }
		public bool StrongName { get { throw new NotImplementedException(); } }
		public EnvDTE.Project SourceProject { get { throw new NotImplementedException(); } }
		object VSLangProj.Reference.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public string PublicKeyToken { get { throw new NotImplementedException(); } }
		public string Version { get { throw new NotImplementedException(); } }
		public void Remove() { throw new NotImplementedException(); }
	}
}
