using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using VSLangProj;
using ObroVik.RegAddin;

namespace ObroVik.IE.Wizard
{
	public partial class ADXIEWizard : IDTWizard, IWin32Window
	{
		/// <summary>
		/// Creates a new project in destination: the choices (from the wizard form when asked),
		/// the project file, added to the solution, its key pair and loader, the runtime and
		/// interop references, the first items and, when chosen, the setup project. A failure is
		/// reported through DoError and returns Failure; the form's Cancel returns Cancel and its
		/// Back returns BackOut, so the host's dialog comes back.
		/// </summary>
		private wizardResult NewProject(ADXNewProjectType projectType, string projectName, string solutionName, string destination, bool silent, string templateDirectory, bool logFileNameDefined, object[] customParams, string adxAssembly, string sdkRoot)
		{
			wizardResult result = wizardResult.wizardResultFailure;
			string vsVersion = application.RegistryRoot;
			vsVersion = vsVersion.Remove(0, vsVersion.Length - 3);
			// Without the form the project is a C# one, with no setup project and the interop
			// assemblies generated from the registered type libraries.
			ADXProjectLang lang = ADXProjectLang.CSharp;
			bool createSetup = false;
			bool ie5Support = false;

			if (logFileNameDefined)
				WriteToLog("Visual Studio " + vsVersion + ", Office " + GetOfficeVersion().ToString() + ", Internet Explorer " + GetAppVersion("InternetExplorer.Application").ToString());

			if (wizard_UI && !silent)
			{
				OBDELIXWizUI wizUI = new OBDELIXWizUI(vsVersion);
				try
				{
					// The form offers only the languages and the setup project this IDE has.
					wizUI.ProjectType = projectType;
					wizUI.CSharp.Enabled = IsLanguageInstalled(vsVersion, ProjectGuids.CS_GUID_STRING);
					wizUI.VB.Enabled = IsLanguageInstalled(vsVersion, ProjectGuids.VB_GUID_STRING);
					wizUI.JSharp.Enabled = IsLanguageInstalled(vsVersion, "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}");
					wizUI.CPP.Enabled = IsVCInstalled(vsVersion);
					wizUI.Chrome.Enabled = IsChromeInstalled(vsVersion);
					wizUI.ChkSetup.Checked = wizUI.ChkSetup.Enabled = IsDeploymentAvailable(vsVersion);

					DialogResult dr = wizUI.ShowDialog(this);
					// Back on the first page closes the form with Retry.
					if (dr == DialogResult.Retry)
						return wizardResult.wizardResultBackOut;
					if (dr != DialogResult.OK)
						return wizardResult.wizardResultCancel;

					if (wizUI.VB.Checked)
						lang = ADXProjectLang.VB;
					else if (wizUI.CPP.Checked)
						lang = ADXProjectLang.CPP;
					else if (wizUI.JSharp.Checked)
						lang = ADXProjectLang.JSharp;
					else if (wizUI.Chrome.Checked)
						lang = ADXProjectLang.Chrome;
					createSetup = wizUI.ChkSetup.Checked;
					// "Use IE6 Compatible Interop Assembly": the interop assemblies shipped with
					// the product are copied instead of generated.
					ie5Support = wizUI.Chk2000.Checked;
				}
				finally
				{
					wizUI.Dispose();
				}
			}

			Object TemplateProcessor = null;
			try
			{
				if (!Directory.Exists(destination))
					Directory.CreateDirectory(destination);

				// Only the Oxygene project file is the wizard's own text; the other project files
				// and the setup project come from the template generator.
				if (lang != ADXProjectLang.Chrome || createSetup)
				{
					System.Type pT = System.Type.GetTypeFromProgID("ADXIEUtils.TemplateGenerator");
					if (pT == null)
						throw new Exception("Class TemplateGenerator is not registered.");

					TemplateProcessor = Activator.CreateInstance(pT);

					if (Convert.ToInt32(TemplateProcessor.GetType().InvokeMember("IsRegistered",	BindingFlags.InvokeMethod, null, 
						TemplateProcessor, null)) == 2) 
						throw new Exception("ObroVik library is not activated!");
				}

				string projectFile;
				string projectText;
				switch (lang)
				{
					case ADXProjectLang.VB:
						projectFile = projectName + ".vbproj";
						projectText = GetTemplateText(TemplateProcessor, ADXTemplate.ProjectVB);
						break;
					case ADXProjectLang.CPP:
						projectFile = projectName + ".vcproj";
						projectText = GetTemplateText(TemplateProcessor, ADXTemplate.ProjectCpp);
						break;
					case ADXProjectLang.JSharp:
						projectFile = projectName + ".vjsproj";
						projectText = GetTemplateText(TemplateProcessor, ADXTemplate.ProjectJSharp);
						break;
					case ADXProjectLang.Chrome:
						projectFile = projectName + ".oxygene";
						projectText = GetChromeTemplate(vsVersion);
						break;
					default:
						projectFile = projectName + ".csproj";
						projectText = GetTemplateText(TemplateProcessor, ADXTemplate.ProjectCSharp);
						break;
				}
				projectFile = Path.Combine(destination, projectFile);
				WriteProjectFile(projectText, projectFile, projectName);

				Project project = application.Solution.AddFromFile(projectFile, false);
				// The render methods read the project through projectItems.
				this.projectItems = project.ProjectItems;

				string snPath = Path.Combine(sdkRoot, @"Bin\sn.exe");
				CreateSNKFile(project.Object, snPath, destination, projectName);

				// The loader and its manifest sit in the Loader folder beside the project file,
				// where CheckProjectType looks for them.
				string loaderDir = Path.Combine(destination, "Loader");
				if (!Directory.Exists(loaderDir))
					Directory.CreateDirectory(loaderDir);
				File.Copy(Path.Combine(adxAssembly, "adxloader.dll"), Path.Combine(loaderDir, "adxloader.dll"), true);
				CreateLoaderManifest(loaderDir, projectName);

				VSProject vsProject = project.Object as VSProject;
				References references = vsProject.References;
				references.Add(Path.Combine(adxAssembly, "ObroVik.IE.dll"));
				SortedList piaList = AddPIAs(lang, TargetApplications.ohaInternetExplorer, references, snPath, true, ie5Support, adxAssembly, "Interops");

				// Bars and tool bands need a module, as the add-item wizards require, so it comes
				// first. Oxygene projects have no module.
				result = wizardResult.wizardResultSuccess;
				if (lang != ADXProjectLang.Chrome && projectType != ADXNewProjectType.IEModule)
					result = AddNewProjectItem(lang, ADXNewProjectType.IEModule, projectName, destination, sdkRoot, vsVersion);
				if (result == wizardResult.wizardResultSuccess)
					result = AddNewProjectItem(lang, projectType, projectName, destination, sdkRoot, vsVersion);

				if (result == wizardResult.wizardResultSuccess && createSetup)
				{
					string setupDir = Path.Combine(destination, "Setup");
					if (!Directory.Exists(setupDir))
						Directory.CreateDirectory(setupDir);
					string setupFile = Path.Combine(setupDir, projectName + "Setup.vdproj");
					WriteProjectFile(GetTemplateText(TemplateProcessor, ADXTemplate.SetupProject), setupFile, projectName);
					// The setup installs the MSHTML interop assembly the project references.
					AddMSHTMLLib(setupFile, piaList);
					application.Solution.AddFromFile(setupFile, false);
				}
			}
			catch (Exception e)
			{
				NativeMethods.DoError(this, e);
				result = wizardResult.wizardResultFailure;
			}
			finally
			{
				if (TemplateProcessor != null)
					Marshal.ReleaseComObject(TemplateProcessor);
			}
			return result;
		}

