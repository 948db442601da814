/*
 * Runs inside a separate AppDomain and is reached through a MarshalByRefObject proxy, loading a
 * project's built assembly there. For one project kind, RegisterPrimaryOutput first unregisters a
 * previous copy found in the project's Temp folder, then registers the new assembly for COM with
 * its code base. ExaminePrimaryOutput reads the assembly's identity, product and company, and can
 * walk its references recursively into a name-sorted, semicolon-joined list. Both methods catch
 * every exception and return a new Exception carrying only the message, and the caller rethrows
 * it.
 */
#region Using directives

using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.CodeDom.Compiler;

#endregion

namespace ObroVik.IE.Wizard
{
	#region Private class ADXPrimaryOutput
	internal class ADXPrimaryOutput : MarshalByRefObject
	{
		private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
		private MainWindow mainWindow = null;
		#region Private class MainWindow
		/// <summary>
		/// Adapts a plain integer window handle to IWin32Window.
		/// </summary>
		private class MainWindow : IWin32Window
		{
			int handle = 0;

			public MainWindow(int handle)
			{
				this.handle = handle;
			}

			#region IWin32Window Members
			public IntPtr Handle
			{
				get { return new IntPtr(handle); }
			}
			#endregion
		}
		#endregion

		public ADXPrimaryOutput()
		{
		}

		public void SetHandle(int handle)
		{
			mainWindow = new MainWindow(handle);
		}

		/// <summary>
		/// Compares case-insensitively under the invariant culture.
		/// </summary>
		private bool CompareADXStrings(string str1, string str2)
		{
			if (string.Compare(str1, str2, true, wizardLocalization) == 0)
				return true;
			else
				return false;
		}
		
		public Exception RegisterPrimaryOutput(
		    string primaryOutput, 
			int opMode, 
			string kind, 
			string configurationName,
			string projectFolder,
			AppDomain domain)
		{
			Assembly asm = null;
			Exception ex = null;
			try
			{
				asm = Assembly.LoadFrom(primaryOutput);
				RegistrationServices regasm = new RegistrationServices();
				// Only the CHROME_GUID_STRING project kind unregisters an older copy. For Temp
				// under C:\Proj and output Out.dll, the file checked is C:\Proj\Temp\Out.dll.
				if (NativeMethods.CompareADXStrings(kind, ProjectGuids.CHROME_GUID_STRING))
				{
					string tempFolder = Path.Combine(projectFolder, "Temp");
					if (Directory.Exists(tempFolder))
					{
						string oldFile = Path.Combine(tempFolder, Path.GetFileName(primaryOutput));
						if (File.Exists(oldFile))
						{
							Assembly previousAsm = Assembly.LoadFrom(oldFile);
							regasm.UnregisterAssembly(previousAsm);
						}
					}
				}
				// Only ADXMode.Register registers. Any other value stops after the unregistration above.
				switch (opMode)
				{
					case (int)ADXMode.Register:
						if (NativeMethods.CompareADXStrings(kind, ProjectGuids.CHROME_GUID_STRING))
						{
							// RegisterAssembly returns false when the assembly has no types it can
							// register, and that result is turned into an exception here.
							bool ok = regasm.RegisterAssembly(asm, AssemblyRegistrationFlags.SetCodeBase);
							if (!ok)
								throw new ApplicationException("The assembly " + asm.FullName + " contains no eligible types.");
						}
						break;
				}
			}
			catch (Exception e)
			{
				// Only the message crosses back to the caller. The original exception's type and
				// stack are not kept.
				ex = new Exception(e.Message);
			}
			finally
			{
				asm = null;
			}
			return ex;
		}

