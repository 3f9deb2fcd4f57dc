/*
 * Stores the latest reported value and raises ProgressChanged after each Report, even when the
 * value is unchanged.
 */
using System;
using Common;

namespace Gandalf.Classes
{
    public sealed class ProgressReporter<T> : IProgress<T>
    {
        public event EventHandler ProgressChanged;
        void OnProgressChanged()
        {
            ProgressChanged.Raise(this);
        }

        public T Progress { get; private set; }

        public void Report(T value)
        {
            Progress = value;
            OnProgressChanged();
        }
    }
}
