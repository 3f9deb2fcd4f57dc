/*
 * Holds one program row on a test page: a name per side, whether each side is available and
 * selected, and whether the availability toggle is offered. Every flag and name goes through
 * SetProperty, so views hear of a change only when the value differs. The three commands are plain
 * settable properties, filled in by whoever creates the row.
 */
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.TestPage
{
    public class TestPageProgramViewModel : MvxViewModel
    {
        private string _nameLeft;
        private string _nameRight;

        private bool _toggleAvailable;
        private bool _availableLeft;
        private bool _availableRight;

        private bool _selectedLeft;
        private bool _selectedRight;

        public string NameLeft
        {
            get { return _nameLeft; }
            set { SetProperty(ref _nameLeft, value); }
        }

        public string NameRight
        {
            get { return _nameRight; }
            set { SetProperty(ref _nameRight, value); }
        }

        public bool ToggleAvailable
        {
            get { return _toggleAvailable; }
            set { SetProperty(ref _toggleAvailable, value); }
        }

        public bool AvailableLeft
        {
            get { return _availableLeft; }
            set { SetProperty(ref _availableLeft, value); }
        }

        public bool AvailableRight
        {
            get { return _availableRight; }
            set { SetProperty(ref _availableRight, value); }
        }

        public bool SelectedLeft
        {
            get { return _selectedLeft; }
            set { SetProperty(ref _selectedLeft, value); }
        }

        public bool SelectedRight
        {
            get { return _selectedRight; }
            set { SetProperty(ref _selectedRight, value); }
        }

        /// <summary>
        /// These raise no change notification, so a command assigned after a view has bound stays
        /// unseen by it.
        /// </summary>
        public MvxCommand LeftButtonSelectedCommand { get; set; }
        public MvxCommand RightButtonSelectedCommand { get; set; }
        public MvxCommand AvailableToggleCommand { get; set; }
    }
}