		public Exception ExaminePrimaryOutput(
		    bool scanDependencies, 
			string assemblyfile, 
			ref string processor, 
			ref string version, 
			ref string publicToken, 
			ref string culture,
			ref string dependencies,
			ref string appName,
			ref string publisher)
		{
			Exception ex = null;
			Assembly asm = null;
			try
			{
				asm = Assembly.LoadFrom(assemblyfile);
				if (asm != null)
				{
					processor = asm.GetName().ProcessorArchitecture.ToString();
					version = asm.GetName().Version.ToString(4);
					byte[] tok = asm.GetName().GetPublicKeyToken();
					// Appends each token byte as two lowercase hex digits, so 0x0A gives 0a and
					// 0xB7 gives b7. Bytes are appended to whatever text publicToken held on
					// entry.
					for (int i = 0; i < tok.Length; i++)
					{
						if (tok[i] > 0x0F)
							publicToken = publicToken + tok[i].ToString("x");
						else
							publicToken = publicToken + "0" + tok[i].ToString("x");
					}
					culture = asm.GetName().CultureInfo.Name;
					// An empty culture name is reported as neutral.
					if (String.IsNullOrEmpty(culture))
						culture = "neutral";

                    // Only the first AssemblyProductAttribute is read. If there is none, appName
                    // keeps its incoming value, and the same holds for publisher below.
                    object[] attributes = asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if (attributes.Length > 0)
                    {
                        if (attributes[0] is AssemblyProductAttribute)
                        {
                            appName = (attributes[0] as AssemblyProductAttribute).Product;
                        }
                    }
                    attributes = asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    if (attributes.Length > 0)
                    {
                        if (attributes[0] is AssemblyCompanyAttribute)
                        {
                            publisher = (attributes[0] as AssemblyCompanyAttribute).Company;
                        }
                    }

					if (scanDependencies)
					{
						// Keyed by simple assembly name, so each name is listed once and the
						// output comes out in key order. Each value is the assembly's file
						// location.
						SortedList allDPNs = new SortedList();
						AssemblyName[] refnames = asm.GetReferencedAssemblies();
						for(int i = 0; i < refnames.Length; i++)
						{
							ScanDependencies(refnames[i], allDPNs);
						}
						for(int i = 0; i < allDPNs.Count; i++)
						{
							// A separator is added only once the string is non-empty, so three
							// entries give a;b;c.
							if (dependencies != string.Empty)
								dependencies = dependencies + ";";
							dependencies = dependencies + allDPNs.GetValueList()[i];
						}
					}
				}
			}
			catch (Exception e)
			{
				ex = new Exception(e.Message);
			}
			finally
			{
				asm = null;
			}
			return ex;
		}

		/// <summary>
		/// Walks references depth first into dpnList. A GAC assembly is listed if it carries
		/// PrimaryInteropAssemblyAttribute, or a company attribute for which IndexOfADXString with
		/// "Microsoft" returns -1. Any other company result stops the attribute loop and skips that
		/// assembly's references. Assemblies outside the GAC are always listed.
		/// </summary>
		private void ScanDependencies(AssemblyName assembly, SortedList dpnList)
		{
			bool skipReferences = false;
			// Loads by full name into the current domain, which is the isolated domain this object
			// lives in.
			Assembly asm = AppDomain.CurrentDomain.Load(assembly.FullName);
			if (asm != null)
			{
				if (asm.GlobalAssemblyCache)
				{
					object[] cas = asm.GetCustomAttributes(false);
					for(int j = 0; j < cas.Length; j++)
					{
						if (cas[j] is PrimaryInteropAssemblyAttribute)
						{
							if (!dpnList.ContainsKey(asm.GetName().Name))
								dpnList[asm.GetName().Name] = asm.Location;
						}
						else if (cas[j] is AssemblyCompanyAttribute)
						{
							if (NativeMethods.IndexOfADXString(((AssemblyCompanyAttribute)(cas[j])).Company, "Microsoft") == -1)
							{
								if (!dpnList.ContainsKey(asm.GetName().Name))
									dpnList[asm.GetName().Name] = asm.Location;
							}
							else
							{
								skipReferences = true;
								break;
							}
						}
					}
				}
				else
				{
					if (!dpnList.ContainsKey(asm.GetName().Name))
						dpnList[asm.GetName().Name] = asm.Location;
				}
			}
			// References are walked again even when the assembly was already in the list.
			if (!skipReferences)
			{
				AssemblyName[] refnames = asm.GetReferencedAssemblies();
				for(int i = 0; i < refnames.Length; i++)
				{
					ScanDependencies(refnames[i], dpnList);
				}
			}
		}
	}
	#endregion
}
