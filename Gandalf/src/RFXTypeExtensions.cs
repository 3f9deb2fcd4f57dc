/*
 * Turns remote optimization cloud enums and records into localized string ids for the UI, and
 * converts a remote support request flow into the view model that lists it. The enum mappers are
 * switches that return a new StringsIds for each listed value and throw for anything else. For an
 * RFTUpdate, the title and command text switch to a roll-back label once its status says the app
 * accepted and applied it. The ear side mapper also covers the both-ears case of a request.
 */
using System;
using Gandalf.Classes;
using Cloud;

namespace Gandalf
{
    public static class RFXTypeExtensions
    {
        /// <summary>
        /// Gives the fixed update title without looking at status; only RFTUpdate and RFUUpdate are
        /// known, and any other type throws IndexOutOfRangeException.
        /// </summary>
        public static StringsIds ToLocalizedName(this RFXType t)
        {
            switch (t)
            {
                case RFXType.RFTUpdate: return new StringsIds("RemoteOptimizationRFTUpdateTitle");
                case RFXType.RFUUpdate: return new StringsIds("RemoteOptimizationRFUUpdateTitle");
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }

    public static class RFXInfoExtensions
    {
        /// <summary>
        /// Unlike ToLocalizedName, the result also depends on status: an RFTUpdate whose RFTStatus
        /// is AcceptedAndAppliedByApp gets the roll-back id, and every other RFTUpdate gets the
        /// update title. RFTStatus is never read for an RFUUpdate.
        /// </summary>
        public static StringsIds GetLocalizedTitleText(this RFXInfo info)
        {
            switch (info.Type)
            {
                case RFXType.RFTUpdate:
                    // Passes the roll-back id together with the literal text "Roll back", the same
                    // pair that GetLocalizedCommandText returns for this case.
                    if (info.RFTStatus == RFTStatus.AcceptedAndAppliedByApp) {
                        return new StringsIds(UITestIDs.RollBack, "Roll back");
                    }
                    return new StringsIds("RemoteOptimizationRFTUpdateTitle");
                case RFXType.RFUUpdate:
                    return new StringsIds("RemoteOptimizationRFUUpdateTitle");
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Follows the same branches as GetLocalizedTitleText, so the button label matches the
        /// title. An applied RFTUpdate gives roll back; any other RFTUpdate or any RFUUpdate gives
        /// the apply label.
        /// </summary>
        public static StringsIds GetLocalizedCommandText(this RFXInfo info)
        {
            switch (info.Type)
            {
                case RFXType.RFTUpdate:
                    if (info.RFTStatus == RFTStatus.AcceptedAndAppliedByApp) {
                        return new StringsIds(UITestIDs.RollBack, "Roll back");
                    }
                    return new StringsIds("RemoteOptimizationRFXDetailsButtonApply");
                case RFXType.RFUUpdate:
                    return new StringsIds("RemoteOptimizationRFXDetailsButtonApply");
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }

    public static class RFTStatusExtensions
    {
        /// <summary>
        /// Maps each of the eight listed RFTStatus values to a resource key that ends with the
        /// member's name; any other value throws IndexOutOfRangeException.
        /// </summary>
        public static StringsIds ToLocalizedString(this RFTStatus status)
        {
            switch (status)
            {
                case RFTStatus.Undefined:
                    return new StringsIds("RemoteOptimizationRFTStatusUndefined");
                case RFTStatus.AcceptedAndAppliedByApp:
                    return new StringsIds("RemoteOptimizationRFTStatusAcceptedAndAppliedByApp");
                case RFTStatus.DeletedByDispenser:
                    return new StringsIds("RemoteOptimizationRFTStatusDeletedByDispenser");
                case RFTStatus.DownloadedByApp:
                    return new StringsIds("RemoteOptimizationRFTStatusDownloadedByApp");
				case RFTStatus.Failed:
					return new StringsIds("RemoteOptimizationRFTStatusFailed");
				case RFTStatus.RejectedByApp:
					return new StringsIds("RemoteOptimizationRFTStatusRejectedByApp");
				case RFTStatus.SavedInCloud:
					return new StringsIds("RemoteOptimizationRFTStatusSavedInCloud");
				case RFTStatus.SentToApp:
					return new StringsIds("RemoteOptimizationRFTStatusSentToApp");
				default:
                    throw new IndexOutOfRangeException();
            }
        }
    }

    public static class RFUStatusExtensions
    {
        /// <summary>
        /// Covers nine RFUStatus values; each key copies the member name exactly, including the
        /// lowercase "by" in AcceptedbyApp, so renaming a member means renaming its resource key as
        /// well.
        /// </summary>
        public static StringsIds ToLocalizedString(this RFUStatus status)
        {
			switch (status)
            {
                case RFUStatus.AcceptedbyApp:
                    return new StringsIds("RemoteOptimizationRFUStatusAcceptedbyApp");
                case RFUStatus.ApprovedToDownload:
                    return new StringsIds("RemoteOptimizationRFUStatusApprovedToDownload");
                case RFUStatus.DeletedByAdmin:
                    return new StringsIds("RemoteOptimizationRFUStatusDeletedByAdmin");
                case RFUStatus.DownloadedByApp:
                    return new StringsIds("RemoteOptimizationRFUStatusDownloadedByApp");
                case RFUStatus.Failed:
                    return new StringsIds("RemoteOptimizationRFUStatusFailed");
                case RFUStatus.NotifiedToApp:
                    return new StringsIds("RemoteOptimizationRFUStatusNotifiedToApp");
                case RFUStatus.RejectedByApp:
                    return new StringsIds("RemoteOptimizationRFUStatusRejectedByApp");
                case RFUStatus.Undefined:
                    return new StringsIds("RemoteOptimizationRFUStatusUndefined");
                case RFUStatus.UploadedToCloud:
                    return new StringsIds("RemoteOptimizationRFUStatusUploadedToCloud");
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }

    public static class RSRtatusExtensions
    {
        /// <summary>
        /// Unlike the other status mappers, an unknown RSRStatus throws ArgumentOutOfRangeException
        /// rather than IndexOutOfRangeException, so a caller that catches only one of them will not
        /// catch the other.
        /// </summary>
        public static StringsIds ToLocalizedString(this RSRStatus status)
        {
            switch (status)
            {
                case RSRStatus.Undefined:
                    return new StringsIds("RemoteOptimizationRSRStatusUndefined");
                case RSRStatus.Closed:
                    return new StringsIds("RemoteOptimizationRSRStatusClosed");
                case RSRStatus.Failed:
                    return new StringsIds("RemoteOptimizationRSRStatusFailed");
                case RSRStatus.Sent:
                    return new StringsIds("RemoteOptimizationRSRStatusSent");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public static class RSREarSideExtensions
    {
        /// <summary>
        /// Both maps to BothEar, so unlike the hearing instrument side mapper this one can return a
        /// two-ear value; any other value throws IndexOutOfRangeException.
        /// </summary>
        public static Earside ToCloudEarSide(this ROS.Common.RsrEarside side)
        {
            switch (side)
            {
                case ROS.Common.RsrEarside.Left:
                    return Earside.LeftEar;
                case ROS.Common.RsrEarside.Both:
                    return Earside.BothEar;
                case ROS.Common.RsrEarside.Right:
                    return Earside.RightEar;
                
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }

    public static class RsrFlowExtensions
    {
        /// <summary>
        /// Builds the list entry for a request flow. The status only tells failed flows apart:
        /// Failed gives RSRStatus.Failed, and every other flow state, including unfinished ones,
        /// shows as Sent.
        /// </summary>
        public static ROS.RsrViewModel ToRsrViewModel(
            this ROS.Common.RsrFlow flow)
        {
            // The view button opens the flow's summary.
            var showStatuButton = new ViewModels.Common.ButtonViewModel
            {
				Click = flow.CreateShowSummaryCommand()
            };

            // The timestamp is the local time of this call, not a time taken from the flow, so
            // converting the same flow twice gives two different timestamps.
            return new ROS.RsrViewModel(
                title: flow.Title,
                timeStamp: DateTimeOffset.Now,
				status: flow.FlowState == ROS.Common.RsrFlowState.Failed ? Cloud.RSRStatus.Failed : Cloud.RSRStatus.Sent,
				iconName: "ros_entry_illustration_2_s",
				actionViewModel: showStatuButton);
        }
    }
}
