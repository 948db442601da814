using System;

namespace ObroVik.IE.Wizard
{
	internal enum ADXProjectLang
	{
		CSharp,
		VB,
		CPP,
		JSharp,
		Chrome
	}

	/// <summary>
	/// The host applications a project targets; flags, so several can be combined.
	/// </summary>
	[Flags]
	internal enum TargetApplications
	{
		ohaInternetExplorer = 1
	}

	/// <summary>
	/// The kind of project the new-project wizard creates.
	/// </summary>
	internal enum ADXNewProjectType
	{
		IEBar,
		IEToolBand,
		IEModule,
		IECommand
	}
}
