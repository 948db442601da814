namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// Command ids of the package's menu, in its command set (GuidList.guidOBDELIXPackageCmdSet).
	/// </summary>
	internal class PkgCmdIDList
	{
		public const uint IDM_REGISTER_ADX_PROJECT = 0x0100;
		public const uint IDM_UNREGISTER_ADX_PROJECT = 0x0101;
		public const uint IDM_LOCATE_ADX_OUTPUT = 0x0102;
	}
}
