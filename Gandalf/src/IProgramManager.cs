/*
 * Declares how other code reads and changes the selected program on the left and right sides. It
 * covers lookups by ProgramInformation and Model.ProgramIndex, and per-side connection, mute and
 * auto-program queries. It also has three plain EventHandler change events and MvvmCross commands
 * for views to bind.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmCross.Core.ViewModels;

namespace Gandalf
{
    public interface IProgramManager
    {
        /// <summary>
        /// This is a property despite its Get prefix, and it returns a List that callers are able
        /// to modify.
        /// </summary>
        List<ProgramInformation> GetProgramInfoList { get; }

        int AvailableIndexRight { get; }
        int AvailableIndexLeft { get; }
        bool IsMixIn { get; }
        bool IsOnlyOneSideInMixIn { get; }

        bool IsFavorite(ProgramInformation pi);
        bool IsTSGEnabled(ProgramInformation pi);
        bool IsConnected(ProgramSide programSide);
        /// <summary>
        /// The side defaults to ProgramSide.Both when omitted.
        /// </summary>
        bool IsMuted(ProgramInformation pi, ProgramSide programSide = ProgramSide.Both);

        string GetProgramInformationName(ProgramInformation pi);

        event EventHandler ProgramSelectionChanged;
        event EventHandler ProgramSelectionChangedWithSrc;
        event EventHandler AvailableProgramCollectionChanged;

        /// <summary>
        /// An ObservableCollection, so views can follow additions and removals.
        /// AvailableProgramCollectionChanged is a separate event.
        /// </summary>
        ObservableCollection<ProgramInformation> AvailableProgramDefinitions { get; }

        Model.IProgram GetProgramFromHI(Model.ProgramIndex programIndex);

        bool IsIndexSelected(int newSelectedIndex);

        /// <summary>
        /// The index is nullable, so callers must handle the case of no value.
        /// </summary>
        Model.ProgramIndex? GetCurrentSelectedProgramIndex();

        bool IsInAutoProgram { get; }

        bool IsHiInTwoDifferentPrograms();

        bool IsAutoProgram(ProgramInformation pi);

        ProgramInformation AvailableProgramInformationLeft { get; }

        ProgramInformation AvailableProgramInformationRight { get; }

        bool IsInDifferentAutoPrograms { get; }
        ProgramInformation GetProgramInformationForIndex(int index);
        bool IsOneOfHIInAutoProgram();


        bool IsInFavorite { get; }

        string ProgramName { get; }

        uint GetCurrentSelectedEnvironmentID();

        Favorites.Favorite Favorite { get; }

        bool IsHIsConnected { get; }

        bool HasHIChangedFromFavorite();

        bool IsHiRightOnlyAutoProgram();

        bool IsHiLeftOnlyAutoProgram();

        bool CanSelectProgram { get; }

        bool IsProgramInformationSelected(ProgramInformation pi);

        bool IsProgramAutoProgram(ProgramInformation pi);

        bool IsProgramChangeOngoing { get; }

        ProgramInformation GetProgram(Model.ProgramIndex programindex);

        /// <summary>
        /// writeToHearingInstrument defaults to true when omitted.
        /// </summary>
        void ChangeSelectedProgram(ProgramInformation programInformation, bool writeToHearingInstrument = true);

        MvxCommand StartDraggingCommand { get; }

        MvxCommand<int> CommonCenterPagedItemChangedCommand { get; }

        MvxCommand<ProgramInformation> TopCollectionViewItemClickCommand { get; }

        MvxCommand<ProgramInformation> UserActivityChangeProgramCommand { get; }
    }
}
