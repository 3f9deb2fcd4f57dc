// Stand-in for Mono.Android (not served): Android.Media.MediaPlayer, plays sound and video.
using System;
using Android.OS;

namespace Android.Media
{
    /// <summary>
    /// Goes through the player's states: prepared (on the main thread, after PrepareAsync),
    /// started, paused, reset, released. The host has no decoder, so nothing is heard or shown,
    /// and a started player that does not loop has played to the end at once.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        public event EventHandler Prepared;

        public event EventHandler Completion;

        public event EventHandler<ErrorEventArgs> Error;

        public bool IsPlaying { get; private set; }

        public bool Looping { get; set; }

        public int CurrentPosition { get; private set; }

        public Views.Surface Surface { get; private set; }

        public bool IsPrepared { get; private set; }

        public void SetSurface(Views.Surface surface) => Surface = surface;

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
        }

        public void PrepareAsync() => new Handler(Looper.MainLooper).Post(() =>
        {
            IsPrepared = true;
            Prepared?.Invoke(this, EventArgs.Empty);
        });

        /// <summary>
        /// Starting before the player is prepared is an error, as on Android.
        /// </summary>
        public void Start()
        {
            if (!IsPrepared)
            {
                Error?.Invoke(this, new ErrorEventArgs(MediaError.Unknown));
                return;
            }

            IsPlaying = true;
            if (!Looping)
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    IsPlaying = false;
                    Completion?.Invoke(this, EventArgs.Empty);
                });
            }
        }

        public void Pause() => IsPlaying = false;

        public void SeekTo(int msec) => CurrentPosition = msec;

        public void Reset()
        {
            IsPlaying = false;
            IsPrepared = false;
            CurrentPosition = 0;
        }

        public void Release() => Reset();

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(MediaError what)
            {
                What = what;
            }

            public MediaError What { get; }

            public bool Handled { get; set; }
        }
    }

    public enum MediaError
    {
        Unknown = 1,
        ServerDied = 100,
    }
}
