using System;

namespace ObroVik.Example
{
	/// <summary>
	/// Plays the host's part for ObroVik.IEWizard.dll. The first argument picks the part.
	/// </summary>
	class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			switch (args.Length > 0 ? args[0] : string.Empty)
			{
				case "register":
					return RegistrationExample.Register(args);
				case "unregister":
					return RegistrationExample.Unregister(args);
				case "install":
				case "uninstall":
					return InstallerExample.Run(args);
				case "package":
					return PackageExample.Run(args);
				case "wizard-new":
				case "wizard-add":
					return WizardExample.Run(args);
				default:
					Console.WriteLine("Usage: ObroVik.Example.exe <part> [arguments]");
					return 2;
			}
		}
	}
}
