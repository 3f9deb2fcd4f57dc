/*
 * Builds a header bar with a title, a demo-mode model and a list of toolbar buttons added through
 * chainable methods. Close and back buttons wrap either an action or a Close call on a given view
 * model in an MvxCommand. They are tagged Cancel or Navigation, and CancelButton looks up the
 * Cancel one. SetupColors passes the header's ColorStyle to every button and to the title.
 */
using System;
using System.Linq;
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;
using System.Collections.ObjectModel;
using Gandalf.ViewModels.Common.Factories;

namespace Gandalf.ViewModels.Common
{
    public class HeaderViewModel : BaseBarViewModel
    {
        private ObservableCollection<ToolbarButtonViewModel> _buttonList;

        public ObservableCollection<ToolbarButtonViewModel> ButtonList
        {
            get => _buttonList;
            private set => SetProperty(ref _buttonList, value);
        }

        /// <summary>
        /// Computed from ButtonList on each read, and assignments to it are ignored.
        /// </summary>
        public ToolbarButtonViewModel CancelButton
        {
            get
            {
                return FindHeaderCloseButton();
            }
            set
            {
            }
        }

        public LabelViewModel Title { get; set; }
        public DemoModeViewModel DemoModeViewModel { get; set; }

        public HeaderViewModel()
        {
            Title = new HeaderLabelViewModel();
            ButtonList = new ObservableCollection<ToolbarButtonViewModel>();
            DemoModeViewModel = new DemoModeViewModel();
        }

        public HeaderViewModel AddButton(StringsIds title, IMvxCommand clickCommand, Alignment alignment)
        {
            if (ButtonList == null)
            {
                ButtonList = new ObservableCollection<ToolbarButtonViewModel>();
            }

            // Passes an empty icon name along with the title and the header's current ColorStyle.
            this.ButtonList.Add(ButtonViewModelFactory.CreateToolbarButton(string.Empty, title, clickCommand, ColorStyle, alignment));
        
            return this;
        }

        public HeaderViewModel AddCloseButton(IMvxViewModel viewModelToClose)
        {
            // The lambda captures viewModelToClose and calls Close on it each time the command
            // runs.
            AddCloseButton(() => Close(viewModelToClose));
            return this;
        }

        public HeaderViewModel AddCloseButton(Action closeAction)
        {
            if (ButtonList == null)
            {
                ButtonList = new ObservableCollection<ToolbarButtonViewModel>();
            }

            MvxCommand command = new MvxCommand(closeAction);

            // Icon-only and right-aligned. The Cancel type set next is what FindHeaderCloseButton
            // and CancelButton match.
            var button = ButtonViewModelFactory.CreateToolbarButton("icon_close_m", new StringsIds(), command, ColorStyle, Alignment.Right);

            button.ButtonType = ToolbarButtonType.Cancel;
            button.Icon.NormalColor = button.Icon.NormalColor;
            
            ButtonList.Add(button);

            return this;
        }

        public HeaderViewModel AddBackButton(IMvxViewModel viewModelToClose)
        {
            AddBackButton(() => Close(viewModelToClose));
            return this;
        }

        public HeaderViewModel AddBackButton(Action backButtonAction)
        {
            if (ButtonList == null)
            {
                ButtonList = new ObservableCollection<ToolbarButtonViewModel>();
            }

            MvxCommand command = new MvxCommand(backButtonAction);

            // Icon-only and left-aligned, tagged Navigation so it is never returned as the close
            // button.
            var button = ButtonViewModelFactory.CreateToolbarButton("icon_arrow_back_m", new StringsIds(), command, ColorStyle, Alignment.Left);

            button.ButtonType = ToolbarButtonType.Navigation;
            button.Icon.NormalColor = button.Icon.NormalColor;

            ButtonList.Add(button);

            return this;
        }

        internal override void SetupColors()
        {
            base.SetupColors();

            // The loop needs ButtonList to be non-null, which the constructor ensures.
            foreach (ToolbarButtonViewModel toolbarButton in ButtonList)
            {
                toolbarButton.ColorStyle = this.ColorStyle;
            }

            this.Title.ColorStyle = this.ColorStyle;
        }

        public ToolbarButtonViewModel FindHeaderCloseButton()
        {
            // Returns the first Cancel-type button, or null when there is none, for example when
            // only AddBackButton was used.
            return ButtonList.FirstOrDefault(x => x.ButtonType == ToolbarButtonType.Cancel);
        }
    }
}
