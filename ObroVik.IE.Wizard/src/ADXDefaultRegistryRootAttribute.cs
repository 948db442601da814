/*
 * Stores one registry root path as a class attribute. The constructor refuses null, and Root hands
 * the stored text back unchanged. Only one instance may sit on a class, and derived classes
 * inherit it.
 */
#region Using directives
using System;
using Microsoft.Win32;
#endregion

namespace ObroVik.IE.Wizard
{
    #region ADXDefaultRegistryRootAttribute Class
    /// <summary>
    /// Summary for ADXDefaultRegistryRootAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false, Inherited=true)]
	internal sealed class ADXDefaultRegistryRootAttribute : Attribute
    {
        private string _root;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ADXDefaultRegistryRootAttribute(string root)
        {
            // An empty string passes this check, because only null is refused.
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            this._root = root;
        }

        /// <summary>
        /// Get_Root.
        /// </summary>
        public string Root
        {
            get
            {
                return this._root;
            }
        }
    }
    #endregion
}
