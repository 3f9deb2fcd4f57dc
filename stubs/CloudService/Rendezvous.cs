// Stand-in for the maker's cloud service: the rendezvous side of live assistance (which instruments the clinic offers it to, session status, the phone's connection events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.ModelData;

namespace CloudService
{
    /// <summary>
    /// The sessions are the clinic's (la/*.json); the events the phone sends are kept with their
    /// session in the store, where the video side (VideoService) keeps its signals and end.
    /// </summary>
    internal sealed class Rendezvous
    {
        private readonly Store _store;
        private readonly Clinic _clinic;

        public Rendezvous(Store store, Clinic clinic)
        {
            _store = store;
            _clinic = clinic;
        }

        public void Map(CloudServer server)
        {
            server.Map("GET", "rdv/api/hi/la/status", Status);
            server.Map("GET", "rdv/api/session", SessionStatus);
            server.Map("PUT", "rdv/api/session", Event);
        }

        /// <summary>Live assistance is on for an instrument while a session the clinic offers names it.</summary>
        private object Status(Call call)
        {
            var sessions = _clinic.Sessions().Where(s => !_store.HasEnded(s)).ToList();
            return new HIDataModelCollection
            {
                HIs = Named.Sided(call).Select(hi => new HIDataModel
                {
                    HIID = hi.HIID,
                    BTAddress = hi.BTAddress,
                    SerialNumber = _store.Instruments.TryGetValue(hi.HIID, out var known) ? known.Model.SerialNumber : null,
                    LastFittedID = (uint)(known?.Model.LastFittedID ?? 0),
                    IsLAEnabled = sessions.Any(s => Clinic.Names(s.HearingInstruments, new[] { hi.HIID })),
                }).ToList(),
            };
        }

        private object SessionStatus(Call call)
        {
            var session = SessionOf(call.Cookie("SessionID"));
            var hiids = Named.HIIDs(Named.Sided(call));
            if (hiids.Count > 0 && !Clinic.Names(session.HearingInstruments, hiids))
            {
                throw CloudError.NotFound("The session is not offered to these instruments");
            }

            var last = _store.LiveSessions.GetValueOrDefault(session.SessionID)?.Events.LastOrDefault();
            return new TeleAudiologySessionStatus
            {
                FSWConnectionStatus = _store.HasEnded(session) ? TAFSWConnectionStatus.TAFSWDisconnected : TAFSWConnectionStatus.NIL,
                PatientConnectionStatus = last?.Status ?? TAAppConnectionStatus.NotifyReceived,
                RejectedReason = last?.RejectedReason ?? TAAppRejectedReasonCode.NIL,
            };
        }

        /// <summary>Keeps the phone's event (call received, accepted, rejected) with its session; a session that has ended takes none.</summary>
        private object Event(Call call)
        {
            var connection = call.Read<TeleAudiologyConnectionEvent>();
            var session = SessionOf(connection.SessionID);
            if (_store.HasEnded(session))
            {
                throw new CloudError(HttpStatusCode.Conflict, "SessionEnded", "The session has ended");
            }

            _store.LiveSession(session.SessionID).Events.Add(connection);
            Console.WriteLine("Session {0}: {1} from phone {2}", session.SessionID, connection.Status, connection.DeviceID);
            return Devices.Ok();
        }

        private LiveAssistanceSession SessionOf(string sessionId) =>
            _clinic.Sessions().LastOrDefault(s => s.SessionID == sessionId && sessionId != null) ?? throw CloudError.NotFound("No such session");
    }
}
