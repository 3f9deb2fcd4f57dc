/*
 * Posts a transducer-details payload for TransducerAgent, which creates one instance per call
 * inside a using block. Construction requires the helper's base URI and clears the last service
 * response. Disposal only sets a flag.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.XPlatform.CloudAgentMobile.Transducer
{
	internal class TransducerAgentMobile : IDisposable
	{
		#region public API

		public TransducerAgentMobile()
		{
			// Throws a BadRequest ServiceException before any request if BaseURI is null, empty or
			// whitespace.
			if (string.IsNullOrWhiteSpace(HttpHelperMethods.BaseURI))
				throw new ServiceException(HttpStatusCode.BadRequest, "CloudAgent.SetBaseURI method should be called by passing Cloud Service URL before performing any operations");

			HttpHelperMethods.ClearLastServiceResponse();
		}

		internal async Task<bool> SaveTransducerDetailsAsync(string payload)
		{
			ServiceResponse serviceResponse = null;
			// The payload is posted to TransducerEndPoints.Transducer with the current access
			// token. The result is true only when a response came back and reports success, then
			// passes through ValidateAndThrow.
			serviceResponse = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(CloudAgent._Token.AccessToken, AuthenticationType.Standard,
			                                                           TransducerEndPoints.Transducer,
			                                                           payload);
			// Error if any raised during the exchange
			return (serviceResponse != null && serviceResponse.IsSuccess()).ValidateAndThrow();
		}

		#endregion public API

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
