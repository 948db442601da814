/*
 * Stands in for the code model by scanning the file's text with one regex into CodeClass objects,
 * each holding its base names as further CodeClass objects, handed out through a CodeElements list
 * numbered from 1; most other members throw NotImplementedException.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for the code model of a C# or VB source file (EnvDTE.FileCodeModel). It reads
	/// the file's class declarations only (comment lines skipped): each class is a top-level
	/// element named with its namespace, and its bases are the names after its colon (C#) or its
	/// Inherits line (VB).
	/// </summary>
	public class FileCodeModel : EnvDTE.FileCodeModel
	{
		/// <summary>
		/// Unlike a real parser, this skips // comments and lines starting with ' but not block
		/// comments, and a namespace line replaces the prefix instead of nesting it inside the one
		/// before.
		/// </summary>
		private static Regex declaration = new Regex(@"//[^\r\n]*|^[ \t]*'[^\r\n]*|\b(?:namespace[ \t]+([\w.]+)|class[ \t]+(\w+)[^:{\r\n]*(?::([^{\r\n]+))?|inherits[ \t]+([\w.]+))", RegexOptions.IgnoreCase | RegexOptions.Multiline);
		private string fileName;

		public FileCodeModel(string fileName)
		{
			this.fileName = fileName;
		}

		public EnvDTE.CodeElements CodeElements
		{
			get
			{
				// Visual Studio returns namespaces with their classes nested inside; here only
				// classes come back, each named with its namespace, e.g. class Foo after namespace
				// Acme.Tools gives Acme.Tools.Foo.
				ArrayList classes = new ArrayList();
				string space = String.Empty;
				foreach (Match match in declaration.Matches(File.ReadAllText(fileName)))
				{
					if (match.Groups[1].Success)
						space = match.Groups[1].Value + ".";
					else if (match.Groups[2].Success)
					{
						classes.Add(new VSStandIn.CodeClass(space + match.Groups[2].Value));
						// Every name after the colon becomes a base, interfaces too, which a
						// Visual Studio C# code model lists under ImplementedInterfaces instead;
						// the names stay as written, not fully qualified.
						foreach (string name in match.Groups[3].Value.Split(','))
						{
							if (name.Trim() != String.Empty)
								((VSStandIn.CodeClass)classes[classes.Count - 1]).BaseList.Add(new VSStandIn.CodeClass(name.Trim()));
						}
					}
					else if (match.Groups[4].Success && classes.Count > 0)
						((VSStandIn.CodeClass)classes[classes.Count - 1]).BaseList.Add(new VSStandIn.CodeClass(match.Groups[4].Value));
				}
				return new VSStandIn.CodeElements(classes);
			}
		}

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public EnvDTE.ProjectItem Parent { get { throw new NotImplementedException(); } }
		public string Language { get { throw new NotImplementedException(); } }
		public EnvDTE.CodeElement CodeElementFromPoint(EnvDTE.TextPoint Point, EnvDTE.vsCMElement Scope) { throw new NotImplementedException(); }
		public EnvDTE.CodeNamespace AddNamespace(string Name, object Position) { throw new NotImplementedException(); }
		public EnvDTE.CodeClass AddClass(string Name, object Position, object Bases, object ImplementedInterfaces, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public EnvDTE.CodeInterface AddInterface(string Name, object Position, object Bases, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public EnvDTE.CodeFunction AddFunction(string Name, EnvDTE.vsCMFunction Kind, object Type, object Position, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public EnvDTE.CodeVariable AddVariable(string Name, object Type, object Position, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public EnvDTE.CodeAttribute AddAttribute(string Name, string Value, object Position) { throw new NotImplementedException(); }
		public EnvDTE.CodeStruct AddStruct(string Name, object Position, object Bases, object ImplementedInterfaces, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public EnvDTE.CodeEnum AddEnum(string Name, object Position, object Bases, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public EnvDTE.CodeDelegate AddDelegate(string Name, object Type, object Position, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public void Remove(object Element) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for a list of code elements (EnvDTE.CodeElements); Item takes a 1-based number.
	/// </summary>
	public class CodeElements : EnvDTE.CodeElements
	{
		private ArrayList list;

		public CodeElements(ArrayList list)
		{
			this.list = list;
		}

		public int Count { get { return list.Count; } }

		public EnvDTE.CodeElement Item(object index)
		{
			// Only numbers work here: a name, which Visual Studio accepts, fails in
			// Convert.ToInt32; foreach over this list also throws, since GetEnumerator is not
			// implemented.
			return (EnvDTE.CodeElement)list[Convert.ToInt32(index) - 1];
		}

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public object Parent { get { throw new NotImplementedException(); } }
		public System.Collections.IEnumerator GetEnumerator() { throw new NotImplementedException(); }
		public void Reserved1(object Element) { throw new NotImplementedException(); }
		public bool CreateUniqueID(string Prefix, ref string NewName) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for a class in the code model (EnvDTE.CodeClass and EnvDTE.CodeElement).
	/// </summary>
	public class CodeClass : EnvDTE.CodeClass, EnvDTE.CodeElement
	{
		private string fullName;
		internal ArrayList BaseList = new ArrayList();

		public CodeClass(string fullName)
		{
			this.fullName = fullName;
		}

		public string FullName { get { return fullName; } }
		public string Name { get { return fullName.Substring(fullName.LastIndexOf('.') + 1); } set { throw new NotImplementedException(); } }
		public EnvDTE.vsCMElement Kind { get { return EnvDTE.vsCMElement.vsCMElementClass; } }
		public EnvDTE.CodeElements Bases { get { return new VSStandIn.CodeElements(BaseList); } }

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public EnvDTE.CodeElements Collection { get { throw new NotImplementedException(); } }
		public EnvDTE.ProjectItem ProjectItem { get { throw new NotImplementedException(); } }
		public bool IsCodeType { get { throw new NotImplementedException(); } }
		public EnvDTE.vsCMInfoLocation InfoLocation { get { throw new NotImplementedException(); } }
		public EnvDTE.CodeElements Children { get { throw new NotImplementedException(); } }
		public string Language { get { throw new NotImplementedException(); } }
		public EnvDTE.TextPoint StartPoint { get { throw new NotImplementedException(); } }
		public EnvDTE.TextPoint EndPoint { get { throw new NotImplementedException(); } }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		object EnvDTE.CodeClass.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public object Parent { get { throw new NotImplementedException(); } }
		public EnvDTE.CodeNamespace Namespace { get { throw new NotImplementedException(); } }
		public EnvDTE.CodeElements Members { get { throw new NotImplementedException(); } }
		public EnvDTE.vsCMAccess Access { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.CodeElements Attributes { get { throw new NotImplementedException(); } }
		public string DocComment { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string Comment { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		bool EnvDTE.CodeClass.get_IsDerivedFrom(string FullName) { throw new NotImplementedException(); }
		public EnvDTE.CodeElements DerivedTypes { get { throw new NotImplementedException(); } }
		public EnvDTE.CodeElements ImplementedInterfaces { get { throw new NotImplementedException(); } }
		public bool IsAbstract { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.TextPoint GetStartPoint(EnvDTE.vsCMPart Part) { throw new NotImplementedException(); }
		public EnvDTE.TextPoint GetEndPoint(EnvDTE.vsCMPart Part) { throw new NotImplementedException(); }
		public EnvDTE.CodeElement AddBase(object Base, object Position) { throw new NotImplementedException(); }
		public EnvDTE.CodeAttribute AddAttribute(string Name, string Value, object Position) { throw new NotImplementedException(); }
		public void RemoveBase(object Element) { throw new NotImplementedException(); }
		public void RemoveMember(object Element) { throw new NotImplementedException(); }
		public EnvDTE.CodeInterface AddImplementedInterface(object Base, object Position) { throw new NotImplementedException(); }
		public EnvDTE.CodeFunction AddFunction(string Name, EnvDTE.vsCMFunction Kind, object Type, object Position, EnvDTE.vsCMAccess Access, object Location) { throw new NotImplementedException(); }
		public EnvDTE.CodeVariable AddVariable(string Name, object Type, object Position, EnvDTE.vsCMAccess Access, object Location) { throw new NotImplementedException(); }
		public EnvDTE.CodeProperty AddProperty(string GetterName, string PutterName, object Type, object Position, EnvDTE.vsCMAccess Access, object Location) { throw new NotImplementedException(); }
		public EnvDTE.CodeClass AddClass(string Name, object Position, object Bases, object ImplementedInterfaces, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public EnvDTE.CodeStruct AddStruct(string Name, object Position, object Bases, object ImplementedInterfaces, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public EnvDTE.CodeEnum AddEnum(string Name, object Position, object Bases, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public EnvDTE.CodeDelegate AddDelegate(string Name, object Type, object Position, EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
		public void RemoveInterface(object Element) { throw new NotImplementedException(); }
		object EnvDTE.CodeElement.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
	}
}
