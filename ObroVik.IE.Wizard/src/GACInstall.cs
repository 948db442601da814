/*
 * Installs, removes and inspects assemblies in the Global Assembly Cache through the unmanaged
 * Fusion API. Each method creates its own IAssemblyCache, uses it for one call and releases it, so
 * no state is kept between calls. Install and uninstall tag the assembly with a file-path
 * reference whose identifier is the caller's productPath. GetReferenceCount counts such
 * references, which lets a caller tell whether it holds the last one.
 */
using System;
using System.Runtime.InteropServices;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// GACInstall.
	/// </summary>
	internal class GACInstall {
		private static readonly Guid FUSION_REFCOUNT_UNINSTALL_SUBKEY_GUID = new Guid("{8cedc215-ac4b-488b-93c0-a50a49cb2fb8}");
		/// <summary>
		/// This is the only reference scheme used below: the identifier is a file path, so the same
		/// productPath must be passed to install and to remove.
		/// </summary>
		private static readonly Guid FUSION_REFCOUNT_FILEPATH_GUID         = new Guid("{b02f9d65-fb77-4f7a-afa5-b391309f11c9}");
		private static readonly Guid FUSION_REFCOUNT_OPAQUE_STRING_GUID    = new Guid("{2ec93463-b0c3-45e1-8364-327e96aea856}");
		private static readonly Guid FUSION_REFCOUNT_MSI_GUID              = new Guid("{25df0fc1-7f97-4070-add7-4b13bbfd7cb8}");

		/// <summary>
		/// These Fusion entry points return an HRESULT; every caller treats 0 as success and any
		/// other value as failure.
		/// </summary>
		[DllImport("Fusion.dll", CharSet = CharSet.Auto)]
		internal static extern int CreateAssemblyCache([MarshalAs(UnmanagedType.Interface)] out IAssemblyCache ppAsmCache, UInt32 dwReserved);

		[DllImport("Fusion.dll", CharSet = CharSet.Auto)]
		internal static extern int CreateAssemblyNameObject([MarshalAs(UnmanagedType.Interface)] out IAssemblyName ppAssemblyNameObj, [MarshalAs(UnmanagedType.LPWStr)] String szAssemblyName,
			UInt32 dwFlags, IntPtr pvReserved);

		[DllImport("Fusion.dll", CharSet = CharSet.Auto)]
		internal static extern int CreateInstallReferenceEnum([MarshalAs(UnmanagedType.Interface)] out IInstallReferenceEnum ppRefEnum, [MarshalAs(UnmanagedType.Interface)] IAssemblyName pName,
			UInt32 dwFlags, IntPtr pvReserved);

        /// <summary>
        /// Returns the HRESULT of cache creation or of InstallAssembly; if cache creation fails,
        /// nothing is installed.
        /// </summary>
        internal static int AddAssemblyToCache(string assembly, string productPath) {
			IAssemblyCache ac = null;
			int hr = CreateAssemblyCache(out ac, 0);
			if (hr == 0) {
				FUSION_INSTALL_REFERENCE installRef = new FUSION_INSTALL_REFERENCE();
				installRef.cbSize = (uint)Marshal.SizeOf(installRef);
				installRef.dwFlags = 0;
				installRef.guidScheme = FUSION_REFCOUNT_FILEPATH_GUID;
				installRef.szIdentifier = productPath;
				installRef.szNonCannonicalData = "ObroVik .NET for VSTO";
				// The reference is passed as a raw pointer, so the struct is marshalled into
				// unmanaged memory sized by cbSize.
				IntPtr mem = Marshal.AllocHGlobal((int)installRef.cbSize);
				Marshal.StructureToPtr(installRef, mem, false);
				hr = ac.InstallAssembly(1, assembly, mem);
				// DestroyStructure frees the strings marshalled into the block, FreeHGlobal the
				// block itself.
				Marshal.DestroyStructure(mem, typeof(FUSION_INSTALL_REFERENCE));
				Marshal.FreeHGlobal(mem);
				Marshal.ReleaseComObject(ac);
            }
            return hr;
        }

        internal static int RemoveAssemblyFromCache(string assembly, string productPath) {
			IAssemblyCache ac = null;
			int hr = CreateAssemblyCache(out ac, 0);
			if (hr == 0) {
				FUSION_INSTALL_REFERENCE installRef = new FUSION_INSTALL_REFERENCE();
				installRef.cbSize = (uint)Marshal.SizeOf(installRef);
				installRef.dwFlags = 0;
				installRef.guidScheme = FUSION_REFCOUNT_FILEPATH_GUID;
				installRef.szIdentifier = productPath;
				installRef.szNonCannonicalData = "ObroVik .NET for VSTO";
				IntPtr mem = Marshal.AllocHGlobal((int)installRef.cbSize);
				Marshal.StructureToPtr(installRef, mem, false);
				uint dispo;
				// The disposition out value is not read; only the HRESULT is returned.
				hr = ac.UninstallAssembly(0, assembly, mem, out dispo);
				Marshal.DestroyStructure(mem, typeof(FUSION_INSTALL_REFERENCE));
				Marshal.FreeHGlobal(mem);
				Marshal.ReleaseComObject(ac);
            }
            return hr;
        }

		/// <summary>
		/// Counts the install references for a display name; any failure along the way, including a
		/// name that does not parse, yields 0 rather than an error.
		/// </summary>
		internal static int GetReferenceCount(string assembly) {
			int count = 0;
			IAssemblyCache ac = null;
			IAssemblyName name = null;
			IInstallReferenceItem item = null;
			IInstallReferenceEnum eu = null;
			int hr = CreateAssemblyCache(out ac, 0);
			if (hr == 0) {
				hr = CreateAssemblyNameObject(out name, assembly, 1, (IntPtr)0); // CANOF_PARSE_DISPLAY_NAME
				if (hr == 0) {
					hr = CreateInstallReferenceEnum(out eu, name, 0, (IntPtr)0);
					if (hr == 0) {
						// Enumeration stops at the first nonzero result; each item is released at
						// once because only the count is kept.
						while (eu.GetNextInstallReferenceItem(out item, 0, (IntPtr)0) == 0) {
							count++;
							Marshal.ReleaseComObject(item);
						}
						Marshal.ReleaseComObject(eu);
					}
					Marshal.ReleaseComObject(name);
				}
				Marshal.ReleaseComObject(ac);
			}
			return count;
		}

		/// <summary>
		/// Returns true only when cache creation and QueryAssemblyInfo both return 0; the
		/// structure's contents are not read back.
		/// </summary>
		internal static bool IsInstalled(string assembly) {
			bool res = false;
			IAssemblyCache ac = null;
			int hr = CreateAssemblyCache(out ac, 0);
			if (hr == 0) {
				ASSEMBLY_INFO info = new ASSEMBLY_INFO();
				info.cbAssemblyInfo = (uint)Marshal.SizeOf(typeof(ASSEMBLY_INFO));
				IntPtr ptr = Marshal.AllocHGlobal((int)info.cbAssemblyInfo);
				Marshal.StructureToPtr(info, ptr, false);
				if (ac.QueryAssemblyInfo(2, assembly, ptr) == 0) {
					res = true;
				}
				Marshal.FreeHGlobal(ptr);
				Marshal.ReleaseComObject(ac);
			}
			return res;
		}
	}
}
