/*
 * These are COM interop declarations for the Fusion global assembly cache: the cache,
 * assembly-name and install-reference interfaces, plus the two structures passed to them. The
 * structures use sequential layout with Unicode strings, so their string fields marshal as
 * pointers to wide-character text.
 */
using System;
using System.Runtime.InteropServices;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// The Fusion (global assembly cache) interfaces GACInstall calls. Slots follow the Windows
	/// vtable order; the ones that are never called keep their positions with empty signatures.
	/// </summary>
	[ComImport, Guid("E707DCDE-D1CD-11D2-BAB9-00C04F8ECEAE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IAssemblyCache
	{
		/// <summary>
		/// With PreserveSig, a failing HRESULT comes back as the int result instead of an
		/// exception, and NativeMethods.Succeeded and Failed test it: zero or above is success.
		/// </summary>
		[PreserveSig]
		int UninstallAssembly(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, IntPtr pRefData, out uint pulDisposition);
		[PreserveSig]
		int QueryAssemblyInfo(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, IntPtr pAsmInfo);
		/// <summary>
		/// InstallAssembly lands in the fifth slot only because these two placeholders come before
		/// it.
		/// </summary>
		void CreateAssemblyCacheItem();
		void CreateAssemblyScavenger();
		[PreserveSig]
		int InstallAssembly(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszManifestFilePath, IntPtr pRefData);
	}

	[ComImport, Guid("CD193BC0-B4BC-11D2-9833-00C04FC31D2E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IAssemblyName
	{
		void SetProperty();
		void GetProperty();
		void Finalize();
		void GetDisplayName();
		void Reserved();
		void GetName();
		void GetVersion();
		void IsEqual();
		void Clone();
	}

	[ComImport, Guid("56B1A988-7C0C-4AA2-8639-C3EB5A90226F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IInstallReferenceEnum
	{
		[PreserveSig]
		int GetNextInstallReferenceItem(out IInstallReferenceItem ppRefItem, uint dwFlags, IntPtr pvReserved);
	}

	[ComImport, Guid("582DAC66-E678-449F-ABA6-6FAAEC8A9394"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IInstallReferenceItem
	{
		void GetReference();
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct FUSION_INSTALL_REFERENCE
	{
		/// <summary>
		/// cbSize holds the structure's own size in bytes and is set by the caller before the call.
		/// </summary>
		public uint cbSize;
		public uint dwFlags;
		public Guid guidScheme;
		public string szIdentifier;
		public string szNonCannonicalData;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct ASSEMBLY_INFO
	{
		public uint cbAssemblyInfo;
		public uint dwAssemblyFlags;
		public ulong uliAssemblySizeInKB;
		/// <summary>
		/// The path buffer's capacity in characters goes in cchBuf.
		/// </summary>
		public string pszCurrentAssemblyPathBuf;
		public uint cchBuf;
	}
}
