/*
 * Plays a video from the app's assets on a TextureView through a MediaPlayer. The player is built
 * when the surface texture becomes available, using the asset name SetSourceVideo stored by then.
 * Once prepared, it starts or seeks to 1 ms depending on AutoPlay, and it loops when
 * ShouldLoopVideo is true. An error flags and resets the player, and the next PlayVideo rebuilds
 * it. Detaching from the window releases the player.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Util;
using Android.Views;

namespace Gandalf.Droid.Areas.Personal.Learning
{
    public class VideoViewTexture : TextureView, TextureView.ISurfaceTextureListener
    {
        private MediaPlayer _mediaPlayer;
        private string _videoSource;
        private Android.Content.Res.AssetFileDescriptor _descriptor;
        /// <summary>
        /// Set by the Error handler; PlayVideo reads it to choose between a plain Start and a full
        /// rebuild.
        /// </summary>
        private bool _errorRaised = false;

        private Surface _surface;

        public bool AutoPlay { get; set; } = true;
        public bool ShouldLoopVideo { get; set; } = true;

        public VideoViewTexture(Context context) : base(context)
        {
            Initialize();
        }

        public VideoViewTexture(Context context, IAttributeSet attrs) : base(context, attrs, 0)
        {
            Initialize();
        }

        public VideoViewTexture(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            SurfaceTextureListener = this;
        }

        public void SetSourceVideo(string videoName)
        {
            _videoSource = videoName;
        }

        public void PlayVideo()
        {
            // With no player the comparison is null == false, which is false, so nothing happens;
            // a player that is already playing is skipped too.
            if (_mediaPlayer?.IsPlaying == false)
            {
                if (_errorRaised)
                {
                    // Reset left the player idle, so it needs its surface, data source and
                    // PrepareAsync again before Start is allowed.
                    SetupMediaPlayer();

                    _errorRaised = false;

                    _mediaPlayer.Prepared += (sender, args) =>
                    {
                        _mediaPlayer.Start();
                    };

                    return;
                }

                _mediaPlayer.Start();
            }
        }

        public void PauseVideo()
        {
            if (_mediaPlayer?.IsPlaying == true)
            {
                _mediaPlayer.Pause();
            }
        }

        public event EventHandler VideoFinishedPlaying;

        private void SetupMediaPlayer()
        {
            // On a first call with no source name no player is created, so PlayVideo and
            // PauseVideo do nothing.
            if (_videoSource == null)
            {
                return;
            }

            if (_mediaPlayer == null)
            {
                _mediaPlayer = new MediaPlayer();
            }

            _mediaPlayer.SetSurface(_surface);

            _descriptor = Context.Assets.OpenFd(_videoSource);

            // Offset and length are passed because an asset can sit inside a larger file such as
            // the APK.
            _mediaPlayer.SetDataSource(_descriptor.FileDescriptor, _descriptor.StartOffset, _descriptor.Length);
            _mediaPlayer.Looping = ShouldLoopVideo;
            _mediaPlayer.PrepareAsync();

            _mediaPlayer.Error += (sender, args) =>
            {
                _errorRaised = true;
                _mediaPlayer.Reset();
            };

            _mediaPlayer.Prepared += (sender, args) =>
            {
                if (AutoPlay)
                {
                    _mediaPlayer.Start();
                }
                else
                {
                    // Without autoplay the player is moved to the 1 ms position instead of being
                    // started.
                    _mediaPlayer.SeekTo(1);
                }
            };

            _mediaPlayer.Completion += (sender, args) =>
            {
                VideoFinishedPlaying?.Invoke(this, null);
            };
        }

        public void OnSurfaceTextureAvailable(SurfaceTexture surfaceTexture, int width, int height)
        {
            // A surface exists only from here, which is why player setup waits for this callback
            // rather than running in Initialize.
            _surface = new Surface(surfaceTexture);

            SetupMediaPlayer();
        }

        protected override void OnDetachedFromWindow()
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.Release();
                _mediaPlayer = null;
            }

            base.OnDetachedFromWindow();
        }

        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            surface.Release();

            return true;
        }

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height) { }
        public void OnSurfaceTextureUpdated(SurfaceTexture surface) { }
    }
}
