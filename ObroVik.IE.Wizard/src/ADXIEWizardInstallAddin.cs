/*
 * Helpers for a wizard that generates an add-in project item and prepares its project. A
 * late-bound COM template generator supplies text that is split on '^' into lines; placeholders
 * are replaced and the result is written to disk. Registry probes under the Visual Studio and
 * class-root hives report which project languages, deployment support and Office versions are
 * present. Interop assemblies are copied from a bundled folder, copied from the GAC or produced
 * with tlbimp.exe, and each one is recorded in a SortedList keyed by reference name. Most errors
 * go to NativeMethods.DoError instead of being rethrown, so callers get empty strings, false or
 * partial lists.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using EnvDTE;
using VSLangProj;
using ObroVik.RegAddin;

namespace ObroVik.IE.Wizard
{
	public partial class ADXIEWizard:IDTWizard, IWin32Window
	{
		// renders the template and writes the resulting file to the destination folder
		private string RenderTemplateChrome(int template, string templateName, string newItemName, string destdir, 
			string projectName, bool shimed, string sdkRoot, string vsVersion)
		{	
			// Both streams and the COM object start as null so the catch block can tell which ones
			// were created before a failure, and close or release only those.
			FileStream fs = null;
			StreamWriter writer = null;
			object _template = null;
			try
			{
				// The template generator is a registered COM class, created by ProgID and called
				// late bound. It is released on every path, once the file is written on success.
				Type templateType = Type.GetTypeFromProgID("ADXIEUtils.TemplateGenerator", false);
				if (templateType == null)
					throw(new System.Exception("Class TemplateGenerator is not registered."));
				_template = Activator.CreateInstance(templateType);				
				// The code treats a return of 2 from IsRegistered as not activated and aborts; any
				// other value lets rendering continue.
				if (Convert.ToInt32(_template.GetType().InvokeMember(
					"IsRegistered", System.Reflection.BindingFlags.InvokeMethod, 
					null, _template, null)) == 2) 
					throw(new System.Exception("ObroVik library is not activated!"));
				
				// The namespace defaults to the project name and is replaced by the project's
				// DefaultNamespace property when one is found; Properties is a 1-based collection,
				// hence the loop from 1 to Count.
				string _namespace = projectName;
				Project project = this.projectItems.Parent as Project;
				for (int i =1; i <= project.Properties.Count; i++) 
				{
					if (project.Properties.Item(i).Name == "DefaultNamespace") 
					{
						_namespace = (string)project.Properties.Item(i).Value;
						break;
					}
				}
				// The class name is the new item's file name without its extension; for example
				// 'MyModule.cs' gives 'MyModule'.
				string addinClassName = Path.GetFileNameWithoutExtension(newItemName);
				// The chosen template arrives as one string with '^' between lines; for example
				// 'a^b' becomes the two lines 'a' and 'b'.
				string[] lines = Convert.ToString(_template.GetType().InvokeMember(
					"GetTemplate", System.Reflection.BindingFlags.InvokeMethod, 
					null, _template, new object[]{template})).Split('^');
				if (lines.Length > 0)
				{
					for (int i = 0; i < lines.Length; i++) 
					{
						// Placeholders are replaced only for the three wizard names listed; for
						// any other templateName the lines are written unchanged.
						switch(templateName)
						{
							case "WIZARD_NAME = IEMODULEWIZ":
							case "WIZARD_NAME = IEBARWIZ":
							case "WIZARD_NAME = IETOOLBANDWIZ":
								lines[i] = lines[i].Replace("%SAFE_NAMESPACE_NAME%", _namespace);
								lines[i] = lines[i].Replace("%SAFE_CLASS_NAME%", addinClassName);
								// A new GUID is generated for each line, so if %SAFE_GUID% appears
								// on more than one line, each occurrence gets a different value.
								lines[i] = lines[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								// A second template, number 30, is fetched again for every line
								// and filled with the browser host names before it is inserted at
								// %SAFE_HOST_ACCESS%.
								string hostAccess = Convert.ToString(_template.GetType().InvokeMember(
									"GetTemplate", System.Reflection.BindingFlags.InvokeMethod, 
									null, _template, new object[]{30}));
								hostAccess = hostAccess.Replace("%SAFE_HOST_INTERFACE%", "WebBrowser");
								hostAccess = hostAccess.Replace("%SAFE_HOST_NAME%", "IE");
								hostAccess = hostAccess.Replace("%SAFE_HOST_NAMESPACE%", "Interop.SHDocVw");
								lines[i] = lines[i].Replace("%SAFE_PIA%", "Interop.SHDocVw");
								lines[i] = lines[i].Replace("%SAFE_HOST_ACCESS%", hostAccess);
								// Both icon placeholders are removed by replacing them with empty
								// text.
								lines[i] = lines[i].Replace("%SAFE_ICON1%", "");
								lines[i] = lines[i].Replace("%SAFE_ICON2%", "");
								break;
						}
					}
					// FileMode.Create overwrites an existing file of the same name, and
					// Encoding.Default writes the text in the system's ANSI code page.
					fs = new FileStream(Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
					writer = new StreamWriter(fs, System.Text.Encoding.Default);
					for (int i = 0; i < lines.Length; i++)
					{
						writer.WriteLine(lines[i]);
					}
					writer.Close();
					fs.Close();
					// On success the COM object is released before the full path of the written
					// file is returned.
					Marshal.ReleaseComObject(_template);
					return Path.Combine(destdir, newItemName);
				}
				else
					Marshal.ReleaseComObject(_template);
			}
			catch(Exception exc)
			{
				// After reporting through DoError and cleaning up, control falls through to return
				// an empty string, which callers must read as failure.
				NativeMethods.DoError(this, exc);
				if (_template != null)
					Marshal.ReleaseComObject(_template);
				if (writer != null)
					writer.Close();
				if (fs != null)
					fs.Close();
			}
			return "";
		}

		#region Programmatically Install the Addin
		/// <summary>
		/// A language counts as installed when its Projects registry key names an existing
		/// ProjectTemplatesDir or, failing that, an existing ItemTemplatesDir. A missing value
		/// defaults to the empty string, for which Directory.Exists is false. This probe has no
		/// try/catch, so any exception reaches the caller.
		/// </summary>
		private bool IsLanguageInstalled(string vsVersion, string language)
		{
			using(ADXRegistry regProjects = ADXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\" + language, false))
			{
				if (regProjects.CurrentKey != null)
				{
					string projectTemplatesPath = (string)regProjects.CurrentKey.GetValue("ProjectTemplatesDir", String.Empty);
					if (Directory.Exists(projectTemplatesPath))
						return true;
					
					projectTemplatesPath = (string)regProjects.CurrentKey.GetValue("ItemTemplatesDir", String.Empty);
					if (Directory.Exists(projectTemplatesPath))
						return true;
					
				}
			}
			return false;
		}

		private bool IsVCInstalled(string vsVersion)
		{
			// Visual C++ project 
			// {8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}
			try
			{
				// Only ProjectTemplatesDir is checked here; it must be non-empty and name an
				// existing folder, and any exception gives false.
				using(ADXRegistry regProjects = ADXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", false))
				{
					if (regProjects.CurrentKey != null)
					{
						string projectTemplatesPath = (string)regProjects.CurrentKey.GetValue("ProjectTemplatesDir", String.Empty);
						if (projectTemplatesPath != String.Empty && Directory.Exists(projectTemplatesPath))
							return true;
					}
				}
			}
			catch
			{
			}
			return false;
		}
		private bool IsChromeInstalled(string vsVersion)
		{
			// Chrome project
			// {656346D9-4656-40DA-A068-22D5425D4639}
			// {5133A728-E83E-4C0D-BCB9-AB02B9C172C0}
			try
			{
				// Chrome counts as installed only when the project type's Package value matches
				// the expected package GUID, as judged by CompareADXStrings; a missing key or any
				// exception gives false.
				using(ADXRegistry regProjects = ADXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\{656346D9-4656-40DA-A068-22D5425D4639}", false))
				{
					if (regProjects.CurrentKey != null)
					{
						string package = (string)regProjects.CurrentKey.GetValue("Package", String.Empty);
						if (NativeMethods.CompareADXStrings(package, "{5133A728-E83E-4C0D-BCB9-AB02B9C172C0}"))
							return true;
					}
				}
			}
			catch
			{
			}
			return false;
		}

		private bool IsDeploymentAvailable(string vsVersion)
		{
			// Deployment
			// {54435603-DBB4-11D2-8724-00A0C9A8B90C}
			try
			{
				using(ADXRegistry regProjects = ADXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\{54435603-DBB4-11D2-8724-00A0C9A8B90C}", false))
				{
					if (regProjects.CurrentKey != null)
					{
						// Deployment support needs only a non-empty Package value; its content is
						// not checked.
						string package = (string)regProjects.CurrentKey.GetValue("Package", String.Empty);
						if (package != null && package != string.Empty)
							return true;
					}
				}
			}
			catch
			{
			}
			return false;
		}
		/// <summary>
		/// Creates &lt;projectName&gt;.snk in projectLocation only if it does not exist yet. It
		/// first asks the project object, late bound, to GenerateKeyPairFiles; if that call throws,
		/// it falls back to running the tool at snPath with -k.
		/// </summary>
		private void CreateSNKFile(object project, string snPath, string projectLocation, string projectName)
		{
			try
			{
				if (!File.Exists(Path.Combine(projectLocation, projectName+".snk")))
				{
					if (project != null)
					{
						try
						{
							project.GetType().InvokeMember("GenerateKeyPairFiles", 
								System.Reflection.BindingFlags.InvokeMethod, 
								null, project, new object[]{Path.Combine(projectLocation, projectName+".snk"), false});
							// Returning here skips the external tool once the project method
							// completes without throwing; GeneratePIA checks afterwards whether
							// the file appeared.
							return;
						}
						catch
						{
						}
					}
					System.Diagnostics.Process proc = new System.Diagnostics.Process();
					proc.StartInfo.FileName = snPath;
					proc.StartInfo.Arguments = "-k \"" + Path.Combine(projectLocation, projectName+".snk") + "\"";
					// Shell execute with a hidden window runs the tool without a visible console,
					// and WaitForExit blocks until it ends, so the key file exists before callers
					// look for it.
					proc.StartInfo.UseShellExecute = true;
					proc.StartInfo.RedirectStandardOutput = false;
					proc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
					proc.Start();
					proc.WaitForExit();
					proc.Close();
					proc.Dispose();
				}
			}
			catch(Exception exc)
			{
				NativeMethods.DoError(this, exc);
			}
		}

		/// <summary>
		/// Writes each string as one line to fileName, replacing any existing file, in the ANSI
		/// encoding; on failure the streams are closed and the error reported, which can leave a
		/// partial file.
		/// </summary>
		private void WriteStrings(string fileName, string[] strings)
		{
			FileStream fs = null;
			StreamWriter writer = null;
			try
			{
				fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
				writer = new StreamWriter(fs, System.Text.Encoding.Default);
				for (int i = 0; i < strings.Length; i++)
				{
					writer.WriteLine(strings[i]);
				}
				writer.Close();
				fs.Close();
			}
			catch(Exception exc)
			{
				if (writer != null)
					writer.Close();
				if (fs != null)
					fs.Close();
				NativeMethods.DoError(this, exc);
			}
		}

		/// <summary>
		/// Returns the public key token of the key pair stored in fileName as a lowercase hex
		/// string, or an empty string when the file is missing or the token cannot be obtained.
		/// </summary>
		private string ExtractPublicKeyToken(string fileName)
		{
			string data = String.Empty;
			if (File.Exists(fileName))
			{
				FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				IntPtr pk = IntPtr.Zero;
				if (fileStream != null)
				{
					try
					{
						// StrongNameKeyPair reads the key pair from the stream, and its PublicKey
						// property gives the public key blob that the token is computed from.
						StrongNameKeyPair snk = new StrongNameKeyPair(fileStream);

						IntPtr tokenPtr = IntPtr.Zero;
						int tokenSize = 0;

						// The public key is copied to unmanaged memory for
						// StrongNameTokenFromPublicKey. The token buffer is freed after the
						// conversion; this block and the file are released in finally.
						pk = Marshal.AllocHGlobal(snk.PublicKey.Length);
						Marshal.Copy(snk.PublicKey, 0, pk, snk.PublicKey.Length);

						// On success the token bytes are copied out of the API's buffer and
						// appended byte by byte; on failure a message box shows the last Win32
						// error and the result stays empty.
						if (StrongNameTokenFromPublicKey(pk, snk.PublicKey.Length, ref tokenPtr, ref tokenSize))
						{
							byte[] bytes = new byte[tokenSize];
							Marshal.Copy(tokenPtr, bytes, 0, tokenSize);
							for(int i=0; i<bytes.Length; i++)
							{
								if (bytes[i] > WM_PAINT)
									data = data + bytes[i].ToString("x");
								else data = data + "0" + bytes[i].ToString("x");
							}
						}
						else MessageBox.Show(this, "Public key token extracting error (ErrorCode: " + Marshal.GetLastWin32Error().ToString() + ").", "ObroVik .NET Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
						StrongNameFreeBuffer(tokenPtr);
					}
					catch(Exception exc) 
					{
						NativeMethods.DoError(this, exc);
					}
					finally
					{
						Marshal.FreeHGlobal(pk);
						fileStream.Close();
					}
				}
			}
			return data;
		}
		/// <summary>
		/// Returns the major version suffix of Excel's CurVer ProgID, falling back to Word's CurVer
		/// and then to 9. A suffix that is not numeric throws, is reported through DoError, skips
		/// the Word check and gives 9.
		/// </summary>
		private int GetOfficeVersion()
		{
			try
			{
				using(ADXRegistry regOfficeApp = ADXRegistry.ClassesRoot.OpenKey("Excel.Application\\CurVer", false))
				{
					if (regOfficeApp.CurrentKey != null)
					{
						// A key with no default value falls back to 'Excel.Application.9'; the
						// text after the last dot, 9, is returned. For example
						// 'Excel.Application.11' gives 11.
						string curVer = regOfficeApp.CurrentKey.GetValue(String.Empty,"Excel.Application.9").ToString();
						int pos = curVer.LastIndexOf(".");
						if (pos >= 0)
						{
							curVer = curVer.Remove(0, pos+1);
							return Convert.ToInt32(curVer);
						}
					}
				}
				using(ADXRegistry regOfficeApp = ADXRegistry.ClassesRoot.OpenKey("Word.Application\\CurVer", false))
				{
					if (regOfficeApp.CurrentKey != null)
					{
						string curVer = regOfficeApp.CurrentKey.GetValue(String.Empty,"Word.Application.9").ToString();
						int pos = curVer.LastIndexOf(".");
						if (pos >= 0)
						{
							curVer = curVer.Remove(0, pos+1);
							return Convert.ToInt32(curVer);
						}
					}
				}
			}
			catch(Exception exc) 
			{
				NativeMethods.DoError(this, exc);
			}
			return 9;
		}
		private string BuildFullPIAPath(string fullName)
		{
			string path = string.Empty;
			fullName = fullName.Replace(" ", string.Empty);
			string[] asmInfo = fullName.Split(new char[1]{','});
			path = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"..\assembly\GAC"));
			path = Path.Combine(path, asmInfo[0]);
			path = Path.Combine(path, asmInfo[1].Split(new char[1]{'='})[1] + "__" + asmInfo[3].Split(new char[1]{'='})[1]);
			path = Path.Combine(path, asmInfo[0] + ".dll");
			return path;
		}
		private string GetDisplayName(string fullName)
		{
			fullName = fullName.Replace(" ", string.Empty);
			string[] asmInfo = fullName.Split(new char[1]{','});
			return asmInfo[0];
		}

		/// <summary>
		/// Copies a bundled interop assembly into the project's Interops folder. When addReference
		/// is set and no reference of that name exists, it adds a reference and records its name
		/// and path in piaList. Otherwise it maps the file name without extension to the copied
		/// path, if that name is not already listed.
		/// </summary>
		private void CopyPIA(string interopName, ADXProjectLang lang, string adxPIADir, References references, SortedList piaList, bool addReference)
		{
			string name;
			Reference reference = null;
			object refContainer = null;
			Project project = null;
			try
			{
				// The bundled interops are read from an 'Interop Assemblies' folder beside
				// adxPIADir, reached through a '..' segment.
				adxPIADir = Path.Combine(adxPIADir, @"..\Interop Assemblies");
				// For C++ the References collection's Parent is a wrapper whose Object property is
				// read late bound to get the Project; other languages reach it through
				// ContainingProject.
				if (lang == ADXProjectLang.CPP)
				{
					refContainer = references.Parent;
					project = refContainer.GetType().InvokeMember(
						"Object", System.Reflection.BindingFlags.GetProperty, 
						null, refContainer, null) as Project;
				}
				else
				{
					project = references.ContainingProject;
					refContainer = project.Object;
				}

				string projectDir = System.IO.Path.GetDirectoryName(project.FullName);
				string interopsDir = Path.Combine(projectDir, "Interops");
				if (!Directory.Exists(interopsDir))
					Directory.CreateDirectory(interopsDir);
				string interopNameFullPath = System.IO.Path.Combine(interopsDir, interopName);
				// An existing copy is kept rather than overwritten, so a later run reuses the
				// first copy.
				if (!File.Exists(interopNameFullPath))
					File.Copy(Path.Combine(adxPIADir, interopName), interopNameFullPath);
				name = System.IO.Path.GetFileNameWithoutExtension(interopName);
				if (!FindDuplicates(name, references) && addReference)
				{
					reference = references.Add(interopNameFullPath);
					if (reference != null)
					{
						if (lang == ADXProjectLang.Chrome)
						{
							// For Chrome projects CopyLocal is set, so the interop assembly is
							// copied to the build output.
							reference.CopyLocal = true;
						}
						string displayName = reference.Name;
						// piaList is keyed by the Name the project reports for the new reference,
						// and the value is that reference's path.
						piaList[displayName] = reference.Path;
					}
					else
						throw(new System.ApplicationException("Can't add the '" + interopName + "' PIA to the project."));
				}
				else
				{
					if (!piaList.Contains(name))
						piaList[name] = interopNameFullPath;
				}
			}
			catch(Exception exc) 
			{
				NativeMethods.DoError(this, exc);
			}
		}

		/// <summary>
		/// Makes an interop assembly available to the project in one of two ways. With a registered
		/// PIA full name it copies that assembly from the GAC into interopDir and references it.
		/// With an empty name it runs tlbimp.exe on the type library to produce interopName in the
		/// given namespace, optionally signed with a temporary pia.snk. It then references the
		/// generated file and the other assemblies in that folder, except STDOLE.DLL.
		/// </summary>
		private void GeneratePIA(string interopName, string _namespace, ADXProjectLang lang, string piaFullName, References references, string tlbFullPath,
			string tlbID, int major, int minor, int localID, string snFullPath, bool allowSign, SortedList piaList, string interopDir)
		{
			string name;
			Reference reference = null;
			try
			{
				string[] files;
				// tlbimp.exe is looked up in the same folder as the tool given by snFullPath.
				string tlbimpFullPath = Path.Combine(Path.GetDirectoryName(snFullPath), "tlbimp.exe");
				object refContainer = null;
				Project project = null;
				if (lang == ADXProjectLang.CPP)
				{
					refContainer = references.Parent;
					project = refContainer.GetType().InvokeMember(
						"Object", System.Reflection.BindingFlags.GetProperty, 
						null, refContainer, null) as Project;
				}
				else
				{
					project = references.ContainingProject;
					refContainer = project.Object;
				}
				string projectDir = Path.GetDirectoryName(project.FullName);
				string interopsDirFullPath = System.IO.Path.Combine(projectDir, interopDir);

				if (!Directory.Exists(interopsDirFullPath))
				{
					Directory.CreateDirectory(interopsDirFullPath);
				}

				if (piaFullName != string.Empty)
				{
					name = GetDisplayName(piaFullName);
					if (!FindDuplicates(name, references))
					{
						string srcFilePath = BuildFullPIAPath(piaFullName);
						string destFilePath = Path.Combine(interopsDirFullPath, Path.GetFileName(srcFilePath));
						// A registered PIA whose file is absent from the derived GAC path is
						// reported as an error and not referenced.
						if (!File.Exists(srcFilePath))
							throw(new System.ApplicationException("The '" + piaFullName + "' PIA is registered in the system registry but it doesn't exist in the GAC folder."));
						if (!File.Exists(destFilePath))
							File.Copy(srcFilePath, destFilePath);
						reference = references.Add(destFilePath);
						if (reference != null)
						{
							string displayName = reference.Name;
							piaList[displayName] = reference.Path;
						}
						else
							throw(new System.ApplicationException("Can't add the '" + piaFullName + "' PIA to the project."));
					}
					else
					{
						// When a reference of that name already exists, its GAC path is still
						// recorded in piaList unless the name is already listed.
						if (!piaList.Contains(GetDisplayName(piaFullName)))
							piaList[GetDisplayName(piaFullName)] = BuildFullPIAPath(piaFullName);
					}
				}
				else
				{
					string snkFileName = System.IO.Path.Combine(interopsDirFullPath, "pia.snk");
					string interopFilePath = System.IO.Path.Combine(interopsDirFullPath, interopName);
					// If the interop was generated by an earlier run, the method returns at once,
					// adding no reference and nothing to piaList.
					if (File.Exists(interopFilePath))
						return;
					try
					{
						if (allowSign)
						{
							// The key pair is created as pia.snk in the interop folder, through
							// the project object's GenerateKeyPairFiles or the external tool; if
							// it is missing, tlbimp never runs.
							CreateSNKFile(refContainer, snFullPath, interopsDirFullPath, "pia");
							if (!File.Exists(snkFileName))
								throw(new System.ApplicationException("Can't create a new key pair to sign the interop assembly."));
						}
						using(System.Diagnostics.Process proc = new System.Diagnostics.Process())
						{
							proc.StartInfo.FileName = tlbimpFullPath;
							// For example: /nologo /silent "x.tlb" /keyfile:"...\pia.snk"
							// /out:"...\Interop.SHDocVw.dll" /namespace:Interop.SHDocVw. The
							// namespace is not quoted, so it must contain no spaces.
							if (allowSign)
								proc.StartInfo.Arguments = "/nologo /silent " + 
									"\"" + tlbFullPath + "\"" + 
									" /keyfile:\"" + snkFileName + "\"" + 
									" /out:\"" + interopFilePath + "\"" +
									" /namespace:" + _namespace;
							else
								proc.StartInfo.Arguments = "/nologo /silent " + 
									"\"" + tlbFullPath + "\"" + 
									" /out:\"" + interopFilePath + "\"" +
									" /namespace:" + _namespace;
							proc.StartInfo.UseShellExecute = true;
							proc.StartInfo.RedirectStandardOutput = false;
							proc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
							proc.Start();
							// tlbimp gets up to 300000 ms, five minutes; a process still running
							// after that is killed, and the output check below then reports the
							// missing file.
							proc.WaitForExit(300000);
							if (!proc.HasExited)
								proc.Kill();
						}
					}
					finally
					{
						// The temporary key is deleted in finally, whether tlbimp succeeded or
						// not, so no pia.snk remains in the interop folder.
						if (File.Exists(snkFileName))
						{
							File.Delete(snkFileName);
						}
					}
				
					if (!File.Exists(interopFilePath))
						throw(new System.ApplicationException("Can't create the '" + interopFilePath + "' assembly."));
					
					// add selected assembly
					files = System.IO.Directory.GetFiles(interopsDirFullPath);
					for(int i=0; i<files.Length; i++)
					{
						reference = null;
						if (NativeMethods.CompareADXStrings(System.IO.Path.GetFileName(files[i]), interopName))
						{
							reference = references.Add(interopFilePath);
							if (reference != null)
							{
								if (lang == ADXProjectLang.Chrome)
								{
									reference.CopyLocal = true;
								}
								string displayName = reference.Name;
								piaList[displayName] = reference.Path;
							}
							else
								throw(new System.ApplicationException("Can't add the '" + interopFilePath + "' assembly to the project."));
						}
						else
						{
							// Failures on these secondary files are swallowed, so one unusable
							// file does not stop the rest from being added.
							try
							{
								if (!NativeMethods.CompareADXStrings(System.IO.Path.GetFileName(files[i]), "STDOLE.DLL"))
								{
									name = System.IO.Path.GetFileNameWithoutExtension(files[i]);
									if (!FindDuplicates(name, references))
									{
										reference = references.Add(files[i]);
										if (reference != null)
										{
											if (lang == ADXProjectLang.Chrome)
											{
												reference.CopyLocal = true;
											}
											string displayName = reference.Name;
											piaList[displayName] = reference.Path;
										}
									}
									else
									{
										if (!piaList.Contains(name))
											piaList[name] = files[i];
									}
								}
							}
							catch
							{
							}
						}
					}
				}
			}
			catch(Exception exc) 
			{
				NativeMethods.DoError(this, exc);
			}
		}
	
		/// <summary>
		/// Returns whether any project reference's Name matches name under CompareADXStrings.
		/// References is 1-based. An exception while enumerating ends the search and returns the
		/// result found so far.
		/// </summary>
		private bool FindDuplicates(string name, References references)
		{
			bool found = false;
			try
			{
				Reference currRef = null;
				string currName = string.Empty;
				int count = references.Count;
				for (int i = 1; i <= count; i ++)
				{
					currRef = references.Item(i);
					currName = currRef.Name;
					if (NativeMethods.CompareADXStrings(name, currName))
					{
						found = true;
						break;
					}
				}
			}
			catch
			{
			}
			return found;
		}

		/// <summary>
		/// Interops are added only when targetApps includes the Internet Explorer flag; otherwise
		/// the returned list is empty. With ie5Support the bundled SHDocVw and mshtml assemblies
		/// are copied. Without it, the two type libraries are located by LIBID through FindPIA and
		/// passed to GeneratePIA, and one that FindPIA cannot find is skipped silently.
		/// </summary>
		private SortedList AddPIAs(ADXProjectLang lang, TargetApplications targetApps, References references, string snFullPath, bool allowSign,
			bool ie5Support, string adxBinDir, string interopDir)
		{
			int tlbMaj, tlbMin, tlbLCID;
			// A list of PIAs exists in a project
			SortedList piaList = new SortedList();
			if (((targetApps) & TargetApplications.ohaInternetExplorer) == TargetApplications.ohaInternetExplorer)
			{
				// IE 5 support
				if (ie5Support)
				{
					CopyPIA("Interop.SHDocVw.dll", lang, adxBinDir, references, piaList, true);
					CopyPIA("Microsoft.mshtml.dll", lang, adxBinDir, references, piaList, true);
				}
				else
				{
					string tlbFullPath;
					string tlbID;
					string piaFullName;
					if (FindPIA("{EAB22AC0-30C1-11CF-A7EB-0000C05BAE0B}", out tlbFullPath, out tlbID, out tlbMaj, out tlbMin, out tlbLCID, out piaFullName))
					{
						GeneratePIA("Interop.SHDocVw.dll", "Interop.SHDocVw", lang, piaFullName, references, tlbFullPath, tlbID, tlbMaj, tlbMin, 
							tlbLCID, snFullPath, allowSign, piaList, interopDir);
					}
					if (FindPIA("{3050F1C5-98B5-11CF-BB82-00AA00BDCE0B}", out tlbFullPath, out tlbID, out tlbMaj, out tlbMin, out tlbLCID, out piaFullName))
					{
						GeneratePIA("Interop.MSHTML.dll", "mshtml", lang, piaFullName, references, tlbFullPath, tlbID, tlbMaj, tlbMin, 
							tlbLCID, snFullPath, allowSign, piaList, interopDir);
					}
				}
			}
			return piaList;
		}

		/// <summary>
		/// Returns a SupportedApps assignment in the syntax of lang: a fixed opening, then CR LF,
		/// tabs and the closing brackets. For C# that is 'this.SupportedApps =
		/// ((...ADXOfficeHostApp)(' followed by a line break, four tabs and '));'. A language not
		/// listed gives an empty string.
		/// </summary>
		private string GenerateSupportedApps(ADXProjectLang lang, TargetApplications targetApps)
		{
			string hAppStr = string.Empty;
			switch(lang)
			{
				case ADXProjectLang.CSharp:
					hAppStr = "this.SupportedApps = ((ObroVik.MSO.ADXOfficeHostApp)(";
					if (hAppStr[hAppStr.Length - 1] == '|')
						hAppStr = hAppStr.Remove(hAppStr.Length - 1, 1);
					hAppStr += "\r\n\t\t\t\t));";
					break;
				case ADXProjectLang.VB:
					hAppStr = "Me.SupportedApps = CType(( _";
					if (hAppStr.EndsWith("Or _"))
						hAppStr = hAppStr.Remove(hAppStr.Length - 4, 4);
					hAppStr += " _\r\n\t\t\t), ObroVik.MSO.ADXOfficeHostApp)";
					break;
				case ADXProjectLang.CPP:
					hAppStr = "this->SupportedApps = ((ObroVik::MSO::ADXOfficeHostApp)(";
					if (hAppStr[hAppStr.Length - 1] == '|')
						hAppStr = hAppStr.Remove(hAppStr.Length - 1, 1);
					hAppStr += "\r\n\t\t\t\t));";
					break;
				case ADXProjectLang.JSharp:
					hAppStr = "this.set_SupportedApps((ObroVik.MSO.ADXOfficeHostApp)(";
					if (hAppStr[hAppStr.Length - 1] == '|')
						hAppStr = hAppStr.Remove(hAppStr.Length - 1, 1);
					hAppStr += "\r\n\t\t\t));";
					break;
				case ADXProjectLang.Chrome:
					hAppStr = "self.SupportedApps := (";
					if (hAppStr.EndsWith(" or"))
						hAppStr = hAppStr.Remove(hAppStr.Length - 3, 3);
					hAppStr += "\r\n\t\t\t\t);";
					break;
			}
			return hAppStr;
		}

		private void WriteToLog(string text)
		{
		}

		/// <summary>
		/// Reads the version suffix from ProgID\CurVer in the class-root hive; for example
		/// 'Word.Application.12' gives 12. Returns -1 when the key or value is missing, or when no
		/// text follows a last dot at a position above 0. Returns 0 when the suffix is not a
		/// number.
		/// </summary>
		private int GetAppVersion(string progID)
		{
			string current_version = string.Empty;
			using(ADXRegistry regProgID = ADXRegistry.ClassesRoot.OpenKey(progID, false))
			{
				if (regProgID.CurrentKey != null)
				{
					using(ADXRegistry regCurVer = ADXRegistry.OpenSubKey(regProgID, "CurVer", false))
					{
						if (regCurVer.CurrentKey != null)
						{
							current_version = (string)regCurVer.CurrentKey.GetValue(String.Empty, String.Empty);
						}
					}
				}
			}
			if (current_version != string.Empty)
			{
				int pos = current_version.LastIndexOf('.');
				if (pos > 0 && current_version.Length > pos + 1)
				{
					current_version = current_version.Substring(pos + 1, current_version.Length - (pos + 1));
					int ver = 0;
					try
					{
						ver = Convert.ToInt32(current_version);
					}
					catch
					{
					}
					return ver;
				}
			}
			return -1;
		}

		/// <summary>
		/// Writes adxloader.dll.manifest into loaderDir, replacing any old one, as indented UTF-8
		/// XML with a configuration root that holds assemblyIdentity and loaderSettings. The
		/// identity name gets ', PublicKeyToken=&lt;token&gt;' appended when
		/// &lt;assemblyName&gt;.snk in loaderDir's parent yields a token. The config file name is
		/// always built from the plain name, for example 'MyAddin.dll.config'.
		/// </summary>
		private void CreateLoaderManifest(string loaderDir, string assemblyName)
		{
			XmlTextWriter writer = null;
			try
			{
				string loaderAssemblyName = assemblyName;
				// Combining with '..\' points at the parent of loaderDir, where the key file is
				// looked up; the path is not normalised.
				string adxAsmPath = Path.Combine(loaderDir, @"..\");
				string manifestFileName = Path.Combine(loaderDir, "adxloader.dll.manifest");
				if (File.Exists(manifestFileName))
					File.Delete(manifestFileName);

				writer = new XmlTextWriter(manifestFileName, Encoding.UTF8);
				writer.Formatting = Formatting.Indented;

				// Start document
				writer.WriteStartDocument();

				// Write element
				writer.WriteStartElement("configuration");

				// Write element AssemblyIdentity
				writer.WriteStartElement("assemblyIdentity");
				string publicKey = ExtractPublicKeyToken(Path.Combine(adxAsmPath, assemblyName + ".snk"));
				if (publicKey != String.Empty)
					assemblyName = assemblyName + ", PublicKeyToken=" + publicKey;
				writer.WriteAttributeString("name", assemblyName);
				writer.WriteEndElement();
				
				// Write element LoaderSettings
				writer.WriteStartElement("loaderSettings");
				writer.WriteAttributeString("generateLogFile", "true");
				writer.WriteAttributeString("shadowCopyEnabled", "true");
				writer.WriteAttributeString("privileges", "administrator");
				writer.WriteAttributeString("configFileName", loaderAssemblyName + ".dll.config");
				writer.WriteEndElement();

				// End element configuration
				writer.WriteEndElement();

				writer.Flush();
			}
			catch(Exception exc) 
			{
				NativeMethods.DoError(this, exc);
			}
			finally
			{
				// Close runs in finally, so the manifest's file handle is released even when
				// writing fails, which may leave a partial manifest.
				if (writer != null) 
					writer.Close();
			}
		}
	#endregion Programmatically Install the Addin
	}
}
