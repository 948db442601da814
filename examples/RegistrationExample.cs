using System;
using Microsoft.Win32;
using ObroVik.IE.Wizard;

namespace ObroVik.Example
{
	/// <summary>
	/// Plays the COM registrar's part: regasm calls the package's [ComRegisterFunction] and
	/// [ComUnregisterFunction] with the package type, and so does this example.
	/// </summary>
	class RegistrationExample
	{
		private const string ProductKey = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer";

		/// <summary>
		/// register [VS2005=1] [VS2008=1]: the flags given are written to the product key first,
		/// as the installer writes them for the Visual Studio versions the user chose.
		/// </summary>
		public static int Register(string[] args)
		{
			for (int i = 1; i < args.Length; i++)
			{
				string[] pair = args[i].Split('=');
				using (RegistryKey product = Registry.LocalMachine.CreateSubKey(ProductKey))
				{
					product.SetValue(pair[0], Int32.Parse(pair[1]));
				}
			}
			ADXIEPackage.PackageRegister(typeof(ADXIEPackage));
			Console.WriteLine("PackageRegister ran with VS2005 = {0}, VS2008 = {1}; the package is now registered under HKLM\\Software\\Microsoft\\VisualStudio\\ {2}.", Flag("VS2005"), Flag("VS2008"), Hives());
			return 0;
		}

		public static int Unregister(string[] args)
		{
			string before = Hives();
			ADXIEPackage.PackageUnregister(typeof(ADXIEPackage));
			Console.WriteLine("PackageUnregister ran with VS2005 = {0}, VS2008 = {1}; the package was registered under {2}, now under {3}.", Flag("VS2005"), Flag("VS2008"), before, Hives());
			return 0;
		}

		private static object Flag(string name)
		{
			using (RegistryKey product = Registry.LocalMachine.OpenSubKey(ProductKey))
			{
				return product == null ? null : product.GetValue(name, "missing");
			}
		}

		/// <summary>
		/// The Visual Studio versions whose hive holds the package key, e.g. "8.0, 9.0", or "none".
		/// </summary>
		private static string Hives()
		{
			string hives = string.Empty;
			string[] versions = new string[] { "8.0", "9.0" };
			foreach (string version in versions)
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\" + version + @"\Packages\" + typeof(ADXIEPackage).GUID.ToString("B")))
				{
					if (key != null)
						hives += (hives.Length > 0 ? ", " : string.Empty) + version;
				}
			}
			return hives.Length > 0 ? hives : "none";
		}
	}
}
