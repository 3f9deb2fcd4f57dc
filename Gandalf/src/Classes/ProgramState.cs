using System;
using System.Collections.Generic;
using Model;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Classes
{
    /// <summary>
    /// Two-state machine (idle, waiting on the other side) that groups left and right program
    /// changes so OnProgramSelectionChanged fires once per change, either at once or after the
    /// grace delay.
    /// </summary>
    public class ProgramState
    {
        /// <summary>
        /// Static, so every ProgramState instance and both nested states share the last manager
        /// passed in; each transition overwrites it.
        /// </summary>
        private static ProgramManager _programManager;

        /// This value keeps track of where we have perform `programChanged` action, this way makes it easy to know which side are not execute `programChanged` yet.
        /// 
        /// During the initialization of state machine, this value is initialized with the side where program change would first perform.
        /// During the delay stage, `programChanged` of other side might also be executed if user press a button that cause the other side program to change. Therefore after the delay, the other side change would not need to go through the delay.
        ///
        /// For example, user only press ProgramButton once.
        ///     Before the button is pressed, programChanged = ProgramChange.None
        ///     After the post, programChanged = ProgramChange.Left|Right
        ///     2.5 sec after the post, programChanged=ProgramChange.None (two side's programChanged also reset to false at the same time)
        ///
        ///
        /// Important! Note that
        /// if hearing system is `Simultaneous`, user press a program button that cause all side changed, then 500ms later, press again to cause the change again, the second change would not go through the delay stage, it would update the other side instantly.
        /// but if locally one side is already in delay, but user press another program to cause the other program change, it still needs to update after delay is gone.
        /// So this is the design that the delay stage is preferred to have more Aggresive update, cause it's more important.
        ///
        /// Be careful about passthrough, which programState would pass through without creating delay.


        // Return the total side who perform `programChanged` (HiSidePerformedProgramChanged) in delay period.
        // If in likely the scenario above, user changed program more than 1 time, the update would be delayed untill the last moment
        public static SideDidProgramChange HiSideChanged { get; set; }

        /// <summary>
        /// Shared by all instances; a new ProgramState resets it to idle.
        /// </summary>
        public static IProgramState ProgramChangeState;

        public ProgramState(ProgramManager model)
        {
            _programManager = model;
            ProgramChangeState = ProgramStateIdle.Instance;
        }

        /// <summary>
        /// Identity check against the singleton, so it is only true when the machine is idle.
        /// </summary>
        public bool IsProgramStateInIdle()
        {
            return ProgramChangeState == ProgramStateIdle.Instance;
        }

        /// <summary>
        /// Maps a single side to its flag; any value other than Left is treated as Right.
        /// </summary>
        public static SideDidProgramChange GetProgramChangingSide(HearingInstrumentSide side)
        {
            return side == HearingInstrumentSide.Left ? SideDidProgramChange.Left : SideDidProgramChange.Right;
        }


        /// <summary>
        /// Singleton idle state; the first program change of a pair arrives here.
        /// </summary>
        public class ProgramStateIdle : IProgramState
        {
            public static readonly ProgramStateIdle Instance = new ProgramStateIdle();

            /// When passThrough array is set to 'true', the programChange handler for the corresponding side will 'passthrough' the waiting state and go directly throungh
            private Dictionary<HearingInstrumentSide, bool> PassThrough = new Dictionary<HearingInstrumentSide, bool>();
            /// <summary>
            /// Both sides start without pass-through, so the first change waits for the other side
            /// when the rules below allow it.
            /// </summary>
            private ProgramStateIdle()
            {
                PassThrough[HearingInstrumentSide.Left] = false;
                PassThrough[HearingInstrumentSide.Right] = false;
            }

            public void TransitionToNextState(ProgramManager manager, HearingInstrumentSide side)
            {
                // Each transition overwrites the shared manager, so the one passed in last is used
                // by the timer callback too.
                _programManager = manager;
                IHearingInstrument firstHI;
                IHearingInstrument secondHI;
                // firstHI is the opposite side of the one reported, secondHI the reported side
                // itself.
                if (side == HearingInstrumentSide.Left)
                {
                    firstHI = _programManager.hiRight;
                    secondHI = _programManager.hiLeft;
                }
                else
                {
                    firstHI = _programManager.hiLeft;
                    secondHI = _programManager.hiRight;
                }

                // Returning here leaves the state and HiSideChanged untouched, so an instrument
                // with no state does not start a delay.
                if (secondHI.State == HearingInstrumentState.None) // didn't change program at this side
                    return;

                //indicate that the given side has performed a program change
                HiSideChanged = HiSideChanged | GetProgramChangingSide(side);

                // Read on every transition, so a configuration change takes effect on the next
                // program change.
                var config = _programManager.hearingSystem.GetHearingSystemConfiguration();
                
                // Should not go into waiting state if:
                // - The opposite side is not ready yet
                if (firstHI.State == HearingInstrumentState.None 
                    || firstHI.State == HearingInstrumentState.Connected
                    || PassThrough[side] // The current side is marked to pass the waiting state
                    || config == HearingSystemConfiguration.BAA // If VolumeChange is triggered at BAA, there will be no second ack
                    || config == HearingSystemConfiguration.Simultaneous) // If VolumeChange is triggered at both sides, there will be one ack
                {
                    // Pass-through is used once; clearing it means only the next change for this
                    // side skips the wait.
                    PassThrough[side] = false;
                    _programManager.OnProgramSelectionChanged(HiSideChanged);
                    // Cleared after notifying, so the next cycle starts with no sides recorded.
                    HiSideChanged = SideDidProgramChange.None;
                    ProgramChangeState = Instance;

                }
                else
                {
                    // Wait for the opposite side to update
                    ProgramStateWaitingOnOther.Instance.Accept(this);
                    // Accept runs before the state is switched, so the timer is already running
                    // once the state reads as waiting.
                    ProgramChangeState = ProgramStateWaitingOnOther.Instance;
                }
            }
            /// <summary>
            /// Nothing to prepare when returning to idle.
            /// </summary>
            public void Accept(IProgramState previousState)
            {
            }

            /// <summary>
            /// Sets both pass-through flags so the next change on either side notifies at once
            /// without the grace delay.
            /// </summary>
            public void ResetStateMachine()
            {
                // The state is left as waiting, so the next change goes through
                // ProgramStateWaitingOnOther.TransitionToNextState.
                ProgramChangeState = ProgramStateWaitingOnOther.Instance;

                //We need to update our internal state to remember that both sides have updated so in the future we know.

                PassThrough[HearingInstrumentSide.Left] = true;
                PassThrough[HearingInstrumentSide.Right] = true;
            }
        }

        /// <summary>
        /// Singleton waiting state; holds the grace timer that delays notification until the other
        /// side reports or the delay ends.
        /// </summary>
        public class ProgramStateWaitingOnOther : MvxViewModel, IProgramState
        {
            public static readonly ProgramStateWaitingOnOther Instance = new ProgramStateWaitingOnOther();
            /// <summary>
            /// Grace delay in milliseconds; the timer restarts on each repeat change from the same
            /// side, so the wait can run longer than 2.5 s in total.
            /// </summary>
            public const int ProgramChangeDelay = 2500;
            private const int VolumeChangingDelay = 200;
            private ProgramStateWaitingOnOther()
            {
                // Subscribed once for the life of the singleton, so the expiry handler is never
                // attached twice.
                programChangingTimer.timerExpired += ProgramChangingTimerExpired;
            }

            // Define the grace time with 2.5 seconds
            private global::Common.Timer programChangingTimer = new global::Common.Timer(TimeSpan.FromMilliseconds(ProgramChangeDelay));

            //this is when the delay has expired and we execute programchanged
            private void ProgramChangingTimerExpired(object sender, EventArgs e)
            {
                // Runs on the timer's callback, so the state can move to idle outside of any
                // TransitionToNextState call.
                ProgramChangeState = ExecuteProgramChanged();
            }

            /// Executes the `programChanged` and prime the state machine for the next wait period so it would be in idle
            private IProgramState ExecuteProgramChanged()
            {
                // Reports every side collected during the wait in one call, then clears them for
                // the next cycle.
                _programManager.OnProgramSelectionChanged(HiSideChanged);
                HiSideChanged = SideDidProgramChange.None;

                // Idle's Accept does nothing; the call keeps the handoff the same as the reverse
                // transition.
                ProgramStateIdle.Instance.Accept(this);
                return ProgramStateIdle.Instance;
            }

            public void TransitionToNextState(ProgramManager manager, HearingInstrumentSide side)
            {
                _programManager = manager;
                SideDidProgramChange changedSides = GetProgramChangingSide(side);

                // A repeat change from a side already recorded restarts the grace delay instead of
                // notifying. For example, pressing left twice 1 s apart notifies 2.5 s after the
                // second press.
                if (ProgramChangeState == this && (HiSideChanged & changedSides) == changedSides)
                {
                    programChangingTimer.Restart();

                    //HiSideChanged sides has already been calculated. Just stay in the waiting state and wait again
                    ProgramChangeState = Instance;

                }
                else
                {
                    // The opposite side arrived, so the pending timer is stopped before notifying
                    // at once; this stops a second notification when the timer expires.
                    programChangingTimer.StopTimer();

                    // Adds the new side, giving Left|Right for a normal pair before the single
                    // notification.
                    HiSideChanged = HiSideChanged | changedSides;
                    ProgramChangeState = ExecuteProgramChanged();
                }
            }

            public void Accept(IProgramState previousState)
            {
                // Only a move out of idle starts the timer, so entering this state any other way
                // does not begin a delay.
                if (previousState == ProgramStateIdle.Instance)
                {
                    programChangingTimer.StartTimer();
                }
            }

            public void ResetStateMachine()
            {
                // Drops any pending sides without notifying.
                HiSideChanged = SideDidProgramChange.None;

                programChangingTimer.StopTimer();

                // Leaves both sides in pass-through, so the next change on either side notifies at
                // once.
                ProgramStateIdle.Instance.ResetStateMachine();
            }
        }
    }
}
