/*
 * Contract for querying and changing the selected program of the left and right hearing
 * instruments. Queries take a ProgramInformation, an index or a ProgramIndex, and
 * ChangeSelectedProgram performs the change. The events report selection changes, the start of a
 * change and changes to the available collection. ProgramSide picks which side a query concerns,
 * and ProgramTriggerSource names two origins, User and Location.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmCross.Commands;
using CyveZo.App.Model;
using CyveZo.XPlatform.Logging;

namespace Gandalf.Managers
{
    /// <summary>
    /// Two origins of a program change; IProgramManager itself never takes or returns this type.
    /// </summary>
    public enum ProgramTriggerSource
    {
        User,
        Location,
    }

    /// <summary>
    /// Both is listed first, so it is the default value (0) of an uninitialised ProgramSide, and it
    /// is also IsMuted's default argument.
    /// </summary>
    public enum ProgramSide
    {
        Both,
        Left,
        Right,
    }

    public interface IProgramManager
    {
        List<ProgramInformation> GetProgramInfoList { get; }
        int AvailableIndexRight { get; }
        int AvailableIndexLeft { get; }
        bool IsMixIn { get; }
        bool IsOnlyOneSideInMixIn { get; }
        bool IsFavorite(ProgramInformation pi);
        bool IsTSGEnabled(ProgramInformation pi);
        bool IsConnected(ProgramSide programSide);
        /// <summary>
        /// With the default ProgramSide.Both the query covers both sides at once; pass Left or
        /// Right to ask about a single side.
        /// </summary>
        bool IsMuted(ProgramInformation pi, ProgramSide programSide = ProgramSide.Both);
        string GetProgramInformationName(ProgramInformation pi);
        event EventHandler ProgramSelectionChanged;
        event EventHandler ProgramSelectionChangedWithSrc;
        event EventHandler AvailableProgramCollectionChanged;
        ObservableCollection<ProgramInformation> AvailableProgramDefinitions { get; }
        CyveZo.App.Model.IProgram GetProgramFromHI(ProgramIndex programIndex);
        bool IsIndexSelected(int newSelectedIndex);
        /// <summary>
        /// The return type is nullable, so callers must handle the case where no selected program
        /// index is available.
        /// </summary>
        ProgramIndex? GetCurrentSelectedProgramIndex();
        ProgramInformation GetProgramInformationForIndex(int index);
        CyveZo.App.Model.IProgram GetCurrentSelectedProgram();
        bool IsInAutoProgram { get; }

        bool IsHiInTwoDifferentPrograms();
        bool IsAutoProgram(ProgramInformation pi);
        ProgramInformation AvailableProgramInformationLeft { get; }
        ProgramInformation AvailableProgramInformationRight { get; }
        bool IsInDifferentAutoPrograms { get; }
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
        bool IsManualProgram(ProgramInformation pi);
        bool IsProgramAutoProgram(ProgramInformation pi);
        bool IsStreamerProgram(ProgramInformation pi);
        bool IsProgramChangeOngoing { get; }
        bool IsInManualProgram { get; }
        /// <summary>
        /// The two overloads map either a program object or a ProgramIndex to its
        /// ProgramInformation entry.
        /// </summary>
        ProgramInformation GetProgram(CyveZo.App.Model.IProgram program);
        ProgramInformation GetProgram(ProgramIndex programindex);
        /// <summary>
        /// writeToHearingInstrument defaults to true, so a caller has to pass false explicitly to
        /// opt out of the write.
        /// </summary>
        void ChangeSelectedProgram(ProgramInformation programInformation, bool writeToHearingInstrument = true);
        string GetProgramName(ProgramIndex programindex);
        /// <summary>
        /// Commands for view bindings; the generic ones receive the paged item index or the tapped
        /// ProgramInformation as their parameter.
        /// </summary>
        MvxCommand StartDraggingCommand { get; }
        MvxCommand<int> CommonCenterPagedItemChangedCommand { get; }
        MvxCommand<ProgramInformation> TopCollectionViewItemClickCommand { get; }
        MvxCommand<ProgramInformation> UserActivityChangeProgramCommand { get; }

        event EventHandler ProgramChangeInitiated;
    }
}
