/*
 * Telecom ConnectionService that the system binds to (guarded by the bind-telecom permission) to
 * create self-managed incoming call connections. The latest connection is kept in a static
 * property, which DroidVoipCallManager uses to activate and destroy calls. Outgoing requests are
 * only logged and passed to the base class.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telecom;
using Common.Logging;
using Gandalf.Managers.VoipManager;
using MvvmCross.Platform;

namespace Gandalf.Droid.Platform.VoIP
{
    [Service(Permission = Android.Manifest.Permission.BindTelecomConnectionService, Exported = true)]
    [IntentFilter(new string[] { "android.telecom.ConnectionService" })]
    public class VoipCallConnectionService : ConnectionService
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<VoipCallConnectionService>();

        // Holds only the most recent incoming connection and is overwritten by each new one. It
        // stays null until the first one is created.
        public static VoipCallConnection CurrentVoipCallConnection { get; private set; }

        public VoipCallConnectionService() { }

        public override Connection OnCreateOutgoingConnection(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request)
        {
            logger.Info("OnCreateOutgoingConnection");

            return base.OnCreateOutgoingConnection(connectionManagerPhoneAccount, request);
        }

        public override void OnCreateOutgoingConnectionFailed(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request)
        {
            logger.Info("OnCreateOutgoingConnectionFailed");

            base.OnCreateOutgoingConnectionFailed(connectionManagerPhoneAccount, request);
        }

        // IVoipManager.ActiveCall must be set, with a Guid CallID, before the system asks for the
        // connection; otherwise the cast below throws.
        public override Connection OnCreateIncomingConnection(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request)
        {
            logger.Info("OnCreateIncomingConnection");

            VoipCallConnection conn = new VoipCallConnection();

            // The self-managed property is applied only on NMr1 or later.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.NMr1)
                conn.ConnectionProperties = ConnectionProperties.SelfManaged;

            // The caller name shown is the user-info part of the request's address URI.
            conn.SetCallerDisplayName(request.Address.UserInfo, Presentation.Allowed);
            conn.SetAddress(request.Address, Presentation.Allowed);
            // The connection starts out initializing and becomes active only when
            // DroidVoipCallManager calls SetActive.
            conn.SetInitializing();
            conn.AudioModeIsVoip = true;

            CurrentVoipCallConnection = conn;

            IVoipManager voipManager = Mvx.Resolve<IVoipManager>();
            CurrentVoipCallConnection.CallUuid = (System.Guid)voipManager.ActiveCall.CallID;

            return conn;
        }

        public override void OnCreateIncomingConnectionFailed(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request)
        {
            logger.Info("OnCreateIncomingConnectionFailed");

            base.OnCreateIncomingConnectionFailed(connectionManagerPhoneAccount, request);

            try
            {
                // If Destroy or Dispose throws ObjectDisposedException, it is logged and the
                // property is not set to null.
                CurrentVoipCallConnection?.Destroy();
                CurrentVoipCallConnection?.Dispose();
                CurrentVoipCallConnection = null;
            }
            catch (System.ObjectDisposedException e)
            {
                logger.Info(e, "OnCreateIncomingConnectionFailed");
            }
        }
    }
}
