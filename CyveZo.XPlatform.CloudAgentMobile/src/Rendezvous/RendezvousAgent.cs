using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData.ModelData;

namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous
{
	/// <summary>
	/// Rendezvous Agent
	/// </summary>
	public static class RendezvousAgent
	{
		#region public API
		/// <summary>
		/// Notify any teleaudiology connection errors (ex: Network errors) to the backend
		/// </summary>
		/// <param name="sessionError"></param>
		/// <returns></returns>
		public static async Task<bool> NotifyTeleAudiologyConnectionErrorsAsync(TeleAudiologyConnectionError sessionError)
		{
			// Stays false only if the call throws before assignment.
			bool result = false;

			// Each call builds a new agent, which validates the base URI and clears the last
			// response first.
			using (RendezvousAgentMobile agent = new RendezvousAgentMobile())
				result = await agent.NotifyTeleAudiologyConnectionErrorsAsync(sessionError);

			return result;
		}

		#region Live Assistance
		/// <summary>
		/// Live Assistance - Get connection status
		/// </summary>
		/// <param name="rightHIID"></param>
		/// <param name="rightBTAddress"></param>
		/// <param name="leftHIID"></param>
		/// <param name="leftBTAddress"></param>
		/// <returns></returns>
		public static async Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress)
		{
			// Stays null only if the call throws before assignment.
			HIDataModelCollection result = null;

			using (RendezvousAgentMobile agent = new RendezvousAgentMobile())
				result = await agent.GetLiveAssistanceStatusAsync(rightHIID, rightBTAddress, leftHIID, leftBTAddress);

			return result;
		}

		/// <summary>
		/// Live Assistance - Get the current active session status
		/// </summary>
		/// <param name="sessionID"></param>
		/// <param name="rightHI"></param>
		/// <param name="leftHI"></param>
		/// <returns></returns>
		public static async Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, HIDataModel rightHI, HIDataModel leftHI)
		{
			// Stays null only if the call throws before assignment.
			TeleAudiologySessionStatus result = null;

			using (RendezvousAgentMobile agent = new RendezvousAgentMobile())
				result = await agent.GetLiveAssistanceSessionStatusAsync(sessionID, rightHI, leftHI);

			return result;
		}

		/// <summary>
		/// Update the the connection status
		/// </summary>
		/// <param name="connectionEvent"></param>
		/// <returns></returns>
		public static async Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionEvent)
		{
			// Not null on return: the mobile agent always returns a response object.
			TeleAudiologyConnectionEventResponse result = null;

			using (RendezvousAgentMobile agent = new RendezvousAgentMobile())
				result = await agent.NotifyLiveAssistanceConnectionEventAsync(connectionEvent);

			return result;
		}
		#endregion Live Assistance
		#endregion
	}
}
