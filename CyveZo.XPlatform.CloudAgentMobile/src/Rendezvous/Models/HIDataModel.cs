using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models
{
	#region HIDataModel

	/// <summary>
	/// Hearing instrument data model
	/// </summary>
	public class HIDataModel
	{
		/// <summary>
		/// Hearing Instrument ID
		/// </summary>
		public string HIID { get; set; }

		/// <summary>
		/// Bluetooth address
		/// </summary>
		public string BTAddress { get; set; }

		/// <summary>
		/// HI Serial number
		/// </summary>
		public string SerialNumber { get; set; }

		/// <summary>
		/// Is HI LA Enabled
		/// </summary>
		public bool IsLAEnabled { get; set; }

		/// <summary>
		/// Last Programmed ID
		/// </summary>
		public uint LastFittedID { get; set; }
	} 
	#endregion

	#region HIDataModelCollection
	/// <summary>
	/// Hearing instrument data model collection
	/// </summary>
	public class HIDataModelCollection
	{
		/// <summary>
		/// List of hearing instruments
		/// </summary>
		public List<HIDataModel> HIs { get; set; }
	} 
	#endregion
}
