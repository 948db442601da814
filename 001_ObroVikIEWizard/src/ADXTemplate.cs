namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// Template numbers of the template generator's GetTemplate. Each kind of item has one block:
	/// C#, VB, C++ header, C++ source, then J# and Oxygene (bar 35 and 36, tool band 41 and 42).
	/// </summary>
	internal class ADXTemplate
	{
		public const int IEBarSource = 31;
		public const int IEBarSourceVB = 32;
		public const int IEBarHeader = 33;
		public const int IEBarSourceCpp = 34;
		public const int IEToolBandSource = 37;
		public const int IEToolBandSourceVB = 38;
		public const int IEToolBandHeader = 39;
		public const int IEToolBandSourceCpp = 40;
		public const int IEModuleSource = 43;
		public const int IEModuleSourceVB = 44;
		public const int IEModuleHeader = 45;
		public const int IEModuleSourceCpp = 46;
	}
}
