/*
 * Registry subkey paths under SOFTWARE\ObroVik, each ending in a backslash, for the product's
 * settings and its installed-product record.
 */
using System.Windows.Forms;

namespace PelteLor
{
    internal class Consts
    {
        public const string obdelixProductRegKey = "SOFTWARE\\ObroVik\\OBDELIX IE NET 1 Premium\\";
        public const string obdelixInstRegKey = "SOFTWARE\\ObroVik\\InstalledProducts\\";
        public const string obdelixProductInstRegKey = "SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 2009 .NET for Internet Explorer\\";
    }
}
