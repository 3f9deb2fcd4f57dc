using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous;

namespace CyveZo.XPlatform.CloudAgentMobile.Transducer
{
	/// <summary>
	/// Transducer Agent
	/// </summary>
	public static class TransducerAgent
	{
		#region public API

		/// <summary>
		/// Saves the transducer details.
		/// </summary>
		/// <param name="payload">Transducer details</param>
		/// <returns>True - On success</returns>
		public static async Task<bool> SaveTransducerDetailsAsync(string payload)
		{
			// Stays false only if the call throws before assignment. Otherwise it holds the
			// agent's result.
			bool result = false;

			// A fresh agent per call. Its constructor checks the base URI and clears the last
			// service response before the post.
			using (TransducerAgentMobile agent = new TransducerAgentMobile())
				result = await agent.SaveTransducerDetailsAsync(payload);

			return result;
		}

		#endregion

	}
}
