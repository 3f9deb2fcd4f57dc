/*
 * Defines the action-info signal: a BaseSignal carrying an action name as text, a numeric progress
 * and an ear side, with helpers that read that text as an ActionInfoType.
 */
using System;
using Newtonsoft.Json;
using CyveZo.XPlatform.Common;

namespace Gandalf.OpenTok.SignalProtocol
{
    public class ActionInfoMessage : BaseSignal
    {
        public string Message { get; set; }
        public double Progress { get; set; }
        public EarSide EarSide { get; set; }

        public ActionInfoMessage(string senderName, string message) : base(senderName) { this.Message = message; }

        public override string ToString() => base.ToString() + " | Message: " + this.Message + " | " + $"{nameof(this.EarSide)}: {this.EarSide} | " + $"{nameof(this.Progress)}: {this.Progress}";

        /// <summary>
        /// JsonIgnore keeps these derived views out of the serialized signal.
        /// </summary>
        [JsonIgnore]
        public ActionInfoType MessageAsActionInfoType
        {
            get
            {
                // IsDefined is needed because Enum.TryParse also accepts numeric text such as
                // "42", which yields a value that may not be a named member; parsing is
                // case-sensitive.
                if (Enum.TryParse(this.Message, out ActionInfoType res) && Enum.IsDefined(typeof(ActionInfoType), res))
                {
                    return res;
                }
                else
                {
                    // Callers check MessageIsActionInfoType first, as MessageReceived does, to
                    // avoid this throw.
                    throw new Exception($"{nameof(this.MessageAsActionInfoType)}: {this.Message} is not defined.");
                }
            }
        }

        [JsonIgnore]
        public bool MessageIsActionInfoType
        {
            get
            {
                if (Enum.TryParse(this.Message, out ActionInfoType res) && Enum.IsDefined(typeof(ActionInfoType), res))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

    }
}
