/*
 * Provides the demo version of the RFT cache, which stores its items in its own JSON file. When
 * nothing is stored yet, it seeds one software RFT linked to the demo RSR, along with a rollback
 * record. The seeding runs from the overridden Load, which the RftCache constructor calls.
 * AddDemoItems fills the rollback dictionary through the indexer before the base constructor
 * checks it, so in that case the rollback file is not read. The constructor then calls Save, so
 * the seeded data is written at once.
 */
using System;
using System.Collections.ObjectModel;
using Cloud;

namespace Gandalf.ROS.Common
{
    public class DemoRftCache : RftCache
    {
        private const string LocalDataFileName = "DemoRftItemCache.json";

        /// <summary>
        /// Load and the optional seeding have already run inside the base constructor by this
        /// point, so Save persists whatever they produced.
        /// </summary>
        public DemoRftCache() : base(LocalDataFileName)
        {
            Save();
        }

        protected override System.Collections.ObjectModel.ObservableCollection<HIUpdateItemViewModel> Load()
        {
            // The base Load may yield null, for example when no file exists; falling back to an
            // empty collection lets the Count check below run either way.
            var result = base.Load() ?? new ObservableCollection<HIUpdateItemViewModel>();

            // if not items found, create some dummy RFT
            if (result.Count < 1)
            {
                AddDemoItems(result);
            }

            return result;
        }

        private void AddDemoItems(ObservableCollection<HIUpdateItemViewModel> result)
        {
            // When this flag is set, nothing is seeded and Load returns the empty collection.
            if (!Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.RSRDisabled)
            {
                // The RSRId points at RsrCache.DemoLinkedRsrId, so HasRftForRsr can link this RFT
                // to an RSR with that id.
                var rfxInfo = new RFXInfo(RFXType.Software)
                                  {
                                      Description = Resources.Strings.ROSNewRSRDetailsPageLabelDemoRFTTitle,
                                      ReceivedDate = new DateTime(2016, 8, 10),
                                      RFTID = Guid.NewGuid().ToString(),
                                      RFTStatus = RFTStatus.RedirectedToRFX,
                                      Type = RFXType.Software,
                                      IsNew= true,
                                      RSRId = DemoRsrCache.DemoLinkedRsrId,
                                      HiLeft = new HearingInstrumentInfo()
                                               {
                                                   EarSide = Earside.Left,
                                                   IsRFTEnabled = true,
                                                   IsRFUEnabled = true
                                               },
                                      HiRight = new HearingInstrumentInfo()
                                                {
                                                  EarSide = Earside.Right,
                                                  IsRFTEnabled = true,
                                                  IsRFUEnabled = true
                                                }
                };

                result.Add(new HIUpdateItemViewModel(rfxInfo));

				// Both packages are set, so RollbackViewModel shows a rollback row and a dispenser
				// row for this record. Their creation times are four and eight days before the
				// moment Load runs.
				var rollbackInfo = new RftRollBackInfo()
				{
					HIID = rfxInfo.HiRight.HIIDAsString,
					RftId = rfxInfo.RFTID,
					RollbackPackage = new RFXPackageInfo
					{
						CreationTime = new DateTimeOffset(DateTime.Now.Subtract(TimeSpan.FromDays(4))),
						DataType = RfxPackageInfoType.FittingData
					},
					DispenserPackage = new RFXPackageInfo
					{
						CreationTime = new DateTimeOffset(DateTime.Now.Subtract(TimeSpan.FromDays(8))),
						DataType = RfxPackageInfoType.Software
					}
				};

				// Keyed by the right instrument's id. The indexer creates the dictionary if
				// needed, and a later seed with the same id overwrites this entry.
				this[rfxInfo.HiRight.HIIDAsString] = rollbackInfo;
			}
        }
    }
}
