using System;
using System.Collections.Generic;
using System.Linq;
using Cloud;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;
using StringsIds = Gandalf.Classes.StringsIds;

namespace Gandalf.ROS.RFU
{
    /// <summary>
    /// Only members marked JsonProperty are persisted, so IsNew is not kept across restarts.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RfuFlow : PageViewModelNavigationStateBase, ICacheItem
    {
        [JsonProperty] public string RfuId { get; set; }

        /// <summary>
        /// Keyed per instrument; package order comes from OrderedKeyValues, not from insertion
        /// order.
        /// </summary>
        [JsonProperty] public Dictionary<string, RemoteFirmwareUpdateInfo> DataDictionary { get; set; }
        
        [JsonProperty] public Dictionary<string, CyveZo.XPlatform.CloudCommonData.Models.RFUReleaseNotesDataModel> ReleaseNotesDictionary { get; set; }
        [JsonProperty] public int CurrentPackageIndex { get; set; }
        [JsonProperty] public bool InstallationStarted { get; set; }
        [JsonProperty] public bool InstallationAbortedFromBatteryFailure { get; set; }

        /// <summary>
        /// The Index for which the user was considered safe enough to abort the RFU failure
        /// </summary>
        [JsonProperty] public int RecoveryStartIndex { get; set; }

        /// <summary>
        /// Returns the package at CurrentPackageIndex in ear-side order, or null when the index is
        /// past the end or the dictionary is null. For example, index 1 with left and right entries
        /// gives the second ear side's package.
        /// </summary>
        public RemoteFirmwareUpdateInfo GetCurrentValue()
        {
            // Begin calculate current package
            int index = 0;

            foreach (var value in OrderedValues)
            {
                if (index == CurrentPackageIndex)
                    return value;

                ++index;
            }

            // End calculate current package

            return null;
        }

        public IEnumerable<RemoteFirmwareUpdateInfo> OrderedValues => OrderedKeyValues.Select(x => x.Value);

        public IEnumerable<KeyValuePair<string, RemoteFirmwareUpdateInfo>> OrderedKeyValues
        {
            get
            {
                // Sorting by ear side keeps package indexes stable across save and reload. A null
                // dictionary yields an empty sequence.
                return DataDictionary?.OrderBy(x => x.Value.HearingInstrument.EarSide) ?? Enumerable.Empty<KeyValuePair<string, RemoteFirmwareUpdateInfo>>();
            }
        }

        /// <summary>
        /// States whether the viewModel was loaded with no data in the cache. If it has data already we know that we should be able to proceed normal manner.
        /// Otherwise we have to download the data and only then ask for permissions.
        /// </summary>
        public bool IsNew
        {
            get;
            set;
        }
    }
}
