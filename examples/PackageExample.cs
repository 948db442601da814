using System;
using System.IO;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using ObroVik.IE.Wizard;
using VSStandIn;

namespace ObroVik.Example
{
	/// <summary>
	/// Plays Visual Studio 2008's part for the package: registers it, opens the project in the
	/// given folder, loads the package and runs one of its menu commands, then lets the build
	/// the command started run.
	/// ObroVik.Example.exe package &lt;project folder&gt; register|unregister|locate
	/// </summary>
	class PackageExample
	{
		/// <summary>
		/// The package's command set (GuidList.guidOBDELIXPackageCmdSet).
		/// </summary>
		static readonly Guid CommandSet = new Guid("{B52D81E6-35F6-4a0e-85A3-5C333A8933A9}");

		public static int Run(string[] args)
		{
			uint command;
			switch (args.Length > 2 ? args[2] : String.Empty)
			{
				case "register": command = 0x0100; break;
				case "unregister": command = 0x0101; break;
				case "locate": command = 0x0102; break;
				default:
					Console.WriteLine("Usage: ObroVik.Example.exe package <project folder> register|unregister|locate");
					return 2;
			}

			// The installer marks the product as installed for VS 2008, and the COM registrar calls
			// the package's register function.
			using (RegistryKey product = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer"))
				product.SetValue("VS2008", 1);
			ADXIEPackage.PackageRegister(typeof(ADXIEPackage));

			Dte dte = new Dte(@"Software\Microsoft\VisualStudio\9.0");
			string[] files = Directory.GetFiles(args[1], "*proj");
			if (files.Length == 0)
				files = Directory.GetFiles(args[1], "*.oxygene");
			if (files.Length > 0)
				dte.Solution.AddFromFile(files[0], true);

			ADXIEPackage package = new ADXIEPackage();
			((IVsPackage)package).SetSite(new VSStandIn.ServiceProvider(dte));
			Guid group = CommandSet;
			int result = ((IOleCommandTarget)package).Exec(ref group, command, 0, IntPtr.Zero, IntPtr.Zero);
			((VSStandIn.SolutionBuild)dte.Solution.SolutionBuild).RunStartedBuild();
			((IVsPackage)package).Close();
			Console.WriteLine("Exec: " + result);
			return result;
		}
	}
}
