/*
 * Wraps one received RFT or RFU record (RFXInfo) as a list item. The constructor copies the title,
 * received date and item kind from the record and derives the localized status text. The RFTStatus
 * setter writes through to the record, then refreshes StatusText, which raises change
 * notifications. IsClosed checks the record's current status against the closed-status list for
 * its type, and IsNew hides the record's new flag once the item is closed. Replace carries the
 * details and the new flag over to an incoming replacement item.
 */
using Cloud;
using Gandalf.Classes;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gandalf.ROS.Common
{
    public partial class HIUpdateItemViewModel : ROSUpdateListItemViewModelBase, ICacheItem, IReplacementHandler<HIUpdateItemViewModel>
    {
        List<RFTStatus> closedRftStatusList;
        List<RFUStatus> closedRfuStatusList;

        string statusText;

        protected override MvxCommand CreateShowDetailsCommand()
        {
            // The lambda reads RFXInfo.RFTID when the command runs, so it targets whatever record
            // the item holds at that moment. The rftId name in the anonymous object is what
            // MvvmCross matches to the target's navigation parameter.
            return new MvxCommand(() =>
            {
                ShowViewModel<RFTDetailsViewModel>(new { rftId = RFXInfo.RFTID });
            });
        }

        public HIUpdateItemViewModel(RFXInfo info)
            : this()
        {
            RFXInfo = info;
            TitleText = info.GetLocalizedTitleText().Text;
            UpdateStatusText(info);

            ReceivedDate = info.ReceivedDate;
            // A record type other than RFT or RFU leaves ItemType at its default value.
            if (info.Type == RFXType.RFT)
            {
                ItemType = HIUpdateItemType.RFT;
            }
            else if (info.Type == RFXType.RFU)
            {
                ItemType = HIUpdateItemType.RFU;
            }
        }

        public RFXInfo RFXInfo { get; set; }
        public string IconName { get; set; }
        public GNColor IconColor { get; set; }
        public DateTimeOffset ReceivedDate { get; set; }
        public string TitleText { get; set; }

        public string StatusText
        {
            get => statusText;
            set
            {
                statusText = value;
                RaisePropertyChanged(nameof(StatusText));
            }
        }

        public HIUpdateItemType ItemType { get; set; }
        public string ReceivedDateText => RosStylingHelper.CreateFormattedDateString(ReceivedDate);

        public bool IsNew
        {
            // A closed item never reports as new, even when the record's flag is still set. The
            // setter writes the record's flag directly.
            get => RFXInfo.IsNew && !IsClosed;
            set => RFXInfo.IsNew = value;
        }

        public RFXDataInfo DetailsInfo { get; set; }

        public RFTStatus RFTStatus
        {
            get => RFXInfo.RFTStatus;
            set
            {
                RFXInfo.RFTStatus = value;
                RaisePropertyChanged(nameof(RFTStatus));
                UpdateStatusText(RFXInfo);
            }
        }


        void UpdateStatusText(RFXInfo info)
        {
            // Only RFT records set IconName here, so an RFU item keeps whatever icon name it
            // already had.
            if (info.Type == RFXType.RFT)
            {
                StatusText = info.RFTStatus.ToLocalizedString().Text;
                IconName = "card_allaround_xs";
            }
            else
            {
                StatusText = info.RFUStatus.ToLocalizedString().Text;
            }
        }

        [JsonIgnore]
        public bool IsClosed
        {
            get
            {
                if (RFXInfo.Type == RFXType.RFT)
                {
                    // Status membership in the matching closed list decides the result. A record
                    // of any other type counts as open.
                    return closedRftStatusList.Contains(RFXInfo.RFTStatus);
                }
                if (RFXInfo.Type == RFXType.RFU)
                {
                    return closedRfuStatusList.Contains(RFXInfo.RFUStatus);
                }
                return false;
            }
        }

        public HIUpdateItemViewModel Replace(HIUpdateItemViewModel replacement)
        {
            if (replacement != null)
            {
                replacement.DetailsInfo = DetailsInfo;
                // IsNew here is the computed value. A closed item therefore passes false to the
                // replacement's record, even when its own record flag is true.
                replacement.IsNew = IsNew;
            }

            return replacement;
        }
    }
}
