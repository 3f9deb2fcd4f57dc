/*
 * Command that mutes or unmutes the microphones on all sides through the volume manager once the
 * base class allows it, starting with a 5 s Timeout.
 */
using System;
using Common.Logging;
using Gandalf.Managers.VolumeManager;
using Model;

namespace Gandalf.Managers.AIAssistantManager
{
    public class AIAssistantCommandMute : AIAssistantCommandEx
    {
        private readonly IVolumeManager _volumeManager;
        private readonly bool _mute;

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<AIAssistantCommandMute>();

        /// <inheritdoc />
        public AIAssistantCommandMute(IHearingModel hearingModel, IVolumeManager volumeManager, bool mute)
            : base(hearingModel, TimeSpan.FromSeconds(5))
        {
            _volumeManager = volumeManager ?? throw new ArgumentNullException(nameof(volumeManager));
            _mute = mute;
        }

        protected override bool DoExecuteCommand()
        {
            logger.Trace($"%%%%%%%%%% DoExecuteCommand {_mute} %%%%%%%%%%");
            // Unmuting goes through a separate call that takes no flag.
            if (_mute)
            {
                _volumeManager.SetMicrophoneMute(VolumeSide.All, true);
            }
            else
            {
                _volumeManager.SetMicrophoneUnmute(VolumeSide.All);
            }

            // Always reports success, so the command runs at most once and is never retried.
            return true;
        }
    }
}
