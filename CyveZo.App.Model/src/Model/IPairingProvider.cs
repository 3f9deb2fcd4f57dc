/*
 * Exposes the pairing configuration and an event raised when pairing changes.
 */
using System;

namespace Model
{

    public interface IPairingProvider
    {
        event EventHandler OnPairingChanged;

        PairingConfiguration Configuration { get; }
    }
}
