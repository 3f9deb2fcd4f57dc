using System;
using System.Threading.Tasks;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Classes
{
	/// <summary>
	/// Manager for starting and running entry flow when app starts / switches to foreground.
	/// Must be singleton. 
	/// </summary>
	public interface IEntryFlowManager
	{
		/// <summary>
		/// Gets a value indicating whether the entry flow is active at this moment.
		/// </summary>
		bool IsEntryFlowActive { get; }
		/// <summary>
		/// Set before a restart to record that the user asked for it rather than the app lifecycle.
		/// </summary>
		bool UserRequestedRestart { set; get; }

        /// <summary>
        /// Raised once the entry flow has finished, so waiting screens can go on.
        /// </summary>
        event EventHandler EntryFlowCompleted;

        /// <summary>
        /// The bool parameter is passed straight into the restart request.
        /// </summary>
        MvxCommand<bool> RestartEntryFlowCommand { get; }

		/// <summary>
		/// Lifecycle hooks from the app; since this is a singleton, they decide when the entry flow
		/// starts on launch or return to foreground.
		/// </summary>
		void OnStart();
		void OnSleep();
		void OnResume();

		/// <summary>
		/// Determines whether [is permit entry flow] [the specified view model to check for IPermitEntryFlow].
		/// </summary>
		/// <param name="currentViewModel">The view model to check if it should start entry flow when navigated.</param>
		/// <returns>
		///   <c>true</c> if [is permit entry flow] [the specified current view model to check for IPermitEntryFlow]; otherwise, <c>false</c>.
		/// </returns>
		bool ShouldStartEntryFlow(StateMachineViewModel currentViewModel);

		/// <summary>
		/// Launches the entry flow.
		/// </summary>
		Task LaunchEntryFlow(FlowStateEnum initialState, bool keepPairHi = false);
	}
}
