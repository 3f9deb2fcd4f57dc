/*
 * Navigation payload stored by Guid that carries a help group to HelpViewPagerViewModel.
 */
using System;
using Gandalf.Classes;

namespace Gandalf.ViewModels.Help
{
    public class HelpViewModelInitArguments : INavigationStateManagerItem<Guid>
    {
        public Guid Id { get; set; }
        public HelpGroupsViewModel HelpGroup { get; set; }
    }
}
