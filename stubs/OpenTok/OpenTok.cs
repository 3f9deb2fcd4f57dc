// Stand-in for the OpenTok Android SDK binding (not served): sessions of the video service's stand-in (stubs/CloudService), found through the stand-in's own setting OPENTOK_API_URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Com.Opentok.Android
{
    public class OpentokError : Java.Lang.Object
    {
        public enum ErrorCode
        {
            AuthorizationFailure,
            ConnectionFailed,
            SessionConnectionTimeout,
            InvalidSessionId,
        }

        public OpentokError(ErrorCode errorCode, string message)
        {
            Code = errorCode;
            Message = message;
        }

        public ErrorCode Code { get; }

        public string Message { get; }
    }

    /// <summary>
    /// A session of the video service. Its address is a setting of this stand-in, the environment
    /// variable OPENTOK_API_URL: the base address of the video service's stand-in (the cloud
    /// service stand-in, e.g. http://127.0.0.1:5080/), which the session reaches over one
    /// WebSocket at its "video" path, kept open until either side ends the session; each message
    /// is one JSON object named by its "Op". Without the setting, or with no service there,
    /// connecting reports ConnectionFailed; a session the service does not offer is refused with
    /// InvalidSessionId, a wrong token or api key with AuthorizationFailure. As in the SDK, every
    /// event comes on the main thread.
    /// </summary>
    public class Session : Java.Lang.Object
    {
        public const string ServiceSetting = "OPENTOK_API_URL";

        private readonly Handler _main = new Handler(Looper.MainLooper);
        private readonly ClientWebSocket _socket = new ClientWebSocket();
        private readonly TaskCompletionSource _opened = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly Dictionary<string, Stream> _streams = new Dictionary<string, Stream>();
        private readonly List<Subscriber> _subscribers = new List<Subscriber>();
        private Publisher _publisher;
        private Task _sending;
        private bool _connected;

        public Session(Context context, string apiKey, string sessionId)
        {
            ApiKey = apiKey;
            SessionId = sessionId;
            _sending = _opened.Task;
        }

        public string ApiKey { get; }

        public string SessionId { get; }

        public event EventHandler Connected;

        public event EventHandler Disconnected;

        /// <summary>A stream another party of the session publishes.</summary>
        public event EventHandler<StreamEventArgs> StreamReceived;

        public event EventHandler<StreamEventArgs> StreamDropped;

        /// <summary>A signal another party sent; the session's own signals do not come back.</summary>
        public event EventHandler<SignalEventArgs> Signal;

        public event EventHandler<ErrorEventArgs> Error;

        public void Connect(string token)
        {
            if (!Uri.TryCreate(Environment.GetEnvironmentVariable(ServiceSetting), UriKind.Absolute, out var service))
            {
                _main.Post(() => Error?.Invoke(this, new ErrorEventArgs(new OpentokError(OpentokError.ErrorCode.ConnectionFailed, "No video service is set (" + ServiceSetting + ")"))));
                return;
            }

            var address = new UriBuilder(service) { Scheme = service.Scheme == "https" ? "wss" : "ws", Path = service.AbsolutePath.TrimEnd('/') + "/video" }.Uri;
            Send(new JsonObject { ["Op"] = "connect", ["ApiKey"] = ApiKey, ["SessionId"] = SessionId, ["Token"] = token });
            Task.Run(() => RunAsync(address));
        }

        /// <summary>
        /// Leaves the session; Disconnected follows once the service has closed the connection.
        /// </summary>
        public void Disconnect()
        {
            Queue(() => _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "disconnect", CancellationToken.None));
        }

        public void Publish(Publisher publisher)
        {
            _publisher = publisher;
            Send(new JsonObject { ["Op"] = "publish", ["HasAudio"] = publisher.PublishAudio, ["HasVideo"] = publisher.PublishVideo });
        }

        public void Subscribe(Subscriber subscriber)
        {
            _subscribers.Add(subscriber);
            Send(new JsonObject { ["Op"] = "subscribe", ["StreamId"] = subscriber.Stream?.StreamId });
        }

        public void SendSignal(string type, string data)
        {
            Send(new JsonObject { ["Op"] = "signal", ["Type"] = type, ["Data"] = data });
        }

        private void Send(JsonObject message)
        {
            var bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
            Queue(() => _socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None));
        }

        /// <summary>Sends go out one at a time, in order, once the connection is open; on a closed one they are dropped.</summary>
        private void Queue(Func<Task> send)
        {
            lock (_opened)
            {
                _sending = _sending.ContinueWith(_ => _socket.State == WebSocketState.Open ? send() : Task.CompletedTask, TaskScheduler.Default).Unwrap();
            }
        }

        private async Task RunAsync(Uri address)
        {
            var refused = false;
            try
            {
                await _socket.ConnectAsync(address, CancellationToken.None);
                _opened.SetResult();
                var buffer = new byte[8192];
                while (true)
                {
                    using var text = new MemoryStream();
                    WebSocketReceiveResult received;
                    do
                    {
                        received = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                        text.Write(buffer, 0, received.Count);
                    }
                    while (!received.EndOfMessage);

                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    var message = JsonNode.Parse(text.ToArray());
                    refused |= (string)message["Op"] == "error";
                    Dispatch(message);
                }

                if (_socket.State == WebSocketState.CloseReceived)
                {
                    await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is IOException || e is InvalidOperationException)
            {
                _opened.TrySetException(e);
                if (!refused && !_connected)
                {
                    _main.Post(() => Error?.Invoke(this, new ErrorEventArgs(new OpentokError(OpentokError.ErrorCode.ConnectionFailed, e.Message))));
                    refused = true;
                }
            }

            _main.Post(() =>
            {
                _streams.Clear();
                _subscribers.Clear();
                _publisher = null;
                if (_connected)
                {
                    _connected = false;
                    Disconnected?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>Hands a message of the service to the main thread, where the session's state changes.</summary>
        private void Dispatch(JsonNode message)
        {
            var streamId = (string)message["StreamId"];
            switch ((string)message["Op"])
            {
                case "connected":
                    _connected = true;
                    _main.Post(() => Connected?.Invoke(this, EventArgs.Empty));
                    break;
                case "error":
                    var code = Enum.TryParse<OpentokError.ErrorCode>((string)message["Code"], out var known) ? known : OpentokError.ErrorCode.ConnectionFailed;
                    _main.Post(() => Error?.Invoke(this, new ErrorEventArgs(new OpentokError(code, (string)message["Message"]))));
                    break;
                case "streamCreated":
                    var stream = new Stream(streamId, (bool)message["HasAudio"], (bool)message["HasVideo"]);
                    _main.Post(() =>
                    {
                        _streams[streamId] = stream;
                        StreamReceived?.Invoke(this, new StreamEventArgs(stream));
                    });
                    break;
                case "streamDropped":
                    _main.Post(() =>
                    {
                        if (_streams.Remove(streamId, out var dropped))
                        {
                            _subscribers.RemoveAll(s => s.Stream == dropped);
                            StreamDropped?.Invoke(this, new StreamEventArgs(dropped));
                        }
                    });
                    break;
                case "signal":
                    _main.Post(() => Signal?.Invoke(this, new SignalEventArgs((string)message["Type"], (string)message["Data"])));
                    break;
                case "published":
                    _main.Post(() => _publisher?.OnStreamCreated());
                    break;
                case "subscribed":
                    _main.Post(() => _subscribers.Where(s => s.Stream?.StreamId == streamId).ToList().ForEach(s => s.OnConnected()));
                    break;
            }
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(OpentokError error)
            {
                Error = error;
            }

            public OpentokError Error { get; }
        }

        public class StreamEventArgs : EventArgs
        {
            public StreamEventArgs(Stream stream)
            {
                Stream = stream;
            }

            public Stream Stream { get; }
        }

        public class SignalEventArgs : EventArgs
        {
            public SignalEventArgs(string type, string data)
            {
                Type = type;
                Data = data;
            }

            public string Type { get; }

            public string Data { get; }
        }
    }

    /// <summary>
    /// A stream of another party in a session.
    /// </summary>
    public class Stream : Java.Lang.Object
    {
        internal Stream(string streamId, bool hasAudio, bool hasVideo)
        {
            StreamId = streamId;
            HasAudio = hasAudio;
            HasVideo = hasVideo;
        }

        public string StreamId { get; }

        public bool HasAudio { get; }

        public bool HasVideo { get; }
    }

    /// <summary>
    /// The camera and microphone stream of this phone, shown in its own plain view (the host has
    /// no camera); its stream is created once a connected session has published it.
    /// </summary>
    public class Publisher : Java.Lang.Object
    {
        public Publisher(Context context)
        {
            View = new View(context);
        }

        public bool PublishAudio { get; set; } = true;

        public bool PublishVideo { get; set; } = true;

        public View View { get; }

        public event EventHandler StreamCreated;

        /// <summary>
        /// The host has no camera to switch to.
        /// </summary>
        public void CycleCamera()
        {
        }

        public void Destroy()
        {
        }

        internal void OnStreamCreated() => StreamCreated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Receives a stream of a session into its own plain view; it is connected once the session
    /// has subscribed it to the stream. The stream's video and the connection to it do not
    /// change afterwards, so those events never come.
    /// </summary>
    public class Subscriber : Java.Lang.Object
    {
        public Subscriber(Context context, Stream stream)
        {
            Stream = stream;
            View = new View(context);
        }

        public Stream Stream { get; }

        public bool SubscribeToAudio { get; set; } = true;

        public bool SubscribeToVideo { get; set; } = true;

        public View View { get; }

        public event EventHandler Connected;

        public event EventHandler Disconnected { add { } remove { } }

        public event EventHandler VideoEnabled { add { } remove { } }

        public event EventHandler VideoDisabled { add { } remove { } }

        public event EventHandler<Session.ErrorEventArgs> Error { add { } remove { } }

        public void Destroy()
        {
        }

        internal void OnConnected() => Connected?.Invoke(this, EventArgs.Empty);
    }
}