		private string GetTemplateText(Object TemplateProcessor, int template)
		{
			return Convert.ToString(TemplateProcessor.GetType().InvokeMember("GetTemplate",	
				BindingFlags.InvokeMethod, null, 
				TemplateProcessor, 
				new Object[] {template}, null));
		}

		/// <summary>
		/// Project templates separate their lines with '^', as GetChromeTemplate does, and name the
		/// project %PROJECTNAME%.
		/// </summary>
		private void WriteProjectFile(string template, string fileName, string projectName)
		{
			string[] lines = template.Split(new Char[] {'^'});
			for (int i = 0; i < lines.Length; i++)
				lines[i] = lines[i].Replace("%PROJECTNAME%", projectName);
			WriteStrings(fileName, lines);
		}

		/// <summary>
		/// Renders one item of a new project with the language's template, named after its kind
		/// (e.g. IEModule.cs), and adds it as the add-item wizards do. The J# and Oxygene numbers
		/// are the ones their add-item calls use; Oxygene's command stands in for the module.
		/// </summary>
		private wizardResult AddNewProjectItem(ADXProjectLang lang, ADXNewProjectType itemType, string projectName, string destination, string sdkRoot, string vsVersion)
		{
			string wizardName = "WIZARD_NAME = IEMODULEWIZ";
			int[] templates = new int[] {ADXTemplate.IEModuleSource, ADXTemplate.IEModuleSourceVB, ADXTemplate.IEModuleHeader, ADXTemplate.IEModuleSourceCpp, 49, 29};
			if (itemType == ADXNewProjectType.IEToolBand)
			{
				wizardName = "WIZARD_NAME = IETOOLBANDWIZ";
				templates = new int[] {ADXTemplate.IEToolBandSource, ADXTemplate.IEToolBandSourceVB, ADXTemplate.IEToolBandHeader, ADXTemplate.IEToolBandSourceCpp, 41, 42};
			}
			else if (itemType == ADXNewProjectType.IEBar)
			{
				wizardName = "WIZARD_NAME = IEBARWIZ";
				templates = new int[] {ADXTemplate.IEBarSource, ADXTemplate.IEBarSourceVB, ADXTemplate.IEBarHeader, ADXTemplate.IEBarSourceCpp, 35, 36};
			}
			string itemName = itemType.ToString();

			switch (lang)
			{
				case ADXProjectLang.VB:
					return AddProjectItem(RenderTemplateVB(templates[1], wizardName, itemName + ".vb", destination, projectName, false, sdkRoot, vsVersion), projectItems);
				case ADXProjectLang.CPP:
					return AddVCProjectItem(
						RenderTemplateCpp(0, templates[2], wizardName, itemName + ".cpp", destination, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, templates[3], wizardName, itemName + ".cpp", destination, projectName, false, sdkRoot, vsVersion),
						projectItems, vsVersion, true);
				case ADXProjectLang.JSharp:
					return AddProjectItem(RenderTemplateJSharp(templates[4], wizardName, itemName + ".jsl", destination, projectName, false, sdkRoot, vsVersion), projectItems);
				case ADXProjectLang.Chrome:
					if (itemType != ADXNewProjectType.IEBar && itemType != ADXNewProjectType.IEToolBand)
						wizardName = "WIZARD_NAME = IECOMMANDWIZ";
					return AddChromeProjectItem(RenderTemplateChrome(templates[5], wizardName, itemName + ".pas", destination, projectName, false, sdkRoot, vsVersion), projectItems);
				default:
					return AddProjectItem(RenderTemplateCSharp(templates[0], wizardName, itemName + ".cs", destination, projectName, false, sdkRoot, vsVersion, GenerateSupportedApps(lang, TargetApplications.ohaInternetExplorer)), projectItems);
			}
		}

