/*
 * Link-layer bond state of a hearing instrument: bonded or unbonded.
 */
namespace CyveZo.App.Model
{
	public enum HILLBondState
	{
		Bonded,
		Unbonded
	}
}
