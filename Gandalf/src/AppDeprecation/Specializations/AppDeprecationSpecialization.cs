/*
 * Selects a deprecation variant; None is 0, the value of an unset field.
 */
namespace Gandalf.AppDeprecation.Specializations
{
	internal enum AppDeprecationSpecialization
	{
		None = 0,
		MyCyvania
	}
}
