using System;
using Microsoft.Win32;
using System.Collections;

namespace ObroVik.RegAddin
{
	/// <summary>
	/// Abstract implementation of nested keys for the Registry
	/// </summary>
	internal class ADXRegistry : IDisposable
	{
		/// <summary>
		/// Every key opened along the path is kept here so they can be closed deepest first. The
		/// root key is never added, so this class never closes it.
		/// </summary>
		private ArrayList keys;
		private RegistryKey rootKey;
		private RegistryKey currentKey;

		private ADXRegistry(RegistryKey rootKey)
		{
			this.rootKey = rootKey;
			keys = new ArrayList();
			currentKey = this.rootKey;
		}

		/// <summary>
		/// Creates the "HKEY_CLASSES_ROOT" (HKCR) registry base key
		/// </summary>
		public static ADXRegistry ClassesRoot
		{
			get
			{ return new ADXRegistry(Registry.ClassesRoot); }
		}

		/// <summary>
		/// Creates the "HKEY_CURRENT_USER" (HKCU) registry base key
		/// </summary>
		public static ADXRegistry CurrentUser
		{
			get
			{ return new ADXRegistry(Registry.CurrentUser); }
		}

		/// <summary>
		/// Creates the "HKEY_LOCAL_MACHINE" (HKLM) registry base key
		/// </summary>
		public static ADXRegistry LocalMachine
		{
			get
			{ return new ADXRegistry(Registry.LocalMachine); }
		}

		/// <summary>
		/// Creates the "HKEY_USERS" (HKU) registry base key
		/// </summary>
		public static ADXRegistry Users
		{
			get
			{ return new ADXRegistry(Registry.Users); }
		}

		/// <summary>
		/// Finalization releases nothing itself. Open keys are closed only through
		/// IDisposable.Dispose, for example via a using block.
		/// </summary>
		~ADXRegistry()
		{
			Dispose(false);
		}

		#region IDisposable Members

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
				Free();
		}
		#endregion

		/// <summary>
		/// Closes keys in reverse order, children before parents. CurrentKey is left as it was.
		/// </summary>
		private void Free()
		{
			RegistryKey k;
			for (int i = keys.Count - 1; i >= 0; i--)
			{
				k = keys[i] as RegistryKey;
				if (k != null)
				{
					k.Close();
					k.Dispose();
				}
			}
			keys.Clear();
		}

		/// <summary>
		/// The current registry key
		/// </summary>
		public RegistryKey CurrentKey
		{
			get
			{ return currentKey; }
		}

		/// <summary>
		/// Creates an ADXRegistry instance whose CurrentKey property is the opened registry key by its name
		/// </summary>
		/// <param name="rootKey">
		/// An instance of the ADXRegistry class
		/// </param>
		/// <param name="name">
		/// Registry key name. May specify a full path referring to the keys under rootKey.
		/// </param>
		/// <param name="writable">
		/// Whether the key should be opened for an access by the RegistryKey.SetValue method.
		/// </param>
		/// <returns></returns>
		public static ADXRegistry OpenSubKey(ADXRegistry rootKey, string name, bool writable)
		{
			// The new instance is rooted at the given instance's CurrentKey but does not own it.
			// If that key is null, the open fails and CurrentKey becomes null.
			ADXRegistry reg = new ADXRegistry(rootKey.CurrentKey);
			return reg.OpenKey(name, writable);
		}

		/// <summary>
		/// Creates an ADXRegistry instance whose CurrentKey property is the created registry key
		/// </summary>
		/// <param name="rootKey">
		/// An instance of the ADXRegistry class
		/// </param>
		/// <param name="name">
		/// Registry key name. May specify a full path referring to the keys under rootKey.
		/// </param>
		/// <returns></returns>
		public static ADXRegistry CreateSubKey(ADXRegistry rootKey, string name)
		{
			ADXRegistry reg = new ADXRegistry(rootKey.CurrentKey);
			return reg.CreateKey(name);
		}

		/// <summary>
		/// Opens the specified registry key for this instance of ADXRegistry class
		/// </summary>
		/// <param name="name">
		/// Registry key name. May specify a full path referring to the keys under rootKey.
		/// </param>
		/// <param name="writable">
		/// Whether the key should be opened for an access by the RegistryKey.SetValue method.
		/// </param>
		/// <returns></returns>
		public ADXRegistry OpenKey(string name, bool writable)
		{
			// Opens the path one level at a time, so "CLSID\{g}\ProgID" holds three keys. Split
			// always yields at least one element. A missing level or any exception sets CurrentKey
			// to null and closes every key opened so far, so callers must check CurrentKey. Keys
			// from any earlier open are freed first.
			currentKey = null;
			string[] subKeys = name.Split(new char[] { '\\' });

			Free();
			if (subKeys.Length > 0)
			{
				try
				{
					currentKey = rootKey;

					for (int i = 0; i < subKeys.Length; i++)
					{
						currentKey = currentKey.OpenSubKey(subKeys[i], writable);
						if (currentKey == null)
							break;
						keys.Add(currentKey);
					}
				}
				catch
				{
					currentKey = null;
				}
                
				if (currentKey == null)
					Free();
			}

			return this;
		}

		/// <summary>
		/// Creates the specified registry key for this instance of ADXRegistry class
		/// </summary>
		/// <param name="name">
		/// Registry key name. May specify a full path referring to the keys under rootKey.
		/// </param>
		/// <returns></returns>
		public ADXRegistry CreateKey(string name)
		{
			// Same walk as OpenKey, but CreateSubKey opens existing levels for writing and creates
			// missing ones.
			currentKey = null;
			string[] subKeys = name.Split(new char[] {'\\'});
			Free();

			if (subKeys.Length > 0)
			{
				try
				{
					currentKey = rootKey;

					for (int i = 0; i < subKeys.Length; i++)
					{
						currentKey = currentKey.CreateSubKey(subKeys[i]);
						if (currentKey == null)
							break;
						keys.Add(currentKey);
					}
				}
				catch
				{
					currentKey = null;
				}

				if (currentKey == null)
					Free();
			}

			return this;
		}
	}
}
