/*
 * Defines the base for queued hearing-system commands, each of which waits until the hearing
 * instruments can take it and then runs once. Execute asks CanExecuteCommand for a verdict. Ignore
 * drops the command, Now runs it through ExecuteCommand into the subclass's DoExecuteCommand, and
 * Later schedules a retry through a DelayedAction for whatever is left of Timeout. The readiness
 * checks can lengthen Timeout once per distinct reason, so waiting on a connecting device buys
 * extra time. AIAssistantCommandEx adds checks that turn a Now verdict into Later while a program
 * change is in progress or audio is streaming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Model;
using Model.Helpers;

namespace Gandalf.Managers.AIAssistantManager
{
    /// <inheritdoc />
    public abstract class AIAssistantCommand : IAIAssistantCommand
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<AIAssistantCommand>();

        /// <summary>
        /// Guards against re-entry. It is set only while DoExecuteCommand runs, so an Execute call
        /// or deferred callback arriving during that call returns early.
        /// </summary>
        private bool _isExecuting;
        /// <summary>
        /// Creation time of the command. Staleness and the remaining deferral delay are measured
        /// from it, not from the last attempt.
        /// </summary>
        private readonly DateTime _timeStamp = DateTime.Now;
        private DelayedAction _delayedAction = new DelayedAction();
        /// <summary>
        /// Reasons that have already lengthened Timeout; each distinct reason extends it only once.
        /// </summary>
        protected List<string> _timeoutExtendReasons = new List<string>();
        protected IHearingModel _hearingModel;

        protected TimeSpan _elapsed => DateTime.Now - _timeStamp;

        /// <inheritdoc />
        public TimeSpan Timeout { get; protected set; }

        /// <inheritdoc />
        protected AIAssistantCommand(IHearingModel hearingModel, TimeSpan timeout)
        {
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            Timeout = timeout;
        }

        /// <inheritdoc />
        public bool IsStale => _elapsed > Timeout;

        /// <inheritdoc />
        public bool IsExecuted { get; private set; }

        /// <inheritdoc />
        public bool Execute()
        {
            // A command that is already done or is running counts as success, so the caller may
            // drop it.
            if (IsExecuted || _isExecuting) return true;

            var canExecuteResult = CanExecuteCommand();

            logger.Trace($"%%%%%%%%%% Execute {canExecuteResult} %%%%%%%%%%");

            switch (canExecuteResult)
            {
                // There is nothing to do now or later, for example while charging, so any pending
                // deferred work is cancelled and dropped.
                case CanExecuteResult.Ignore:
                    _delayedAction?.Cancel();
                    _delayedAction = null;
                    break;
                case CanExecuteResult.Later:
                {
                    // The deferral is measured against the creation time. With Timeout extended
                    // from 5 s to 10 s and 3 s elapsed, the retry is scheduled 7 s out. Once the
                    // command is stale no retry is scheduled, yet Later still makes Execute return
                    // false.
                    if (!IsStale)
                    {
                        logger.Trace($"%%%%%%%%%% ExecuteDeferred {Timeout - _elapsed} %%%%%%%%%%");
                        _delayedAction?.ExecuteDeferred(Timeout - _elapsed, () =>
                        {
                            ExecuteCommand();
                        });
                    }

                    break;
                }
                case CanExecuteResult.Now:
                    ExecuteCommand();
                    break;
            }

            // Only Later reports false, so callers keep the command for another attempt. Ignore
            // and Now both report true, even if DoExecuteCommand failed.
            return (canExecuteResult != CanExecuteResult.Later);
        }

        /// <inheritdoc />
        protected void ExecuteCommand()
        {
            if (IsExecuted || _isExecuting) return;

            try
            {
                _isExecuting = true;
                // A false result leaves IsExecuted unset and the delayed action alive, so a later
                // Execute or the deferred callback can retry.
                if (DoExecuteCommand())
                {
                    IsExecuted = true;
                    _delayedAction?.Cancel();
                    _delayedAction = null;
                }
            }
            finally
            {
                _isExecuting = false;
            }
        }

        protected bool IsStreamingAudio()
        {
            return _hearingModel.CurrentHearingSystem.GetConnectedHearingInstruments().Any(hi => hi.IsStreamingAudio);
        }

        protected bool IsInAutoProgram()
        {
            return _hearingModel.CurrentHearingSystem.GetConnectedHearingInstruments().Any(hi => hi.GetSelectedProgram().IsAutoProgram);
        }

        protected bool OngoingProgramChange()
        {
            return _hearingModel.CurrentHearingSystem.GetConnectedHearingInstruments().Any(hi => hi.OngoingProgramChange);
        }

        /// <summary>
        /// The order of checks matters. Charging wins over everything, and a fully connected system
        /// runs at once. Connecting instruments, or paired ones with none connected, postpone the
        /// command with a 5 s extension. Anything else is ignored.
        /// </summary>
        protected virtual CanExecuteResult CanExecuteCommand()
        {
            var hearingSystem = _hearingModel.CurrentHearingSystem;

            if (hearingSystem.IsHIsCharging())
            {
                logger.Trace($"%%%%%%%%%% CanExecuteCommand IsHIsCharging %%%%%%%%%%");
                return CanExecuteResult.Ignore;
            }

            if (hearingSystem.HearingSystemFullyConnected())
            {
                logger.Trace($"%%%%%%%%%% CanExecuteCommand HearingSystemFullyConnected %%%%%%%%%%");
                return CanExecuteResult.Now;
            }

            if (hearingSystem.AnyConnectingHearingInstruments())
            {
                // The reason embeds the connected UUIDs, so each new set of connected instruments
                // counts as a new reason and extends Timeout again; the same set extends it only
                // once.
                var uuids = hearingSystem.GetConnectedHearingInstruments().Select(hi => hi.UUID);
                string reason = $"connecting ({string.Join(";", uuids)})";
                ExtendTimeout(TimeSpan.FromSeconds(5), reason);
                logger.Trace($"%%%%%%%%%% CanExecuteCommand AnyConnectingHearingInstruments %%%%%%%%%%");
                return CanExecuteResult.Later;
            }

            if (hearingSystem.AnyConnectedHearingInstruments() && hearingSystem.AnyPairedHearingInstruments())
            {
                logger.Trace($"%%%%%%%%%% CanExecuteCommand AnyConnectedHearingInstruments && AnyPairedHearingInstruments %%%%%%%%%%");
                return CanExecuteResult.Now;
            }

            if (hearingSystem.AnyPairedHearingInstruments())
            {
                logger.Trace($"%%%%%%%%%% AnyPairedHearingInstruments FALSE %%%%%%%%%%");
                ExtendTimeout(TimeSpan.FromSeconds(5), "waiting");
                return CanExecuteResult.Later;
            }

            return CanExecuteResult.Ignore;
        }

        protected virtual void ExtendTimeout(TimeSpan extended, string reason)
        {
            // Example: starting from 5 s, two calls with the reason "waiting" raise Timeout to 10
            // s, not 15 s.
            if (!_timeoutExtendReasons.Contains(reason))
            {
                logger.Trace($"%%%%%%%%%% ExtendTimeout {Timeout}, {reason} %%%%%%%%%%");
                _timeoutExtendReasons.Add(reason);
                Timeout += extended;
            }
        }

        /// <inheritdoc />
        protected abstract bool DoExecuteCommand();
    }

    /// <inheritdoc />
    public abstract class AIAssistantCommandEx : AIAssistantCommand
    {
        private static ILogger logger = LogProvider.LogManager.GetLogger<AIAssistantCommandEx>();

        /// <inheritdoc />
        protected AIAssistantCommandEx(IHearingModel hearingModel, TimeSpan timeout)
            : base(hearingModel, timeout)
        {
        }

        /// <inheritdoc />
        protected override CanExecuteResult CanExecuteCommand()
        {
            // Only a Now verdict is refined; Ignore and Later from the base pass through
            // unchanged.
            var canExecuteResult = base.CanExecuteCommand();
            if (canExecuteResult == CanExecuteResult.Now)
            {
                if (OngoingProgramChange())
                {
                    // A program change in progress postpones the command and extends Timeout once
                    // by 5 s. Streaming audio postpones it without extending, so it only waits out
                    // the remaining Timeout.
                    ExtendTimeout(TimeSpan.FromSeconds(5), nameof(OngoingProgramChange));
                    logger.Trace($"%%%%%%%%%% CanExecuteCommand OngoingProgramChange %%%%%%%%%%");
                    return CanExecuteResult.Later;
                }

                if (IsStreamingAudio())
                {
                    logger.Trace($"%%%%%%%%%% CanExecuteCommand IsStreamingAudio %%%%%%%%%%");
                    return CanExecuteResult.Later;
                }
                logger.Trace($"%%%%%%%%%% CanExecuteCommand Now %%%%%%%%%%");
                return CanExecuteResult.Now;
            }
            return canExecuteResult;
        }
    }
}
