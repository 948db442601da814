/*
 * Selects registration or unregistration; ADXPrimaryOutput receives the value cast to int.
 */
namespace ObroVik.RegAddin
{
	internal enum Mode
	{
		adxRegistration,
		adxUnregistration
	}
}
