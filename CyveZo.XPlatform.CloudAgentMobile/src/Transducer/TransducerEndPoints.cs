namespace CyveZo.XPlatform.CloudAgentMobile.Transducer
{

	#region TransducerEndPoints
	/// <summary>
	/// This class has REST enpoints for Transducer
	/// </summary>
	class TransducerEndPoints
	{
		#region Transducer

		/// <summary>
		/// Used to save the transducer details
		/// </summary>
		internal const string Transducer = "tdc/api/transducer";

		#endregion
	}
	#endregion

}
