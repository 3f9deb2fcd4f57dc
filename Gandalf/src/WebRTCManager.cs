/*
 * Runs one video call session at a time on objects built by WebRTCFactory. InitNewSession ends any
 * earlier session, turns every media flag on and connects. If the connect succeeds, it builds
 * MessageCentral and carries out any publish that PublishWhenConnected asked for earlier. After
 * that, session events drive the remote side: a received stream gets a subscriber, a lost stream
 * disposes it, and a closed connection ends the session. Publisher and subscriber callbacks are
 * forwarded as this class's events, and EndSession unwinds everything under _syncRoot.
 */
using System;
using Common.Logging;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Gandalf.OpenTok.EventsArgs;
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf
{
	public class WebRTCManager : IVideoCallManager
	{
		static readonly ILogger logger = LogProvider.LogManager.GetLogger<WebRTCManager>();

		#region IVideoCallManager
		/// <summary>
		/// Each event starts with an empty handler, so the Invoke calls below never need a null
		/// check.
		/// </summary>
		public event Action OnSessionEnded = () => { };
		public event Action OnPublishStarted = () => { };
		public event Action<object> OnLocaleStreamCreated = (a) => { };
		public event Action<object> OnRemoteStreamCreated = (a) => { };
		public event Action OnLocaleStreamDestroyed = () => { };
		public event Action OnRemoteStreamDestroyed = () => { };
		public event Action<int, string> OnConnectionErrorStatusChanged = (a, b) => { };
		public event Action<AudioStatus> OnSubscriberAudioStatusChanged = (AudioStatus a) => { };
		public event Action OnVideoSubscriptionChanged = () => { };

		/// <summary>
		/// Guards the session, publisher, subscriber and subscriber-stream fields that Publish,
		/// Subscribe, EndSession and the subscriber callbacks share.
		/// </summary>
		protected object _syncRoot = new object();
		bool _isAudioPublishingEnabled = true;

		public WebRTCManager(IWebRTCFactory webRTCFactory)
		{
			WebRTCFactory = webRTCFactory;

			_mainThreadDispatcher = MvvmCross.Platform.Mvx.Resolve<MvvmCross.Platform.Core.IMvxMainThreadDispatcher>();
		}

		SessionIDs _sessionIDs;
		ISession _session;
		IPublisher _publisher;
		ISubscriber _subscriber;
		object _subscriberStream;

		protected bool _subscriberConnected;
		protected bool _sessionTerminationIsInProgress;

		bool _isVideoPublishingEnabled;
		/// <summary>
		/// Each flag setter ignores an assignment of the current value, so handlers and events fire
		/// only on real changes.
		/// </summary>
		public bool IsVideoPublishingEnabled
		{
			get { return _isVideoPublishingEnabled; }
			set
			{
				if (_isVideoPublishingEnabled == value) { return; }

				_isVideoPublishingEnabled = value;
				OnVideoPublishingChanged();
			}
		}

		public bool IsAudioPublishingEnabled
		{
			get { return _isAudioPublishingEnabled; }
			set
			{
				if (_isAudioPublishingEnabled == value) { return; }

				_isAudioPublishingEnabled = value;
				OnAudioPublishingChanged();
			}
		}

		bool _isVideoSubscriptionEnabled;
		/// <summary>
		/// A change here only raises OnVideoSubscriptionChanged. The subscriber's SubscribeToVideo
		/// is copied from this flag only when Subscribe creates a subscriber.
		/// </summary>
		public bool IsVideoSubscriptionEnabled
		{
			get { return _isVideoSubscriptionEnabled; }
			set
			{
				if (_isVideoSubscriptionEnabled == value) { return; }

				_isVideoSubscriptionEnabled = value;
				OnVideoSubscriptionChanged.Invoke();
			}
		}

		bool _isAudioSubscriptionEnabled;
		public bool IsAudioSubscriptionEnabled
		{
			get { return _isAudioSubscriptionEnabled; }
			set
			{
				if (_isAudioSubscriptionEnabled == value) { return; }

				_isAudioSubscriptionEnabled = value;
				OnAudioSubscriptionChanged();
			}
		}

		bool _isSubscriberVideoEnabled;
		/// <summary>
		/// Tracks whether the remote side is sending video, as subscriber callbacks report it, and
		/// raises the same event as IsVideoSubscriptionEnabled.
		/// </summary>
		public bool IsSubscriberVideoEnabled
		{
			get { return _isSubscriberVideoEnabled; }
			set
			{

				if (_isSubscriberVideoEnabled == value) { return; }

				_isSubscriberVideoEnabled = value;
				OnVideoSubscriptionChanged.Invoke();
			}
		}
		#endregion

		#region OpenTok
		public IWebRTCFactory WebRTCFactory { get; set; }
		bool DidConnect;
		bool ShouldPublishWhenConnected;

		public IMessageCentral MessageCentral { get; set; }

		/// <summary>
		/// Disposing only ends the current session, and InitNewSession can still start a new one
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			EndSession();
		}

		public async Task<ConnectionResponse> InitNewSession(SessionIDs sessionIDs)
		{
			// The existing session is torn down first, which raises OnSessionEnded and both
			// stream-destroyed events before the new session starts.
			if (_session != null)
			{
				EndSession();
			}

			_sessionIDs = sessionIDs;
			// Cleared before the await, so a PublishWhenConnected call made while connecting is
			// deferred instead of acting on the previous session.
			DidConnect = false;
			ShouldPublishWhenConnected = false;
			// After EndSession has left these flags false, each assignment is a real change. The
			// publisher and subscriber handlers return early because neither object exists yet,
			// while the two subscriber video flags raise OnVideoSubscriptionChanged.
			IsVideoPublishingEnabled = true;
			IsAudioPublishingEnabled = true;
			IsVideoSubscriptionEnabled = true;
			IsAudioSubscriptionEnabled = true;
			IsSubscriberVideoEnabled = true;

			// Events are hooked before Connect, so stream and disconnect notifications raised
			// during connecting reach this manager.
			_session = WebRTCFactory.CreateSession(_sessionIDs.APIKey, _sessionIDs.SessionID);
			SubscribeForSessionEvents(_session);

			var response = await _session.Connect(_sessionIDs.UserToken);

			if (response.DidConnect)
			{
				DidConnect = true;
				logger.Trace("WebRTCManager DID connect");

				// MessageCentral exists only after a successful connect. It wraps a signal sender
				// bound to this session, and EndSession disposes it.
				MessageCentral = new MessageCentral(WebRTCFactory.CreateSignalSender(_session));

				if (ShouldPublishWhenConnected)
				{
					logger.Trace("WebRTCManager::InitNewSession(SessionIDs sessionIDs) will Publish now");
					ShouldPublishWhenConnected = false;
					Publish();
				}
			}
			else
			{
				logger.Warn("WebRTCManager did NOT connect");
			}

			return response;
		}

		/// <summary>
		/// Publishes at once when already connected. Otherwise it leaves a request that
		/// InitNewSession carries out after its connect succeeds.
		/// </summary>
		public void PublishWhenConnected()
		{
			if (DidConnect == true)
			{
				logger.Trace("WebRTCManager::PublishWhenConnected() will Publish now");
				Publish();
			}
			else
			{
				logger.Trace("WebRTCManager::PublishWhenConnected() will Publish later");
				ShouldPublishWhenConnected = true;
			}
		}

		void Publish()
		{
			logger.Trace("WebRTCManager::Publish()");

			// The publisher is created and published inside a main-thread action, and that action
			// rechecks _publisher and _session when it runs.
			lock (_syncRoot)
			{
				try
				{
					_mainThreadDispatcher.RequestMainThreadAction(() =>
					{
						// Only one publisher is allowed per session. A null session means no
						// session is open or EndSession has already run.
						if (_publisher != null || _session == null)
						{
							logger.Warn("WebRTCManager::Publish() exited due to _publisher != null || _session == null");
							return;
						}

						_publisher = WebRTCFactory.CreatePublisher();
						SubscribeForPublsherEvents(_publisher);

						// The current flags are copied onto the new publisher before publishing.
						// For example, the camera starts off if IsVideoPublishingEnabled was
						// already false.
						if (_publisher.PublishAudio != IsAudioPublishingEnabled)
						{
							_publisher.PublishAudio = IsAudioPublishingEnabled;
						}

						if (_publisher.PublishVideo != IsVideoPublishingEnabled)
						{
							_publisher.PublishVideo = IsVideoPublishingEnabled;
						}

						_session.Publish(_publisher);

						// Listeners get the local video right away, and Publisher_StreamCreated
						// sends it again once the stream exists.
						OnLocaleStreamCreated.Invoke(_publisher.VideoStream);

						if (_publisher.PublishVideo != IsVideoPublishingEnabled)
						{
							_publisher.PublishVideo = IsVideoPublishingEnabled;
						}
					});
				}
				catch (Exception e)
				{
					// Exceptions that reach here are logged and not rethrown.
					logger.Error(e, "Exception occured in WebRTCManager.Publish");
				}
			}
		}

		void Subscribe(object stream)
		{
			logger.Trace("WebRTCManager::Subscribe(object stream)");

			lock (_syncRoot)
			{
				// Only one remote subscriber is kept at a time. Later streams are ignored until
				// its stream drops or EndSession clears it.
				if (_subscriber != null || _session == null)
				{
					logger.Trace("WebRTCManager::Subscribe(object stream) exited due to _publisher != null || _session == null");
					return;
				}

				_subscriber = WebRTCFactory.CreateSubscriber(stream);
				// Remembered so that a later stream-lost event can be matched against the stream
				// this manager subscribed to.
				_subscriberStream = stream;
				SubscribeForSubscriberEvents(_subscriber);

				if (_subscriber.SubscribeToAudio != IsAudioSubscriptionEnabled)
				{  
					_subscriber.SubscribeToAudio = IsAudioSubscriptionEnabled;
				}

				if (_subscriber.SubscribeToVideo != IsVideoSubscriptionEnabled)
				{
					_subscriber.SubscribeToVideo = IsVideoSubscriptionEnabled;
				}

				_session.Subscribe(_subscriber);
			}
		}

		/// <summary>
		/// Teardown order is MessageCentral, then the subscriber, the publisher and finally the
		/// session. Each media object has its audio and video switched off and its handlers
		/// detached before it is disposed.
		/// </summary>
		public void EndSession()
		{
			lock (_syncRoot)
			{
				try
				{
					_sessionTerminationIsInProgress = true;

					MessageCentral?.Dispose();
					MessageCentral = null;

					if (_subscriber != null)
					{
						if (_subscriber.SubscribeToAudio == true)
						{
							_subscriber.SubscribeToAudio = false;
						}
						if (_subscriber.SubscribeToVideo == true)
						{
							_subscriber.SubscribeToVideo = false;
						}
						SubscribeForSubscriberEvents(_subscriber, false);
						_subscriber.Dispose();
						_subscriber = null;
					}

					if (_publisher != null)
					{
						if (_publisher.PublishAudio == true)
						{
							_publisher.PublishAudio = false;
						}
						if (_publisher.PublishVideo == true)
						{
							_publisher.PublishVideo = false;
						}
						SubscribeForPublsherEvents(_publisher, false);
						_publisher.Dispose();
						_publisher = null;
					}

					if (_session != null)
					{
						SubscribeForSessionEvents(_session, false);
						_session.Disconnect();
						_session.Dispose();
						_session = null;
					}

					// These destroyed events fire even when nothing was active, for example when
					// Dispose runs on an idle manager.
					OnLocaleStreamDestroyed.Invoke();
					OnRemoteStreamDestroyed.Invoke();

					_sessionIDs = null;

					// Set after the media objects are null, so the publishing and audio handlers
					// return early. The two subscriber video flags raise
					// OnVideoSubscriptionChanged if they were true.
					IsVideoPublishingEnabled = false;
					IsAudioPublishingEnabled = false;
					IsVideoSubscriptionEnabled = false;
					IsAudioSubscriptionEnabled = false;
					IsSubscriberVideoEnabled = false;
					_subscriberConnected = false;
				}
				catch (Exception e)
				{
					logger.Error(e, "Exception in EndSession");
				}
				finally
				{
					// Always clears the in-progress flag and raises OnSessionEnded, even when
					// teardown threw.
					_sessionTerminationIsInProgress = false;
					OnSessionEnded.Invoke();
				}
			}
		}

		public void SwapCamera()
		{
			if (_publisher == null)
			{
				return;
			}

			_publisher.CycleCamera();
		}

		protected void OnVideoPublishingChanged()
		{
			if (_publisher == null) { return; }

			if (_publisher.PublishVideo != IsVideoPublishingEnabled)
			{
				_publisher.PublishVideo = IsVideoPublishingEnabled;
			}
		}

		protected void OnAudioPublishingChanged()
		{
			if (_publisher == null) { return; }

			_publisher.PublishAudio = _isAudioPublishingEnabled;
		}

		protected void OnAudioSubscriptionChanged()
		{
			if (_subscriber == null) { return; }

			if (_subscriber.SubscribeToAudio != IsAudioSubscriptionEnabled)
			{
				_subscriber.SubscribeToAudio = IsAudioSubscriptionEnabled;
			}
		}

		void SubscribeForSessionEvents(ISession session, bool subscribe = true)
		{
			if (session == null)
				return;

			if (subscribe == true)
			{
				session.ConnectionEnded += OnConnectionEnded;
				session.StreamStatusChanged += Session_StreamStatusChanged;
			}
			else
			{
				session.ConnectionEnded -= OnConnectionEnded;
				session.StreamStatusChanged -= Session_StreamStatusChanged;
			}
		}

		void OnConnectionEnded(object sender, EventArgs e)
		{
			EndSession();
		}

		void Session_StreamStatusChanged(object sender, SessionStreamStatusEventArgs e)
		{
			logger.Trace("WebRTCManager::Session_StreamStatusChanged(object sender, SessionStreamStatusEventArgs e)");

			// A new remote stream goes to Subscribe, which ignores it while another subscriber
			// exists.
			if (e.DidReceiveStream)
			{
				Subscribe(e.RemoteStream);
			}
			else
			{
				lock (_syncRoot)
				{
					// Only the loss of the subscribed stream disposes the subscriber. Both
					// destroyed events below fire for any lost stream.
					if (_subscriber != null && Equals(e.RemoteStream, _subscriberStream))
					{
						SubscribeForSubscriberEvents(_subscriber, false);
						_subscriber.Dispose();
						_subscriber = null;
						_subscriberConnected = false;
					}
				}
				OnLocaleStreamDestroyed.Invoke();
				OnRemoteStreamDestroyed.Invoke();
			}
		}

		void SubscribeForSubscriberEvents(ISubscriber subscriber, bool subscribe = true)
		{
			if (subscriber == null)
				return;

			if (subscribe == true)
			{
				subscriber.ConnectErrorStatus += Subscriber_ConnectErrorStatus;
				subscriber.ConnectStatus += Subscriber_ConnectStatus;
				subscriber.VideoStatus += Subscriber_VideoStatus;
				subscriber.AudioStatusChanged += Subscriber_AudioStatusChanged;
			}
			else
			{
				subscriber.ConnectErrorStatus -= Subscriber_ConnectErrorStatus;
				subscriber.ConnectStatus -= Subscriber_ConnectStatus;
				subscriber.VideoStatus -= Subscriber_VideoStatus;
				subscriber.AudioStatusChanged -= Subscriber_AudioStatusChanged;
			}
		}

		void Subscriber_ConnectStatus(object sender, SubscriberConnectionStatusEventArgs e)
		{
			// Only a change to connected is handled here. A disconnect status is ignored, and
			// cleanup comes from stream or session events.
			if (e.IsConnected)
			{
				lock (_syncRoot)
				{
					if (_subscriber != null)
					{
						_subscriberConnected = true;

						OnRemoteStreamCreated.Invoke(_subscriber.VideoStream);
						logger.Trace("_subscriber.HasVideo={0}", _subscriber.HasVideo);
						if (_subscriber.HasVideo)
						{
							IsSubscriberVideoEnabled = true;
						}
					}
				}
			}
		}

		void Subscriber_ConnectErrorStatus(object sender, SubscriberConnectionErrorStatusEventArgs e)
		{
			logger.Trace("Subscriber_ConnectErrorStatus");

			lock (_syncRoot)
			{
				// Errors that arrive after the subscriber was cleared are dropped instead of
				// forwarded.
				if (_subscriber != null)
				{
					OnConnectionErrorStatusChanged.Invoke(e.ErrorCode, e.ErrorMessage);
				}
			}
		}

		void Subscriber_VideoStatus(object sender, SubscriberVideoStatusEventArgs e)
		{
			logger.Trace("Subscriber_VideoStatus");

			// An enabled video status counts only when the current subscriber has video. A
			// disabled status always clears the flag, without taking the lock.
			if (e.IsVideoEnabled)
			{
				lock (_syncRoot)
				{
					if ((_subscriber?.HasVideo ?? false))
					{
						IsSubscriberVideoEnabled = true;
					}
				}
			}
			else
			{
				IsSubscriberVideoEnabled = false;
			}
		}

		void Subscriber_AudioStatusChanged(object sender, SubscriberAudioStatusEventArgs e)
		{
			OnSubscriberAudioStatusChanged.Invoke(e.AudioStatus);
		}

		void SubscribeForPublsherEvents(IPublisher publisher, bool subscribe = true)
		{
			if (publisher == null)
				return;

			if (subscribe == true)
			{
				publisher.StreamCreated += Publisher_StreamCreated;
			}
			else
			{
				publisher.StreamCreated -= Publisher_StreamCreated;
			}
		}

		void Publisher_StreamCreated(object sender, PublisherStreamCreatedEventArgs e)
		{
			// Announces that publishing began and sends the local video stream again, which
			// Publish already sent once.
			OnPublishStarted.Invoke();
			OnLocaleStreamCreated.Invoke(_publisher.VideoStream);
		}
		#endregion

		/// <summary>
		/// Resolved from the MvvmCross container in the constructor, so the container must be set
		/// up before a manager is created.
		/// </summary>
		readonly MvvmCross.Platform.Core.IMvxMainThreadDispatcher _mainThreadDispatcher;
	}
}
