/*
 * Lists the cloud environments by short code; PRD is first, so it is value 0 and the default.
 */
namespace Gandalf.CloudEnvironment
{
	public enum CloudEnvironmentEnum
	{
		PRD,
		ALP,
		VER,
		EVL,
		INT,
		STG,
		TST,
		EDU,
		DEV
	}
}
