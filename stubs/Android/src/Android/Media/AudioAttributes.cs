// Stand-in for Mono.Android (not served): Android.Media.AudioAttributes, what a sound is for.
namespace Android.Media
{
    public sealed class AudioAttributes : Java.Lang.Object
    {
        private AudioAttributes()
        {
        }

        public AudioUsageKind Usage { get; private set; }

        public AudioContentType ContentType { get; private set; }

        public Stream LegacyStreamType { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly AudioAttributes _attributes = new AudioAttributes();

            public Builder SetUsage(AudioUsageKind usage)
            {
                _attributes.Usage = usage;
                return this;
            }

            public Builder SetContentType(AudioContentType contentType)
            {
                _attributes.ContentType = contentType;
                return this;
            }

            public Builder SetLegacyStreamType(Stream streamType)
            {
                _attributes.LegacyStreamType = streamType;
                return this;
            }

            /// <summary>
            /// This gives back the builder's single instance, so later setters change attributes
            /// already built, while Android builds a new one.
            /// </summary>
            public AudioAttributes Build() => _attributes;
        }
    }
}
