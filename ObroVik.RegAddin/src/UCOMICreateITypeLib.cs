/*
 * Declares a COM interface by its IID, so TypelibExporter can cast a converted type library to it
 * and save it to disk.
 */
using System;
using System.Runtime.InteropServices;

namespace ObroVik.RegAddin
{
	/// <summary>
	/// UCOMICreateITypeLib; fully internal.
	/// </summary>
	[ComImport(), ComVisible(false), 
         Guid("00020406-0000-0000-C000-000000000046"), 
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)] 
	internal interface UCOMICreateITypeLib {
		/// <summary>
		/// COM binds these methods by declaration order, so the parameterless entries keep
		/// SaveAllChanges at its slot; SaveAllChanges is the only method called.
		/// </summary>
		void CreateTypeInfo();
		void SetName();
		void SetVersion();
		void SetGuid();
		void SetDocString();
		void SetHelpFileName();
		void SetHelpContext();
		void SetLcid();
		void SetLibFlags();
		void SaveAllChanges();
	}
}
