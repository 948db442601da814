namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// Template numbers of the template generator's GetTemplate. Each kind of item has one block:
	/// C#, VB, C++ header, C++ source, then J# and Oxygene (bar 35 and 36, tool band 41 and 42,
	/// module J# 49, so the module block starts at 45).
	/// Below them each language has a block that ends with its host-access snippet (C# 7, VB 23,
	/// C++ 26, J# 28, Oxygene 30). NewProject takes a block's first template as the language's
	/// project file; Oxygene's block starts with its command (29), as its project file is
	/// GetChromeTemplate.
	/// </summary>
	internal class ADXTemplate
	{
		public const int ProjectCSharp = 0;
		public const int ProjectVB = 8;
		public const int ProjectCpp = 24;
		public const int ProjectJSharp = 27;
		public const int IEBarSource = 31;
		public const int IEBarSourceVB = 32;
		public const int IEBarHeader = 33;
		public const int IEBarSourceCpp = 34;
		public const int IEToolBandSource = 37;
		public const int IEToolBandSourceVB = 38;
		public const int IEToolBandHeader = 39;
		public const int IEToolBandSourceCpp = 40;
		/// <summary>
		/// The setup project: no call shows its number; 43 is the first one no block holds.
		/// </summary>
		public const int SetupProject = 43;
		public const int IEModuleSource = 45;
		public const int IEModuleSourceVB = 46;
		public const int IEModuleHeader = 47;
		public const int IEModuleSourceCpp = 48;
	}
}
