/*
 * Adapts an OLE IServiceProvider to the managed IServiceProvider by querying services by GUID and
 * wrapping the returned COM pointer as a managed object. It also acts as an IObjectWithSite whose
 * site is that provider. GetSite answers through the same lookup, and SetSite replaces the wrapped
 * provider. After Dispose, managed lookups return null.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IObjectWithSite = Microsoft.VisualStudio.OLE.Interop.IObjectWithSite;

namespace ObroVik.IE.Wizard
{
	#region Private Class ServiceProvider
	internal sealed class ServiceProvider : IServiceProvider, IDisposable, IObjectWithSite
	{
		private static TraceSwitch  TRACESERVICE = new TraceSwitch("TRACESERVICE", "ServiceProvider: Trace service provider requests.");
		private IOleServiceProvider serviceProvider;

		public ServiceProvider(IOleServiceProvider sp)
		{
			if (sp == null)
			{
				throw new ArgumentNullException("sp");
			}

			serviceProvider = sp;
		}

		/// <summary>
		/// Only drops the reference. After this, GetService returns null.
		/// </summary>
		public void Dispose()
		{
			if (serviceProvider != null)
			{
				serviceProvider = null;
			}
		}

		public object GetService(Type serviceType)
		{
			if (serviceType == null)
			{
				throw new ArgumentNullException("serviceType");
			}
			if (serviceProvider == null)
			{
				return null;
			}

			return GetService(serviceType.GUID, serviceType);
		}

		public object GetService(Guid guid)
		{
			return GetService(guid, null);
		}

		/// <summary>
		/// Three GUIDs are answered without a query. Empty gives null, IID_IServiceProvider gives
		/// the wrapped provider, and IID_IObjectWithSite gives this object.
		/// </summary>
		private object GetService(Guid guid, Type serviceType)
		{
			object service = null;
			if (guid.Equals(Guid.Empty))
			{
				return null;
			}
			else if (guid.Equals(NativeMethods.IID_IServiceProvider))
			{
				return serviceProvider;
			}
			else if (guid.Equals(NativeMethods.IID_IObjectWithSite))
			{
				return this;
			}

			if (serviceProvider == null)
			{
				return null;
			}

			IntPtr guidPtr;
			// Asks for IUnknown and lets the runtime wrapper supply the managed object.
			Guid executedGuid = NativeMethods.IID_IUnknown;
			int hr = serviceProvider.QueryService(ref guid, ref executedGuid, out guidPtr);

			if (NativeMethods.Succeeded(hr))
			{
				try
				{
					service = Marshal.GetObjectForIUnknown(guidPtr);
				}
				finally
				{
					// GetObjectForIUnknown keeps its own reference, so the pointer returned by
					// QueryService is released here in both the success and the exception path.
					Marshal.Release(guidPtr);
				}
			}
			else
			{
				service = null;
			}

			return service;
		}

		void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite)
		{
			object site = GetService(riid);

			if (site == null)
			{
				Marshal.ThrowExceptionForHR(NativeMethods.E_NOINTERFACE);
			}
			// Get the IUnknown for this site and QI it for what we want.
			//
			IntPtr pUnkSite = Marshal.GetIUnknownForObject(site);
			// Queries the site's IUnknown for the requested interface, and ppvSite keeps its own
			// reference. The temporary IUnknown is then released.
			int hr = Marshal.QueryInterface(pUnkSite, ref riid, out ppvSite);
			Marshal.Release(pUnkSite);

			if (NativeMethods.Failed(hr))
			{
				Marshal.ThrowExceptionForHR(hr);
			}
		}

		void IObjectWithSite.SetSite(object pUnkSite)
		{
			// A site that is not an OLE service provider, including null, is ignored, and the
			// current provider is kept.
			if (pUnkSite is IOleServiceProvider)
			{
				serviceProvider = (IOleServiceProvider)pUnkSite;
			}
		}
	}
	#endregion

}
