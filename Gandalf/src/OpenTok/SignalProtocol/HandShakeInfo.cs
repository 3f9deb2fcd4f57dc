/*
 * Handshake signal describing the sending side's software versions and feature switches, sent as a
 * BaseSignal.
 */
namespace Gandalf.OpenTok.SignalProtocol
{
    public class HandShakeInfo : BaseSignal
    {
        public string ProtocolVersion { get; private set; }
        public string FSWVersion { get; set; }
        public string AppVersion { get; set; }
        public string RatatoskVersion { get;set; }
        public bool IsDemoMode { get; set; }
        public bool TSGEnabled { get; set; }
        /// <summary>
        /// Nullable capability flags: null leaves the capability unstated rather than reporting it
        /// as false.
        /// </summary>
        public bool? UseCDI { get; set; }
        public bool? CanHandleWriteWithoutResponse { get; set; }

        public HandShakeInfo(string senderName, string fswVersion, string appVersion, string ratatoskVersion, bool isDemoMode, bool tsgEnabled, bool? useCDI, bool? canHandleWriteWithoutResponse)
            : base(senderName)
        {
            // The protocol version is fixed at 1.0 for every instance and cannot be set from
            // outside.
            this.ProtocolVersion = "1.0";
            this.FSWVersion = fswVersion;
            this.AppVersion = appVersion;
            this.RatatoskVersion = ratatoskVersion;
            this.IsDemoMode = isDemoMode;
            this.TSGEnabled = tsgEnabled;
            this.UseCDI = useCDI;
            this.CanHandleWriteWithoutResponse = canHandleWriteWithoutResponse;
        }
 
    }
}
