/*
 * Reports whether Android system touch sounds are on by reading three system settings through the
 * context's content resolver.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Provider;
using Gandalf.Managers;

namespace Gandalf.Droid.Platform
{
    public class DroidTouchSound : ITouchSound
    {
        private readonly Context _context;

        public DroidTouchSound(Context context)
        {
            _context = context;
        }

        public bool IsTouchSoundsEnabled
        {
            get
            {
                try
                {
                    // Below API 29 the answer is always false, and no setting is read.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Q) // API >= 29
                    {
                        var dtmfTone = Settings.System.GetInt(_context.ContentResolver, "dtmf_tone") != 0;
                        var soundEffectsEnabled = Settings.System.GetInt(_context.ContentResolver, "sound_effects_enabled") != 0;
                        var soundLockscreenEnabled = Settings.System.GetInt(_context.ContentResolver, "lockscreen_sounds_enabled") != 0;

                        // One enabled setting is enough: dtmf_tone 0 with sound_effects_enabled 1
                        // gives true.
                        return dtmfTone || soundEffectsEnabled || soundLockscreenEnabled;
                    }

                    return false;
                }
                catch (Exception)
                {
                    // A failing read, such as a setting that is missing on the device, makes the
                    // whole result false even if another setting is on.
                    return false;
                }
            }
        }
    }
}
