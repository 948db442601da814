/*
 * Adds wizard-generated source files to a Visual Studio project through the EnvDTE automation
 * model. The AddItemTo methods ensure the project references ObroVik.IE.dll and pick a template
 * number from the wizard name in customParams[0]. A RenderTemplate method then writes the file,
 * and AddProjectItem or AddChromeProjectItem adds, opens and saves it. Each renderer creates the
 * COM TemplateGenerator by ProgID, checks IsRegistered, fetches template text, splits it into
 * lines, fills placeholders, writes the file into destdir and releases the COM object. Errors are
 * reported through NativeMethods.DoError and come back as an empty path or wizardResultFailure.
 */
using System;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using EnvDTE;
using VSLangProj;
using ObroVik.RegAddin;
using System.Security.Cryptography;

namespace ObroVik.IE.Wizard 
{
	public partial class ADXIEWizard : IDTWizard, IWin32Window 
	{
		/// <summary>
		/// Handles J# projects. It returns failure unless CheckProjectType accepts the project and
		/// the wizard name matches one of three cases whose module precondition holds. The module
		/// wizard runs only while IsModuleExists is false, and the toolband and bar wizards run
		/// only once it is true. Reference errors are swallowed, so adxAssemblyPath can stay empty
		/// and references can stay null when later calls receive them.
		/// </summary>
		private EnvDTE.wizardResult AddItemToJSharpProject(String projectName, ProjectItems projectItems, 
			string newItemLocation, String newItemName, String productInstallDirectory, bool runSilent, 
			Object[] customParams, String sdkRoot) 
		{
			References references = null;
			string adxAssemblyPath = String.Empty;
			// Keeps the last three characters of RegistryRoot; a root ending in "\8.0" gives
			// "8.0", the form the renderers compare against "7.1", "8.0" and "9.0".
			string vsVersion = application.RegistryRoot;
			vsVersion = vsVersion.Remove(0, vsVersion.Length - 3);
			try 
			{
				if (!CheckProjectType(projectItems.ContainingProject)) 
					return EnvDTE.wizardResult.wizardResultFailure;
 
				VSProject vsProject = projectItems.ContainingProject.Object as VSProject;
				references = vsProject.References;
				// Find runs first so an existing reference is not added twice. Only a newly added
				// reference has CopyLocal and SpecificVersion set to false, each through
				// late-bound reflection calls.
				object reference = references.Find("ObroVik.IE.dll");
				if (reference == null)
				{
					reference = references.GetType().InvokeMember("Add",
						BindingFlags.InvokeMethod, null, references, new Object[] {"ObroVik.IE.dll"});
					reference.GetType().InvokeMember("CopyLocal",
						BindingFlags.SetProperty, null, reference, new Object[]{false});
					reference.GetType().InvokeMember("SpecificVersion",
						BindingFlags.SetProperty, null, reference, new Object[]{false});
				}
				// The path comes from either the found or the new reference, and it is what
				// IsModuleExists later receives.
				if (reference != null)
					adxAssemblyPath = Convert.ToString(reference.GetType().InvokeMember("Path", 
						BindingFlags.GetProperty, null, reference, null));
			}
			catch 
			{}

			// This read sits outside the try block, so a missing or non-string first custom
			// parameter throws out of the method instead of returning a result.
			String wizardName = ((String)(customParams[0])).Trim();

			// The module item is allowed only once per project; a second attempt shows a warning
			// and falls through to failure.
			if (NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IEMODULEWIZ")) 
			{
				if (!IsModuleExists(adxAssemblyPath, projectItems)) 
				{
					// Primary interop assemblies are checked before the template is rendered, with
					// the references collection from above, which may be null.
					CheckForPIAs(ADXProjectLang.JSharp, 
						projectItems.ContainingProject, references, 
						sdkRoot);
					// The rendered file's path goes straight to AddProjectItem, so a rendering
					// failure that returns an empty string is still passed on.
					return AddProjectItem(RenderTemplateJSharp(49, 
						"WIZARD_NAME = IEMODULEWIZ", newItemName, 
						newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
				} 
				else 
				{
					MessageBox.Show("It is not allowable " + 
						"to add more than one ADX IE Module to the ObroVik based project.", 
						"ObroVik for IE", 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Warning);
				}
			} 
			else if (NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IETOOLBANDWIZ")) 
			{
				// A toolband needs the module to be present already; without it the user is warned
				// and the method returns failure.
				if (IsModuleExists(adxAssemblyPath, projectItems)) 
				{
					CheckForPIAs(ADXProjectLang.JSharp, 
						projectItems.ContainingProject, references, 
						sdkRoot);
					return AddProjectItem(RenderTemplateJSharp(41, 
						"WIZARD_NAME = IETOOLBANDWIZ", newItemName, 
						newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
				} 
				else 
				{
					MessageBox.Show("You should add the ADX IE Module " + 
						"first.", 
						"ObroVik for IE", 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Warning);
				}
			} 
			else if (NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IEBARWIZ")) 
			{
				// The bar wizard follows the same rule as the toolband and renders template 35
				// instead.
				if (IsModuleExists(adxAssemblyPath, projectItems)) 
				{
					CheckForPIAs(ADXProjectLang.JSharp, 
						projectItems.ContainingProject, references, 
						sdkRoot);
					return AddProjectItem(RenderTemplateJSharp(35, 
						"WIZARD_NAME = IEBARWIZ", newItemName, newItemLocation, 
						projectName, false, sdkRoot, vsVersion), projectItems);
				} 
				else 
				{
					MessageBox.Show("You should add the ADX IE Module " + 
						"first.", 
						"ObroVik for IE", 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Warning);
				}
			}
			// Reached when the wizard name matches none of the three cases, or after a warning
			// message was shown.
			return EnvDTE.wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Handles Chrome projects. Unlike the J# path, no IsModuleExists check is made, so the
		/// command, toolband and bar wizards each render and add their item directly.
		/// </summary>
		private EnvDTE.wizardResult AddItemToChromeProject(String projectName, ProjectItems projectItems, 
			string newItemLocation, String newItemName, String productInstallDirectory, bool runSilent, 
			Object[] customParams, String sdkRoot) 
		{

			References references = null;
			string vsVersion = application.RegistryRoot;
			vsVersion = vsVersion.Remove(0, vsVersion.Length - 3);

			try 
			{
				if (!CheckProjectType(projectItems.ContainingProject)) 
					return EnvDTE.wizardResult.wizardResultFailure;

				VSProject vsProject = projectItems.ContainingProject.Object as VSProject;
				references = vsProject.References;
				// Unlike the J# path, this calls Add without Find first, and the returned
				// reference is not used.
				references.Add("ObroVik.IE.dll");
			}
			catch 
			{}

			// As in the J# path, this read is outside the try block, and the name is trimmed
			// before it is compared.
			String wizardName = ((String)(customParams[0])).Trim();

			// The command wizard exists only on this path; it renders template 29.
			if (NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IECOMMANDWIZ")) 
			{
				CheckForPIAs(ADXProjectLang.Chrome, 
					projectItems.ContainingProject, references, 
					sdkRoot);
				return AddChromeProjectItem(RenderTemplateChrome(29, 
					"WIZARD_NAME = IECOMMANDWIZ", newItemName, 
					newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			}
			else if (NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IETOOLBANDWIZ")) 
			{
				CheckForPIAs(ADXProjectLang.Chrome, 
					projectItems.ContainingProject, references, 
					sdkRoot);
				return AddChromeProjectItem(RenderTemplateChrome(42, 
					"WIZARD_NAME = IETOOLBANDWIZ", newItemName, 
					newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			} 
			else if (NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = IEBARWIZ")) 
			{
				CheckForPIAs(ADXProjectLang.Chrome, 
					projectItems.ContainingProject, references, 
					sdkRoot);
				return AddChromeProjectItem(RenderTemplateChrome(36, "WIZARD_NAME = IEBARWIZ", 
					newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			}
			// Returned when the trimmed wizard name matches none of the three cases.
			return EnvDTE.wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Success is reported only after the item has been added, opened in code view and
		/// activated, and the project saved under its FullName. An exception from any step is shown
		/// through DoError and yields failure.
		/// </summary>
		private EnvDTE.wizardResult AddProjectItem(String fileName, ProjectItems projectItems) 
		{
			EnvDTE.wizardResult ret = EnvDTE.wizardResult.wizardResultFailure;
			try 
			{
				EnvDTE.ProjectItem prjItemAdded = projectItems.AddFromFile(fileName);
				prjItemAdded.Open(Constants.vsViewKindCode).Activate();
				projectItems.ContainingProject.Save(projectItems.ContainingProject.FullName);
				ret = EnvDTE.wizardResult.wizardResultSuccess;
			}
			catch (Exception e)
			{
				NativeMethods.DoError(this, e);
			}
			return ret;
		}

		/// <summary>
		/// Performs the same add, open, activate and save sequence as AddProjectItem. It is called
		/// by the Chrome path.
		/// </summary>
		private EnvDTE.wizardResult AddChromeProjectItem(String fileName, ProjectItems projectItems) 
		{
			EnvDTE.wizardResult ret = EnvDTE.wizardResult.wizardResultFailure;
			try 
			{
				EnvDTE.ProjectItem prjItemAdded = projectItems.AddFromFile(fileName);
				prjItemAdded.Open(Constants.vsViewKindCode).Activate();
				// ContainingProject is the project also when the items collection belongs to a
				// folder or another item.
				EnvDTE.Project project = projectItems.ContainingProject;
				project.Save(project.FullName);
				ret = EnvDTE.wizardResult.wizardResultSuccess;
			}
			catch (Exception e)
			{
				NativeMethods.DoError(this, e);
			}
			return ret;
		}

		/// <summary>
		/// Adds a native header and an optional source file. An empty fileNameCpp skips the source
		/// file, while the header is always added and opened. For example, with vsVersion "8.0" and
		/// designSupport true, the header's FileType is set to 1, and with designSupport false it
		/// is left unchanged.
		/// </summary>
		private EnvDTE.wizardResult AddVCProjectItem(String fileNameH, // Native H file
			String fileNameCpp, // Native CPP file
			ProjectItems projectItems, string vsVersion, bool designSupport)
		{
			try 
			{
				if (fileNameCpp != String.Empty) 
				{
					projectItems.AddFromFile(fileNameCpp);	// ADD CPP
				}

				EnvDTE.ProjectItem prjItemAdded = projectItems.AddFromFile(fileNameH);	// ADD H
				// The check for three version strings means any other version leaves FileType
				// untouched even when designSupport is set.
				if ( (NativeMethods.CompareADXStrings(vsVersion, "7.1") || 
					  NativeMethods.CompareADXStrings(vsVersion, "8.0") ||
					  NativeMethods.CompareADXStrings(vsVersion, "9.0")) && designSupport)

					prjItemAdded.Object.GetType().InvokeMember("FileType",
						BindingFlags.SetProperty, 
						null, prjItemAdded.Object, new Object[]{1});

				prjItemAdded.Open(Constants.vsViewKindCode).Activate();
				// Save is invoked late-bound on the project's automation Object rather than
				// through EnvDTE Project.Save.
				Object project = projectItems.ContainingProject.Object;
				project.GetType().InvokeMember("Save",
					BindingFlags.InvokeMethod, 
					null, project, null);
				return EnvDTE.wizardResult.wizardResultSuccess;
			}
			catch (Exception e)
			{
				NativeMethods.DoError(this, e);
			}
			return EnvDTE.wizardResult.wizardResultFailure;
		}

		#region RenderTemplate
		/// <summary>
		/// Renders a C# item. It splits the template on apostrophes, so each piece is written as
		/// its own line; for example, "a'b" becomes the two lines a and b.
		/// </summary>
		private String RenderTemplateCSharp(int template,
			string templateName,
			String newItemName,
			String destdir,
			String projectName,
			bool shimed,
			String sdkRoot,
			string vsVersion,
			params Object[] parameters)
		{

			FileStream fs = null;
			StreamWriter sw = null;
			Object TemplateProcessor = null;
			try 
			{
				// GetTypeFromProgID returns null when the ProgID is not registered, which is
				// turned into an explicit exception here.
				System.Type pT = System.Type.GetTypeFromProgID("ADXIEUtils.TemplateGenerator");
				if (pT == null)
					throw new Exception("Class TemplateGenerator is not registered.");

				TemplateProcessor = Activator.CreateInstance(pT);

				// Only a return value of 2 is treated as not activated; any other value lets
				// rendering continue.
				if (Convert.ToInt32(TemplateProcessor.GetType().InvokeMember("IsRegistered",	BindingFlags.InvokeMethod, null, 
					TemplateProcessor, null)) == 2) 
					throw new Exception("ObroVik library is not activated!");

				// The namespace defaults to projectName and is replaced by the project's
				// DefaultNamespace property when one is found. The automation Properties
				// collection is indexed from 1, hence the loop bounds.
				string rootNamespace = projectName;
				for(int i=1; i <= projectItems.ContainingProject.Properties.Count; i++) 
				{
					if (projectItems.ContainingProject.Properties.Item(i).Name == "DefaultNamespace") 
					{
						rootNamespace = (string) projectItems.ContainingProject.Properties.Item(i).Value;
						break;
					}
				}
				// Strips the extension to get the class name, so "MyBar.cs" gives "MyBar".
				string className = Path.GetFileNameWithoutExtension(newItemName);

				String[] s = Convert.ToString(TemplateProcessor.GetType().InvokeMember("GetTemplate",	
					BindingFlags.InvokeMethod, null, 
					TemplateProcessor, 
					new Object[] {template}, null)).Split(new Char[] {'\''});
				// Split always returns at least one element, so this branch is the one taken
				// whenever GetTemplate succeeds.
				if (s.Length > 0) 
				{
					for (int i = 0; i < s.Length; i++) 
					{
						// Placeholders are filled only for these three wizard names; any other
						// name writes the template text unchanged.
						switch (templateName) 
						{
							case "WIZARD_NAME = IEMODULEWIZ":
							case "WIZARD_NAME = IEBARWIZ":
							case "WIZARD_NAME = IETOOLBANDWIZ":
								s[i] = s[i].Replace("%SAFE_NAMESPACE_NAME%", rootNamespace);
								s[i] = s[i].Replace("%SAFE_CLASS%", className);
								// A new GUID is generated for each piece, so a %SAFE_GUID% that
								// appears in two different pieces gets two different values, while
								// repeats within one piece share a value.
								s[i] = s[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								// The host access template is fetched again for each piece and
								// filled with the WebBrowser interface and the IE host name.
								string hostAccess = Convert.ToString(TemplateProcessor.GetType().InvokeMember("GetTemplate",	
									BindingFlags.InvokeMethod, null, 
									TemplateProcessor, 
									new Object[] {7}, null));
								hostAccess = hostAccess.Replace("%SAFE_HOST_INTERFACE%", "WebBrowser");
								hostAccess = hostAccess.Replace("%SAFE_HOST_NAME%", "IE");
								// %SAFE_PIA% is replaced in the piece before the host access text
								// is inserted, so only occurrences in the piece itself receive the
								// alias.
								s[i] = s[i].Replace("%SAFE_PIA%", "IE = Interop.SHDocVw");
								s[i] = s[i].Replace("%SAFE_HOST_ACCESS%", hostAccess);
								s[i] = s[i].Replace("%SAFE_ICON1%", "");
								s[i] = s[i].Replace("%SAFE_ICON2%", "");
								break;
						}
					}
					// FileMode.Create overwrites any existing file at this path. Encoding.Default
					// writes in the system's ANSI code page.
					fs = new FileStream(Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
					sw = new StreamWriter(fs, System.Text.Encoding.Default);

					for (int i = 0; i < s.Length; i++) 
						sw.WriteLine(s[i]);
					sw.Close();
					fs.Close();
					// The COM object is released once the writer and stream are closed, before the
					// full path is returned to the caller.
					Marshal.ReleaseComObject(TemplateProcessor);
					return Path.Combine(destdir, newItemName);
				} 
				else
				{
					Marshal.ReleaseComObject(TemplateProcessor);
				}
			}
			catch (Exception e)
			{
				NativeMethods.DoError(this, e);
				if (TemplateProcessor != null)
					Marshal.ReleaseComObject(TemplateProcessor);
				if (sw != null) sw.Close();
				if (fs != null) fs.Close();
			}
			return "";
		}

		/// <summary>
		/// Renders a VB item by the same steps as the C# renderer. It splits the template on
		/// semicolons and uses host access template 23.
		/// </summary>
		private String RenderTemplateVB(int template,
			string templateName,
			String newItemName,
			String destdir,
			String projectName,
			bool shimed,
			String sdkRoot,
			string vsVersion)
		{

			FileStream fs = null;
			StreamWriter sw = null;
			Object TemplateProcessor = null;
			try 
			{
				System.Type pT = System.Type.GetTypeFromProgID("ADXIEUtils.TemplateGenerator");
				if (pT == null)
					throw new Exception("Class TemplateGenerator is not registered.");

				TemplateProcessor = Activator.CreateInstance(pT);

				if (Convert.ToInt32(TemplateProcessor.GetType().InvokeMember("IsRegistered",	BindingFlags.InvokeMethod, null, 
					TemplateProcessor, null)) == 2) 
					throw new Exception("ObroVik library is not activated!");

				string rootNamespace = projectName;
				for(int i=1; i <= projectItems.ContainingProject.Properties.Count; i++) 
				{
					if (projectItems.ContainingProject.Properties.Item(i).Name == "DefaultNamespace") 
					{
						rootNamespace = (string) projectItems.ContainingProject.Properties.Item(i).Value;
						break;
					}
				}
				string className = Path.GetFileNameWithoutExtension(newItemName);

				// Semicolon is the separator here, so "x;y" becomes the two lines x and y.
				String[] s = Convert.ToString(TemplateProcessor.GetType().InvokeMember("GetTemplate",	
					BindingFlags.InvokeMethod, null, 
					TemplateProcessor, 
					new Object[] {template}, null)).Split(new Char[] {';'});
				if (s.Length > 0) 
				{
					for (int i = 0; i < s.Length; i++) 
					{
						switch (templateName) 
						{
							case "WIZARD_NAME = IEMODULEWIZ":
							case "WIZARD_NAME = IEBARWIZ":
							case "WIZARD_NAME = IETOOLBANDWIZ":
								s[i] = s[i].Replace("%SAFE_NAMESPACE_NAME%", rootNamespace);
								s[i] = s[i].Replace("%SAFE_CLASS%", className);
								s[i] = s[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								string hostAccess = Convert.ToString(TemplateProcessor.GetType().InvokeMember("GetTemplate",	
									BindingFlags.InvokeMethod, null, 
									TemplateProcessor, 
									new Object[] {23}, null));
								hostAccess = hostAccess.Replace("%SAFE_HOST_INTERFACE%", "WebBrowser");
								hostAccess = hostAccess.Replace("%SAFE_HOST_NAME%", "IE");
								s[i] = s[i].Replace("%SAFE_PIA%", "IE = Interop.SHDocVw");
								s[i] = s[i].Replace("%SAFE_HOST_ACCESS%", hostAccess);
								s[i] = s[i].Replace("%SAFE_ICON1%", "");
								s[i] = s[i].Replace("%SAFE_ICON2%", "");
								break;
						}
					}
					fs = new FileStream(Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
					sw = new StreamWriter(fs, System.Text.Encoding.Default);

					for (int i = 0; i < s.Length; i++) 
						sw.WriteLine(s[i]);
					sw.Close();
					fs.Close();
					Marshal.ReleaseComObject(TemplateProcessor);
					return Path.Combine(destdir, newItemName);
				} 
				else
				{
					Marshal.ReleaseComObject(TemplateProcessor);
				}
			}
			catch (Exception e)
			{
				NativeMethods.DoError(this, e);
				if (TemplateProcessor != null)
					Marshal.ReleaseComObject(TemplateProcessor);
				if (sw != null) sw.Close();
				if (fs != null) fs.Close();
			}
			return "";
		}

		/// <summary>
		/// Renders the C++ header. The output name always ends in .h, so "Bar.cpp" gives "Bar.h".
		/// The namespace is projectName as given, without a DefaultNamespace lookup.
		/// </summary>
		private String RenderTemplateCpp(int template70,
			int template71,
			string templateName,
			String newItemName,
			String destdir,
			String projectName,
			bool shimed,
			String sdkRoot,
			string vsVersion)
		{

			FileStream fs = null;
			StreamWriter sw = null;
			Object TemplateProcessor = null;
			try 
			{
				System.Type pT = System.Type.GetTypeFromProgID("ADXIEUtils.TemplateGenerator");
				if (pT == null)
					throw new Exception("Class TemplateGenerator is not registered.");

				TemplateProcessor = Activator.CreateInstance(pT);

				if (Convert.ToInt32(TemplateProcessor.GetType().InvokeMember("IsRegistered", 
					BindingFlags.InvokeMethod, null, TemplateProcessor, null)) == 2) 
					throw new Exception("ObroVik library is not activated!");

				string rootNamespace = projectName;
				string className = Path.GetFileNameWithoutExtension(newItemName);
				String[] s = new String[0];
				// Only version strings 8.0 and 9.0 fetch template71; other versions write nothing.
				if (NativeMethods.CompareADXStrings(vsVersion, "8.0") || NativeMethods.CompareADXStrings(vsVersion, "9.0"))
				{
					s = Convert.ToString(TemplateProcessor.GetType().InvokeMember("GetTemplate", 
						BindingFlags.InvokeMethod, null, TemplateProcessor, 
						new Object[] {template71}, null)).Split(new Char[] {'\''});
				}
				// For versions other than 8.0 and 9.0, s stays empty, so the else branch releases
				// the COM object and the method returns an empty string.
				if (s.Length > 0) 
				{
					for (int i = 0; i < s.Length; i++) 
					{
						switch (templateName) 
						{
							case "WIZARD_NAME = IEMODULEWIZ":
							case "WIZARD_NAME = IEBARWIZ":
							case "WIZARD_NAME = IETOOLBANDWIZ":
								s[i] = s[i].Replace("%SAFE_NAMESPACE_NAME%", rootNamespace);
								s[i] = s[i].Replace("%SAFE_CLASS%", className);
								s[i] = s[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								string hostAccess = Convert.ToString(TemplateProcessor.GetType().InvokeMember("GetTemplate",	BindingFlags.InvokeMethod, null, TemplateProcessor, new Object[] {26}, null));
								hostAccess = hostAccess.Replace("%SAFE_HOST_INTERFACE%", "WebBrowser");
								hostAccess = hostAccess.Replace("%SAFE_HOST_NAME%", "IE");
								// In the C++ header, %SAFE_PIA% is filled inside the host access
								// text with C++ scope syntax before that text is inserted.
								hostAccess = hostAccess.Replace("%SAFE_PIA%", "Interop::SHDocVw");
								s[i] = s[i].Replace("%SAFE_HOST_ACCESS%", hostAccess);
								s[i] = s[i].Replace("%SAFE_ICON1%", "");
								s[i] = s[i].Replace("%SAFE_ICON2%", "");
								break;
						}
					}
					// The header file is written and returned under the same .h name that is built
					// again below.
					fs = new FileStream(Path.Combine(destdir,	Path.GetFileNameWithoutExtension(newItemName) + ".h"), FileMode.Create, FileAccess.Write);
					sw = new StreamWriter(fs, System.Text.Encoding.Default);

					for (int i = 0; i < s.Length; i++) 
						sw.WriteLine(s[i]);
					sw.Close();
					fs.Close();
					Marshal.ReleaseComObject(TemplateProcessor);
					return Path.Combine(destdir, 
						Path.GetFileNameWithoutExtension(newItemName) + ".h");
				} 
				else
				{
					Marshal.ReleaseComObject(TemplateProcessor);
				}
			}
			catch (Exception e)
			{
				NativeMethods.DoError(this, e);
				if (TemplateProcessor != null)
					Marshal.ReleaseComObject(TemplateProcessor);
				if (sw != null) sw.Close();
				if (fs != null) fs.Close();
			}
			return "";
		}

		/// <summary>
		/// Renders the C++ implementation file under newItemName as given. Only the namespace and
		/// class placeholders are filled, with no GUID or host access text.
		/// </summary>
		private String RenderImplTemplateCpp(int template70,
			int template71,
			string templateName,
			String newItemName,
			String destdir,
			String projectName,
			bool shimed,
			String sdkRoot,
			string vsVersion)
		{
			FileStream fs = null;
			StreamWriter sw = null;
			Object TemplateProcessor = null;
			try 
			{
				System.Type pT = System.Type.GetTypeFromProgID("ADXIEUtils.TemplateGenerator");
				if (pT == null)
					throw new Exception("Class TemplateGenerator is not registered.");

				TemplateProcessor = Activator.CreateInstance(pT);

				if (Convert.ToInt32(TemplateProcessor.GetType().InvokeMember("IsRegistered", 
					BindingFlags.InvokeMethod, null, TemplateProcessor, null)) == 2) 
					throw new Exception("ObroVik library is not activated!");

				string rootNamespace = projectName;
				string className = Path.GetFileNameWithoutExtension(newItemName);
				String[] s = new String[0];
				if (NativeMethods.CompareADXStrings(vsVersion, "8.0") || 
					NativeMethods.CompareADXStrings(vsVersion, "9.0"))
				{
					s = Convert.ToString(TemplateProcessor.GetType().InvokeMember("GetTemplate", 
						BindingFlags.InvokeMethod, 
						null, TemplateProcessor, 
						new Object[] {template71}, null)).Split(new Char[] {'\''});
				}
				// As in the header renderer, versions other than 8.0 and 9.0 leave s empty and
				// yield an empty string.
				if (s.Length > 0) 
				{
					for (int i = 0; i < s.Length; i++) 
					{
						switch (templateName) 
						{
							case "WIZARD_NAME = IEMODULEWIZ":
							case "WIZARD_NAME = IEBARWIZ":
							case "WIZARD_NAME = IETOOLBANDWIZ":
								s[i] = s[i].Replace("%SAFE_NAMESPACE_NAME%", rootNamespace);
								s[i] = s[i].Replace("%SAFE_CLASS%", className);
								break;
						}
					}
					fs = new FileStream(Path.Combine(destdir, newItemName), 
						FileMode.Create, FileAccess.Write);
					sw = new StreamWriter(fs, System.Text.Encoding.Default);

					for (int i = 0; i < s.Length; i++) 
						sw.WriteLine(s[i]);
					sw.Close();
					fs.Close();
					Marshal.ReleaseComObject(TemplateProcessor);
					return Path.Combine(destdir, newItemName);
				} 
				else
				{
					Marshal.ReleaseComObject(TemplateProcessor);
				}
			}
			catch (Exception e)
			{
				NativeMethods.DoError(this, e);
				if (TemplateProcessor != null)
					Marshal.ReleaseComObject(TemplateProcessor);
				if (sw != null) sw.Close();
				if (fs != null) fs.Close();
			}
			return "";
		}

		/// <summary>
		/// Renders a J# item. The namespace value from DefaultNamespace or projectName fills
		/// %SAFE_PACKAGE_NAME% rather than %SAFE_NAMESPACE_NAME%, and the host access text comes
		/// from template 28.
		/// </summary>
		private String RenderTemplateJSharp(int template,
			string templateName,
			String newItemName,
			String destdir,
			String projectName,
			bool shimed,
			String sdkRoot,
			string vsVersion)
		{

			FileStream fs = null;
			StreamWriter sw = null;
			Object TemplateProcessor = null;
			try 
			{
				// With throwOnError false, an unregistered ProgID yields null, which is reported
				// below by the same explicit exception.
				System.Type pT = System.Type.GetTypeFromProgID("ADXIEUtils.TemplateGenerator", false);
				if (pT == null)
					throw new Exception("Class TemplateGenerator is not registered.");

				TemplateProcessor = Activator.CreateInstance(pT);

				if (Convert.ToInt32(TemplateProcessor.GetType().InvokeMember("IsRegistered", 
					BindingFlags.InvokeMethod, null, TemplateProcessor, null)) == 2) 
					throw new Exception("ObroVik library is not activated!");

				string rootNamespace = projectName;
				for(int i=1; i <= projectItems.ContainingProject.Properties.Count; i++) 
				{
					if (projectItems.ContainingProject.Properties.Item(i).Name == "DefaultNamespace") 
					{
						rootNamespace = (string) projectItems.ContainingProject.Properties.Item(i).Value;
						break;
					}
				}
				string className = Path.GetFileNameWithoutExtension(newItemName);

				String[] s = Convert.ToString(TemplateProcessor.GetType().InvokeMember("GetTemplate",	
					BindingFlags.InvokeMethod, null, TemplateProcessor, 
					new Object[] {template}, null)).Split(new Char[] {'\''});
				if (s.Length > 0) 
				{
					for (int i = 0; i < s.Length; i++) 
					{
						switch (templateName) 
						{
							case "WIZARD_NAME = IEMODULEWIZ":
							case "WIZARD_NAME = IEBARWIZ":
							case "WIZARD_NAME = IETOOLBANDWIZ":
								s[i] = s[i].Replace("%SAFE_PACKAGE_NAME%", rootNamespace);
								s[i] = s[i].Replace("%SAFE_CLASS%", className);
								s[i] = s[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								string hostAccess = Convert.ToString(TemplateProcessor.GetType().InvokeMember("GetTemplate",	
									BindingFlags.InvokeMethod, null, TemplateProcessor, 
									new Object[] {28}, null));
								hostAccess = hostAccess.Replace("%SAFE_HOST_INTERFACE%", "WebBrowser");
								hostAccess = hostAccess.Replace("%SAFE_HOST_NAME%", "IE");
								// The J# alias is written inside the host access text, before that
								// text is placed into the piece.
								hostAccess = hostAccess.Replace("%SAFE_PIA%", "Interop.SHDocVw");
								s[i] = s[i].Replace("%SAFE_HOST_ACCESS%", hostAccess);
								s[i] = s[i].Replace("%SAFE_ICON1%", "");
								s[i] = s[i].Replace("%SAFE_ICON2%", "");
								break;
						}
					}
					fs = new FileStream(Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
					sw = new StreamWriter(fs, System.Text.Encoding.Default);

					for (int i = 0; i < s.Length; i++) 
						sw.WriteLine(s[i]);
					sw.Close();
					fs.Close();
					Marshal.ReleaseComObject(TemplateProcessor);
					return Path.Combine(destdir, newItemName);
				} 
				else
				{
					Marshal.ReleaseComObject(TemplateProcessor);
				}
			}
			catch (Exception e)
			{
				// Failures are handled as in the other renderers: the error is reported, resources
				// are released, and the caller gets an empty path.
				NativeMethods.DoError(this, e);
				if (TemplateProcessor != null)
					Marshal.ReleaseComObject(TemplateProcessor);
				if (sw != null) sw.Close();
				if (fs != null) fs.Close();
			}
			return "";
		}
		#endregion
	}
}
