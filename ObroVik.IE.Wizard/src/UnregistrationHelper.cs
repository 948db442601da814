/*
 * Undoes the COM registration of an assembly. For shared-cache installs it also removes the
 * exported type library, its folder and this file's cache reference. It derives from
 * MarshalByRefObject so it can be created in a separate AppDomain and called through a proxy.
 */
using System;
using System.Security.Policy;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;

using Microsoft.Win32;
using System.Windows.Forms;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// UnregistrationHelper.
	/// </summary>
	internal class UnregistrationHelper : MarshalByRefObject {
		/// <summary>
		/// With PreserveSig set to false, a failing HRESULT is thrown as an exception, which the
		/// caller below swallows.
		/// </summary>
		[DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
		private static extern void UnRegisterTypeLib(ref Guid g, ushort wVerMajor, ushort wVerMinor, int LCID, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);

		public UnregistrationHelper() : base() {

        }
		/// <summary>
		/// Shows a Yes/No box and throws only when the user picks No.
		/// </summary>
		private void DoErrorQuestion(string message, string source) {
			if (MessageBox.Show(message + " Click 'Yes' to continue.", source, MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.No){
				throw new Exception(message);
			}
		}

		public void WizardUnregister(string fileName) {
			Assembly asm = System.Reflection.Assembly.LoadFrom(fileName);

			RegistrationServices registrar = new RegistrationServices();
			registrar.UnregisterAssembly(asm);

		}
		public void AssemblyUnregister(string fileName) {
			Assembly asm = System.Reflection.Assembly.LoadFrom(fileName);
			int refCount = 0;
			try {
				// Builds the display name with processorArchitecture; if counting throws, refCount
				// stays 0.
				refCount = GACInstall.GetReferenceCount(asm.FullName + ", processorArchitecture=" + asm.GetName().ProcessorArchitecture.ToString());
			}
			catch { }
			// Unregisters only when this is the last reference in the shared cache, or when the
			// count is zero or could not be read; with two references (refCount = 2) this step is skipped
			// and only this file's reference is dropped below.
			if (refCount - 1 <= 0) {
				Guid tlbGuid = Marshal.GetTypeLibGuidForAssembly(asm);
				try {
					// Uses the assembly's major and minor version, LCID 0 and the 32-bit system
					// kind.
					UnRegisterTypeLib(ref tlbGuid, (ushort)asm.GetName().Version.Major, (ushort)asm.GetName().Version.Minor, 0, System.Runtime.InteropServices.ComTypes.SYSKIND.SYS_WIN32);
				}
				catch { }
				string physicalRootFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
				// This is the same per-assembly folder that TypelibExporter writes the .tlb file
				// into.
				physicalRootFolder = Path.Combine(physicalRootFolder, "ObroVik\\ObroVik .NET for Internet Explorer\\" + asm.FullName);
				if (Directory.Exists(physicalRootFolder))
					Directory.Delete(physicalRootFolder, true);
				RegistrationServices registrar = new RegistrationServices();
				registrar.UnregisterAssembly(asm);
			}
			// Removes the reference whose identifier is fileName, so fileName must equal the
			// productPath used at install.
			if (refCount > 0)
				GACInstall.RemoveAssemblyFromCache(asm.FullName + ", processorArchitecture=" + asm.GetName().ProcessorArchitecture.ToString(), fileName);
		}
	}
}
