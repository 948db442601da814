/*
 * Test-loads an assembly into the current domain without registering it. Any load failure is
 * turned into a returned Exception, which the caller throws; a null result means the load
 * succeeded.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;

namespace ObroVik.RegAddin
{
	/// <summary>
	/// HostRegistrationManager; fully internal.
	/// </summary>
	internal class HostRegistrationManager
	{
		private IWin32Window mainWindow; 
		private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;

		public HostRegistrationManager()
		{
			mainWindow = new MainWindow();
		}

		private bool CompareADXStrings(string str1, string str2)
		{
			if (string.Compare(str1, str2, true, wizardLocalization) == 0)
				return true;
			else
				return false;
		}

		private string GetErrorNumber(int number)
		{
			return " Error code is " + number.ToString() + ".";
		}

		public Exception RegisterPrimaryOutput(string primaryOutput, string opMode)
		{
			Assembly objAssembly = null;
			Exception objException = null;

			try
			{
				objAssembly = Assembly.LoadFrom(primaryOutput);
			}
			catch(Exception ex)
			{
				// Only the message is kept; the original exception's type, inner exception and
				// stack trace are dropped.
				objException = new Exception(ex.Message);
			} 
			finally
			{
				objAssembly = null;
			}

			return objException;
		}

		private class MainWindow: IWin32Window
		{
			#region IWin32Window Members
			public IntPtr Handle
			{
				get
				{
					return IntPtr.Zero;
				}
			}
			#endregion
		}
	}
}
