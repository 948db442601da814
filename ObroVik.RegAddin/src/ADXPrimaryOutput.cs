/*
 * Performs the COM registration or unregistration of an assembly inside the AppDomain that
 * AssemblyRegistrationRunner creates; deriving from MarshalByRefObject lets the runner call it
 * through a proxy. For registration, RegisterPrimaryOutput loads the assembly from its path and
 * registers its types with their codebase. It then repoints matching InprocServer32 entries
 * through SetFullPathForMscoree, and exports and registers a type library through TypelibExporter.
 * Unregistration removes the type library registration first and then the class registration. The
 * mode arrives as an int and is cast back to Mode.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Reflection;
using System.Globalization;

namespace ObroVik.RegAddin
{
	/// <summary>
	/// ADXPrimaryOutput; fully internal.
	/// </summary>
	internal class ADXPrimaryOutput : MarshalByRefObject
	{
		/// <summary>
		/// PreserveSig=false turns a failing HRESULT into a thrown exception, so a failed type
		/// library registration propagates out of RegisterPrimaryOutput.
		/// </summary>
		[DllImport("oleaut32.dll", CharSet=CharSet.Unicode, PreserveSig=false)]
		private static extern void RegisterTypeLib(ITypeLib ptlib, [MarshalAs(UnmanagedType.LPWStr)] string szFullPath, [MarshalAs(UnmanagedType.LPWStr)] string szHelpDir);

		/// <summary>
		/// Returns its HRESULT: a type library that was never registered does not stop the
		/// assembly's own unregistration.
		/// </summary>
		[DllImport("oleaut32.dll", CharSet=CharSet.Unicode)]
		private static extern int UnRegisterTypeLib(ref Guid g, ushort wVerMajor, ushort wVerMinor, int LCID, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);

		private static CultureInfo wizardLocalization = CultureInfo.InvariantCulture;

		/// <summary>
		/// ADXPrimaryOutput constructor
		/// </summary>
		public ADXPrimaryOutput()
		{
		}

		/// <summary>
		/// Load and registration exceptions are not caught here; they cross the proxy back to
		/// AssemblyRegistrationRunner.Execute. A mode value other than the two Mode members loads
		/// the assembly and does nothing more.
		/// </summary>
		public void RegisterPrimaryOutput(string primaryOutput, string tlbFullName, int opMode)
		{
			Assembly objAssembly = null;
			Mode objMode = (Mode)opMode;

			try
			{
				objAssembly = Assembly.LoadFrom(primaryOutput);

				if (objAssembly != null)
				{
					RegistrationServices objReg = new RegistrationServices();
					switch(objMode)
					{
						case Mode.adxRegistration:
							// SetCodeBase writes the assembly's file location into the
							// registration, so COM can load it from that path.
							objReg.RegisterAssembly(objAssembly, AssemblyRegistrationFlags.SetCodeBase);

							SetFullPathForMscoree(objAssembly, objReg, string.Empty);

							TypelibExporter objExporter = new TypelibExporter(tlbFullName);
							ITypeLib objITypeLib = objExporter.ExportAssembly(objAssembly);

							// ExportAssembly swallows conversion errors and returns null, which
							// skips type library registration. The library's own folder is passed
							// as its help directory.
							if (objITypeLib != null)
								RegisterTypeLib(objITypeLib, objExporter.TlbFullName, System.IO.Path.GetDirectoryName(objExporter.TlbFullName));
							break;
						case Mode.adxUnregistration:
							// The type library is identified by the GUID that Marshal derives for
							// the assembly, by the major and minor parts of the assembly version,
							// by LCID 0 and by SYS_WIN32.
							Guid objTypeLibGuid = Marshal.GetTypeLibGuidForAssembly(objAssembly);
							UnRegisterTypeLib(ref objTypeLibGuid, 
								(ushort)objAssembly.GetName().Version.Major,
								(ushort)objAssembly.GetName().Version.Minor,
								0, System.Runtime.InteropServices.ComTypes.SYSKIND.SYS_WIN32);

							objReg.UnregisterAssembly(objAssembly);
							break;
					}
				}
			}
				// just in case
			finally
			{
				objAssembly = null;
			}
		}

		private bool CompareADXStrings(string str1, string str2)
		{
			if (string.Compare(str1, str2, true, wizardLocalization) == 0)
				return true;
			else
				return false;
		}

		public static int IndexOfADXString(string source, string str)
		{
			return wizardLocalization.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
		}

		/// <summary>
		/// For each registrable type that has a GUID and a ProgID, checks that CLSID\{guid}\ProgID
		/// holds the same ProgID, compared case-insensitively, before rewriting InprocServer32's
		/// default value. With an empty mscoreePath, an existing non-empty value whose file name is
		/// not adxloader.dll becomes mscoree.dll in the system folder. A non-empty mscoreePath
		/// always gets mscoree.dll in that folder. An exception for one type is swallowed, so the
		/// remaining types are still processed.
		/// </summary>
		private void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath)
		{
			Guid guid = Guid.Empty;
			string progID;

			Type[] types = regService.GetRegistrableTypesInAssembly(assembly);
			foreach (Type type in types)
			{
				try
				{
					guid = type.GUID;
					progID = regService.GetProgIdForType(type);
					if (guid != Guid.Empty && progID != string.Empty)
					{
						// ADXRegistry leaves CurrentKey null when any part of the path is missing,
						// and the null checks below rely on that.
						using (ADXRegistry clsidKey = ADXRegistry.ClassesRoot.OpenKey("CLSID\\{" + guid.ToString() + "}\\ProgID", false))
						{
							if (clsidKey.CurrentKey != null)
							{
								string regProgID = (string)clsidKey.CurrentKey.GetValue("", string.Empty);
								if (CompareADXStrings(regProgID, progID))
								{
									using (ADXRegistry inprocKey = ADXRegistry.ClassesRoot.OpenKey("CLSID\\{" + guid.ToString() + "}\\InprocServer32", true ))
									{
										if (inprocKey.CurrentKey != null)
										{
											if (mscoreePath == string.Empty)
											{
                                                string strCodeBase = (string)inprocKey.CurrentKey.GetValue(string.Empty, string.Empty);// test if we set the adxloader.dll entry
												
                                                if (strCodeBase != null && strCodeBase != string.Empty && !CompareADXStrings(Path.GetFileName(strCodeBase),"adxloader.dll"))
												    inprocKey.CurrentKey.SetValue(string.Empty, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
											}
											else
											{
												inprocKey.CurrentKey.SetValue(string.Empty, Path.Combine(mscoreePath, "mscoree.dll"));
											}
										}
									}
								}
							}
						}
					}
				}
				catch
				{
				}
			}
		}
	}
}