		/// <summary>
		/// Finds the newest registered version of a type library under HKCR\TypeLib\{guid}. The
		/// version subkeys ("4.0", "1.1") and the LCID subkeys under them are hexadecimal, as COM
		/// writes them. tlbPath is the first LCID's win32 file, tlbId the library's GUID, and
		/// piaFullName the version's PrimaryInteropAssemblyName, empty when no PIA is registered.
		/// Returns false when the library is not registered or its newest version names neither.
		/// </summary>
		private bool FindPIA(string typeLibGuid, out string tlbPath, out string tlbId, out int major, out int minor, out int lcid, out string piaFullName)
		{
			tlbPath = string.Empty;
			tlbId = typeLibGuid;
			major = 0;
			minor = 0;
			lcid = 0;
			piaFullName = string.Empty;
			string version = string.Empty;

			using (ADXRegistry regTypeLib = ADXRegistry.ClassesRoot.OpenKey("TypeLib\\" + typeLibGuid, false))
			{
				if (regTypeLib.CurrentKey == null)
					return false;

				string[] versions = regTypeLib.CurrentKey.GetSubKeyNames();
				for (int i = 0; i < versions.Length; i++)
				{
					string[] parts = versions[i].Split(new char[] {'.'});
					if (parts.Length != 2)
						continue;
					int verMajor = Convert.ToInt32(parts[0], 16);
					int verMinor = Convert.ToInt32(parts[1], 16);
					if (version == string.Empty || verMajor > major || (verMajor == major && verMinor > minor))
					{
						version = versions[i];
						major = verMajor;
						minor = verMinor;
					}
				}
				if (version == string.Empty)
					return false;

				using (ADXRegistry regVersion = ADXRegistry.OpenSubKey(regTypeLib, version, false))
				{
					piaFullName = Convert.ToString(regVersion.CurrentKey.GetValue("PrimaryInteropAssemblyName", string.Empty));
					// The version key also holds FLAGS and HELPDIR, which have no win32 subkey.
					string[] lcids = regVersion.CurrentKey.GetSubKeyNames();
					for (int i = 0; i < lcids.Length; i++)
					{
						using (ADXRegistry regWin32 = ADXRegistry.OpenSubKey(regVersion, lcids[i] + "\\win32", false))
						{
							if (regWin32.CurrentKey != null)
							{
								tlbPath = Convert.ToString(regWin32.CurrentKey.GetValue(string.Empty, string.Empty));
								lcid = Convert.ToInt32(lcids[i], 16);
								break;
							}
						}
					}
				}
			}
			return (tlbPath != string.Empty || piaFullName != string.Empty);
		}
	}
}
