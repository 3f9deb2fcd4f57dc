/*
 * Builds the debug detail list for one RFT. It fetches the RFT's data from the cloud manager,
 * deserializes its package JSON, and fills a list of title and value rows, which goes into
 * DataModel only once the list is complete. A missing result, metadata or payload list still
 * yields a list, with empty values after their names.
 */
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace Gandalf.ROS.UpdatesAndRequests
{
    public partial class RftPackageDetailsForDebuggingPurposeViewModel
    {
        /// <summary>
        /// Fetches the package of the parameter's RFT and lists its header, then each payload
        /// assignment under its own heading.
        /// </summary>
        private async Task InitializeData()
        {
            var data = await _cloudManager.RFT.GetRFTDataAsync(_parameter.RftId);
            // A missing result or package string is parsed as an empty object, so later lookups
            // meet null metadata instead of failing.
            var package = JsonConvert.DeserializeObject<RftPackageForDebugPurpose>(data?.PackageData ?? "{}");
            var rows = new MvxObservableCollection<IRftPackageDetailsForDebuggingPurposeModel>();

            void Title(string title) => rows.Add(new RftPackageDetailsForDebuggingPurposeTitleModel { Title = title });
            // A null value prints as nothing after the colon, for example "Version: ".
            void Value(string name, object value) => rows.Add(new RftPackageDetailsForDebuggingPurposeValueModel { Value = $"{name}: {value}" });

            Title("Package " + _parameter.RftId);
            var info = package?.Metadata?.PackageInformation;
            Value("Version", info?.Version);
            Value("PackageType", info?.PackageType);
            Value("CreationTime", info?.CreationTime);
            Value("Description", info?.Description);

            // Without payload assignments, the list ends after the four package values.
            foreach (var payload in package?.Metadata?.PayloadAssignments ?? new PayloadAssignmentForDebugPurpose[0])
            {
                Title("Container " + payload.ContainerIndex);
                // The cast shows the EarSide member name; a number that names no member prints as
                // the number.
                Value("Side", (EarSide)payload.Side);
                Value("PayLoadType", payload.PayLoadType);
                Value("HearingInstrumentID", payload.HearingInstrumentId);
                Value("SerialNumber", payload.SerialNumber);
                Value("BleAddress", payload.BleAddress);
                Value("IsRFTEnabled", payload.IsRftEnabled);
                Value("IsRFUEnabled", payload.IsRfuEnabled);
                Value("FittingSessionID", payload.FittingSessionId);
                Value("CreationTime", payload.CreationTime);
                Value("CDIVersion", payload.CdiVersion);
                Value("FDIVersion", payload.FdiVersion);
                Value("ReceiverType", payload.ReceiverType);
            }

            // DataModel is replaced only after every row is added, so it never holds a partly
            // filled list.
            DataModel = rows;
        }
    }
}
