/*
 * Sends an instrument's device history record through the cloud manager and keeps a list of what
 * was last sent per instrument, stored as JSON in one user setting. The list loads once in the
 * constructor. After each successful send the instrument's entry is added or replaced and the
 * whole list is written back. A failed send is logged and nothing is saved, so the instrument
 * still qualifies for the next attempt.
 */
using Common.Logging;
using Cloud;
using Newtonsoft.Json;
using Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gandalf
{
    public class DHRRepository : IDHRRepository
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<DHRRepository>();
        private readonly IPersistenceManager PersistenceManager;
        private readonly ICloudManager CloudManager;

        public const string DHRTable = "settings.dhr.list";

        public DHRRepository(IPersistenceManager persistenceManager, ICloudManager cloudManager)
        {
            PersistenceManager = persistenceManager;
            CloudManager = cloudManager;

            // Loaded once; later changes are made in memory and persisted by SaveDHRData.
            DHRModelList = LoadAllDHRDataFromUserSettings(DHRTable);
        }

        public async Task SendDRHData(Model.IHearingInstrument hearingInstrument)
        {
            try
            {
                await CloudManager.DHR.SendDeviceHistoryRecordsAsync(hearingInstrument);

                // Runs only after the cloud call completes without throwing.
                SaveDHRData(hearingInstrument);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "SendDRHData exception caught");
            }
        }

        private List<DHRModel> LoadAllDHRDataFromUserSettings(string table)
        {
            List<DHRModel> _dhrModelList = new List<DHRModel>();
            var dhrList = PersistenceManager.GetUserSettingAsString(table);
            // A missing or blank setting gives an empty list.
            if (!string.IsNullOrWhiteSpace(dhrList))
            {
                _dhrModelList = JsonConvert.DeserializeObject<List<DHRModel>>(dhrList);
            }
            return _dhrModelList;
        }

        private void SaveDHRData(Model.IHearingInstrument hearingInstrument)
        {
            var updatedDHRModel = HITODHRmodel(hearingInstrument);
            var dhrModel = DHRModelList.FirstOrDefault(x => x.UUID == updatedDHRModel.UUID);

            if (dhrModel == null)
            {
                DHRModelList.Add(updatedDHRModel);
            }
            else
            {
                var index = DHRModelList.IndexOf(dhrModel);
                // Replaces the entry in place, keeping one entry per UUID.
                DHRModelList[index] = updatedDHRModel;
            }

            // The full list is rewritten each time, not only the changed entry.
            PersistenceManager.SetUserSetting(DHRTable, JsonConvert.SerializeObject(DHRModelList));
        }

        private DHRModel HITODHRmodel(Model.IHearingInstrument hearingInstrument)
        {
            return new DHRModel()
            {
                UUID = hearingInstrument.UUID,
                LastFittedID = hearingInstrument.LastFittedId,
                Firmware = hearingInstrument.Info.FirmwareRevision
            };
        }

        public List<DHRModel> DHRModelList { get; private set; }
    }
}
