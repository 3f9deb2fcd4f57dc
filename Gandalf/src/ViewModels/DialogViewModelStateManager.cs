/*
 * Stores dialog init arguments keyed by Guid, relying entirely on the generic
 * NavigationStateManager base.
 */
using System;
using Gandalf.Classes;

namespace Gandalf.ViewModels
{
    public class DialogViewModelStateManager : NavigationStateManager<Guid, DialogViewModelInitArguments>
    {
        public DialogViewModelStateManager() : base()
        {
        }
    }
}
