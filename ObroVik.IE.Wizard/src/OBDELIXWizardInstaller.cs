/*
 * Runs as a setup-time installer that writes and removes Visual Studio wizard template files, a
 * product registry key, and the COM and GAC registration for the add-in assemblies found under the
 * folder given in the "Installation" context parameter. The constructor wires the install,
 * uninstall and rollback events to private handlers. AfterInstall asks a late-bound COM wizard
 * generator for template text, renders it into each chosen Visual Studio version's item and
 * project template folders, then registers the assemblies. BeforeUninstall waits until no Visual
 * Studio instance is running, then unregisters; AfterUninstall and AfterRollback delete the
 * rendered files and the product key. The Visual Studio lookup helpers read keys under HKLM
 * Software\Microsoft\VisualStudio and treat a missing key or a read failure as "not found".
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;
using System.Configuration.Install;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.IO;
using System.Windows.Forms;
using PelteLor;
using OBDELIXRegistry = ObroVik.RegAddin.ADXRegistry;


//------------------------------------------------------------------------------
namespace ObroVik.IE.Wizard
{

	//--------------------------------------------------------------------------
	/// Summary description for OBDELIXWizardInstaller.
	[RunInstaller(true),
	Guid("C6F22A52-B77A-4a92-B8C4-E9EBB9D5D666"),
	ToolboxItem(false), ComVisible(false)]
	public class OBDELIXWizardInstaller : Installer
	{
		/// <summary>
		/// PreserveSig=false makes the runtime turn a failing HRESULT from RegisterTypeLib into a
		/// thrown exception, so AssemblyRegistration sees a failed typelib registration as an
		/// exception rather than as a return code.
		/// </summary>
		[DllImport("oleaut32.dll",CharSet=CharSet.Unicode,PreserveSig=false)]
		private static extern void RegisterTypeLib(System.Runtime.InteropServices.ComTypes.ITypeLib ptlib, [MarshalAs(UnmanagedType.LPWStr)] string szFullPath, [MarshalAs(UnmanagedType.LPWStr)] string szHelpDir);

		/// Required designer variable.
		private System.ComponentModel.Container components = null;
		private const string resSubDir = "Bin\\Package\\VS2005\\1033\\ObroVik.IEWizardUI.dll";
		private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;

		//------------------------------------
		public OBDELIXWizardInstaller() : base()
		{
			// This call is required by the Designer.
			InitializeComponent();
			
			// Add initialization code after the call to InitializeComponent
			this.BeforeInstall += new System.Configuration.Install.InstallEventHandler(Installer_BeforeInstall);
			this.AfterInstall += new System.Configuration.Install.InstallEventHandler(Installer_AfterInstall);
			this.Committed += new System.Configuration.Install.InstallEventHandler(Installer_Committed);
			this.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(Installer_BeforeUninstall);
			this.AfterUninstall += new System.Configuration.Install.InstallEventHandler(Installer_AfterUninstall);
			// Rollback reuses the uninstall steps: BeforeRollback calls the BeforeUninstall
			// handler, and AfterRollback repeats the file and registry cleanup that AfterUninstall
			// does.
			this.BeforeRollback += new System.Configuration.Install.InstallEventHandler(Installer_BeforeRollback);
			this.AfterRollback += new System.Configuration.Install.InstallEventHandler(Installer_AfterRollback);
		}

		//------------------------------------
		//Required method for Designer support - do not modify
		//the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		//------------------------------------
		private void Installer_AfterUninstall(object sender, InstallEventArgs e)
		{
			// This calls the private parameterless Uninstall below, not the base
			// Installer.Uninstall(IDictionary). It removes rendered files for every Visual Studio
			// version the registry reports, not only the versions chosen at install time.
			this.Uninstall();

			//delete the installed product key
			using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\ObroVik\\InstalledProducts\\", true))
			{
				// The key is opened with write access because DeleteSubKeyTree needs it; when
				// CurrentKey is null nothing is deleted and the handler simply ends.
				if (regKey.CurrentKey != null)
				{
					// Any failure, such as the subkey already being gone after an earlier cleanup,
					// is swallowed so the handler still completes.
					try { regKey.CurrentKey.DeleteSubKeyTree("ObroVik 2009 .NET for Internet Explorer"); } catch {}
				}
			}
		}

		//------------------------------------
		private void Installer_Committed(object sender, InstallEventArgs e)
		{			
		}

		//------------------------------------
		private void Installer_AfterRollback(object sender, InstallEventArgs e)
		{
			// A cancelled install may already have rendered some template files, so the same file
			// cleanup as uninstall runs first, then the product subkey written in AfterInstall is
			// removed.
			this.Uninstall(); //A user clicked Cancel in the middle the installation process

			//delete the installed product key
			using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\ObroVik\\InstalledProducts\\", true))
			{
				if (regKey.CurrentKey != null)
				{
					try { regKey.CurrentKey.DeleteSubKeyTree("ObroVik 2009 .NET for Internet Explorer"); } catch {}
				}
			}
		}

		//------------------------------------
		private void Installer_BeforeInstall(object sender, InstallEventArgs e)
		{
		}

		//------------------------------------
		//------------------------------------
		private void DoErrorQuestion(string message, string source)
		{
			// Yes returns normally and the caller goes on with its next step; No throws a plain
			// Exception carrying the message, which propagates out of the calling install handler.
			// For example, a failed assembly registration in AfterInstall lets the user choose
			// between skipping it and stopping the install.
			if (MessageBox.Show(message + " Click 'Yes' to continue.", source, 
				MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
			{
				throw new Exception(message);
			}			
		}

		//------------------------------------
		private void Installer_BeforeUninstall(object sender, InstallEventArgs e) 
		{
			//get installation folder
			//First, check whether the VS is running
			string installDir = this.Context.Parameters["Installation"];
			// Path.Combine throws when the "Installation" parameter is absent, so the setup must
			// always pass it; every Bin path in this class is built from it.
			string installBin = System.IO.Path.Combine(installDir, "Bin");

			bool repeat;
			// A pass that finds no running instance leaves repeat true and ends the loop. A found
			// instance clears repeat, and after the user picks Retry the loop probes again. Cancel
			// throws instead, so the loop only ends once no instance is found or the user gives
			// up.
			do 
			{
				repeat = true;
				object vsDTE = null;
				// GetActiveObject throws when no instance is registered as running. The exception
				// is swallowed, so a null here means "not running". The 7.1, 8.0 and 9.0 ProgIDs
				// are probed.
				try {vsDTE = Marshal.GetActiveObject("VisualStudio.DTE.7.1");} catch {} //VS 2003
				if (vsDTE == null)
				{
					try {vsDTE = Marshal.GetActiveObject("VisualStudio.DTE.8.0");} catch {} //VS 2005
				}
				if (vsDTE == null)
				{
					try {vsDTE = Marshal.GetActiveObject("VisualStudio.DTE.9.0");} catch {} //VS 2008
				}
				if (vsDTE != null)
				{
					repeat = false;
					// Only the presence of a running instance matters, so the reference taken from
					// the running object table is released at once.
					Marshal.ReleaseComObject(vsDTE);
					if (MessageBox.Show("You have Visual Studio .NET running at the moment. Please close the application.", "ObroVik .NET for VSTO", 
						MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
					{
						// The exception propagates out of this handler, so the unregistration and
						// file deletion below do not run.
						throw new ApplicationException("The uninstallation process has been canceled.");
					}
				}
			} while (!repeat);

			try
			{
				// Each unregistration has its own try block, so a failure is only shown in a
				// message box and the next step still runs.
				OBDELIXUninstaller.AssemblyUninstall(System.IO.Path.Combine(installBin, "ObroVik.IE.dll"));
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, exc.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			try
			{
				// The wizard assembly is unregistered from the Package\VS2005 subfolder, the same
				// folder WizardRegistration loads it from.
				OBDELIXUninstaller.WizardUninstall(Path.Combine(installBin, 
					"Package\\VS2005\\ObroVik.IEWizard.dll"));
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, exc.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Only the main assembly file is deleted here; the rendered template files are removed
			// later by the parameterless Uninstall called from AfterUninstall or AfterRollback.
			if (Directory.Exists(installBin))
			{
				this.DeleteFile(System.IO.Path.Combine(installBin, "ObroVik.IE.dll"));
			}
		}

		//------------------------------------
		private void Installer_BeforeRollback(object sender, InstallEventArgs e)
		{
			// Rollback first repeats the uninstall preparation: the running-instance check, COM
			// and wizard unregistration, and deletion of the main assembly file.
			Installer_BeforeUninstall(sender, e);
		}

		//------------------------------------
		private void Installer_AfterInstall(object sender, InstallEventArgs e)
		{
			//get installation folder
			string installDir = this.Context.Parameters["Installation"];
			string installBin = System.IO.Path.Combine(installDir, "Bin");

			object oWizGen = null;
			// With throwOnError true, GetTypeFromProgID throws when the ProgID is not registered,
			// so the install stops here if the generator server is missing. Every template below
			// comes from this one instance through late-bound InvokeMember calls.
			Type pia = Type.GetTypeFromProgID("ADXIEUtils.WizardGenerator", true);
			oWizGen = Activator.CreateInstance(pia);

			//------------------------------------
			int nRegData = Convert.ToInt32(
				oWizGen.GetType().InvokeMember("IsRegistered", BindingFlags.InvokeMethod, 
				null, oWizGen, null));

			// The IsRegistered result is converted to int. A value of 2 stops the install with a
			// message box and an exception, and any other value lets it go on.
			if (nRegData == 2)
			{	//the library is not activated
				MessageBox.Show("ObroVik library is not activated!", "ObroVik .NET for Internet Explorer", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				// The exception leaves AfterInstall before any template file is rendered or any
				// assembly is registered.
				throw new Exception("ObroVik library is not activated!");
			}
			////---------------------------------------------
			string vsVersions = String.Empty;


			//--------------------
			if(NativeMethods.CompareADXStrings(Context.Parameters["VStudio8.0"], "1")) 
			{
				// vsVersions collects the chosen versions joined by ';'. For example, both boxes
				// ticked gives "8.0;9.0".
				if (vsVersions != String.Empty)
					vsVersions += ";";
				
				vsVersions += "8.0";
				
				// CreateKey makes the product key when it does not exist and records the value 1
				// for each chosen Visual Studio version. AfterUninstall and AfterRollback later
				// delete this whole subtree.
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.CreateKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 2009 .NET for Internet Explorer\\"))
				{
					if (regKey.CurrentKey != null)
					{
						regKey.CurrentKey.SetValue("VS2005", 1);
					}
				}
			}

			//--------------------
			if (NativeMethods.CompareADXStrings(Context.Parameters["VStudio9.0"], "1")) 
			{
				// Same as the 8.0 branch; when only this box is ticked, vsVersions is just "9.0",
				// with no leading separator.
				if (vsVersions != String.Empty)
					vsVersions += ";";
				
				vsVersions += "9.0";
				
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.CreateKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 2009 .NET for Internet Explorer\\"))
				{
					if (regKey.CurrentKey != null)
					{
						regKey.CurrentKey.SetValue("VS2008", 1);
					}
				}
			}
			//--------------------

			const string wizardItemtemplateFilename = "ADXIEModuleWiz.vsz";
			const string wizardItemToolBandTemplateFilename = "ADXIEToolBandWiz.vsz";
			const string wizardItemBarTemplateFilename = "ADXIEBarWiz.vsz";

			//------------------------------------------------------------
			string wizVsdirDataCS = String.Empty;
			string wizVsdirDataVB = String.Empty;
			string wizVsdirDataVC = String.Empty;
			string wizVsdirDataVJ = String.Empty;
			string wizItemDataWizVSZ = String.Empty;
			string wizItemDataToolBandVSZ = String.Empty;
			string wizItemDataBarVSZ = String.Empty;

			//studies VS versions
			if (vsVersions != String.Empty) 
			{
				// Only the versions ticked in the setup UI are processed, in the order 8.0 then
				// 9.0, so this method renders nothing for 7.x even when it is installed.
				string[] arrVSVersions = vsVersions.Split(';');

				//------------------------------------------------------------
				//Check if Visual Studio is installed
				for (int nV = 0; nV < arrVSVersions.Length; nV++)
				{
					string installVSDir	= "";
					string vsVersion	= arrVSVersions[nV];
					// A ticked version whose registry InstallDir is missing or empty is skipped,
					// so ticking an absent Visual Studio writes nothing for it. The call fills
					// installVSDir, which is used for the project templates at the end of each
					// pass.
					if (this.CheckInstalledVSVersion(vsVersion, ref installVSDir) == false)
					{
						continue;
					}

					//find vc# path to reg
					string wizardDataPathCS = GetVCSharpItemsTemplatesPath(vsVersion);

					//find vb path to reg
					string wizardDataPathVB = GetVBItemsTemplatesPath(vsVersion);
					
					//find vc path to reg
					string wizardDataPathVC = GetVCItemsTemplatesPath(vsVersion);
					
					//find vj# path to reg
					string wizardDataPathVJ = GetVJSharpItemsTemplatesPath(vsVersion);

					// Each of these five lookups returns an empty string when its project-type key
					// or ItemTemplatesDir value is missing, and an empty path skips that whole
					// language block below.
					string wizardDataPathChrome = GetChromeItemsTemplatesPath(vsVersion);

					//the resources GUID follows the package GUID
					byte[] resourcesGuidBytes = GuidList.guidOBDELIXPackagePkg.ToByteArray();
					// ToByteArray keeps the last eight GUID bytes in string order, so incrementing
					// byte 15 changes only the last two hex digits. A package GUID ending in
					// -0000000000A1 gives a resources GUID ending in -0000000000A2. A last byte of
					// 0xFF wraps to 0x00 in the default unchecked context without carrying into
					// byte 14.
					resourcesGuidBytes[15]++;
					Guid resourcesGuid = new Guid(resourcesGuidBytes);

					//------------------------------------
					//C# templates files
					if (wizardDataPathCS != String.Empty)
					{
						// GetItemData is called late-bound with the item kind as int and a second
						// argument of 0. Convert.ToString turns a null result into an empty
						// string, and an empty result skips writing that file.
						wizItemDataWizVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.ModuleWizard, 0}));
						// The .vsz files are written as returned: the empty template and value
						// arrays mean RenderFile makes no substitution and only splits the text on
						// ';' into lines.
						if (wizItemDataWizVSZ != String.Empty)
							this.RenderFile(wizItemDataWizVSZ, System.IO.Path.Combine(wizardDataPathCS, wizardItemtemplateFilename), new string[0], new string[0]);

						wizItemDataToolBandVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, null, oWizGen, 
							new object[] {(int) WizardItemKind.ToolBandWizard, 0}));
						if (wizItemDataToolBandVSZ != String.Empty)
							this.RenderFile(wizItemDataToolBandVSZ, System.IO.Path.Combine(wizardDataPathCS, wizardItemToolBandTemplateFilename), new string[0], new string[0]);

						wizItemDataBarVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.BarWizard, 0}));
						if (wizItemDataBarVSZ != String.Empty)
							this.RenderFile(wizItemDataBarVSZ, System.IO.Path.Combine(wizardDataPathCS, wizardItemBarTemplateFilename), new string[0], new string[0]);

						wizVsdirDataCS = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.LanguageItems, 0}));
						if (wizVsdirDataCS != String.Empty)
						{
							// %SAFE_EXT% is replaced here, before RenderFile swaps %RESOURCES% for
							// the upper-cased resources GUID in braces from ToString("B"). The
							// other blocks use vb, cpp, jsl or pas in place of cs.
							wizVsdirDataCS = wizVsdirDataCS.Replace("%SAFE_EXT%", "cs");
							this.RenderFile(wizVsdirDataCS, System.IO.Path.Combine(wizardDataPathCS, "CSharpADXIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}

						// The same variable is reused for the next kind. Each GetItemData call
						// overwrites it before use, so no text carries over between kinds.
						wizVsdirDataCS = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.CommonItems, 0}));
						if (wizVsdirDataCS != String.Empty)
						{
							wizVsdirDataCS = wizVsdirDataCS.Replace("%SAFE_EXT%", "cs");
							// RenderFile creates the nested items subfolder under the template
							// path when it does not exist yet; the IE variant below needs a second
							// nested level, which CreateDirectory also builds.
							this.RenderFile(wizVsdirDataCS, System.IO.Path.Combine(wizardDataPathCS, "ObroVikItems\\ObroVikIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}

						wizVsdirDataCS = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.IEItems, 0}));
						if (wizVsdirDataCS != String.Empty)
						{
							wizVsdirDataCS = wizVsdirDataCS.Replace("%SAFE_EXT%", "cs");
							this.RenderFile(wizVsdirDataCS, System.IO.Path.Combine(wizardDataPathCS, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}
					}
					//------------------------------------

					//------------------------------------
					//VB.NET templates files
					if (wizardDataPathVB != String.Empty)
					{
						// Every language block repeats the C# block step for step, with only its
						// target folder, its language .vsdir file name and its %SAFE_EXT% value
						// changed. Changing a kind or a file name usually needs matching edits in
						// all five blocks and in the parameterless Uninstall, which deletes the
						// same names.
						wizItemDataWizVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.ModuleWizard, 0}));
						if (wizItemDataWizVSZ != String.Empty)
							this.RenderFile(wizItemDataWizVSZ, System.IO.Path.Combine(wizardDataPathVB, wizardItemtemplateFilename), new string[0], new string[0]);

						wizItemDataToolBandVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.ToolBandWizard, 0}));
						if (wizItemDataToolBandVSZ != String.Empty)
							this.RenderFile(wizItemDataToolBandVSZ, System.IO.Path.Combine(wizardDataPathVB, wizardItemToolBandTemplateFilename), new string[0], new string[0]);

						wizItemDataBarVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, null, oWizGen, 
							new object[] {(int) WizardItemKind.BarWizard, 0}));
						if (wizItemDataBarVSZ != String.Empty)
							this.RenderFile(wizItemDataBarVSZ, System.IO.Path.Combine(wizardDataPathVB, wizardItemBarTemplateFilename), new string[0], new string[0]);

						wizVsdirDataVB = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.LanguageItems, 0}));
						if (wizVsdirDataVB != String.Empty) 
						{
							wizVsdirDataVB = wizVsdirDataVB.Replace("%SAFE_EXT%", "vb");
							this.RenderFile(wizVsdirDataVB, System.IO.Path.Combine(wizardDataPathVB, "vbprojectADXIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}

						wizVsdirDataVB = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.CommonItems, 0}));
						if (wizVsdirDataVB != String.Empty)
						{
							wizVsdirDataVB = wizVsdirDataVB.Replace("%SAFE_EXT%", "vb");
							this.RenderFile(wizVsdirDataVB, System.IO.Path.Combine(wizardDataPathVB, "ObroVikItems\\ObroVikIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}

						wizVsdirDataVB = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.IEItems, 0}));
						if (wizVsdirDataVB != String.Empty)
						{
							wizVsdirDataVB = wizVsdirDataVB.Replace("%SAFE_EXT%", "vb");
							this.RenderFile(wizVsdirDataVB, System.IO.Path.Combine(wizardDataPathVB, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}
					}
					//------------------------------------

					//------------------------------------
					//Visual C++.NET templates files
					if (wizardDataPathVC != String.Empty)
					{
						wizItemDataWizVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.ModuleWizard, 0}));
						if (wizItemDataWizVSZ != String.Empty)
							this.RenderFile(wizItemDataWizVSZ, System.IO.Path.Combine(wizardDataPathVC, wizardItemtemplateFilename), new string[0], new string[0]);

						wizItemDataToolBandVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.ToolBandWizard, 0}));

						if (wizItemDataToolBandVSZ != String.Empty)
							this.RenderFile(wizItemDataToolBandVSZ, System.IO.Path.Combine(wizardDataPathVC, wizardItemToolBandTemplateFilename), new string[0], new string[0]);

						wizItemDataBarVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.BarWizard, 0}));
						if (wizItemDataBarVSZ != String.Empty)
							this.RenderFile(wizItemDataBarVSZ, System.IO.Path.Combine(wizardDataPathVC, wizardItemBarTemplateFilename), new string[0], new string[0]);

						wizVsdirDataVC = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.LanguageItems, 0}));
						if (wizVsdirDataVC != String.Empty)
						{
							wizVsdirDataVC = wizVsdirDataVC.Replace("%SAFE_EXT%", "cpp");
							this.RenderFile(wizVsdirDataVC, System.IO.Path.Combine(wizardDataPathVC, "VCProjectADXIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}
						
						wizVsdirDataVC = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.CommonItems, 0}));
						if (wizVsdirDataVC != String.Empty)
						{
							wizVsdirDataVC = wizVsdirDataVC.Replace("%SAFE_EXT%", "cpp");
							this.RenderFile(wizVsdirDataVC, System.IO.Path.Combine(wizardDataPathVC, "ObroVikItems\\ObroVikIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}

						wizVsdirDataVC = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.IEItems, 0}));
						if (wizVsdirDataVC != String.Empty)
						{
							wizVsdirDataVC = wizVsdirDataVC.Replace("%SAFE_EXT%", "cpp");
							this.RenderFile(wizVsdirDataVC, System.IO.Path.Combine(wizardDataPathVC, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}
					}
					//------------------------------------

					//------------------------------------
					//Visual J#.NET templates files
					if (wizardDataPathVJ != String.Empty)
					{
						wizItemDataWizVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.ModuleWizard, 0}));
						if (wizItemDataWizVSZ != String.Empty)
							this.RenderFile(wizItemDataWizVSZ, System.IO.Path.Combine(wizardDataPathVJ, wizardItemtemplateFilename), new string[0], new string[0]);

						wizItemDataToolBandVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.ToolBandWizard, 0}));
						if (wizItemDataToolBandVSZ != String.Empty)
							this.RenderFile(wizItemDataToolBandVSZ, System.IO.Path.Combine(wizardDataPathVJ, wizardItemToolBandTemplateFilename), new string[0], new string[0]);

						wizItemDataBarVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.BarWizard, 0}));
						if (wizItemDataBarVSZ != String.Empty)
							this.RenderFile(wizItemDataBarVSZ, System.IO.Path.Combine(wizardDataPathVJ, wizardItemBarTemplateFilename), new string[0], new string[0]);

						wizVsdirDataVJ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.LanguageItems, 0}));
						if (wizVsdirDataVJ != String.Empty)
						{
							wizVsdirDataVJ = wizVsdirDataVJ.Replace("%SAFE_EXT%", "jsl");
							this.RenderFile(wizVsdirDataVJ, System.IO.Path.Combine(wizardDataPathVJ, "VCProjectADXIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}
						
						wizVsdirDataVJ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.CommonItems, 0}));
						if (wizVsdirDataVJ != String.Empty)
						{
							wizVsdirDataVJ = wizVsdirDataVJ.Replace("%SAFE_EXT%", "jsl");
							this.RenderFile(wizVsdirDataVJ, System.IO.Path.Combine(wizardDataPathVJ, "ObroVikItems\\ObroVikIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}

						wizVsdirDataVJ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.IEItems, 0}));
						if (wizVsdirDataVJ != String.Empty)
						{
							wizVsdirDataVJ = wizVsdirDataVJ.Replace("%SAFE_EXT%", "jsl");
							this.RenderFile(wizVsdirDataVJ, System.IO.Path.Combine(wizardDataPathVJ, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}
					}
					//------------------------------------

					//------------------------------------
					//CHROME
					//------------------------------------
					if (wizardDataPathChrome != String.Empty)
					{
						// This block writes to the path from GetChromeItemsTemplatesPath with the
						// pas extension. It reuses wizVsdirDataVC as scratch space, and each
						// GetItemData call overwrites that variable before use.
						wizItemDataWizVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.ModuleWizard, 0}));
						if (wizItemDataWizVSZ != String.Empty)
							this.RenderFile(wizItemDataWizVSZ, System.IO.Path.Combine(wizardDataPathChrome, wizardItemtemplateFilename), new string[0], new string[0]);

						wizItemDataToolBandVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.ToolBandWizard, 0}));
						if (wizItemDataToolBandVSZ != String.Empty)
							this.RenderFile(wizItemDataToolBandVSZ, System.IO.Path.Combine(wizardDataPathChrome, wizardItemToolBandTemplateFilename), new string[0], new string[0]);

						wizItemDataBarVSZ = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.BarWizard, 0}));
						if (wizItemDataBarVSZ != String.Empty)
							this.RenderFile(wizItemDataBarVSZ, System.IO.Path.Combine(wizardDataPathChrome, wizardItemBarTemplateFilename), new string[0], new string[0]);

						wizVsdirDataVC = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.LanguageItems, 0}));
						if (wizVsdirDataVC != String.Empty)
						{
							wizVsdirDataVC = wizVsdirDataVC.Replace("%SAFE_EXT%", "pas");
							this.RenderFile(wizVsdirDataVC, System.IO.Path.Combine(wizardDataPathChrome, "VCProjectADXIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}
						
						wizVsdirDataVC = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.CommonItems, 0}));
						if (wizVsdirDataVC != String.Empty)
						{
							wizVsdirDataVC = wizVsdirDataVC.Replace("%SAFE_EXT%", "pas");
							this.RenderFile(wizVsdirDataVC, System.IO.Path.Combine(wizardDataPathChrome, "ObroVikItems\\ObroVikIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}

						wizVsdirDataVC = Convert.ToString(oWizGen.GetType().InvokeMember
							("GetItemData", BindingFlags.InvokeMethod, 
							null, oWizGen, new object[] {(int) WizardItemKind.IEItems, 0}));
						if (wizVsdirDataVC != String.Empty)
						{
							wizVsdirDataVC = wizVsdirDataVC.Replace("%SAFE_EXT%", "pas");
							this.RenderFile(wizVsdirDataVC, System.IO.Path.Combine(wizardDataPathChrome, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
						}
					}

					//------------------------------
					//project templates files
					if (installVSDir != String.Empty)
					{
						// Project templates go into the Extensibility Projects folder under the
						// Visual Studio install directory, or into SolutionTemplates when that
						// folder is absent. When neither exists, no project template is written
						// for this version.
						string projectDataPath = System.IO.Path.Combine(installVSDir, "Extensibility Projects");

						if (!Directory.Exists(projectDataPath))
							projectDataPath = System.IO.Path.Combine(installVSDir, "SolutionTemplates");

						if (Directory.Exists(projectDataPath))
						{
							string project = Convert.ToString(oWizGen.GetType().InvokeMember
								("GetProjectData", BindingFlags.InvokeMethod, 
								null, oWizGen, new object[] {(int) ADXIEProjectTypes.ModuleTemplate, 0}));
							if (project != String.Empty)
							{
								// The project .vsz gets %INSTALLPATH% replaced by the Bin folder
								// path, so the rendered file holds this installation's location.
								this.RenderFile(project, System.IO.Path.Combine(projectDataPath, "ADXIEModuleWiz.vsz"), new string[] {"%INSTALLPATH%"}, new string[] {installBin});
							}

							project = Convert.ToString(oWizGen.GetType().InvokeMember
								("GetProjectData", BindingFlags.InvokeMethod, 
								null, oWizGen, new object[] {(int) ADXIEProjectTypes.VSDir, 0}));
							if (project != String.Empty)
							{
								// The project .vsdir gets the same upper-cased resources GUID as
								// the item .vsdir files written above.
								this.RenderFile(project, System.IO.Path.Combine(projectDataPath, "ADXIEProjects.vsdir"), new string[] {"%RESOURCES%"}, new string[] {NativeMethods.ToUpperADXString(resourcesGuid.ToString("B"))});
							}
						}
					}
				}
			}

			//release the wizard generator COM object
			if (oWizGen != null)
				Marshal.ReleaseComObject(oWizGen);
			//-------------------

			try
			{
				// Registration runs only after all template files exist. A failure goes through
				// DoErrorQuestion, so the user can either go on to the wizard registration or stop
				// the install with an exception.
				this.AssemblyRegistration("ObroVik.IE");
			}
			catch (Exception exc)
			{
				DoErrorQuestion(exc.Message, exc.Source);
			}

			try
			{
				// The wizard assembly comes from the Package\VS2005 subfolder and is registered
				// with a code base rather than added to the GAC like the main assembly.
				this.WizardRegistration("ObroVik.IEWizard");
			}
			catch (Exception exc)
			{
				DoErrorQuestion(exc.Message, exc.Source);
			}
		}

		//------------------------------------
		//------------------------------------
		private void Uninstall()
		{
			string installDir = this.Context.Parameters["Installation"];
			string installBin = System.IO.Path.Combine(installDir, "Bin");

			// AfterInstall uses the ticked boxes, but removal walks every version the registry
			// reports, in the order 7.0, 7.1, 8.0, 9.0. Files are therefore looked for even under
			// versions that were never targeted, and DeleteFile skips names that are absent.
			string vsVersions = GetInstalledVSVersions();

			if (vsVersions != String.Empty)
			{
				string[] arrVSVersions = vsVersions.Split(';');

				//------------------------------------------------------------
				//Check if Visual Studio is installed
				for (int nV = 0; nV < arrVSVersions.Length; nV++)
				{
					string installVSDir	= "";
					string vsVersion	= arrVSVersions[nV];
					// The call sets installVSDir, and that value decides below whether the project
					// template folder is cleaned for this version.
					if (this.CheckInstalledVSVersion(vsVersion, ref installVSDir) == false)
					{
						continue;
					}

					//
					string wizDataWizardPathCS = this.GetVCSharpItemsTemplatesPath(vsVersion); //find vc# path to reg
					string wizDataWizardPathVB = this.GetVBItemsTemplatesPath(vsVersion); //find vb path to reg
					string wizDataWizardPathVC = this.GetVCItemsTemplatesPath(vsVersion); //find vc path to reg
					string wizDataWizardPathVJ = this.GetVJSharpItemsTemplatesPath(vsVersion); //find vj# path to reg
					string wizDataWizardPathChrome = this.GetChromeItemsTemplatesPath(vsVersion); //find Chrome path to reg

					// The names deleted here must match what AfterInstall rendered for this
					// language, including the two nested .vsdir files. Missing files are silently
					// skipped.
					if (wizDataWizardPathCS != String.Empty) 
					{
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathCS, "ADXIEModuleWiz.vsz"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathCS, "ADXIEToolBandWiz.vsz"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathCS, "ADXIEBarWiz.vsz"));

						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathCS, "CSharpADXIEItems.vsdir"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathCS, "ObroVikItems\\ObroVikIEItems.vsdir"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathCS, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"));

						// The IE subfolder is tried before its parent. Each is removed only when
						// it is empty.
						this.DeleteDirectory(System.IO.Path.Combine(wizDataWizardPathCS, "ObroVikItems\\IE"), false);
						this.DeleteDirectory(System.IO.Path.Combine(wizDataWizardPathCS, "ObroVikItems"), false);
					}

					if (wizDataWizardPathVB != String.Empty) 
					{
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVB, "ADXIEModuleWiz.vsz"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVB, "ADXIEToolBandWiz.vsz"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVB, "ADXIEBarWiz.vsz"));

						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVB, "vbprojectADXIEItems.vsdir"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVB, "ObroVikItems\\ObroVikIEItems.vsdir"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVB, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"));

						this.DeleteDirectory(System.IO.Path.Combine(wizDataWizardPathVB, "ObroVikItems\\IE"), false);
						this.DeleteDirectory(System.IO.Path.Combine(wizDataWizardPathVB, "ObroVikItems"), false);
					}

					if (wizDataWizardPathVC != String.Empty) 
					{
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVC, "ADXIEModuleWiz.vsz"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVC, "ADXIEToolBandWiz.vsz"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVC, "ADXIEBarWiz.vsz"));

						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVC, "VCProjectADXIEItems.vsdir"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVC, "ObroVikItems\\ObroVikIEItems.vsdir"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVC, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"));

						this.DeleteDirectory(System.IO.Path.Combine(wizDataWizardPathVC, "ObroVikItems\\IE"), false);
						this.DeleteDirectory(System.IO.Path.Combine(wizDataWizardPathVC, "ObroVikItems"), false);
					}

					if (wizDataWizardPathVJ != String.Empty) 
					{
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVJ, "ADXIEModuleWiz.vsz"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVJ, "ADXIEToolBandWiz.vsz"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVJ, "ADXIEBarWiz.vsz"));

						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVJ, "VCProjectADXIEItems.vsdir"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVJ, "ObroVikItems\\ObroVikIEItems.vsdir"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathVJ, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"));

						this.DeleteDirectory(System.IO.Path.Combine(wizDataWizardPathVJ, "ObroVikItems\\IE"), false);
						this.DeleteDirectory(System.IO.Path.Combine(wizDataWizardPathVJ, "ObroVikItems"), false);
					}

					if (wizDataWizardPathChrome != String.Empty) 
					{
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathChrome, "ADXIEModuleWiz.vsz"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathChrome, "ADXIEToolBandWiz.vsz"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathChrome, "ADXIEBarWiz.vsz"));

						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathChrome, "VCProjectADXIEItems.vsdir"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathChrome, "ObroVikItems\\ObroVikIEItems.vsdir"));
						this.DeleteFile(System.IO.Path.Combine(wizDataWizardPathChrome, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"));

						this.DeleteDirectory(System.IO.Path.Combine(wizDataWizardPathChrome, "ObroVikItems\\IE"), false);
						this.DeleteDirectory(System.IO.Path.Combine(wizDataWizardPathChrome, "ObroVikItems"), false);
					}
					
					// ---------------------------------------
					if (installVSDir != String.Empty) 
					{
						// Uses the same folder choice as AfterInstall, so the project templates
						// are looked for where they were written.
						string projectDataPath = System.IO.Path.Combine(installVSDir, "Extensibility Projects");
						
						if (!Directory.Exists(projectDataPath))
							projectDataPath = System.IO.Path.Combine(installVSDir, "SolutionTemplates");
						
						if (Directory.Exists(projectDataPath))
						{
							this.DeleteFile(System.IO.Path.Combine(projectDataPath, "ADXIEModuleWiz.vsz"));
							this.DeleteFile(System.IO.Path.Combine(projectDataPath, "ADXIEProjects.vsdir"));
						}
					}
				}
			}
		}

		//------------------------------------
		private void DeleteFile(string fileName)
		{
			// Existence is checked first, and any delete error, such as a locked or read-only
			// file, is ignored, so cleanup goes on past a single failing file.
			if (File.Exists(fileName))
			{
				try { File.Delete(fileName); } catch {}
			}
		}

		//------------------------------------
		private void DeleteDirectory(string dirPath, bool force)
		{
			// With force false, a folder is removed only when it holds no files.
			// Directory.Delete(path, false) also throws when subfolders remain, and that exception
			// is swallowed. With force true, the whole tree is deleted.
			if (Directory.Exists(dirPath))
			{
				try 
				{
					if (force)
						Directory.Delete(dirPath, true);
					else
						if(Directory.GetFiles(dirPath).Length == 0)
							Directory.Delete(dirPath, false);
				}
				catch {}
			}
		}


		//------------------------------------
		private void DeleteVSDIR(string vsFile, string[] criteria)
		{
			// Rewrites a .vsdir file without blank lines and without any line containing one of
			// the criteria, working through a sibling temp file. For example, criteria {"Foo"} and
			// the lines "A|Foo", "", "B" leave only "B".
			FileStream vsFileStream = null;
			FileStream vsNewFileStream = null;
			StreamReader vsReader = null;
			StreamWriter vsWriter = null;		
					
			if (File.Exists(vsFile))
			{
				vsFileStream = new FileStream(vsFile, FileMode.Open, FileAccess.Read);

				string tmpFile = System.IO.Path.GetFileName(vsFile);
				// The temp path is the original's folder plus "\tmp" plus its file name; for
				// example, C:\T\Items.vsdir gives C:\T\tmpItems.vsdir.
				tmpFile = System.IO.Path.GetDirectoryName(vsFile) + "\\tmp" + tmpFile;

				vsNewFileStream = new FileStream(tmpFile, FileMode.Create, FileAccess.Write);
			
				if (vsFileStream != null && vsNewFileStream != null)
				{
					string dataToPrint = "";
					string line = "";
					bool replace = false;
					vsReader = new StreamReader(vsFileStream);
					vsWriter = new StreamWriter(vsNewFileStream);
					if (vsReader != null && vsWriter != null)
					{
						vsReader.BaseStream.Seek(0, SeekOrigin.Begin); 

						while (vsReader.Peek() > -1) 
						{
							line = vsReader.ReadLine();
		
							bool bFindSame = false;
							for (int i = 0; i < criteria.Length; i++)
							{
								// A line matches when NativeMethods.IndexOfADXString returns 0 or
								// more for a criterion; the first match ends the search for that
								// line.
								if(NativeMethods.IndexOfADXString(line, criteria[i]) >= 0)
								{
									bFindSame = true;
									break;
								}
							}

							if (bFindSame == false && line.Trim() != String.Empty) 
							{
								dataToPrint += line; 
								// A separator is added only while more input remains, so the last
								// kept line has no trailing newline unless later lines were
								// dropped.
								if (vsReader.Peek() > -1)
								{
									dataToPrint += vsWriter.NewLine;
								}
							}
						}
						
						// The original is replaced only when at least one line survived; if every
						// line was filtered out, the original file stays as it was.
						if (dataToPrint != String.Empty)
						{
							vsWriter.Write(dataToPrint);
							replace = true;
						}

						vsReader.Close();
						vsWriter.Close();										
					}

					vsFileStream.Close();
					vsNewFileStream.Close();

					if (replace)
					{
						// Copy with overwrite puts the filtered text in place of the original,
						// then the temp file is deleted, ignoring any failure.
						File.Copy(tmpFile, vsFile, true);
						try { File.Delete(tmpFile); } catch {}
					}
				}
			}
		}

		//------------------------------------
		private void EditVSDIR(string data, string vsFile, string template, string value, string[] criteria)
		{
			// Like DeleteVSDIR, this drops blank lines and lines matching any criterion. It then
			// appends the ';'-separated parts of data, each with template replaced by value. For
			// example, data "X%P%;Y" with template "%P%" and value "1" appends the lines "X1" and
			// "Y".
			FileStream vsFileStream = null;
			FileStream vsNewFileStream = null;
			StreamReader vsReader = null;
			StreamWriter vsWriter = null;		
					
			if (File.Exists(vsFile))
			{
				vsFileStream = new FileStream(vsFile, FileMode.Open, FileAccess.Read);

				string tmpFile = System.IO.Path.GetFileName(vsFile);
				tmpFile = System.IO.Path.GetDirectoryName(vsFile) + "\\tmp" + tmpFile;

				vsNewFileStream = new FileStream(tmpFile, FileMode.Create, FileAccess.Write);
			
				if (vsFileStream != null && vsNewFileStream != null)
				{
					string dataToPrint = "";
					string line = "";
					bool flag = false;

					vsReader = new StreamReader(vsFileStream);
					vsWriter = new StreamWriter(vsNewFileStream);
					if (vsReader != null && vsWriter != null)
					{
						vsReader.BaseStream.Seek(0, SeekOrigin.Begin); 

						while (vsReader.Peek() > -1) 
						{
							line = vsReader.ReadLine();
		
							bool bFindSame = false;
							for (int i = 0; i < criteria.Length; i++)
							{
								if(NativeMethods.IndexOfADXString(line, criteria[i]) >= 0)
								{
									bFindSame = true;
									break;
								}
							}

							if (bFindSame == false && line.Trim() != String.Empty) 
							{
								dataToPrint += line; 
								// Here every kept line ends with a newline, so the appended data
								// lines always start on a fresh line.
								dataToPrint += vsWriter.NewLine;
							}
						}

						// The kept content is written first, so the new entries land at the end of
						// the file.
						vsWriter.Write(dataToPrint);

						string[] arrData = data.Split(';');
						for (int i = 0; i < arrData.Length; i++)
						{
							vsWriter.WriteLine
								(
									arrData[i].Replace					
									(
										template,
										value
									)							
								);
						}
						
						flag = true;
						
						vsReader.Close();
						vsWriter.Close();										
					}

					vsFileStream.Close();
					vsNewFileStream.Close();

					// flag is set whenever both streams opened, so unlike DeleteVSDIR the original
					// is replaced even when no old line survived.
					if (flag == true)
					{
						File.Copy(tmpFile, vsFile, true);
						try { File.Delete(tmpFile); } catch {}
					}
				}
			}
		}

		//------------------------------------
		//------------------------------------
		private string RenderFile(string data, string newName, string[] template, string[] value)
		{
			FileStream fileStream = null;
			StreamWriter renderWriter = null;

			// Returns the path written, or an empty string when data is empty. Each template[i] is
			// replaced by value[i] for every index of value, so template must be at least as long
			// as value. For example, "a;%R%" with %R% set to "{X}" gives the two lines "a" and
			// "{X}".
			if (data != String.Empty)
			{
				for (int i = 0; i < value.Length; i++) 
				{
					data = data.Replace(template[i] ,value[i]);
				}

				// Missing target folders, including nested ones, are created, so the items
				// subfolders need not exist beforehand.
				if (!Directory.Exists(System.IO.Path.GetDirectoryName(newName)))
					Directory.CreateDirectory(System.IO.Path.GetDirectoryName(newName));
				
				// FileMode.Create truncates an existing file, so a reinstall overwrites earlier
				// output rather than appending to it.
				fileStream = new FileStream(newName, FileMode.Create, FileAccess.Write);
				
				if (fileStream != null)
				{
					renderWriter = new StreamWriter(fileStream);
					if (renderWriter != null)
					{
						// Splitting happens after substitution, so a ';' inside a substituted
						// value also starts a new line.
						string[] vsdirData = data.Split(';');
						for (int i = 0; i < vsdirData.Length; i++) 
						{
							renderWriter.WriteLine(vsdirData[i]);
						}
						
						renderWriter.Close();
					}

					fileStream.Close(); 
			
					return newName;
				}
			}

			return "";
		}

		//------------------------------------
		private bool CheckInstalledVSVersion(string version, ref string installDir)
		{
			// Returns true only when the version key exists and its InstallDir is a non-empty
			// string, and installDir receives that value. installDir may be left empty when false
			// is returned. Any exception, such as a non-string InstallDir failing the cast, yields
			// false.
			try
			{
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + version, false))
				{
					if (regKey.CurrentKey != null)
					{
						installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
						if (installDir != String.Empty)
							return true;
					}
				}
			}
			catch {}

			return false;
		}

		//------------------------------------
		private string GetVSLatestVersion(ref string installDir)
		{
			//2008
			try
			{
				// Probes newest first (9.0, 8.0, 7.1, then 7.0) and returns the first version with
				// a non-empty InstallDir; with 8.0 and 7.1 installed it returns "8.0" and that
				// folder. installDir is overwritten by each key read, so when nothing matches the
				// result is empty and installDir holds whatever the last readable key gave.
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\9.0", false))
				{
					if (regKey.CurrentKey != null)
					{
						installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
						if (installDir != String.Empty)
							return "9.0";
					}
				}
			}
			catch {}

			//2005
			try
			{
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\8.0", false))
				{
					if (regKey.CurrentKey != null)
					{
						installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
						if (installDir != String.Empty)
							return "8.0";
					}
				}
			}
			catch {}

			//2003
			try
			{
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.1", false))
				{
					if (regKey.CurrentKey != null)
					{
						installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
						if (installDir != String.Empty)
							return "7.1";
					}
				}
			}
			catch {}

			try
			{
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.0", false))
				{
					if (regKey.CurrentKey != null)
					{
						installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
						if (installDir != String.Empty)
							return "7.0";
					}
				}
			}
			catch {}
				
			return String.Empty;
		}
		
		//------------------------------------
		private string GetInstalledVSVersions()
		{
			// Builds a ';'-separated list, in ascending order, of the versions whose InstallDir is
			// non-empty. Only 7.1 and 9.0 installed gives "7.1;9.0", and none gives an empty
			// string. Each probe has its own try, so one unreadable key does not hide the others.
			string retStr = String.Empty;

			try
			{
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.0", false))
				{
					if (regKey.CurrentKey != null)
					{
						string installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
						if (installDir != String.Empty)
						{
							retStr += "7.0";
						}
					}
				}
			}
			catch {}

			try
			{
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.1", false))
				{
					if (regKey.CurrentKey != null)
					{
						string installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
						if (installDir != String.Empty)
						{
							// The separator is added only after an earlier entry, so the list
							// never starts with ';'.
							if (retStr != String.Empty)
								retStr += ";";
							retStr += "7.1";
						}
					}
				}
			}
			catch {}

			try
			{
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\8.0", false))
				{
					if (regKey.CurrentKey != null)
					{
						string installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
						if (installDir != String.Empty)
						{
							if (retStr != String.Empty)
								retStr += ";";
							retStr += "8.0";
						}
					}
				}
			}
			catch {}

			try
			{
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\9.0", false))
				{
					if (regKey.CurrentKey != null)
					{
						string installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
						if (installDir != String.Empty)
						{
							if (retStr != String.Empty)
								retStr += ";";

							retStr += "9.0";
						}
					}
				}
			}
			catch {}
			
			return retStr;
		}

		//------------------------------------
		private string GetVCSharpItemsTemplatesPath(string vsVersion)
		{
			try
			{
				// Reads ItemTemplatesDir under the project-type key for the given version. A
				// missing key, a missing value or any read error, including a non-string value
				// failing the cast, gives an empty string, which callers treat as "skip this
				// language".
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + 
					"\\Projects\\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", false))
				{
					if (regKey.CurrentKey != null)
					{
						return (string)regKey.CurrentKey.GetValue("ItemTemplatesDir", String.Empty);
					}
				}
			}
			catch {}

			return String.Empty;
		}

		//------------------------------------
		private string GetVBItemsTemplatesPath(string vsVersion)
		{
			try
			{
				// Same lookup as GetVCSharpItemsTemplatesPath, under a different project-type key.
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + 
					"\\Projects\\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", false))
				{
					if (regKey.CurrentKey != null)
					{
						return (string)regKey.CurrentKey.GetValue("ItemTemplatesDir", String.Empty);
					}
				}
			}
			catch {}

			return String.Empty;
		}

		//------------------------------------
		private string GetVCItemsTemplatesPath(string vsVersion)
		{
			try
			{
				// Same lookup again; the value is returned as read, so an empty ItemTemplatesDir
				// also skips the block in the callers.
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + 
					"\\Projects\\{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", false))
				{
					if (regKey.CurrentKey != null)
					{
						string dir = (string)regKey.CurrentKey.GetValue("ItemTemplatesDir", "");

						return dir;
					}
				}
			}
			catch {}

			return String.Empty;
		}

		//------------------------------------
		private string GetVJSharpItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + 
					"\\Projects\\{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}", false))
				{
					if (regKey.CurrentKey != null)
					{
						string dir = (string)regKey.CurrentKey.GetValue("ItemTemplatesDir", "");

						return dir;
					}
				}
			}
			catch {}

			return String.Empty;
		}

		//------------------------------------
		private string GetChromeItemsTemplatesPath(string vsVersion)
		{
			try
			{
				// Same lookup for the project-type key whose templates receive the pas-extension
				// files in AfterInstall.
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + 
					"\\Projects\\{656346D9-4656-40DA-A068-22D5425D4639}", false))
				{
					if (regKey.CurrentKey != null)
					{
						string dir = (string)regKey.CurrentKey.GetValue("ItemTemplatesDir", "");

						return dir;
					}
				}
			}
			catch {}
			
			return String.Empty;
		}
		//------------------------------------
		private string GetVCSharpProjectsTemplatesPath(string vsVersion)
		{
			try
			{
				// Reads ProjectTemplatesDir rather than ItemTemplatesDir from the same
				// project-type key as the item lookup, giving an empty string on any failure.
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + 
					"\\Projects\\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", false))
				{
					if (regKey.CurrentKey != null)
					{
						return (string)regKey.CurrentKey.GetValue("ProjectTemplatesDir", "");
					}
				}
			}
			catch {}

			return String.Empty;
		}

		//------------------------------------
		private string GetVBProjectsTemplatesPath(string vsVersion)
		{
			try
			{
				// ProjectTemplatesDir lookup under the same key as GetVBItemsTemplatesPath.
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + 
					"\\Projects\\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", false))
				{
					if (regKey.CurrentKey != null)
					{
						return (string)regKey.CurrentKey.GetValue("ProjectTemplatesDir", "");
					}
				}
			}
			catch {}

			return String.Empty;
		}

		//------------------------------------
		private bool IsProductInstalled(string frameworkVersion, string fullName)
		{
			//check out the value for the frameworkVersion
			try
			{
				// Opens the key InstalledProducts\fullName\fullName under the vendor path and
				// returns true as soon as NativeMethods.CompareADXStrings accepts any value's data
				// against frameworkVersion. A missing key or a read error gives false.
				using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Add-in-Express\\InstalledProducts\\" + fullName + 
					"\\" + fullName, false))
				{
					if (regKey.CurrentKey != null)
					{
						string[] valueNames = regKey.CurrentKey.GetValueNames();
						for (int nKey = 0; nKey < valueNames.Length; nKey++)
						{
							if(NativeMethods.CompareADXStrings((string)regKey.CurrentKey.GetValue(valueNames[nKey], string.Empty), frameworkVersion))
							{
								return true;
							}
						}
					}
				}
			}
			catch {}

			return false;
		}

		//------------------------------------
		//------------------------------------
		private void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath)
		{
			// For each COM-registrable type with a non-empty GUID and ProgID, the InprocServer32
			// default value is overwritten with a full mscoree.dll path. This happens only when
			// HKCR\CLSID\{guid}\ProgID already names that same ProgID, so a CLSID whose ProgID key
			// names a different ProgID is left unchanged. An empty mscoreePath means the system
			// folder.
			Guid CLSID = Guid.Empty;
            string strProgID, strDefaultValue;

			//ищем все классы, доступные для COM
			Type[] regCOMTypes = regService.GetRegistrableTypesInAssembly(assembly);

			foreach (Type regCOMType in regCOMTypes)
			{
				try
				{
					CLSID = regCOMType.GUID;
					strProgID = regService.GetProgIdForType(regCOMType);
					// The braces are added by hand when the key path is built, because
					// Guid.ToString() gives the hyphenated form without them.
					if (CLSID != Guid.Empty && strProgID != String.Empty)
					{
						//если это наш добавин
						using (OBDELIXRegistry regKey = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + CLSID.ToString() + "}\\ProgID", false))
						{
							if (regKey.CurrentKey != null)
							{
								strDefaultValue = (string)regKey.CurrentKey.GetValue("", String.Empty);
								if (NativeMethods.CompareADXStrings(strDefaultValue, strProgID))
								{
									using (OBDELIXRegistry regKeyInproc = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + CLSID.ToString() + "}\\InprocServer32", true))
									{
										if (regKeyInproc.CurrentKey != null)
										{
											// An empty mscoreePath selects
											// Environment.SpecialFolder.System, giving a path such
											// as C:\Windows\system32\mscoree.dll; any other value
											// is used as the folder.
											if (mscoreePath == String.Empty)
												regKeyInproc.CurrentKey.SetValue("", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
											else
												regKeyInproc.CurrentKey.SetValue("", Path.Combine(mscoreePath, "mscoree.dll"));
										}
									}
								}
							} //of if (regKey.CurrentKey != null)
						}
					}
				}
				catch {} //go to the next class
			}
		}

		//------------------------------------
		private void WizardRegistration(string assemblyName)
		{
			//
			string installDir = this.Context.Parameters["Installation"];
			string installBin = System.IO.Path.Combine(installDir, "Bin\\Package\\VS2005");

			// LoadFrom throws when the file is missing, and the caller turns that into a
			// DoErrorQuestion prompt.
			Assembly assembly = Assembly.LoadFrom(System.IO.Path.Combine(installBin, assemblyName + ".dll"));

			RegistrationServices regService = new RegistrationServices();
			// SetCodeBase records the assembly file location in its COM entries; the
			// InprocServer32 path is rewritten to the full mscoree.dll path afterwards.
			regService.RegisterAssembly(assembly, AssemblyRegistrationFlags.SetCodeBase);

			this.SetFullPathForMscoree(assembly, regService, String.Empty);
		}

		//------------------------------------
		private void AssemblyRegistration(string assemblyName)
		{
			string installDir = this.Context.Parameters["Installation"];
			string installBin = System.IO.Path.Combine(installDir, "Bin");

			// The main assembly is loaded from the Bin folder directly under the installation
			// folder, unlike the wizard assembly in Package\VS2005.
			Assembly assembly = Assembly.LoadFrom(System.IO.Path.Combine(installBin, assemblyName + ".dll"));

			if(assembly != null)
			{
				//register COM
				if(!GACInstall.IsInstalled(assembly.FullName))
				{
					// COM registration and typelib export happen only when IsInstalled reports the
					// assembly absent from the GAC, so a reinstall over a cached copy skips them.
					RegistrationServices regService = new RegistrationServices();
					// Flag None writes no code base, unlike WizardRegistration.
					regService.RegisterAssembly(assembly, AssemblyRegistrationFlags.None);
					this.SetFullPathForMscoree(assembly, regService, String.Empty);
				
					// Create and register typelib for your assembly.
					TypelibExporter tlbExp = new TypelibExporter();
					System.Runtime.InteropServices.ComTypes.ITypeLib typeLibrary = tlbExp.ExportAssembly(assembly);
					// The typelib is registered under TLBName, with the help directory set to that
					// path's folder. After this block, the assembly is added to the GAC in every
					// case, with the same Bin path passed as both arguments.
					if (typeLibrary != null)
						RegisterTypeLib(typeLibrary, tlbExp.TLBName, Path.GetDirectoryName(tlbExp.TLBName));
				}

				//add your controls to the GAC
				GACInstall.AddAssemblyToCache(System.IO.Path.Combine(installBin, assemblyName + ".dll"), 
					System.IO.Path.Combine(installBin, assemblyName + ".dll"));
			}
		}
	}
}
