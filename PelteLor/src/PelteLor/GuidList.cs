/*
 * Defines an exception that carries another exception through AppException, and a class holding
 * two fixed Guid values as static read-only fields.
 */
namespace PelteLor
{
    using System;
    using System.Resources;
    using System.Runtime.InteropServices;   // Marshal
    using System.Diagnostics;   // Process.Start
    using Microsoft.Win32;
using System.Security.Cryptography;

    using System.Windows.Forms;

    using PelteLor.Properties;

    internal class AccessDenideException : System.Exception
    {
        Exception appException;        
        /// <summary>
        /// The wrapped exception is stored only in appException and is not passed to the base
        /// constructor, so Message and InnerException keep their defaults.
        /// </summary>
        public AccessDenideException(Exception err) 
        {
            appException = err;
        }
        public Exception AppException
        {
            get
            {
                return appException;
            }
        }
    }

    internal  class GuidList
    {
        
        /// <summary>
        /// Both values are parsed once when the type initializes, and readonly stops later
        /// reassignment.
        /// </summary>
        static public readonly Guid guidOBDELIXPackagePkg = new Guid("{5553163E-0342-415f-BB96-6068F4F44CA7}");
        static public readonly Guid guidOBDELIXPackageCmdSet = new Guid("{B52D81E6-35F6-4a0e-85A3-5C333A8933A9}");
        
        public GuidList()
        {
        }
    }
}
