/*
 * Two registration attributes write a Visual Studio package's entries through the context they are
 * handed. One fills the package's own key with load-key values, and the other adds an
 * InstalledProducts key that points back at the package's GUID. Each class builds its key name in
 * one helper that both Register and Unregister call, so removal always targets the key that
 * registration wrote.
 */
#region Using directives
using System;
using System.Globalization;
#endregion

namespace ObroVik.IE.Wizard
{
    #region ADXRegisterLoadKeyAttribute Class
    /// <summary>
    /// Writes the package load key values under Packages\{package guid}: the minimum edition, the
    /// product version, name and company, and the resource id of the load key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    internal sealed class ADXRegisterLoadKeyAttribute : ADXVSPackageRegistrationAttribute
    {
        private string minimumEdition;
        private string productVersion;
        private string productName;
        private string companyName;
        /// <summary>
        /// Kept as a short, so SetValue receives a boxed Int16 for the ID, while the other four
        /// values are strings.
        /// </summary>
        private short resourceID;

        public ADXRegisterLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, short resourceID)
        {
            this.minimumEdition = minimumEdition;
            this.productVersion = productVersion;
            this.productName = productName;
            this.companyName = companyName;
            this.resourceID = resourceID;
        }

        private string RegKeyName(ADXRegistrationContext context)
        {
            // ToString("B") gives the type's GUID in braces, which then passes through
            // NativeMethods.ToUpperADXString, so the name has the form Packages\{GUID}.
            return string.Format(CultureInfo.InvariantCulture, @"Packages\{0}", NativeMethods.ToUpperADXString(context.ComponentType.GUID.ToString("B")));
        }

        public override void Register(ADXRegistrationContext context)
        {
            // CreateKey takes a name relative to the root of the hive the context stands for, so
            // the same attribute can register under any Visual Studio version.
            Key packageKey = context.CreateKey(RegKeyName(context));
            packageKey.SetValue("MinEdition", minimumEdition);
            packageKey.SetValue("ProductVersion", productVersion);
            packageKey.SetValue("ProductName", productName);
            packageKey.SetValue("CompanyName", companyName);
            packageKey.SetValue("ID", resourceID);
            // The key is closed only after all five values are written.
            packageKey.Close();
        }

        /// <summary>
        /// Removes only the values Register wrote; the package key itself stays.
        /// </summary>
        public override void Unregister(ADXRegistrationContext context)
        {
            // The name is built once, and each RemoveValue call addresses the key by that name.
            string name = RegKeyName(context);
            context.RemoveValue(name, "MinEdition");
            context.RemoveValue(name, "ProductVersion");
            context.RemoveValue(name, "ProductName");
            context.RemoveValue(name, "CompanyName");
            context.RemoveValue(name, "ID");
        }
    }
    #endregion

    #region ADXInstalledProductRegistrationAttribute Class
    /// <summary>
    /// Registers the package under InstalledProducts\{short name}, so Visual Studio lists it in
    /// its About box; with UseInterface it asks the package itself (IVsInstalledProduct).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    internal sealed class ADXInstalledProductRegistrationAttribute : ADXVSPackageRegistrationAttribute
    {
        private bool useInterface = false;

        public bool UseInterface
        {
            get { return useInterface; }
            set { useInterface = value; }
        }

        private string RegKeyName(ADXRegistrationContext context)
        {
            // The short name is used both as the key name and, in Register, as the key's default
            // value.
            return string.Format(CultureInfo.InvariantCulture, @"InstalledProducts\{0}", context.ComponentShortName);
        }

        public override void Register(ADXRegistrationContext context)
        {
            Key productKey = context.CreateKey(RegKeyName(context));
            // An empty value name writes the key's default value.
            productKey.SetValue("", context.ComponentShortName);
            productKey.SetValue("Package", NativeMethods.ToUpperADXString(context.ComponentType.GUID.ToString("B")));
            // The value is written only when UseInterface is true; a false setting leaves no value
            // at all rather than a 0.
            if (useInterface)
                productKey.SetValue("UseInterface", 1);
            productKey.Close();
        }

        public override void Unregister(ADXRegistrationContext context)
        {
            // The whole key goes, unlike the load-key attribute, which removes its values and
            // leaves the key in place.
            context.RemoveKey(RegKeyName(context));
        }
    }
    #endregion
}
