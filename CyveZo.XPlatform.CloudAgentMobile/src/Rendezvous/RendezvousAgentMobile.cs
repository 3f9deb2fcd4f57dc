/*
 * Sends Rendezvous (live assistance) requests for the static RendezvousAgent, which creates one
 * instance per call inside a using block. Each method reads CloudAgent._Token's access token at
 * call time and calls HttpHelperMethods with standard authentication against an RDVEndPoints path.
 * The error post and both status reads pass their results through ValidateAndThrow, while the
 * connection-event put folds the server reply into a TeleAudiologyConnectionEventResponse instead.
 * Instances keep no state besides the disposal flag.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.CloudCommonData.ModelData;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous
{
	internal class RendezvousAgentMobile : IDisposable
	{
		#region public API
		public RendezvousAgentMobile()
		{
			// Construction throws a BadRequest ServiceException while the helper's BaseURI is
			// null, empty or whitespace, so no request can start before the service URL is set.
			if (string.IsNullOrWhiteSpace(HttpHelperMethods.BaseURI))
				throw new ServiceException(HttpStatusCode.BadRequest, "CloudAgent.SetBaseURI method should be called by passing Cloud Service URL before performing any operations");

			HttpHelperMethods.ClearLastServiceResponse();
		}

		internal async Task<bool> NotifyTeleAudiologyConnectionErrorsAsync(TeleAudiologyConnectionError sessionError)
		{
			ServiceResponse serviceResponse = null;
			// The result is true only when a response came back and reports success; that bool
			// then goes through ValidateAndThrow.
			serviceResponse = await HttpHelperMethods.PostDataAsync<TeleAudiologyConnectionError, ServiceResponse>(CloudAgent._Token.AccessToken, AuthenticationType.Standard, RDVEndPoints.TeleAudiologySessionError, sessionError);
			// Error if any raised during the exchange
			return (serviceResponse != null && serviceResponse.IsSuccess()).ValidateAndThrow();
		}

		#region Live Assistance
		internal async Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress)
		{
			// All four keys are always sent, even when a value is null or empty.
			Dictionary<string, string> queryParam = new Dictionary<string, string>()
			{
				{"rightHIID", rightHIID },
				{"rightBTAddress", rightBTAddress },
				{"leftHIID", leftHIID },
				{"leftBTAddress", leftBTAddress }
			};

			var result = await HttpHelperMethods.GetDataAsync<HIDataModelCollection>(CloudAgent._Token.AccessToken, AuthenticationType.Standard, RDVEndPoints.LiveAssistanceStatus, queryParam);
			// Error if any raised during the exchange
			return result.ValidateAndThrow();
		}

		internal async Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, HIDataModel rightHI, HIDataModel leftHI)
		{
			Dictionary<string, string> queryParam = new Dictionary<string, string>();
			// SessionID is always sent, and each side's pair is added only when that instrument is
			// non-null. For example, a right-only call sends SessionID, RightHIID and
			// RightBTAddress.
			queryParam.Add("SessionID", sessionID);

			if (rightHI != null)
			{
				queryParam.Add("RightHIID", rightHI.HIID);
				queryParam.Add("RightBTAddress", rightHI.BTAddress);
			}

			if (leftHI != null)
			{
				queryParam.Add("LeftHIID", leftHI.HIID);
				queryParam.Add("LeftBTAddress", leftHI.BTAddress);
			}

			var result = await HttpHelperMethods.GetDataAsync<TeleAudiologySessionStatus>(CloudAgent._Token.AccessToken, AuthenticationType.Standard, RDVEndPoints.TeleAudiologySession, queryParam);
			// Error if any raised during the exchange
			return result.ValidateAndThrow();
		}

		internal async Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionInfo)
		{
			// If no response comes back, the caller gets this object with IsEventAllowed false and
			// Reasons null.
			TeleAudiologyConnectionEventResponse connectionEventResponse = new TeleAudiologyConnectionEventResponse();
			var serviceResponse = await HttpHelperMethods.PutDataAsync<TeleAudiologyConnectionEvent, ServiceResponse>(CloudAgent._Token.AccessToken, AuthenticationType.Standard, RDVEndPoints.TeleAudiologySession, connectionInfo);

			// Error if any raised during the exchange
			if (serviceResponse != null)
			{
				connectionEventResponse.Reasons = new Dictionary<string, string>();
				connectionEventResponse.IsEventAllowed = serviceResponse.IsSuccess();

				if (serviceResponse.Messages != null && serviceResponse.Messages.Count > 0)
				{
					// Reasons becomes the response's own Messages object, so the status entry
					// added below goes into that same dictionary. Add throws if an HttpStatusCode
					// key is already present.
					connectionEventResponse.Reasons = serviceResponse.Messages;
				}

				// A positive status is recorded under the HttpStatusCode key in its string form. A
				// status of zero or less adds no entry.
				if (serviceResponse.Status > 0)
				{
					connectionEventResponse.Reasons.Add("HttpStatusCode", serviceResponse.Status.ToString());
				}
			}

			return connectionEventResponse;
		}
		#endregion Live Assistance 
		#endregion public API

		#region Private
		private const string _DateFormat = "yyyy-MM-ddTHH:mm:ssZ";
		#endregion Private

		private bool disposedValue = false; // To detect redundant calls

		#region IDisposable Support
		/// <summary>
		/// The only effect is setting the flag the first time this runs.
		/// </summary>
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
