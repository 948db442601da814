using System;
using System.Windows.Forms;
using System.Security.Policy;

namespace ObroVik.RegAddin
{
	/// <summary>
	/// Class ADXAddinRegistrationHelper; public.
	/// </summary>
	public class ADXAddinRegistrationHelper
	{
		public ADXAddinRegistrationHelper()
		{
		}

		/// <summary>
		/// The first argument selects the mode: "/regasm" only test-loads args[1], "/r" registers,
		/// and any other value unregisters. Errors, including too few arguments, are written to the
		/// console, not shown in a dialog, and the process exits with code 1.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				if (args[0] == "/regasm")
				{
					HostRegistrationManager hostRegMgr = new HostRegistrationManager();
					Exception objException = hostRegMgr.RegisterPrimaryOutput(args[1], args[2]);
					if (objException != null)
						throw objException;
				}
				else
				{
					AssemblyRegistrationRunner.Execute(args[1], args[2], 
						args[0] == "/r" ? Mode.adxRegistration : Mode.adxUnregistration);
				}
			}
			catch(System.Exception e)
			{
                Console.WriteLine(e.Message);
                Environment.ExitCode = 1;
			}
		} 
	}
}
