using System;

namespace Common.Logging
{
    /// <summary>
    /// A log argument whose text is built only when the message is formatted, so a costly
    /// rendering is skipped when the level is off.
    /// </summary>
    public class LogArgumentDeferred
    {
        private readonly Func<object> _value;

        public LogArgumentDeferred(Func<object> value)
        {
            _value = value;
        }

        public override string ToString() => _value()?.ToString();
    }
}
