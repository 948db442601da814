#region Using directives
using System;
using System.IO;
using System.Globalization;
#endregion

namespace ObroVik.IE.Wizard
{
    #region ADXVSPackageRegistrationAttribute Class
    /// <summary>
    /// Base of the attributes that write a VS package's registration; PackageRegister and
    /// PackageUnregister call them with the context of one Visual Studio hive.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    internal abstract class ADXVSPackageRegistrationAttribute : Attribute
    {
        public abstract void Register(ADXRegistrationContext context);

        public abstract void Unregister(ADXRegistrationContext context);
    }
    #endregion

    /// <summary>
    /// How the package's assembly is found: by its full name or by its file path.
    /// </summary>
    internal enum RegistrationMethod
    {
        Default,
        CodeBase,
        Assembly
    }

    /// <summary>
    /// A registry key the attributes write into.
    /// </summary>
    internal abstract class Key
    {
        public abstract void Close();

        public abstract Key CreateSubkey(string name);

        public abstract void SetValue(string valueName, object value);
    }

    /// <summary>
    /// What an attribute knows of the registration: the type and its paths, and the keys under
    /// the hive's root.
    /// </summary>
    internal abstract class ADXRegistrationContext
    {
        public abstract string ComponentPath { get; }

        public abstract Type ComponentType { get; }

        public abstract string InprocServerPath { get; }

        public abstract string CodeBase { get; }

        public abstract RegistrationMethod RegistrationMethod { get; }

        public abstract TextWriter Log { get; }

        public abstract string ComponentShortName { get; }

        public abstract Key CreateKey(string name);

        public abstract void RemoveKey(string name);

        public abstract void RemoveValue(string name, string valuename);

        public abstract string EscapePath(string path);
    }

    #region SR Class
    /// <summary>
    /// The registration log's texts.
    /// </summary>
    internal sealed class SR
    {
        internal const string Reg_NotifyPackage = "Reg_NotifyPackage";

        /// <summary>
        /// A name without a text of its own is returned as it is.
        /// </summary>
        public static string GetString(string name, params object[] args)
        {
            string format = name;
            if (name == Reg_NotifyPackage)
                format = "Registering the package {0} {1}.";
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
    #endregion
}
