/*
 * Exports an assembly to a COM type library file under the common program files folder, recursing
 * into referenced assemblies through the converter's ResolveRef callback. TLBName holds the file
 * path of the last successful top-level save, or an empty string.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Reflection;
using System.IO;
using ObroVik.RegAddin;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// TypelibExporter.
	/// </summary>
	internal class TypelibExporter : MarshalByRefObject, ITypeLibExporterNotifySink, ITypeLibExporterNameProvider {
        private string tlbName;

        /// <summary>
        /// Converter events are ignored.
        /// </summary>
        void ITypeLibExporterNotifySink.ReportEvent(ExporterEventKind EventKind, int EventCode, string EventMsg) { }

        public string TLBName {
            get {
                return tlbName;
            }
        }

        /// <summary>
        /// Called by the converter for each referenced assembly, so dependencies are exported
        /// recursively into their own folders. TLBName is kept for the outer export.
        /// </summary>
        object ITypeLibExporterNotifySink.ResolveRef(Assembly asm) {
            string outerTlbName = tlbName;
            ITypeLib typeLib = ExportAssembly(asm);
            tlbName = outerTlbName;
            return typeLib;
        }

        public ITypeLib ExportAssembly(Assembly asm) {
            ITypeLib typeLib = null;
            tlbName = string.Empty;
            if (asm != null) {
                try {
                    string physicalRootFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                    // Each assembly gets its own folder named by its full display name, so
                    // different versions do not overwrite each other's .tlb file.
                    physicalRootFolder = Path.Combine(physicalRootFolder, "ObroVik\\ObroVik .NET for Internet Explorer\\" + asm.FullName);
                    if (!Directory.Exists(physicalRootFolder))
                        Directory.CreateDirectory(physicalRootFolder);
                    physicalRootFolder = Path.Combine(physicalRootFolder, asm.GetName().Name + ".tlb");
                    TypeLibConverter converter = new TypeLibConverter();
                    // This object is the sink, so nested exports run inside this call and reset
                    // tlbName, which ResolveRef then restores.
                    typeLib = (ITypeLib)converter.ConvertAssemblyToTypeLib(asm, physicalRootFolder, TypeLibExporterFlags.None, this);
                    // If saving fails, the type library is still returned, but TLBName stays
                    // empty.
                    try {
                        ((UCOMICreateITypeLib)typeLib).SaveAllChanges();
                        tlbName = physicalRootFolder;
                    }
                    catch
                    {
                    }
                }
                catch {
                }
            }
            // Returns null when asm is null or when the conversion throws.
            return typeLib;
        }

        /// <summary>
        /// No names are supplied to the exporter.
        /// </summary>
        string[] ITypeLibExporterNameProvider.GetNames() {
            return new string[0];
        }
    }
}
