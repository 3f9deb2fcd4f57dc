/*
 * Defines event-argument types for program changes and mute state, plus a default assistant
 * manager that reports no support: IsSupported is false, IsEnabled follows it, and authorization
 * requests complete with false.
 */
using System;
using System.Threading.Tasks;

namespace Gandalf.Managers.AIAssistantManager
{
    public class ChangeProgramEventArgs : EventArgs
    {
        public ChangeProgramEventArgs(ushort programIndex, string programName, int? favoriteId)
        {
            ProgramIndex = programIndex;
            ProgramName = programName;
            FavoriteId = favoriteId;
        }

        public ushort ProgramIndex { get; }
        public string ProgramName { get; }
        public int? FavoriteId { get; }
    }

    public class MutedEventArgs : EventArgs
    {
        public MutedEventArgs(bool muted)
        {
            Muted = muted;
        }

        public bool Muted { get; }
    }

    public class AIAssistantManager : IAIAssistantManager
    {
        /// <summary>
        /// Subclasses override this; IsEnabled then follows it unless they override IsEnabled too.
        /// </summary>
        public virtual bool IsSupported => false;
        public virtual bool IsEnabled => IsSupported;

        public virtual Task<bool> RequestAuthorization()
        {
            return Task.FromResult(false);
        }

        public event EventHandler AuthorizationChanged;

        /// <summary>
        /// Derived classes call this to raise AuthorizationChanged; with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        protected void OnAuthorizationChanged()
        {
            AuthorizationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
