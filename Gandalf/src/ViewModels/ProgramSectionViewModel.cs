/*
 * Shows one titled section of program tiles. ReflectSection rebuilds the list from the program
 * manager's available definitions that pass a caller's filter. SetupColors reapplies the current
 * color style to the existing items and restyles the header from the theme.
 */
using Gandalf.Home.Program;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Gandalf.ViewModels
{
    public class ProgramSectionViewModel : ThemedMvxViewModel
    {
        #region Local

        private readonly ProgramManager ProgramManager;

        #endregion Local

        #region Properties

        public LabelViewModel Header { get; set; }
        public ObservableCollection<ProgramItemViewModel> Programs { get; set; }
        public IMvxCommand SelectProgramItemCommand { get; set; }

        #endregion Properties

        #region Init

        public ProgramSectionViewModel() : base()
        {
            Programs = new ObservableCollection<ProgramItemViewModel>();
            Header = new LabelViewModel();
            ProgramManager = Mvx.GetSingleton<ProgramManager>();
        }

        #endregion Init

        #region Setup

        internal override void SetupColors()
        {
            // Only items already in the list are restyled here. Items built later pick up
            // ColorStyle in CreateBaseItemViewModel.
            foreach (ProgramItemViewModel item in Programs)
                item.ColorStyle = ColorStyle;

            Header.FontStyle = Theme.FontStyles.CaptionHeaderLeft;
            Header.NormalColor = Theme.Element;
        }
        #endregion Setup

        #region Methods

        public void ReflectSection(Func<ProgramInformation, bool> query, bool isInEditMode)
        {
            // Clearing first makes repeated calls replace the section's items instead of appending
            // to them.
            Programs.Clear();
            foreach (var program in ProgramManager.AvailableProgramDefinitions.Where(query))
                Programs.Add(CreateBaseItemViewModel(program, isInEditMode));
        }

        private ProgramItemViewModel CreateBaseItemViewModel(ProgramInformation program, bool isInEditMode)
        {
            ProgramItemViewModel item = new ProgramItemViewModel(ColorStyle);
            item.ColorStyle = ColorStyle;
            item.ReflectBasedOnProgram(program);

            // In edit mode the enabled state is not reflected, so items keep whatever
            // ReflectBasedOnProgram set.
            if (!isInEditMode)
                item.ReflectEnabledState();

            return item;
        }
        #endregion Methods
        
    }
}
