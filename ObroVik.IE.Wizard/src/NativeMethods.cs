using System;
using System.Globalization;
using ObroVik.RegAddin;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// The string helpers and DoError come from Globals; the COM constants below are what the
	/// service provider and the package add to them.
	/// </summary>
	internal class NativeMethods : Globals
	{
		public static readonly Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
		public static readonly Guid IID_IServiceProvider = new Guid("{6D5140C1-7436-11CE-8034-00AA006009FA}");
		public static readonly Guid IID_IObjectWithSite = new Guid("{FC4801A3-2BA9-11CF-A229-00AA003D7352}");

		public const int E_NOINTERFACE = unchecked((int)0x80004002);

		/// <summary>
		/// The resource id of the product's name, splash bitmap and About-box icon.
		/// </summary>
		public const uint ADXNameId = 400;

		public static int IndexOfADXString(string source, int startIndex, string str)
		{ return ADXCultureInfo.CompareInfo.IndexOf(source, str, startIndex, CompareOptions.IgnoreCase); }

		public static bool Succeeded(int hr)
		{
			return (hr >= 0);
		}

		public static bool Failed(int hr)
		{
			return (hr < 0);
		}
	}
}
