using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Reflection;

namespace ObroVik.RegAddin
{
	/// <summary>
	/// TypeLibExporter; fully internal.
	/// </summary>
	internal class TypelibExporter : MarshalByRefObject, ITypeLibExporterNotifySink, ITypeLibExporterNameProvider
	{
		private string tlbFullName;

		public TypelibExporter(string tlbFullName)
		{
			this.tlbFullName = tlbFullName;
		}

		void ITypeLibExporterNotifySink.ReportEvent(ExporterEventKind EventKind, int EventCode, string EventMsg)
		{
		}

		public string TlbFullName
		{
			get { return tlbFullName; }
		}

		/// <summary>
		/// Each referenced assembly is converted by an exporter of its own, into a .tlb named
		/// after it beside this one, so the files don't overwrite each other.
		/// </summary>
		object ITypeLibExporterNotifySink.ResolveRef(Assembly asm)
		{
			return new TypelibExporter(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(tlbFullName), asm.GetName().Name + ".tlb")).ExportAssembly(asm);
		}

		/// <summary>
		/// Returns null when asm is null or conversion throws. SaveAllChanges writes the .tlb file;
		/// if saving fails, the in-memory type library is still returned.
		/// </summary>
		public ITypeLib ExportAssembly(Assembly asm)
		{
			ITypeLib objIT = null;
			if (asm != null)
			{
				try
				{
					ITypeLibConverter tlbConv = new TypeLibConverter();
					objIT = (ITypeLib)tlbConv.ConvertAssemblyToTypeLib(asm, tlbFullName, TypeLibExporterFlags.None, this);
					try 
					{
						UCOMICreateITypeLib objCIT = (UCOMICreateITypeLib)objIT;
						objCIT.SaveAllChanges();
					}
					catch
					{}
				}
				catch
				{}
			}
			return objIT;
		}

		/// <summary>
		/// An empty array leaves every exported name as the converter produces it.
		/// </summary>
		string[] ITypeLibExporterNameProvider.GetNames()
		{
			// I do not change the names
			return new string[0]; 
		}
	}
}
