/*
 * Guid-keyed navigation state manager that holds the NudgingState for the nudging page flows.
 */
using System;
using Gandalf.Classes;

namespace Gandalf.ViewModels.Nudging
{
	public class NudgingStateManager : NavigationStateManager<Guid, NudgingState> 
	{
	}
}
