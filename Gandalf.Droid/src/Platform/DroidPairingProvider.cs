/*
 * Android pairing provider whose configuration is always FullyPaired, whatever the device state.
 */
using System;
using Model;

namespace Gandalf.Droid.Platform
{
    public class DroidPairingProvider : IPairingProvider
    {
        #region IPairingProvider
        public PairingConfiguration Configuration => PairingConfiguration.FullyPaired;
        public event EventHandler OnPairingChanged;
        #endregion
    }
}
