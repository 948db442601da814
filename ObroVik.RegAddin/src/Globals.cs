/*
 * Invariant-culture string helpers for case-insensitive matching, plus DoError, which builds a
 * summary naming the sender's type and shows the full exception report through
 * ADXExceptionManager.ShowDialog with an OK button and the error icon.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace ObroVik.RegAddin 
{
	internal class Globals
	{
		public static void DoError(System.Object sender, System.Exception e)
		{
			string strWhereHappened = "Northwind .NET RegAddin Tool.";
			string strWhatHappened = "{0} error: the add-in registration has fired an exception. ";
			// A null sender puts "Main function" in place of {0}.
			strWhatHappened = string.Format(strWhatHappened, (sender != null)? sender.GetType().FullName: "Main function");

			ADXExceptionManager.ShowDialog(strWhatHappened, strWhereHappened, e,
				MessageBoxButtons.OK,
				MessageBoxIcon.Error, 
				ADXExceptionManager.UserErrorDefaultButton.Default);
		}

		public static CultureInfo ADXCultureInfo = CultureInfo.InvariantCulture;

		public static bool CompareADXStrings(string str1, string str2)
		{
			if (string.Compare(str1, str2, true, ADXCultureInfo) == 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Returns -1 when str is absent and 0 when str is empty, which is why EnhancedStackTrace
		/// guards against an empty class name.
		/// </summary>
		public static int IndexOfADXString(string source, string str)
		{ return ADXCultureInfo.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase); }

		public static string ToUpperADXString(string source)
		{ return (source.ToUpper(ADXCultureInfo)); }

		public static char ToUpperADXChar(char ch)
		{ return (char.ToUpper(ch, ADXCultureInfo)); }

		public static string ToLowerADXString(string source)
		{ return (source.ToLower(ADXCultureInfo)); }

		public static char ToLowerADXChar(char ch)
		{ return (char.ToLower(ch, ADXCultureInfo)); }
	}
}
