/*
 * Consent kinds; the enum has one member, Icip, with value zero.
 */
namespace Installer.Models.Enums
{
	public enum ConsentType
	{
		Icip,
	}
}
