#region Using directives
using System;
using System.Globalization;
#endregion

namespace ObroVik.IE.Wizard
{
    #region ADXRegisterAutoLoadAttribute Class
    /// <summary>
    /// This attribute indicates that a package should be autoloaded when the CmdUICotext is activated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple=true)]
    internal sealed class ADXRegisterAutoLoadAttribute : ADXVSPackageRegistrationAttribute
    {
		private Guid loadGuid = Guid.Empty;
		/// <summary>
		/// Indicates that this package should be autoloaded when the given UI Context is turned active.
		/// </summary>
		public ADXRegisterAutoLoadAttribute(string cmdUiContextGuid)
		{
			// Throws if the string is null or not a GUID.
			loadGuid = new Guid(cmdUiContextGuid);
		}

		/// <summary>
		/// Gets the GUID of the command UI context.
		/// </summary>
		public Guid LoadGuid
		{
			get { return loadGuid; }
		}

		private string RegKeyName
		{
			get { return string.Format(CultureInfo.InvariantCulture, @"AutoLoadPackages\{0}", NativeMethods.ToUpperADXString(loadGuid.ToString("B"))); }
		}
		
		/// <summary>
		/// Writes the package GUID as a value set to 0 under the context's key. AllowMultiple lets
		/// one package register several contexts, each with its own key.
		/// </summary>
		public override void Register(ADXRegistrationContext context)
		{
			Key autoLoad = context.CreateKey(RegKeyName);
			autoLoad.SetValue(NativeMethods.ToUpperADXString(context.ComponentType.GUID.ToString("B")), 0);
			autoLoad.Close();
		}

		public override void Unregister(ADXRegistrationContext context)
		{
			// Removes only this package's value, and the context key stays.
			context.RemoveValue(RegKeyName, NativeMethods.ToUpperADXString(context.ComponentType.GUID.ToString("B")));
		}
    }
    #endregion

    #region ADXProvideMenuResourceAttribute Class
    /// <summary>
    /// Summary for ADXProvideMenuResourceAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple=true)]
    internal sealed class ADXProvideMenuResourceAttribute : ADXVSPackageRegistrationAttribute
    {
		private short _resourceID;
		private int _version;

		public ADXProvideMenuResourceAttribute(short resourceID, int version)
		{
			_resourceID = resourceID;
			_version = version;
		}

		public short ResourceID
		{
			get { return _resourceID; }
		}

		public int Version
		{
			get { return _version; }
		}
		
		/// <summary>
		/// ResourceID 1000 and Version 1 give ", 1000, 1". The leading comma leaves the first field
		/// empty.
		/// </summary>
		public override void Register(ADXRegistrationContext context)
		{
			Key key = context.CreateKey("Menus");
			key.SetValue(NativeMethods.ToUpperADXString(context.ComponentType.GUID.ToString("B")), 
				string.Format(", {0}, {1}", ResourceID, Version));
			key.Close();
		}

		public override void Unregister(ADXRegistrationContext context)
		{
			context.RemoveValue("Menus", NativeMethods.ToUpperADXString(context.ComponentType.GUID.ToString("B")));
		}
    }
    #endregion
}
