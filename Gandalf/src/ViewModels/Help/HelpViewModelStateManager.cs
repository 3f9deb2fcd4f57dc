/*
 * Stores help navigation arguments by Guid; the pager resolves it as an Mvx singleton.
 */
using System;
using Gandalf.Classes;

namespace Gandalf.ViewModels.Help
{
    public class HelpViewModelStateManager : NavigationStateManager<Guid, HelpViewModelInitArguments>
    {
    }
}
