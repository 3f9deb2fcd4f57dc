using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
	/// <summary>
	/// My usage
	/// </summary>
	public class MyUsage
	{
		#region Public Data Members

		/// <summary>
		/// Usage ID
		/// </summary>
		public string MyUsageID { get; set; }

		/// <summary>
		/// Device ID
		/// </summary>
		public string DeviceID { get; set; }

		/// <summary>
		/// MyUsage event date and time
		/// </summary>
		public DateTimeOffset ReceivedDate { get; set; }

		/// <summary>
		/// Description
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Usage payload carried as a single string.
		/// </summary>
		public string MyUsagePackage { get; set; }
		#endregion
	}

	/// <summary>
	/// A collection of MyUsage
	/// </summary>
	public class MyUsageCollection
	{
		/// <summary>
		/// Wrapper so the list is carried under the MyUsageList name.
		/// </summary>
		public List<MyUsage> MyUsageList { get; set; }
	}
}
