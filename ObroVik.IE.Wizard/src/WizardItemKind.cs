namespace ObroVik.IE.Wizard
{
	//kinds of the data returned by the wizard generator's GetItemData method
	enum WizardItemKind
	{
		/// <summary>
		/// These values go to the COM generator as plain ints, so they must stay equal to what
		/// GetItemData expects.
		/// </summary>
		ToolBandWizard	= 1,
		LanguageItems	= 2,
		CommonItems		= 3,
		BarWizard		= 4,
		IEItems			= 5,
		ModuleWizard	= 6
	}

	//kinds of the data returned by the wizard generator's GetProjectData method
	enum ADXIEProjectTypes
	{
		ModuleTemplate	= 0,
		VSDir			= 1
	}
}
