/*
 * Declares a disposable sender that signals tagged data and raises OnSignal.
 */
using System;

namespace Gandalf.OpenTok.SignalProtocol
{
	public interface ISignalSender : IDisposable
	{
        event EventHandler<SignalSenderEventArgs> OnSignal;

	    void Signal(string tag, string data);
	}
}
