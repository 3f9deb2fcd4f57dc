/*
 * Entry holding the view model stored under a Guid key in TAStateManager.
 */
using Gandalf.Classes;
using MvvmCross.Core.ViewModels;
using System;

namespace Gandalf.ViewModels.OpenTok
{
    public class TAInitArguments : INavigationStateManagerItem<Guid>
    {
        public Guid Id { get; set; }
        public MvxViewModel ViewModel { get; set; }
    }
}
