using System;

namespace CyveZo.App.Model
{
	/// <summary>
	/// Serializable, and the values 1 to 3 are explicit.
	/// </summary>
	[Serializable]
	public enum HearingSystemConfiguration
	{
		None = 0, //Technically never None. Sides which are none, are represented by NC and NO in the legacy software
		MonauralLeft = 1,
		MonauralRight = 2,
		Binaural = 3
	}
}
