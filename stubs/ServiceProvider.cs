using System;
using System.Runtime.InteropServices;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for the service provider that Visual Studio's shell hands a package in
	/// IVsPackage.SetSite. It serves the automation root (SID_SDTE, the GUID of DTE) as a COM
	/// IUnknown pointer, as the shell does, and no other service.
	/// </summary>
	public class ServiceProvider : IOleServiceProvider
	{
		private const int E_NOINTERFACE = unchecked((int)0x80004002);
		private static readonly Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
		private Dte dte;

		public ServiceProvider(Dte dte)
		{
			this.dte = dte;
		}

		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			ppvObject = IntPtr.Zero;
			if (guidService != typeof(EnvDTE.DTE).GUID || riid != IID_IUnknown)
				return E_NOINTERFACE;
			// The caller releases the pointer once it holds the object.
			ppvObject = Marshal.GetIUnknownForObject(dte);
			return 0;
		}
	}
}
