namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// Passed to ADXPrimaryOutput as an int: only Register (1) registers.
	/// </summary>
	internal enum ADXMode
	{
		Unknown,
		Register,
		Unregister
	}
}
