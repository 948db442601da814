/*
 * Runs assembly unregistration inside a temporary AppDomain that is unloaded afterwards, so
 * assemblies loaded while unregistering do not stay in the calling domain. Both public methods
 * follow the same steps and differ only in which UnregistrationHelper method they call.
 */
using System;
using System.Windows.Forms;
using System.Security.Policy;
using System.Security.Principal;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// OBDELIXUninstaller.
	/// </summary>
	internal class OBDELIXUninstaller {
		public static void WizardUninstall(string assemblyfile) {
			Evidence ev = null;
			UnregistrationHelper helper = null;
			AppDomain destinationDomain = null;
			AppDomain invokingDomain = null;
			// A new GUID makes the domain name unique for each call.
			string domainName = "OBDELIXUninstaller: " + Guid.NewGuid().ToString();
			string fullPath = System.IO.Path.GetFullPath(assemblyfile);
			// When the file does not exist, the method returns without doing anything.
			if (File.Exists(assemblyfile))
				try {
					invokingDomain = AppDomain.CurrentDomain;
					// Every failed assembly resolution in this domain is answered with the
					// helper's assembly, so the proxy returned from the new domain can be cast to
					// UnregistrationHelper; the handler is removed again in finally.
					invokingDomain.AssemblyResolve += AssemblyResolveEventHandler;
					destinationDomain = AppDomain.CreateDomain(domainName, ev);
					if (destinationDomain == null)
						throw new ApplicationException("Unable to create a new AppDomain.");
					helper = destinationDomain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(UnregistrationHelper)).Location, typeof(UnregistrationHelper).FullName) as UnregistrationHelper;
					// This call runs in the new domain; its exceptions reach the caller only after
					// finally has detached the handler and unloaded the domain.
					helper.WizardUnregister(assemblyfile);
				}
				finally {
					if (invokingDomain != null)
						invokingDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
					if (destinationDomain != null)
						AppDomain.Unload(destinationDomain);
				}
		}

		public static void AssemblyUninstall(string assemblyfile) {
			Evidence ev = null;
			UnregistrationHelper helper = null;
			AppDomain destinationDomain = null;
			AppDomain invokingDomain = null;
			string domainName = "OBDELIXUninstaller: " + Guid.NewGuid().ToString();
			string fullPath = System.IO.Path.GetFullPath(assemblyfile);
			if (File.Exists(assemblyfile))
				try {
					invokingDomain = AppDomain.CurrentDomain;
					invokingDomain.AssemblyResolve += AssemblyResolveEventHandler;
					destinationDomain = AppDomain.CreateDomain(domainName, ev);
					if (destinationDomain == null)
						throw new ApplicationException("Unable to create a new AppDomain.");
					helper = destinationDomain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(UnregistrationHelper)).Location, typeof(UnregistrationHelper).FullName) as UnregistrationHelper;
					helper.AssemblyUnregister(assemblyfile);
				}
				finally {
					if (invokingDomain != null)
						invokingDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
					if (destinationDomain != null)
						AppDomain.Unload(destinationDomain);
				}
		}

		/// <summary>
		/// Ignores the requested name and always returns the assembly that holds
		/// UnregistrationHelper.
		/// </summary>
		public static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args) {
			return typeof(UnregistrationHelper).Assembly;
		}
	}
}
