using System;
using EnvDTE;

namespace ObroVik.IE.Wizard
{
	// TEMPORARY: replaced by the wizard work (NewProject, FindPIA).
	public partial class ADXIEWizard
	{
		private wizardResult NewProject(ADXNewProjectType projectType, string projectName, string solutionName, string destination, bool silent, string templateDirectory, bool logFileNameDefined, object[] customParams, string adxAssembly, string sdkRoot)
		{
			throw new NotImplementedException();
		}

		private bool FindPIA(string typeLibGuid, out string tlbPath, out string tlbId, out int major, out int minor, out int lcid, out string piaFullName)
		{
			throw new NotImplementedException();
		}
	}
}
