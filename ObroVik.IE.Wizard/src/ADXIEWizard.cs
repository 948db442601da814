/*
 * Implements a Visual Studio wizard entry point that either creates a new Internet Explorer add-on
 * project or adds a module, toolband or bar item to an existing project. Execute reads the Visual
 * Studio registry root and the context parameters, looks up the public assembly folder and an SDK
 * folder, then picks a creation routine by wizard kind and, for items, by the target project's
 * Kind GUID. The C#, VB and C++ add-item routines first require Loader\adxloader.dll beside the
 * project and make sure ObroVik.IE.dll is referenced. They then walk the project code model for a
 * class deriving from ObroVik.IE.ADXIEModule: a module is added only when none exists, toolbands
 * and bars only when one does. Before rendering templates they generate the SHDocVw and MSHTML
 * interop assemblies when these are absent, and Execute keeps SuppressUI on during the work and
 * saves the solution only on success.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using EnvDTE;
using VSLangProj;
using ObroVik.RegAddin;
using Microsoft.Win32;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Configuration.Install;
using System.Globalization;
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	///		ObroVik IE Wizard
	/// </summary>
	[ProgId("ADXNET.ADXIEWizard")]
	[Guid("4A5D2F60-24D7-436D-A5E0-8197F76D54DF")]
	public partial class ADXIEWizard : IDTWizard, IWin32Window
	{
		const int WM_PAINT = 15;

		/// <summary>
		/// Binding to the mscoree strong-name API; any blob it hands back through the ref pointers
		/// has to be released with StrongNameFreeBuffer.
		/// </summary>
		[DllImport("mscoree.dll", CharSet = CharSet.Auto)]
		public static extern bool StrongNameSignatureGeneration(
			[MarshalAs(UnmanagedType.LPWStr)] string assemblyPath, 
			[MarshalAs(UnmanagedType.LPWStr)] string keyContainer, 
			ref IntPtr pbKeyBlob, 
			int cbKeyBlob, 
			ref IntPtr ppbSignatureBlob,
			ref int pcbSignatureBlob);

		/// <summary>
		/// Produces the short strong-name token for a public key blob; the token buffer written to
		/// ppbStrongNameToken is likewise released with StrongNameFreeBuffer.
		/// </summary>
		[DllImport("mscoree.dll", CharSet = CharSet.Auto)]
		public static extern bool StrongNameTokenFromPublicKey(
			IntPtr pbPublicKeyBlob, 
			int cbPublicKeyBlob, 
			ref IntPtr ppbStrongNameToken, 
			ref int pcbStrongNameToken);

		/// <summary>
		/// Releases a buffer returned by one of the two strong-name calls above.
		/// </summary>
		[DllImport("mscoree.dll", CharSet = CharSet.Auto)]
		public static extern bool StrongNameFreeBuffer(IntPtr pbMemory);

		[DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern void SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Assigned in Execute; Handle and the add-item routines read it, so they only work after
		/// Execute has run on this instance.
		/// </summary>
		private DTE application; 
		/// <summary>
		/// The ProjectItems of an add-item request, replaced in Execute by the root collection of
		/// the named project when the two differ.
		/// </summary>
		private ProjectItems projectItems;
		private object[] activeContext;
		/// <summary>
		/// Owner window handle received by Execute, stored as an int.
		/// </summary>
		private int owner;
		private string adxLogFullName;

		/// <summary>
		/// Filled from the eighth context value only for Visual Studio 9.0 and only when at least
		/// eight values are supplied; otherwise it stays empty.
		/// </summary>
		private string runtimeVersion = string.Empty;
		/// <summary>
		/// Set to true when the custom parameters contain WIZARD_UI = TRUE; nothing here sets it
		/// back to false.
		/// </summary>
		private bool wizard_UI = false;

		CultureInfo wizardLocalization = CultureInfo.InvariantCulture;

		/// <summary>
		/// Makes the wizard usable as a dialog owner, as in DoError(this, ex) in IsModuleExists, by
		/// exposing the Visual Studio main window handle.
		/// </summary>
		public IntPtr Handle
		{ 
			get
			{
				return application.MainWindow.HWnd; 
			}
		}

		public void Execute(object Application, IntPtr hwndOwner, ref object[] contextParams, ref object[] customParams, ref wizardResult retval)
		{

			this.application = (DTE)Application;
			this.activeContext = contextParams;
			this.owner = hwndOwner.ToInt32();

			// The first context value is a GUID string compared case-insensitively below; the
			// first GUID leads to the new-project branch and the second to the add-item branch,
			// and any other value throws.
			string itemType = (string)contextParams[0];
			string adxAssembly = "";
			string sdkRoot = "";
			
			try
			{
				// The default value of the PublicAssemblies key under the Visual Studio registry
				// root becomes adxAssembly; a missing key or any exception leaves it empty.
				using (ADXRegistry lmReg = ADXRegistry.LocalMachine.OpenKey(application.RegistryRoot + "\\AssemblyFolders\\PublicAssemblies", false))
				{
					if(lmReg.CurrentKey != null)
					{
						adxAssembly = (string)lmReg.CurrentKey.GetValue("", string.Empty);
					}
				}
			}
			catch
			{}


			try
			{
				string vsVersion = application.RegistryRoot;
				// Keeps the last three characters of the registry root, so a root ending in "\8.0"
				// yields "8.0", which decides where the SDK folder is read from. A root shorter
				// than three characters makes Remove throw, and the empty catch below then leaves
				// sdkRoot empty.
				vsVersion = vsVersion.Remove(0, vsVersion.Length - 3);
                if (NativeMethods.CompareADXStrings(vsVersion, "9.0"))
				{
					// The length check keeps shorter context arrays from throwing
					// IndexOutOfRangeException.
					if(contextParams.Length >= 8) this.runtimeVersion = (string)contextParams[7];

					using (ADXRegistry lmReg = ADXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows", false))
					{
						if(lmReg.CurrentKey != null)
						{
							sdkRoot = (string)lmReg.CurrentKey.GetValue("CurrentInstallFolder", string.Empty);
						}
					}
				}
				else
				{
					// Earlier versions take the SDK folder from the .NET Framework key. A version
					// other than 7.1 or 8.0 matches neither branch and leaves sdkRoot empty, so
					// the later sn.exe path becomes the relative "Bin\sn.exe".
					using (ADXRegistry lmReg = ADXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false))
					{
						if(lmReg.CurrentKey != null)
						{
							if(NativeMethods.CompareADXStrings(vsVersion, "7.1"))
							{
								sdkRoot = (string)lmReg.CurrentKey.GetValue("sdkInstallRootv1.1", string.Empty);
								// Falls back to the unversioned value when the v1.1 value is
								// missing or empty.
								if (sdkRoot == string.Empty)
									sdkRoot = (string)lmReg.CurrentKey.GetValue("sdkInstallRoot", string.Empty);
							}
							else if(NativeMethods.CompareADXStrings(vsVersion, "8.0"))
							{
								sdkRoot = (string)lmReg.CurrentKey.GetValue("sdkInstallRootv2.0", string.Empty);
							}
						}
					}
				}
			}
			catch{}

			if (String.Compare(itemType, "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}",true) == 0)
			{
				// Context values 1 to 6 are read here as project name, solution name, destination,
				// silent flag, template directory and log-file flag, in that order.
				string ieProject = (string)contextParams[1];
				if (CheckName(ieProject))
				{
					string ieSolution = (string)contextParams[2];
					string ieDestination = (string)contextParams[3];
					bool ieSilent = (bool)contextParams[4];
					string ieTemplateDirectory = (string)contextParams[5];
					bool logFileNameDefined = (bool)contextParams[6];

					// Custom value 0 names the wizard and value 2 may enable the UI; fewer than
					// four values throw before SuppressUI is changed.
					if (customParams.Length < 4)
						throw new Exception("Wrong length of custom parameters.");
				
					if(NativeMethods.CompareADXStrings(((string)customParams[2]).Trim(), "WIZARD_UI = TRUE")) wizard_UI = true; 

					// The previous SuppressUI value is kept so it can be put back after the
					// project is created.
					bool suppressUI = this.application.SuppressUI;
					this.application.SuppressUI = true;

					// Only the three ADXIE names below are handled; any other name leaves retval
					// as the caller passed it in.
					string wizardName = ((string)customParams[0]).Trim();
					if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = ADXIEBARWIZ"))
					{
						retval = NewProject(ADXNewProjectType.IEBar,
							ieProject,
							ieSolution,
							ieDestination,
							ieSilent,
							ieTemplateDirectory,
							logFileNameDefined,
							customParams,
							adxAssembly,
							sdkRoot);
					}
					else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = ADXIETOOLBANDWIZ"))
					{
						retval = NewProject(ADXNewProjectType.IEToolBand,
							ieProject,
							ieSolution,
							ieDestination,
							ieSilent,
							ieTemplateDirectory,
							logFileNameDefined,
							customParams,
							adxAssembly,
							sdkRoot);
					}
					else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = ADXIEMODULEWIZ"))
					{
						retval = NewProject(ADXNewProjectType.IEModule,
							ieProject,
							ieSolution,
							ieDestination,
							ieSilent,
							ieTemplateDirectory,
							logFileNameDefined,
							customParams,
							adxAssembly,
							sdkRoot);
					}

					// Saving happens while UI is still suppressed; on backout or failure the
					// solution is left unsaved.
					if (retval == wizardResult.wizardResultSuccess)
						SaveSolution();

					this.application.SuppressUI = suppressUI;

				}
				else
				{
					MessageBox.Show("The project name '" + ieProject + "' is not valid. You can use letters and digits only.", "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
					retval = wizardResult.wizardResultBackOut;					
				}
			}
			else if (String.Compare(itemType, "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}",true) == 0)
			{
				// In this layout the item name is context value 4, whereas in the new-project
				// layout value 4 is the silent flag.
				string ieItem = (string)contextParams[4];
				
				if (CheckName(ieItem))
				{
					string ieProject = (string)contextParams[1];
					this.projectItems = (ProjectItems)contextParams[2];
					string ieDestination = (string)contextParams[3];					
					string ieTemplateDirectory = (string)contextParams[5];
					bool logFileNameDefined = false;
					// The log-file flag is optional here and stays false when only six context
					// values arrive.
					if (contextParams.Length > 6) logFileNameDefined = (bool)contextParams[6];
					// Custom value 0 names the item wizard and value 1 may enable the UI; fewer
					// than two values throw.
					if (customParams.Length < 2)
						throw new Exception("Wrong length of custom parameters.");
				
					if(NativeMethods.CompareADXStrings(((string)customParams[1]).Trim(), "WIZARD_UI = TRUE")) wizard_UI = true; 

					string type = "";
					// Projects is a one-based COM collection, hence the loop from 1 to Count
					// inclusive. The first project whose name equals ieProject supplies its Kind
					// GUID, and when the supplied ProjectItems has a different parent, such as a
					// folder's collection, that project's root ProjectItems is used instead.
					for(int i = 1; i <= application.Solution.Projects.Count; i++)
					{
						if(application.Solution.Projects.Item(i).Name == ieProject)
						{
							type = application.Solution.Projects.Item(i).Kind;
							if (projectItems.Parent != application.Solution.Projects.Item(i))
								projectItems = application.Solution.Projects.Item(i).ProjectItems;
							break;
						}
					}

					bool suppressUI = this.application.SuppressUI;
					this.application.SuppressUI = true;

					// Kind is upper-cased before matching so that a lower-case GUID still hits the
					// case labels. When no project matched, type stays empty and reaches the
					// default case.
					switch(NativeMethods.ToUpperADXString(type))
					{
						case ProjectGuids.CS_GUID_STRING:
							retval = AddItemToCSharpProject(ieProject,
															 projectItems, 
															 ieDestination,
															 ieItem,
															 ieTemplateDirectory,
															 logFileNameDefined,
															 customParams,
															 sdkRoot);
							break;

						case ProjectGuids.VB_GUID_STRING:
							retval = AddItemToVBProject(ieProject, 
														 projectItems, 
														 ieDestination, 
														 ieItem, 
														 ieTemplateDirectory,
														 logFileNameDefined,
														 customParams,
														 sdkRoot);
							break;

						case ProjectGuids.CPP_GUID_STRING:
							retval = AddItemToCppProject(ieProject, 
															projectItems, 
															ieDestination, 
															ieItem, 
															ieTemplateDirectory,
															customParams,
															sdkRoot);
							break;

						// This Kind GUID is written inline and routes to the J# routine.
						case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}":
							retval = AddItemToJSharpProject(ieProject, 
															 projectItems, 
															 ieDestination, 
															 ieItem, 
															 ieTemplateDirectory,
															 logFileNameDefined,
															 customParams,
															 sdkRoot);
							break;
						case ProjectGuids.CHROME_GUID_STRING:
							retval = AddItemToChromeProject(ieProject,
															 projectItems,
															 ieDestination,
															 ieItem,
															 ieTemplateDirectory,
															 logFileNameDefined,
															 customParams,
															 sdkRoot);
							break;
						default:
							// The throw skips the restore at the end of the branch, so the saved
							// SuppressUI value is put back here first.
							this.application.SuppressUI = suppressUI;
							throw new Exception("Unsupported project type.");
					}

					if (retval == wizardResult.wizardResultSuccess)
						SaveSolution();

					this.application.SuppressUI = suppressUI;
						
				}
				else
				{
					MessageBox.Show("The item name '" + ieItem + "' is not valid. You can use letters and digits only.", "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
					retval = wizardResult.wizardResultBackOut;					
				}
			}
			else
			{
				throw new Exception("Unsupported wizard type.");
			}

		}


		private bool CheckName(string itemName)
		{
			return true;
		}

		/// <summary>
		/// Walks the base classes of a code-model class, depth first, until found becomes true. A
		/// base whose type resolves inside ObroVik.IE ends that path: it either matches baseType
		/// or not. Other bases are followed through their own code-model Bases.
		/// </summary>
		private void ProcessClass(CodeClass _class, Type baseType, ref bool found)
		{
			Type type;
			string fullName;
			CodeElement element = null;
			CodeElements cels = null;
			try 
			{
				cels = _class.Bases;
			}
			catch{}
			if (cels != null)
			{
				int j = 0;
				// Bases is one-based: j is incremented before Item(j), so items 1 to Count are
				// visited, and the walk stops as soon as found turns true.
				while (j<cels.Count && !found)
				{
					j++;
					element = cels.Item(j);
					if (element.Kind == vsCMElement.vsCMElementClass || element.Kind == vsCMElement.vsCMElementVCBase)
					{
						fullName = element.FullName;
						// Code-model names may use "::" as a separator, as in "A::B"; turning it
						// into "A.B" lets the reflection lookups below resolve the name.
						fullName = fullName.Replace("::", ".");
						// A bare class name is taken to live in ObroVik.IE, so "ADXIEModule" is
						// looked up as "ObroVik.IE.ADXIEModule".
						if (fullName.IndexOf(".") == -1) // not is a namespace
							fullName = "ObroVik.IE." + fullName; 
						type = Type.GetType(fullName, false, true);
						// Type.GetType with a name that is not assembly-qualified searches only
						// the calling assembly and mscorlib, so the assembly that defines baseType
						// is tried next, again ignoring case.
						if (type == null)
							type = baseType.Assembly.GetType(fullName, false, true);
						// When the base resolves outside ObroVik.IE, or does not resolve, the
						// search goes on through that base's own Bases. The as-cast yields null
						// for a base that is not a CodeClass; the nested call then fails on Bases
						// inside its try, keeps cels null and returns without setting found.
						if (type != null)
						{
							if (NativeMethods.IndexOfADXString(type.FullName, "ObroVik.IE") >= 0)
							{
								if (type.IsSubclassOf(baseType) || type.Equals(baseType))
									found = true;
							}
							else
								ProcessClass(element as CodeClass, baseType, ref found);
						}
						else
							ProcessClass(element as CodeClass, baseType, ref found);
					}					
				}
			}
		}

		/// <summary>
		/// Walks a namespace depth first: nested namespaces recurse, classes go to ProcessClass and
		/// other member kinds are skipped. The shared found flag ends the loops at every level once
		/// it is set.
		/// </summary>
		private void ProcessNamespace(CodeNamespace _namespace, Type baseType, ref bool found)
		{
			CodeElements cels = null;
			CodeElement element = null;			
			int j=0;

			cels = _namespace.Members;
			while (j<cels.Count && !found)
			{
				j++;
				element = cels.Item(j);
				switch (element.Kind)
				{
					case vsCMElement.vsCMElementNamespace:
						ProcessNamespace(element as CodeNamespace, baseType, ref found);
						break;
					case vsCMElement.vsCMElementClass:
						ProcessClass(element as CodeClass, baseType, ref found);
						break;
				}
			}
		}

		/// <summary>
		/// ProjectItems is read by late binding so that the same method accepts a Project on the
		/// first call and a ProjectItem on recursive calls; both expose a property of that name but
		/// share no common interface.
		/// </summary>
		private void ProcessItems(Object rootItemObj, Type baseType, ref bool found) 
		{
			int i = 0;
			int j;
			FileCodeModel model = null;
			ProjectItem item = null;
			ProjectItems itemColl = null;
			CodeElement element = null;
			CodeElements cels = null;
				 
			itemColl = rootItemObj.GetType().InvokeMember("ProjectItems", BindingFlags.GetProperty, 
				null, rootItemObj, null) as ProjectItems;
				
			while (i<itemColl.Count && !found)
			{
				i++;
				item = itemColl.Item(i);
				// Items with a code model are searched through their top-level namespaces and
				// classes; items without one, such as folders, are treated as containers and their
				// children searched instead.
				model = item.FileCodeModel;
				if (model != null)
				{
					j = 0;
					cels = model.CodeElements;
					while (j<cels.Count && !found)
					{
						j++;
						element = cels.Item(j);
						switch (element.Kind)
						{
							case vsCMElement.vsCMElementNamespace:
								ProcessNamespace(element as CodeNamespace, baseType, ref found);
								break;
							case vsCMElement.vsCMElementClass:
								ProcessClass(element as CodeClass, baseType, ref found);
								break;
						}
					}
				}
				else 
					ProcessItems(item, baseType, ref found);
			}
		}

        /// <summary>
        /// Returns true when some class in the project derives from, or is, ObroVik.IE.ADXIEModule
        /// in the referenced assembly. Any error is reported through DoError and counts as not
        /// found.
        /// </summary>
        private bool IsModuleExists(string ieAssembly, ProjectItems projectItems)
		{
			bool found = false;

			try
			{				
				if (ieAssembly == string.Empty)
					throw new ApplicationException("The ObroVik.IE.dll assembly doesn't exist in the project referencies.");

				// The referenced ObroVik.IE.dll is loaded from its path so that resolved bases are
				// compared with its real ADXIEModule type; GetType throws if that type is missing,
				// which ends in DoError and false. When adding the reference failed and refPath is
				// empty, the ApplicationException above also yields false, so a module add goes
				// ahead while toolband and bar adds are refused.
				Assembly asm = Assembly.LoadFrom(ieAssembly);
				Type moduleType = asm.GetType("ObroVik.IE.ADXIEModule", true, true);
				ProcessItems(projectItems.ContainingProject, moduleType, ref found);
			}
			catch(Exception ex)
			{
				NativeMethods.DoError(this, ex);
			}

			return found;
		}

		/// <summary>
		/// A project counts as ObroVik-based only when Loader\adxloader.dll exists beside the
		/// project file. When it does not, the user is warned and false is returned.
		/// </summary>
		private bool CheckProjectType(Project project)
		{
			bool isValid = false;
			// The Loader folder is looked for in the directory that holds the project file.
			string root = Path.GetDirectoryName(project.FullName);
			
			if (Directory.Exists(Path.Combine(root, @"Loader")))
			{
				if (File.Exists(Path.Combine(root, @"Loader\adxloader.dll")))
					isValid = true;
			}

			if (!isValid)
			{
				MessageBox.Show("It is not allowable to add this item to a non ObroVik based project.", "ObroVik for IE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return isValid;
		}

		/// <summary>
		/// Generates each of the two interop assemblies only when its file is absent from the
		/// project's interop folder, passing the SDK's Bin\sn.exe and the language to GeneratePIA.
		/// </summary>
		private void CheckForPIAs(ADXProjectLang lang, Project project, References references, string sdkRoot)
		{	
			string interopsDir = string.Empty;
			string folder = string.Empty;
			string root = Path.GetDirectoryName(project.FullName);			

			// An existing OfficePIAs folder is used in place of Interops; whichever is chosen is
			// created when missing, so the file checks below always look in an existing directory.
			folder = "Interops";
			if (Directory.Exists(Path.Combine(root, @"OfficePIAs")))
				folder = "OfficePIAs";

			interopsDir = Path.Combine(root, folder);
			if(!Directory.Exists(interopsDir))
				Directory.CreateDirectory(interopsDir);
			
			int major; int minor; int lcid;
			// One list is shared by both GeneratePIA calls, so the second call receives whatever
			// the first added to it.
			SortedList piaList = new SortedList();

			if (!File.Exists(Path.Combine(interopsDir, "Interop.SHDocVw.dll")))
			{
				// The first .snk file in the project folder is copied to pia.snk in the interop
				// folder while generation runs and is deleted in the finally whether generation
				// succeeded or threw. A failed copy is ignored and generation continues.
				string keyFileName = Path.Combine(interopsDir, "pia.snk");	
				try
				{
					string[] keyFiles = Directory.GetFiles(root, "*.snk");
					if (keyFiles.Length > 0)
					{
						try
						{
							File.Copy(keyFiles[0], keyFileName);
						}
						catch{}
					}
					string tlbFullPath;
					string tlbID;
					string piaFullName;
                    // FindPIA fills the type library path, id, version, locale and interop name;
                    // GeneratePIA runs only when FindPIA returns true.
                    if (FindPIA("{EAB22AC0-30C1-11CF-A7EB-0000C05BAE0B}", out tlbFullPath, out tlbID, out major, out minor, out lcid, out piaFullName))
					{
						GeneratePIA("Interop.SHDocVw.dll", "Interop.SHDocVw", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, lcid, Path.Combine(sdkRoot, @"Bin\sn.exe"), true, piaList, folder);
					}
				}
				finally
				{
					if (File.Exists(keyFileName))
					{
						try{File.Delete(keyFileName);}catch{}	
					}

				}
			}

			// Same steps for the MSHTML library, with its own copy and removal of pia.snk.
			if (!File.Exists(Path.Combine(interopsDir, "Microsoft.mshtml.dll")))
			{
				string keyFileName = Path.Combine(interopsDir, "pia.snk");	
				try
				{
					string[] keyFiles = Directory.GetFiles(root, "*.snk");
					if (keyFiles.Length > 0)
					{
						try
						{
							File.Copy(keyFiles[0], Path.Combine(interopsDir, "pia.snk"));
						}
						catch{}
					}
					string tlbFullPath;
					string tlbID;
					string piaFullName;
                    if (FindPIA("{3050F1C5-98B5-11CF-BB82-00AA00BDCE0B}", out tlbFullPath, out tlbID, out major, out minor, out lcid, out piaFullName))
					{
						GeneratePIA("Interop.MSHTML.dll", "Interop.MSHTML", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, lcid, Path.Combine(sdkRoot, @"Bin\sn.exe"), true, piaList, folder);
					}
				}
				finally
				{
					if (File.Exists(keyFileName))
					{
						try{File.Delete(keyFileName);}catch{}	
					}
				}
			}
		}


		/// <summary>
		/// Adds a module, toolband or bar source file to a C# project after checking the project
		/// kind, the ObroVik.IE.dll reference and the one-module rule; it returns Failure whenever
		/// a check refuses and otherwise the result of AddProjectItem.
		/// </summary>
		private wizardResult AddItemToCSharpProject(string projectName,
			ProjectItems projectItems,
			string newItemLocation,
			string newItemName,
			string productInstallDirectory,
			bool runSilent,
			object[] customParams,
			string sdkRoot)
		{
			References references = null;
			string refPath = string.Empty;
			string vsVersion = application.RegistryRoot;
			// Same last-three-characters version as in Execute, handed on to the template
			// renderer.
			vsVersion = vsVersion.Remove(0, vsVersion.Length - 3);
			try
			{
				// A project without the loader ends the routine with Failure right away, after
				// CheckProjectType has warned the user.
				if (!CheckProjectType(projectItems.ContainingProject))
					return wizardResult.wizardResultFailure;
				VSProject proj = projectItems.ContainingProject.Object as VSProject;
				references = proj.References;
				// The reference is found by file name; when absent it is added through late
				// binding and set to CopyLocal false and SpecificVersion false, and its Path
				// becomes refPath. Any exception is swallowed, leaving refPath empty and
				// references possibly null for CheckForPIAs.
				object iefound = references.Find("ObroVik.IE.dll");		
				if (iefound == null)
				{
					iefound = references.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, references, new object[] {"ObroVik.IE.dll"});			
					iefound.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, iefound, new object[] {false});
					iefound.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, iefound, new object[] {false});
				}
				if (iefound != null)
					refPath = Convert.ToString(iefound.GetType().InvokeMember("Path", BindingFlags.GetProperty, null, iefound, null));
			}
			catch{}			

			// These item-wizard names lack the ADX prefix of the new-project names handled in
			// Execute.
			string wizardName = ((string)customParams[0]).Trim();
			if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IEMODULEWIZ"))
			{
				// Only one class deriving from ADXIEModule may exist per project, so a module is
				// added only when the search finds none.
				if (!IsModuleExists(refPath, projectItems))
				{
					CheckForPIAs(ADXProjectLang.CSharp, projectItems.ContainingProject, references, sdkRoot);
					return AddProjectItem(
					RenderTemplateCSharp(ADXTemplate.IEModuleSource,
						"WIZARD_NAME = IEMODULEWIZ",
						newItemName,
						newItemLocation,
						projectName,
						false,
						sdkRoot,
                        vsVersion,
						null),
					projectItems);
				}
				else
				{
					MessageBox.Show("It is not allowable to add more than one ADX IE Module to the ObroVik based project.", "ObroVik for IE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IETOOLBANDWIZ"))
			{
				// A toolband needs a module already in the project; without one the user is told
				// and the routine falls through to Failure.
				if (IsModuleExists(refPath, projectItems))
				{
					CheckForPIAs(ADXProjectLang.CSharp, projectItems.ContainingProject, references, sdkRoot);
					return AddProjectItem(
						RenderTemplateCSharp(ADXTemplate.IEToolBandSource,
							"WIZARD_NAME = IETOOLBANDWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
                            vsVersion,
							null),
						projectItems);
				}
				else
				{
					MessageBox.Show("You should add the ADX IE Module first.", "ObroVik for IE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}	
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IEBARWIZ"))
			{
				// A bar has the same requirement as a toolband.
				if (IsModuleExists(refPath, projectItems))
				{
					CheckForPIAs(ADXProjectLang.CSharp, projectItems.ContainingProject, references, sdkRoot);
					return AddProjectItem(
						RenderTemplateCSharp(ADXTemplate.IEBarSource,
							"WIZARD_NAME = IEBARWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
                            vsVersion,
							null),
						projectItems);
				}
				else
				{
					MessageBox.Show("You should add the ADX IE Module first.", "ObroVik for IE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			// Reached when the wizard name matches none of the three or a module rule refused the
			// add.
			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Same checks and order of steps as the C# routine, but with the VB templates, which
		/// RenderTemplateVB renders without the trailing argument the C# renderer takes.
		/// </summary>
		private wizardResult AddItemToVBProject(string projectName,
			ProjectItems projectItems,
			string newItemLocation,
			string newItemName,
			string productInstallDirectory,
			bool runSilent,
			object[] customParams,
			string sdkRoot)
		{
			References references = null;
			string refPath = string.Empty;
			string vsVersion = application.RegistryRoot;
			vsVersion = vsVersion.Remove(0, vsVersion.Length - 3);
			
			try
			{
				if (!CheckProjectType(projectItems.ContainingProject))
					return wizardResult.wizardResultFailure;
				VSProject proj = projectItems.ContainingProject.Object as VSProject;
				references = proj.References;
				object iefound = references.Find("ObroVik.IE.dll");

				if (iefound == null)
				{
					iefound = references.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, references, new object[] {"ObroVik.IE.dll"});			
					iefound.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, iefound, new object[] {false});
					iefound.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, iefound, new object[] {false});
				}

				if (iefound != null)
					refPath = Convert.ToString(iefound.GetType().InvokeMember("Path", BindingFlags.GetProperty, null, iefound, null));

			}
			catch{}			
			// Any failure in the reference block above leaves refPath empty, which IsModuleExists
			// reports as no module.
			string wizardName = ((string)customParams[0]).Trim();
			if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IEMODULEWIZ"))
			{
				if (!IsModuleExists(refPath, projectItems))
				{
					CheckForPIAs(ADXProjectLang.VB, projectItems.ContainingProject, references, sdkRoot);
					return AddProjectItem(
						RenderTemplateVB(ADXTemplate.IEModuleSourceVB,
							"WIZARD_NAME = IEMODULEWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
                            vsVersion),
						projectItems);
				}
				else
				{
					MessageBox.Show("It is not allowable to add more than one ADX IE Module to the ObroVik based project.", "ObroVik for IE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IETOOLBANDWIZ"))
			{
				if (IsModuleExists(refPath, projectItems))
				{
					CheckForPIAs(ADXProjectLang.VB, projectItems.ContainingProject, references, sdkRoot);
					return AddProjectItem(
						RenderTemplateVB(ADXTemplate.IEToolBandSourceVB,
							"WIZARD_NAME = IETOOLBANDWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
                            vsVersion),
						projectItems);
				}
				else
				{
					MessageBox.Show("You should add the ADX IE Module first.", "ObroVik for IE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}	
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IEBARWIZ"))
			{
				if (IsModuleExists(refPath, projectItems))
				{
					CheckForPIAs(ADXProjectLang.VB, projectItems.ContainingProject, references, sdkRoot);
					return AddProjectItem(
						RenderTemplateVB(ADXTemplate.IEBarSourceVB,
							"WIZARD_NAME = IEBARWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
                            vsVersion),
						projectItems);
				}
				else
				{
					MessageBox.Show("You should add the ADX IE Module first.", "ObroVik for IE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// C++ variant: the reference path comes from the registry, and each item is a header plus
		/// an implementation file passed together to AddVCProjectItem.
		/// </summary>
		private wizardResult AddItemToCppProject(string projectName,
													ProjectItems projectItems,
													string newItemLocation,
													string newItemName,
													string productInstallDirectory,
													object[] customParams,
													string sdkRoot)
		{
			
			References references = null;
			string refInstalledDir = string.Empty;
			string refPath = string.Empty;
			string vsVersion = application.RegistryRoot;
			vsVersion = vsVersion.Remove(0, vsVersion.Length - 3);

			try
			{
				if (!CheckProjectType(projectItems.ContainingProject))
					return wizardResult.wizardResultFailure;
				// The ObroVik.IE.dll folder is the default value of its AssemblyFolders key; when
				// the key or value is missing, no reference is added and refPath stays empty.
				using (ADXRegistry lmReg = ADXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders\ObroVik .NET for Internet Explorer", false))
				{
					if(lmReg.CurrentKey != null)
					{
						refInstalledDir = (string)lmReg.CurrentKey.GetValue(string.Empty, string.Empty);
					}
				}
				
				if(!String.IsNullOrEmpty(refInstalledDir))
				{
					VSProject proj = projectItems.ContainingProject.Object as VSProject;
					references = proj.References;
					// The reference is added by full path without a prior Find; only CopyLocal is
					// changed afterwards.
					object iefound = references.Add(Path.Combine(refInstalledDir, @"ObroVik.IE.dll"));			
					iefound.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, iefound, new Object[] { false });
					refPath = Convert.ToString(iefound.GetType().InvokeMember("Path", BindingFlags.GetProperty, null, iefound, null));
				}
			}
			catch(Exception ex)
			{
				// Unlike the C# and VB routines, a failure here is shown to the user, and the flow
				// then continues with whatever refPath was set.
				MessageBox.Show(ex.Message);
			}

			string wizardName = ((string)customParams[0]).Trim();
			
			object config = projectItems.ContainingProject.ConfigurationManager.ActiveConfiguration.Object;
			
			if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IEMODULEWIZ"))
			{
				if (!IsModuleExists(refPath, projectItems))
				{
					CheckForPIAs(ADXProjectLang.CPP, projectItems.ContainingProject, references, sdkRoot);
					// Both renderings use the same wizard name, item name, location and version,
					// so the header and implementation are generated for the same class.
					return AddVCProjectItem(
						RenderTemplateCpp(0, ADXTemplate.IEModuleHeader,
							"WIZARD_NAME = IEMODULEWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
							vsVersion),
						RenderImplTemplateCpp(0, ADXTemplate.IEModuleSourceCpp,
							"WIZARD_NAME = IEMODULEWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
							vsVersion),
						projectItems,
						vsVersion,
						true);
				}
				else
				{
					MessageBox.Show("It is not allowable to add more than one ADX IE Module to the ObroVik based project.", "ObroVik for IE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IETOOLBANDWIZ"))
			{
				if (IsModuleExists(refPath, projectItems))
				{
					CheckForPIAs(ADXProjectLang.CPP, projectItems.ContainingProject, references, sdkRoot);
					return AddVCProjectItem(
						RenderTemplateCpp(0, ADXTemplate.IEToolBandHeader,
							"WIZARD_NAME = IETOOLBANDWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
							vsVersion),
						RenderImplTemplateCpp(0, ADXTemplate.IEToolBandSourceCpp,
							"WIZARD_NAME = IETOOLBANDWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
							vsVersion),
						projectItems,
						vsVersion,
						true);
				}
				else
				{
					MessageBox.Show("You should add the ADX IE Module first.", "ObroVik for IE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}	
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IEBARWIZ"))
			{
				if (IsModuleExists(refPath, projectItems))
				{
					CheckForPIAs(ADXProjectLang.CPP, projectItems.ContainingProject, references, sdkRoot);
					return AddVCProjectItem(
						RenderTemplateCpp(0, ADXTemplate.IEBarHeader,
							"WIZARD_NAME = IEBARWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
							vsVersion),
						RenderImplTemplateCpp(0, ADXTemplate.IEBarSourceCpp,
							"WIZARD_NAME = IEBARWIZ",
							newItemName,
							newItemLocation,
							projectName,
							false,
							sdkRoot,
							vsVersion),
						projectItems,
						vsVersion,
						true);
				}
				else
				{
					MessageBox.Show("You should add the ADX IE Module first.", "ObroVik for IE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			// Reached when the wizard name matches none of the three or a module rule refused the
			// add.
			return wizardResult.wizardResultFailure;

		}

	}

}
