/*
 * Runs ADXPrimaryOutput.RegisterPrimaryOutput inside a new AppDomain with a uniquely generated
 * name, so the target assembly is loaded there and not in the calling domain. While it runs, an
 * AssemblyResolve handler on the current domain answers every failed lookup with this assembly.
 * The finally block removes that handler and unloads the new domain, which also releases the
 * assembly loaded in it.
 */
using System;
using System.Security.Policy;
using System.IO;
using System.Reflection;

namespace ObroVik.RegAddin
{ 
	/// <summary>
	/// AssemblyRegRunner; fully internal.
	/// </summary>
	internal class AssemblyRegistrationRunner
	{
		public AssemblyRegistrationRunner()
		{
		}

		public static void Execute(string assemblyfile, string tlbFullName, Mode opMode)
		{
			Evidence ev = null;
			ADXPrimaryOutput objAddIn = null;
			
			AppDomain objDomain = null;
			AppDomain objAssemblyDomain = null;

			string strDomainName = "ADXAddinReg: " + Guid.NewGuid().ToString();
			// Resolved against the current directory here, before the path is handed to the other
			// domain.
			string filefullPath = Path.GetFullPath(assemblyfile);

			try
			{
				objAssemblyDomain = AppDomain.CurrentDomain; 
				objAssemblyDomain.AssemblyResolve +=	new ResolveEventHandler(AssemblyResolveEventHandler);
				objDomain = AppDomain.CreateDomain(strDomainName, ev);
				if (objDomain == null)
					throw new ApplicationException("Unable to create AppDomain for the assembly.");

				Assembly objAsmb = Assembly.GetAssembly(typeof(ADXPrimaryOutput));
				// The proxy's type is loaded in the new domain from this assembly's own file; a
				// null result is turned into an exception below.
				objAddIn = objDomain.CreateInstanceFromAndUnwrap(objAsmb.Location, typeof(ADXPrimaryOutput).FullName) as ADXPrimaryOutput;
				if(objAddIn != null)
				{
					objAddIn.RegisterPrimaryOutput(filefullPath, tlbFullName, (int)opMode);
				}
				else
				{
					throw new ApplicationException("Unable to create proxy for the ADXPrimaryOutput class.");
				}
			}
			finally
			{
				if (objAssemblyDomain != null)
				{
					objAssemblyDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
				}

				if (objDomain != null)
				{
					AppDomain.Unload(objDomain);
				}
			}
		}

		/// <summary>
		/// Returns this assembly for every request, whatever name was asked for.
		/// </summary>
		public static System.Reflection.Assembly AssemblyResolveEventHandler(Object sender, ResolveEventArgs args)
		{
			return typeof(AssemblyRegistrationRunner).Assembly;
		}
	}
}
