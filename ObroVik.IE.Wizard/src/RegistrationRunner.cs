/*
 * Creates a throwaway AppDomain, builds an ADXPrimaryOutput proxy inside it and forwards a
 * register or examine request to it. The target assembly is therefore loaded only in that domain
 * and goes away when the domain is unloaded. Both entry points hook AssemblyResolve on the current
 * domain for the length of the call, then unhook it and unload the new domain in finally, even
 * when the call fails. An Exception returned by the proxy is rethrown here.
 */
#region Using directives

using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.CodeDom.Compiler;

#endregion

namespace ObroVik.IE.Wizard
{
	#region Internal class RegistrationRunner
	/// <summary>
	/// Summary for RegistrationRunner
	/// </summary>
	internal class RegistrationRunner
	{
		static public void Execute(
		    string assemblyfile, 
			ADXMode opMode, 
			string kind, 
			string configurationName, 
			string projectFolder,
			int handle)
		{
			// Only this exact, case-sensitive kind string proceeds. Any other kind returns without
			// doing anything.
			if (kind == ProjectGuids.CHROME_GUID_STRING)
			{
				Evidence evidence = null;
				AppDomain domain = null;
				// A fresh GUID keeps each domain's name unique.
				string domainName = "ADXReg: " + Guid.NewGuid().ToString();
				string primaryOutput = Path.GetFullPath(assemblyfile);
				ADXPrimaryOutput op = null;
				AppDomain currAppDomain = null;
				try
				{
					currAppDomain = AppDomain.CurrentDomain;
                    // While hooked, any assembly the current domain cannot resolve is answered
                    // with this wizard's own assembly.
                    currAppDomain.AssemblyResolve += new System.ResolveEventHandler(AssemblyResolveEventHandler);

					domain = AppDomain.CreateDomain(domainName, evidence);
					if (domain == null)
						throw new ApplicationException("Unable to create an instance of the AppDomain class.");
					op = domain.CreateInstanceFromAndUnwrap(
						typeof(ADXPrimaryOutput).Assembly.Location,
						typeof(ADXPrimaryOutput).FullName)
						as ADXPrimaryOutput;
					if (op != null)
					{
						op.SetHandle(handle);
						Exception ex = op.RegisterPrimaryOutput(primaryOutput, (int)opMode, kind, configurationName, projectFolder, domain);
						if (ex != null)
							throw ex;
					}
					else
						throw new ApplicationException("Unable to create proxy for the ADXPrimaryOutput class.");
				}
				finally
				{
					if (currAppDomain != null)
						currAppDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);

					if (domain != null)
						AppDomain.Unload(domain);
				}
			}
		}

		static public void Examine(
			bool scanDependencies, 
			string assemblyfile, 
			int handle,
			ref string processor,
			ref string version,
			ref string publicToken,
			ref string culture,
			ref string dependencies,
			ref string appName,
			ref string publisher)
		{
			Evidence evidence = null;
			AppDomain domain = null;
			string domainName = "ADXPublish: " + Guid.NewGuid().ToString();
			string primaryOutput = Path.GetFullPath(assemblyfile);
			ADXPrimaryOutput op = null;
			AppDomain currAppDomain = null;
			AppDomainSetup setup;
			try
			{
				setup = new AppDomainSetup();
				// Turns off shadow copying and probes from the examined assembly's own folder, so
				// its references load from there. Execute uses neither setting.
				setup.ShadowCopyFiles = "false";
				setup.ApplicationBase = Path.GetDirectoryName(assemblyfile);

				currAppDomain = AppDomain.CurrentDomain;
				currAppDomain.AssemblyResolve += new System.ResolveEventHandler(AssemblyResolveEventHandler);

				domain = AppDomain.CreateDomain(domainName, evidence, setup);
				if (domain == null)
					throw new ApplicationException("Unable to create an instance of the AppDomain class.");
				op = domain.CreateInstanceFromAndUnwrap(
					Assembly.GetAssembly(typeof(ADXPrimaryOutput)).Location,
					typeof(ADXPrimaryOutput).FullName)
					as ADXPrimaryOutput;
				if (op != null)
				{
					op.SetHandle(handle);
					// The ref strings are filled inside the other domain and marshalled back
					// through the proxy.
					Exception ex = op.ExaminePrimaryOutput(scanDependencies, primaryOutput, ref processor, ref version, ref publicToken, ref culture, ref dependencies, ref appName, ref publisher);
					if (ex != null)
						throw ex;
				}
				else
					throw new ApplicationException("Unable to create proxy for the ADXPrimaryOutput class.");
			}
			finally
			{
				if (currAppDomain != null)
					currAppDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);

				if (domain != null)
					AppDomain.Unload(domain);
			}
		}

		/// <summary>
		/// Returns this assembly whatever name was requested.
		/// </summary>
		static public Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
		{
			return typeof(RegistrationRunner).Assembly;
		}
	}
	#endregion
}
