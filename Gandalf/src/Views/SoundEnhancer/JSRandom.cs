namespace Gandalf.Views.SoundEnhancer
{
    /// <summary>
    /// The seeded random sequence of the sound-enhancer animations: after ResetRandom the same
    /// numbers come again, so the noise dots land where they did the last time.
    /// </summary>
    public static class JSRandom
    {
        private const int Seed = 1;
        private static int _state = Seed;

        public static void ResetRandom()
        {
            _state = Seed;
        }

        /// <summary>
        /// The next number of the sequence, from 0 up to (not including) 1.
        /// </summary>
        public static float NextRandom()
        {
            _state = (_state * 9301 + 49297) % 233280;
            return _state / 233280f;
        }
    }
}
