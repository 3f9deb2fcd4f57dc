/*
 * Internal tokens A to O, numbered consecutively from zero.
 */
namespace CyveZo.App.Model
{
	internal enum ExtensionToken
	{
		A = 0,
		B,
		C,
		D,
		E,
		F,
		G,
		H,
		I,
		J,
		K,
		L,
		M,
		N,
		O
	}
}
