namespace CyveZo.XPlatform.CloudAgentMobile.SelfFitting
{
	#region Using Directives
	using System.Threading.Tasks;

	#endregion Using Directives
	/// <summary>
	/// Self fitting Agent
	/// </summary>
	public class SelfFittingAgent
	{
		#region public API
		/// <summary>
		/// Submit self fitting data to server
		/// </summary>
		/// <param name="packageContent"></param>
		/// <returns></returns>
		public static async Task<bool> SubmitSelfFittingDataAsync(string packageContent)
		{
			// Stays false only if the call throws before assignment.
			bool result = false;

			// A new agent per submission. Its constructor validates the base URI and clears the
			// previous response.
			using (SelfFittingAgentMobile agent = new SelfFittingAgentMobile())
				result = await agent.SubmitSelfFittingDataAsync(packageContent);

			return result;
		}
		#endregion
	}

}
