/*
 * Writes and removes a package's registry entries through an ADXRegistrationContext. Register
 * creates a key under Packages named by the component type's braced, upper-cased GUID. It fills in
 * the default name, the server path and the class, then either the assembly name or the code base,
 * and adds a SatelliteDll subkey. It then creates a second key for a resource package whose GUID
 * differs only in its last byte. Unregister removes both keys by rebuilding the same two names, so
 * RegKeyName and RegResKeyName must keep matching what Register writes.
 */
#region Using

using System;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using System.Globalization;
using System.Security;

#endregion  

namespace ObroVik.IE.Wizard
{
    #region ADXPackageRegistrationAttribute Class
    /// <summary>
    /// Registers a VS package.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple=false)]
    internal sealed class ADXPackageRegistrationAttribute : ADXVSPackageRegistrationAttribute
    {
        /// <summary>
        /// Default means the context decides. Register overwrites this field whenever the context's
        /// method is not Default, so that choice stays on the attribute instance afterwards.
        /// </summary>
        private RegistrationMethod registrationMethod = RegistrationMethod.Default;

        /// <summary>
        /// Registration method used by a package for external registration.
        /// </summary>
        public RegistrationMethod RegisterUsing
        {
            get { return this.registrationMethod; }
            set { this.registrationMethod = value; }
        }
        
        private string RegKeyName(ADXRegistrationContext context)
        {
            return string.Format(CultureInfo.InvariantCulture, @"Packages\{0}", NativeMethods.ToUpperADXString(context.ComponentType.GUID.ToString("B")));
        }
        
        private string RegResKeyName(ADXRegistrationContext context)
        {
            byte[] bytes = context.ComponentType.GUID.ToByteArray();
            // The resource package GUID is derived by adding one to the sixteenth byte of the
            // GUID's byte array, so a byte of 0x3A becomes 0x3B. In an unchecked context, 0xFF
            // wraps to 0x00.
            bytes[15]++;
            Guid resGuid = new Guid(bytes);
            return string.Format(CultureInfo.InvariantCulture, @"Packages\{0}", NativeMethods.ToUpperADXString(resGuid.ToString("B")));
        }

        /// <summary>
        /// Called to register this attribute with the given context.  The context
        /// contains the location where the registration information should be placed.
        /// It also contains other information such as the type being registered and path information.
        /// </summary>
        public override void Register(ADXRegistrationContext context)
        {
            Type t = context.ComponentType;
			TextWriter regLog = context.Log;
            regLog.WriteLine(SR.GetString("Reg_NotifyPackage", t.Name, NativeMethods.ToUpperADXString(t.GUID.ToString("B"))));

            // Create and open the key Packages\{package guid}
            //
            Key package = null;
			package = context.CreateKey(RegKeyName(context));
            
			// A non-empty short name becomes the key's default value. Otherwise the type's simple
			// name is used.
			if (context.ComponentShortName != string.Empty)
				package.SetValue("", context.ComponentShortName);
			else
				package.SetValue("", t.Name);

            package.SetValue(@"InprocServer32", context.InprocServerPath);
            package.SetValue("Class", t.FullName);

            // A non-Default method on the context takes precedence over the value set on the
            // attribute.
            if (context.RegistrationMethod != RegistrationMethod.Default)
            {
                registrationMethod = context.RegistrationMethod;
            }

            // Assembly mode stores the full display name. Every other mode writes an empty
            // Assembly value and the code base path instead.
            if (registrationMethod == RegistrationMethod.Assembly)
            {
                package.SetValue("Assembly", t.Assembly.GetName().FullName);
            }
            else
            {
				package.SetValue("Assembly", "");
                package.SetValue("CodeBase", context.CodeBase);
            }

            // Register our satellite DLL
            Key satellite = package.CreateSubkey("SatelliteDll");
            string satelliteFilePath = context.CodeBase;
			char[] pathSepars = { '\\', '/' };
			satelliteFilePath = satelliteFilePath.Substring(0, satelliteFilePath.LastIndexOfAny(pathSepars));
			// Strips any separators still left at the end, for example from a doubled slash before
			// the file name.
			satelliteFilePath = satelliteFilePath.TrimEnd(pathSepars);
			satellite.SetValue("Path", satelliteFilePath);
			// The DLL name is the first module's file name without its extension plus UI.dll, so
			// Pkg.dll gives PkgUI.dll.
			satellite.SetValue("DllName", string.Format("{0}UI.dll", Path.GetFileNameWithoutExtension(t.Assembly.GetModules()[0].Name)));
            satellite.Close();
            package.Close();
       
			// Create and open the key Packages\{resource package guid}
			//
			Key resPackage = context.CreateKey(RegResKeyName(context));
			resPackage.SetValue("", "ObroVik 2009 .NET for Internet Explorer Resources Library.");
			resPackage.SetValue("InprocServer32", 
				Path.Combine(satelliteFilePath, @"1033\" + string.Format("{0}UI.dll", 
				Path.GetFileNameWithoutExtension(t.Assembly.GetModules()[0].Name))));
			// Links the resource key back to the main package's GUID, formatted exactly as in
			// RegKeyName.
			resPackage.SetValue("Package", NativeMethods.ToUpperADXString(context.ComponentType.GUID.ToString("B")));
			resPackage.Close();
        }
        
        /// <summary>
        /// Unregister this package.
        /// </summary>
        public override void Unregister(ADXRegistrationContext context)
        {
            // Both names are recomputed from the component type, so this removes exactly the two
            // keys that Register created.
            context.RemoveKey(RegKeyName(context));
			context.RemoveKey(RegResKeyName(context));
        }
    }
    #endregion

}
