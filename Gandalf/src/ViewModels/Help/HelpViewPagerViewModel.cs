/*
 * Presents a help group's pages under a dark header with a right-aligned close button. Init
 * receives a Guid, reads the stored arguments from the singleton state manager and takes the group
 * from them. The header title comes from the group's Header, and the footer is the group's own
 * FooterViewModel. The group therefore needs its Header set and CreateFooter called before
 * navigation.
 */
using System;
using System.Linq;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;

namespace Gandalf.ViewModels.Help
{
    public class HelpViewPagerViewModel : MvxViewModel
    {
        private HelpViewModelInitArguments InitArguments;

        public FrameBackground Background { get; } = new FrameBackground();

        public HelpViewPagerViewModel()
        {
            CloseViewCommand = new MvxCommand(() => Close(this));
        }

        public void Init(Guid id)
        {
            var stateManager = Mvx.GetSingleton<HelpViewModelStateManager>();

            InitArguments = stateManager[id];

            Group = InitArguments.HelpGroup;

            HeaderVM = HeaderViewModelFactory.CreateHeader(Group.Header.Text, ColorStyles.Dark);
            HeaderVM.AddButton(new StringsIds(), CloseViewCommand, Alignment.Right);
            HeaderVM.ButtonList.FirstOrDefault().Icon.IconName = "icon_close_m";
        }

        private void GoBack()
        {
            Close(this);
        }

        #region Properties

        public IMvxCommand CloseViewCommand { get; private set; }

        public HelpGroupsViewModel Group { get; set; }

        /// <summary>
        /// A pass-through with no caching; reading it before Init has set Group throws
        /// NullReferenceException.
        /// </summary>
        public FooterViewModel FooterVM
        {
            get => Group.FooterViewModel;
        }

        public HeaderViewModel HeaderVM { get; private set; }

        #endregion
    }
}
