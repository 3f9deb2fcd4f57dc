/*
 * Posts self-fitting package content for SelfFittingAgent, which creates one instance per call
 * inside a using block. Construction requires the helper's base URI and clears the last service
 * response. Disposal only sets a flag.
 */
namespace CyveZo.XPlatform.CloudAgentMobile.SelfFitting
{
	using System;
	using System.Net;
	using System.Threading.Tasks;
	using CyveZo.XPlatform.Helpers;

	internal class SelfFittingAgentMobile : IDisposable
	{
		#region public API
		public SelfFittingAgentMobile()
		{
			// Throws a BadRequest ServiceException before any request if BaseURI is null, empty or
			// whitespace.
			if (string.IsNullOrWhiteSpace(HttpHelperMethods.BaseURI))
				throw new ServiceException(HttpStatusCode.BadRequest, "CloudAgent.SetBaseURI method should be called by passing Cloud Service URL before performing any operations");

			HttpHelperMethods.ClearLastServiceResponse();
		}

		/// <summary>
		/// Submit self fitting data to server
		/// </summary>
		/// <param name="packageContent"></param>
		/// <returns></returns>
		internal async Task<bool> SubmitSelfFittingDataAsync(string packageContent)
		{
			ServiceResponse serviceResponse = null;
			// The string goes to SelfFittingEndpoints.Fitting, not RestEndPoints.Fitting. The
			// result is true only when a response came back and reports success, then passes
			// through ValidateAndThrow.
			serviceResponse = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(CloudAgent._Token.AccessToken, AuthenticationType.Standard,
			                                                                                                       SelfFittingEndpoints.Fitting,
			                                                                                                               packageContent);
			// Error if any raised during the exchange
			return (serviceResponse != null && serviceResponse.IsSuccess()).ValidateAndThrow();
		}
		#endregion

		#region IDisposable Support
		private bool disposedValue = false; // To detect redundant calls

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion
	}
}
