using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels
{
    /// <summary>
    /// Test page for overriding the name, firmware and label id of both hearing instruments.
    /// Segment 0 shows what the instruments report (fields locked), segment 1 the override (fields
    /// editable). An edit makes Apply available; Apply, Reset and Read take it back.
    /// </summary>
    public class TestPage7ViewModel : MvxViewModel
    {
        private int _selectedSegment;
        private bool _valuesChanged;

        public TestPage7ViewModel()
        {
            OnSelectSegment0 = new MvxCommand(() => SelectSegment(0, false));
            OnSelectSegment1 = new MvxCommand(() => SelectSegment(1, false));
            OnResetValuesAction = new MvxCommand(() => SelectSegment(0, true));
            OnReadHiAction = new MvxCommand(() => SelectSegment(0, true));
            OnApplyAction = new MvxCommand(() => ValuesChanged = false, () => ValuesChanged);
        }

        public MvxCommand OnSelectSegment0 { get; }

        public MvxCommand OnSelectSegment1 { get; }

        public MvxCommand OnResetValuesAction { get; }

        public MvxCommand OnReadHiAction { get; }

        public MvxCommand OnApplyAction { get; }

        public int SelectedSegment
        {
            get => _selectedSegment;
            private set
            {
                if (SetProperty(ref _selectedSegment, value))
                {
                    RaisePropertyChanged(nameof(LeftDeviceNameEnabled));
                    RaisePropertyChanged(nameof(LeftFirmwareEnabled));
                    RaisePropertyChanged(nameof(LeftPrivateLabelIdEnabled));
                    RaisePropertyChanged(nameof(RightDeviceNameEnabled));
                    RaisePropertyChanged(nameof(RightFirmwareEnabled));
                    RaisePropertyChanged(nameof(RightPrivateLabelIdEnabled));
                }
            }
        }

        public bool ValuesChanged
        {
            get => _valuesChanged;
            private set
            {
                if (SetProperty(ref _valuesChanged, value))
                {
                    OnApplyAction.RaiseCanExecuteChanged();
                }
            }
        }

        public bool LeftDeviceNameEnabled => SelectedSegment == 1;

        public bool LeftFirmwareEnabled => SelectedSegment == 1;

        public bool LeftPrivateLabelIdEnabled => SelectedSegment == 1;

        public bool RightDeviceNameEnabled => SelectedSegment == 1;

        public bool RightFirmwareEnabled => SelectedSegment == 1;

        public bool RightPrivateLabelIdEnabled => SelectedSegment == 1;

        /// <summary>
        /// Selects the segment; discardChanges also drops edits not yet applied.
        /// </summary>
        public void SelectSegment(int segment, bool discardChanges)
        {
            SelectedSegment = segment;
            if (discardChanges)
            {
                ValuesChanged = false;
            }
        }

        /// <summary>
        /// Edits count only in the override segment.
        /// </summary>
        public void TextFieldValueChanged()
        {
            if (SelectedSegment == 1)
            {
                ValuesChanged = true;
            }
        }
    }
}
