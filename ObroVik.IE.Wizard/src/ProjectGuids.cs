namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// Project kind GUIDs in upper case, braced, as an upper-cased Project.Kind reads.
	/// </summary>
	internal class ProjectGuids
	{
		public const string VB_GUID_STRING = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
		public const string CS_GUID_STRING = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		public const string VSTO_GUID_STRING = "{BAA0C2D2-18E2-41B9-852F-F413020CAA33}";
		public const string CPP_GUID_STRING = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
		public const string CHROME_GUID_STRING = "{656346D9-4656-40DA-A068-22D5425D4639}";
	}
}
