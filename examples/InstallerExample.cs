using System;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;
using ObroVik.IE.Wizard;

namespace ObroVik.Example
{
	/// <summary>
	/// Plays installutil's part for the wizard's installer class: an InstallContext with the
	/// parameters the setup passes (Installation, VStudio8.0, VStudio9.0), then Install, and
	/// Rollback when it fails, or Uninstall.
	/// </summary>
	class InstallerExample
	{
		private const string ProductKey = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer";

		/// <summary>
		/// Mono's Installer.Install, Rollback and Uninstall are empty; on .NET they raise the
		/// Before and After events around the nested installers (this one has none). This class
		/// does that part.
		/// </summary>
		class HostedInstaller : OBDELIXWizardInstaller
		{
			public override void Install(IDictionary stateSaver)
			{
				OnBeforeInstall(stateSaver);
				OnAfterInstall(stateSaver);
			}

			public override void Rollback(IDictionary savedState)
			{
				OnBeforeRollback(savedState);
				OnAfterRollback(savedState);
			}

			public override void Uninstall(IDictionary savedState)
			{
				OnBeforeUninstall(savedState);
				OnAfterUninstall(savedState);
			}
		}

		/// <summary>
		/// install|uninstall &lt;installation folder&gt; [VStudio8.0] [VStudio9.0]
		/// </summary>
		public static int Run(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("Usage: ObroVik.Example.exe install|uninstall <installation folder> [VStudio8.0: 0|1] [VStudio9.0: 0|1]");
				return 2;
			}
			// Mono's InstallContext(logFile, commandLine) keeps the '/' in the names and turns
			// "1" into "true", so the parameters are set as .NET's command line parsing leaves them.
			InstallContext context = new InstallContext();
			context.Parameters["Installation"] = args[1];
			context.Parameters["VStudio8.0"] = args.Length > 2 ? args[2] : "0";
			context.Parameters["VStudio9.0"] = args.Length > 3 ? args[3] : "0";

			HostedInstaller installer = new HostedInstaller();
			installer.Context = context;
			IDictionary state = new Hashtable();
			if (args[0] == "install")
			{
				try
				{
					installer.Install(state);
					Console.WriteLine("Install finished.");
					return 0;
				}
				catch (Exception e)
				{
					// installutil rolls a failed install back with the state the install saved.
					installer.Rollback(state);
					Console.WriteLine("Install stopped (" + e.GetType().Name + ": " + e.Message + "); the rollback removed the templates of the Visual Studio versions in the registry (" + VSVersions() + ")" + ProductKeyLeft() + ".");
					return 1;
				}
			}
			installer.Uninstall(state);
			Console.WriteLine("Uninstall removed the templates of the Visual Studio versions in the registry (" + VSVersions() + ")" + ProductKeyLeft() + ".");
			return 0;
		}

		/// <summary>
		/// The Visual Studio versions with an InstallDir, which the installer's Uninstall cleans.
		/// </summary>
		private static string VSVersions()
		{
			string versions = string.Empty;
			string[] all = new string[] { "7.0", "7.1", "8.0", "9.0" };
			foreach (string version in all)
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\" + version))
				{
					if (key != null && (string)key.GetValue("InstallDir", string.Empty) != string.Empty)
						versions += (versions.Length > 0 ? ", " : string.Empty) + version;
				}
			}
			return versions.Length > 0 ? versions : "none";
		}

		private static string ProductKeyLeft()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey))
			{
				return key == null ? ", and the product key is gone" : ", but the product key is still there";
			}
		}
	}
}
