// Stand-in for the video service (OpenTok) of live assistance and the clinician's software at its far end: the sessions the clinic offers (la/*.json), joined over a WebSocket at /video by the OpenTok stand-in on the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudService
{
    /// <summary>What the service keeps of a live-assistance session.</summary>
    internal sealed class LiveSessionRecord
    {
        /// <summary>The phone's rendezvous events (call received, accepted, rejected).</summary>
        public List<TeleAudiologyConnectionEvent> Events { get; set; } = new List<TeleAudiologyConnectionEvent>();

        /// <summary>The signals the phone sent, their data decoded where it is Base64 text.</summary>
        public List<SignalRecord> Signals { get; set; } = new List<SignalRecord>();

        public DateTimeOffset? Ended { get; set; }
    }

    internal sealed class SignalRecord
    {
        public DateTimeOffset Received { get; set; }

        public string Type { get; set; }

        public string Data { get; set; }
    }

    /// <summary>
    /// A phone in a session, on its WebSocket. Each message is one JSON object named by its "Op";
    /// sends go out one at a time in order, so any thread may send.
    /// </summary>
    internal sealed class Party
    {
        private readonly WebSocket _socket;
        private Task _sending = Task.CompletedTask;

        public Party(WebSocket socket)
        {
            _socket = socket;
        }

        /// <summary>The stream it publishes, if any.</summary>
        public string StreamId { get; set; }

        public bool HasAudio { get; set; }

        public bool HasVideo { get; set; }

        /// <summary>Set once it has subscribed to the clinician's stream: it sees the clinician.</summary>
        public bool SeesClinician { get; set; }

        public void Send(object message)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            Queue(() => _socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None));
        }

        public void Close() => Queue(() => _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));

        /// <summary>Waits until what was sent is out.</summary>
        public Task Flushed() => _sending.ContinueWith(_ => { }, TaskScheduler.Default);

        /// <summary>The next message, or null once the phone has closed the connection.</summary>
        public async Task<JObject> ReceiveAsync()
        {
            var buffer = new byte[8192];
            using var text = new MemoryStream();
            WebSocketReceiveResult received;
            do
            {
                received = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                text.Write(buffer, 0, received.Count);
            }
            while (!received.EndOfMessage);

            return received.MessageType == WebSocketMessageType.Close ? null : JObject.Parse(Encoding.UTF8.GetString(text.ToArray()));
        }

        private void Queue(Func<Task> send)
        {
            lock (this)
            {
                _sending = _sending.ContinueWith(_ => _socket.State == WebSocketState.Open || _socket.State == WebSocketState.CloseReceived ? send() : Task.CompletedTask, TaskScheduler.Default).Unwrap();
            }
        }
    }

    /// <summary>A session in progress: the phones in it and the clinician, who joins with the first phone.</summary>
    internal sealed class Room
    {
        public LiveAssistanceSession Offer { get; set; }

        public List<Party> Phones { get; } = new List<Party>();

        public string ClinicianStream { get; set; }

        public int LinesSent { get; set; }

        public bool Over { get; set; }
    }

    /// <summary>
    /// A phone connects with the session id, api key and token of a session the clinic offers;
    /// a session the clinic does not offer (or that has ended) is refused with InvalidSessionId,
    /// a wrong token or api key with AuthorizationFailure. The clinician then joins with a stream
    /// of its own (video when the session has video). Streams a phone publishes are announced to
    /// the others, signals reach every other party; those the phone sends are kept with the
    /// session and printed. Once a phone has subscribed to the clinician's stream, the clinician
    /// sends the session's chat lines as chat signals of the app's protocol (type "ChatMessage",
    /// data the Base64 of the JSON chat message from "fsw"), one a second; the file is read anew
    /// each second, so lines added while the call runs follow. The session ends when the last
    /// phone leaves, or when the file is removed or says "Ended": the clinician's stream is
    /// dropped and the phones are disconnected.
    /// </summary>
    internal sealed class VideoService
    {
        public const string Path = "video";

        private readonly Store _store;
        private readonly Clinic _clinic;
        private readonly Dictionary<string, Room> _rooms = new Dictionary<string, Room>();

        public VideoService(Store store, Clinic clinic)
        {
            _store = store;
            _clinic = clinic;
        }

        public async Task ServeAsync(HttpListenerContext context)
        {
            using var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            var phone = new Party(socket);
            Room room = null;
            try
            {
                room = Join(phone, await phone.ReceiveAsync());
                for (var message = room == null ? null : await phone.ReceiveAsync(); message != null; message = await phone.ReceiveAsync())
                {
                    Handle(room, phone, message);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is JsonException)
            {
                Console.WriteLine("Video connection lost: {0}", e.Message);
            }
            finally
            {
                if (room != null)
                {
                    Leave(room, phone);
                }

                phone.Close();
                await phone.Flushed();
            }
        }

        private Room Join(Party phone, JObject hello)
        {
            lock (_store)
            {
                var sessionId = (string)hello?["SessionId"];
                var offer = _clinic.Sessions().LastOrDefault(s => s.SessionID == sessionId && sessionId != null);
                if (offer == null || _store.HasEnded(offer) || (string)hello["Op"] != "connect")
                {
                    phone.Send(new { Op = "error", Code = "InvalidSessionId", Message = "No such session: " + sessionId });
                    return null;
                }

                if ((string)hello["Token"] != offer.Token || (string)hello["ApiKey"] != offer.ApiKey)
                {
                    Console.WriteLine("Session {0}: a phone with a wrong token or api key is refused", sessionId);
                    phone.Send(new { Op = "error", Code = "AuthorizationFailure", Message = "The token does not open this session" });
                    return null;
                }

                if (!_rooms.TryGetValue(sessionId, out var room))
                {
                    _rooms[sessionId] = room = new Room { Offer = offer, ClinicianStream = "clinician-" + sessionId };
                    Task.Run(() => ClinicianAsync(room));
                    Console.WriteLine("Session {0}: the phone is connected; {1} joins", sessionId, offer.CallerName);
                }

                room.Phones.Add(phone);
                phone.Send(new { Op = "connected" });
                phone.Send(new { Op = "streamCreated", StreamId = room.ClinicianStream, HasAudio = true, offer.HasVideo });
                foreach (var other in room.Phones.Where(p => p != phone && p.StreamId != null))
                {
                    phone.Send(new { Op = "streamCreated", other.StreamId, other.HasAudio, other.HasVideo });
                }

                return room;
            }
        }

        private void Handle(Room room, Party phone, JObject message)
        {
            lock (_store)
            {
                var id = room.Offer.SessionID;
                var others = room.Phones.Where(p => p != phone).ToList();
                switch ((string)message["Op"])
                {
                    case "publish" when phone.StreamId == null:
                        phone.StreamId = _store.NewId("stream");
                        phone.HasAudio = (bool?)message["HasAudio"] ?? true;
                        phone.HasVideo = (bool?)message["HasVideo"] ?? true;
                        phone.Send(new { Op = "published", phone.StreamId });
                        others.ForEach(p => p.Send(new { Op = "streamCreated", phone.StreamId, phone.HasAudio, phone.HasVideo }));
                        Console.WriteLine("Session {0}: the phone publishes {1} (audio {2}, video {3})", id, phone.StreamId, phone.HasAudio, phone.HasVideo);
                        break;
                    case "unpublish" when phone.StreamId != null:
                        others.ForEach(p => p.Send(new { Op = "streamDropped", phone.StreamId }));
                        phone.StreamId = null;
                        break;
                    case "subscribe":
                        var streamId = (string)message["StreamId"];
                        if (streamId == room.ClinicianStream || others.Any(p => p.StreamId == streamId))
                        {
                            phone.SeesClinician |= streamId == room.ClinicianStream;
                            phone.Send(new { Op = "subscribed", StreamId = streamId });
                        }

                        break;
                    case "signal":
                        var signal = new SignalRecord { Received = DateTimeOffset.UtcNow, Type = (string)message["Type"], Data = Decoded((string)message["Data"]) };
                        _store.LiveSession(id).Signals.Add(signal);
                        _store.Save();
                        others.ForEach(p => p.Send(new { Op = "signal", signal.Type, Data = (string)message["Data"] }));
                        Console.WriteLine("Session {0}: {1} from the phone: {2}", id, signal.Type, signal.Data);
                        break;
                }
            }
        }

        private void Leave(Room room, Party phone)
        {
            lock (_store)
            {
                if (!room.Phones.Remove(phone))
                {
                    return;
                }

                if (phone.StreamId != null)
                {
                    room.Phones.ForEach(p => p.Send(new { Op = "streamDropped", phone.StreamId }));
                }

                if (room.Phones.Count == 0)
                {
                    End(room, "the phone has left");
                }
            }
        }

        /// <summary>The clinician: sends the chat lines and watches the file for the end of the session.</summary>
        private async Task ClinicianAsync(Room room)
        {
            while (true)
            {
                await Task.Delay(1000);
                lock (_store)
                {
                    if (room.Over)
                    {
                        return;
                    }

                    var offer = _clinic.Sessions().LastOrDefault(s => s.SessionID == room.Offer.SessionID);
                    if (offer == null || offer.Ended)
                    {
                        End(room, "the clinician has left");
                        return;
                    }

                    var lines = offer.ChatLines ?? new List<string>();
                    if (room.LinesSent < lines.Count && room.Phones.Any(p => p.SeesClinician))
                    {
                        var line = lines[room.LinesSent++];
                        var chat = JsonConvert.SerializeObject(new { Sender = "fsw", Timestamp = DateTime.UtcNow, Message = line });
                        var data = Convert.ToBase64String(Encoding.UTF8.GetBytes(chat));
                        room.Phones.ForEach(p => p.Send(new { Op = "signal", Type = "ChatMessage", Data = data }));
                        Console.WriteLine("Session {0}: {1} writes: {2}", offer.SessionID, offer.CallerName, line);
                    }
                }
            }
        }

        /// <summary>Ends a session (under the store's lock): the clinician's stream is dropped and every phone disconnected.</summary>
        private void End(Room room, string why)
        {
            room.Over = true;
            _rooms.Remove(room.Offer.SessionID);
            _store.LiveSession(room.Offer.SessionID).Ended = DateTimeOffset.UtcNow;
            _store.Save();
            var phones = room.Phones.ToList();
            room.Phones.Clear();
            foreach (var phone in phones)
            {
                phone.Send(new { Op = "streamDropped", StreamId = room.ClinicianStream });
                phone.Send(new { Op = "disconnected" });
                phone.Close();
            }

            Console.WriteLine("Session {0} ended: {1}", room.Offer.SessionID, why);
        }

        /// <summary>The signal's text: the app sends its messages as Base64 of UTF-8 JSON, kept here on one line.</summary>
        private static string Decoded(string data)
        {
            try
            {
                var text = Encoding.UTF8.GetString(Convert.FromBase64String(data ?? ""));
                return text.TrimStart().StartsWith("{") ? JToken.Parse(text).ToString(Formatting.None) : text;
            }
            catch (Exception e) when (e is FormatException || e is JsonException)
            {
                return data;
            }
        }
    }
}
