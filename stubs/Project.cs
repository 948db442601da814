using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for a project open in Visual Studio (EnvDTE.Project), read from its MSBuild
	/// project file on disk (.csproj, .vbproj, .vjsproj, .oxygene/.chrome; of a C++ .vcproj only
	/// the kind and the configurations). The kind comes from the file's extension; properties,
	/// configurations, items and references are the file's own elements, changed in memory until
	/// Save writes the file.
	/// </summary>
	public class Project : EnvDTE.Project
	{
		private Dte dte;
		private string fullName;
		private XmlDocument document = new XmlDocument();

		public Project(Dte dte, string fileName)
		{
			this.dte = dte;
			this.fullName = System.IO.Path.GetFullPath(fileName);
			document.Load(fullName);
		}

		public string Name { get { return System.IO.Path.GetFileNameWithoutExtension(fullName); } set { throw new NotImplementedException(); } }
		public string FullName { get { return fullName; } }
		public string UniqueName { get { return fullName; } }
		public EnvDTE.DTE DTE { get { return dte; } }
		public object Object { get { return new VSStandIn.VSProject(this); } }
		public EnvDTE.ConfigurationManager ConfigurationManager { get { return new VSStandIn.ConfigurationManager(this); } }
		public EnvDTE.ProjectItems ProjectItems { get { return new VSStandIn.ProjectItems(this, this, Items()); } }

		/// <summary>
		/// The kind GUID Visual Studio gives a project file of this extension.
		/// </summary>
		public string Kind
		{
			get
			{
				switch (System.IO.Path.GetExtension(fullName).ToLower())
				{
					case ".csproj": return "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
					case ".vbproj": return "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
					case ".vjsproj": return "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
					case ".vcproj": return "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
					case ".oxygene":
					case ".chrome": return "{656346D9-4656-40DA-A068-22D5425D4639}";
				}
				return String.Empty;
			}
		}

		/// <summary>
		/// FullPath (the project folder, ending in a separator), OutputFileName, and AssemblyName
		/// and DefaultNamespace (RootNamespace in the file).
		/// </summary>
		public EnvDTE.Properties Properties
		{
			get
			{
				VSStandIn.Properties properties = new VSStandIn.Properties();
				properties.Add(new VSStandIn.Property("FullPath", System.IO.Path.GetDirectoryName(fullName) + System.IO.Path.DirectorySeparatorChar));
				properties.Add(new VSStandIn.Property("OutputFileName", OutputFileName));
				properties.Add(new VSStandIn.Property("AssemblyName", GlobalGroup, "AssemblyName", String.Empty));
				properties.Add(new VSStandIn.Property("DefaultNamespace", GlobalGroup, "RootNamespace", String.Empty));
				return properties;
			}
		}

		/// <summary>
		/// Writes the project file, to FileName when one is given.
		/// </summary>
		public void Save(string FileName)
		{
			document.Save(String.IsNullOrEmpty(FileName) ? fullName : FileName);
		}

		/// <summary>
		/// The first property group without a condition.
		/// </summary>
		internal XmlElement GlobalGroup
		{
			get
			{
				foreach (XmlElement group in document.GetElementsByTagName("PropertyGroup"))
				{
					if (!group.HasAttribute("Condition"))
						return group;
				}
				return null;
			}
		}

		internal string OutputFileName
		{
			get
			{
				XmlElement type = Child(GlobalGroup, "OutputType");
				return Child(GlobalGroup, "AssemblyName").InnerText + (type != null && String.Compare(type.InnerText, "Library", true) != 0 ? ".exe" : ".dll");
			}
		}

		/// <summary>
		/// The output file of the active configuration, where a build writes it.
		/// </summary>
		internal string OutputFile
		{
			get
			{
				string outputPath = Convert.ToString(ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value);
				string folder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullName), outputPath.Replace('\\', System.IO.Path.DirectorySeparatorChar));
				return System.IO.Path.Combine(folder, OutputFileName);
			}
		}

		/// <summary>
		/// One configuration for each property group whose condition names a configuration
		/// ('$(Configuration)|$(Platform)' == 'Debug|AnyCPU').
		/// </summary>
		internal ArrayList Configurations()
		{
			ArrayList list = new ArrayList();
			foreach (XmlElement group in document.GetElementsByTagName("PropertyGroup"))
			{
				string condition = group.GetAttribute("Condition");
				if (condition.IndexOf("$(Configuration)") < 0)
					continue;
				string[] names = condition.Substring(condition.IndexOf("==") + 2).Trim().Trim('\'').Split('|');
				list.Add(new VSStandIn.Configuration(names[0], names.Length > 1 ? names[1] : String.Empty, group));
			}
			// A C++ project file (.vcproj) names them in its Configuration elements: Name="Debug|Win32".
			foreach (XmlElement element in document.GetElementsByTagName("Configuration"))
			{
				string[] names = element.GetAttribute("Name").Split('|');
				if (element.HasAttribute("Name"))
					list.Add(new VSStandIn.Configuration(names[0], names.Length > 1 ? names[1] : String.Empty, element));
			}
			return list;
		}

		/// <summary>
		/// The file items (Compile, None, Content, EmbeddedResource), in the file's order.
		/// </summary>
		internal ArrayList Items()
		{
			ArrayList list = new ArrayList();
			foreach (XmlElement group in document.GetElementsByTagName("ItemGroup"))
			{
				foreach (XmlNode item in group.ChildNodes)
				{
					if (item is XmlElement && Array.IndexOf(new string[] { "Compile", "None", "Content", "EmbeddedResource" }, item.LocalName) >= 0)
						list.Add(new VSStandIn.ProjectItem(this, (XmlElement)item));
				}
			}
			return list;
		}

		internal XmlNodeList ReferenceElements
		{
			get { return document.GetElementsByTagName("Reference"); }
		}

		/// <summary>
		/// Adds a file item, by a path relative to the project folder when the file is in it.
		/// </summary>
		internal VSStandIn.ProjectItem AddItem(string fileName)
		{
			string folder = System.IO.Path.GetDirectoryName(fullName) + System.IO.Path.DirectorySeparatorChar;
			string include = System.IO.Path.GetFullPath(fileName);
			if (include.StartsWith(folder))
				include = include.Substring(folder.Length);
			string extension = System.IO.Path.GetExtension(include).ToLower();
			string kind = (extension == ".cs" || extension == ".vb" || extension == ".jsl" || extension == ".pas") ? "Compile" : "None";
			XmlElement item = NewElement(kind);
			item.SetAttribute("Include", include.Replace('/', '\\'));
			ItemGroup(kind).AppendChild(item);
			return new VSStandIn.ProjectItem(this, item);
		}

		/// <summary>
		/// The full path of a path written in the project file.
		/// </summary>
		internal string PathOf(string include)
		{
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullName), include.Replace('\\', System.IO.Path.DirectorySeparatorChar)));
		}

		/// <summary>
		/// The first item group holding items of this kind, or a new one.
		/// </summary>
		internal XmlElement ItemGroup(string kind)
		{
			foreach (XmlElement group in document.GetElementsByTagName("ItemGroup"))
			{
				if (Child(group, kind) != null)
					return group;
			}
			XmlElement added = NewElement("ItemGroup");
			document.DocumentElement.AppendChild(added);
			return added;
		}

		internal XmlElement NewElement(string name)
		{
			return document.CreateElement(name, document.DocumentElement.NamespaceURI);
		}

		internal static XmlElement Child(XmlElement parent, string name)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node is XmlElement && node.LocalName == name)
					return (XmlElement)node;
			}
			return null;
		}

		/// <summary>
		/// Sets the text of a child element, adding the element when it is missing.
		/// </summary>
		internal static void SetChild(XmlElement parent, string name, string text)
		{
			XmlElement child = Child(parent, name);
			if (child == null)
			{
				child = parent.OwnerDocument.CreateElement(name, parent.NamespaceURI);
				parent.AppendChild(child);
			}
			child.InnerText = text;
		}

		public string FileName { get { throw new NotImplementedException(); } }
		public bool IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.Projects Collection { get { throw new NotImplementedException(); } }
		object EnvDTE.Project.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public bool Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.Globals Globals { get { throw new NotImplementedException(); } }
		public EnvDTE.ProjectItem ParentProjectItem { get { throw new NotImplementedException(); } }
		public EnvDTE.CodeModel CodeModel { get { throw new NotImplementedException(); } }
		public void SaveAs(string NewFileName) { throw new NotImplementedException(); }
		public void Delete() { throw new NotImplementedException(); }
	}
}
