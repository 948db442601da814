using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using Constants = Microsoft.VisualStudio.OLE.Interop.Constants;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// The base of the package Visual Studio loads. The shell hands in its service provider
	/// through SetSite and sends the package's menu commands to Exec.
	/// </summary>
	public abstract class VSPackage : IVsPackage, IOleCommandTarget, System.IServiceProvider
	{
		private IOleServiceProvider site = null;

		/// <summary>
		/// Called once the package is sited; the shell's services can be asked for from here on.
		/// </summary>
		protected virtual void Initialize()
		{
		}

		/// <summary>
		/// Only the shell's own service provider is answered.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IOleServiceProvider))
				return site;
			return null;
		}

		protected virtual int Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
		{
			return (int)Constants.OLECMDERR_E_UNKNOWNGROUP;
		}

		protected virtual void ResetDefaults(uint flags)
		{
		}

		protected virtual bool QueryClose()
		{
			return true;
		}

		protected virtual int CreateTool(ref Guid guidPersistenceSlot)
		{
			return VSConstants.E_NOTIMPL;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				site = null;
		}

		#region IVsPackage Members
		int IVsPackage.SetSite(IOleServiceProvider psp)
		{
			site = psp;
			if (site != null)
				Initialize();
			return VSConstants.S_OK;
		}

		int IVsPackage.QueryClose(out int pfCanClose)
		{
			pfCanClose = QueryClose() ? 1 : 0;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// The shell closes the package once, when it unloads it.
		/// </summary>
		int IVsPackage.Close()
		{
			Dispose(true);
			return VSConstants.S_OK;
		}

		int IVsPackage.GetAutomationObject(string pszPropName, out object ppDisp)
		{
			ppDisp = null;
			return VSConstants.E_NOTIMPL;
		}

		int IVsPackage.CreateTool(ref Guid rguidPersistenceSlot)
		{
			return CreateTool(ref rguidPersistenceSlot);
		}

		int IVsPackage.ResetDefaults(uint grfFlags)
		{
			ResetDefaults(grfFlags);
			return VSConstants.S_OK;
		}

		int IVsPackage.GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage)
		{
			return VSConstants.E_NOTIMPL;
		}
		#endregion

		#region IOleCommandTarget Members
		/// <summary>
		/// The command table shows the commands; the package decides in Exec whether one runs.
		/// </summary>
		int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
		{
			return (int)Constants.OLECMDERR_E_NOTSUPPORTED;
		}

		int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
		{
			return Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
		}
		#endregion
	}
}
