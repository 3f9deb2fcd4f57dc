/*
 * Adapts an OpenTok session to ISignalSender. Outgoing signals go to SendSignal, with the tag as
 * the signal type. Each incoming session signal is raised again as OnSignal, with its type as Tag
 * and its data as Data. The constructor subscribes to the session's Signal event, and Dispose
 * removes that handler while leaving the session itself connected.
 */
using System;
using Com.Opentok.Android;
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf.Droid
{
    /// <summary>
    /// Sends and receives the signals of a live session: each signal's type is its tag.
    /// </summary>
    public class DroidSignalSender : ISignalSender
    {
        private readonly Session _session;

        public DroidSignalSender(Session session)
        {
            _session = session;
            _session.Signal += OnSessionSignal;
        }

        public event EventHandler<SignalSenderEventArgs> OnSignal;

        public void Signal(string tag, string data)
        {
            _session.SendSignal(tag, data);
        }

        public void Dispose()
        {
            _session.Signal -= OnSessionSignal;
        }

        private void OnSessionSignal(object sender, Session.SignalEventArgs e)
        {
            OnSignal?.Invoke(this, new SignalSenderEventArgs { Tag = e.Type, Data = e.Data });
        }
    }
}
