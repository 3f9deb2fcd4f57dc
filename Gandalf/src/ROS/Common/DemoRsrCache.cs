/*
 * Provides the demo version of the RSR cache, which stores its items in its own JSON file. When
 * the loaded list is empty, it seeds two sample RSRs. Seeding happens in the overridden Load,
 * which the RsrCache constructor calls. The constructor then saves, so the samples are persisted
 * right away.
 */
using System;
using System.Collections.ObjectModel;
using Cloud;
using Gandalf.Classes;

namespace Gandalf.ROS.Common
{
    public class DemoRsrCache :RsrCache
    {
        private const string LocalDataFileName = "DemoRsrItemCache.json";
        public DemoRsrCache() : base(LocalDataFileName)
        {
            Save();
        }

        protected override System.Collections.ObjectModel.ObservableCollection<RsrViewModel> Load()
        {
            // A null result from the base Load is treated like an empty list, so seeding still
            // happens.
            var result = base.Load() ?? new ObservableCollection<RsrViewModel>();

            // if not items found, create some dummy RSR 
            if (result.Count < 1)
            {
                AddDemoItems(result);
            }

            return result;
        }

        private void AddDemoItems(ObservableCollection<RsrViewModel> result)
        {
            // The counter is pre-incremented for each entry, giving ids "1" and "2" in insertion
            // order.
            var id = 0;

            // IconNameRead is the protected constant inherited from RsrCache.
            result.Add(
                new RsrViewModel(new StringsIds("ROSNewRSRDefineProblemStepOneChoiceLabelTooLoud"), DateTime.Now, RSRStatus.Delivered, IconNameRead)
                {
                    RsrData = new RSRResponseInfo()
                    {
                        Id = (++id).ToString(),
                        AutoReplyMessage = Resources.Strings.ROSNewRSRDefineProblemStepOneChoiceLabelTooLoud,
                        Status = RSRStatus.Delivered,
                        ReceivedDate = new DateTime(2016, 8, 8)
                    }
                }
            );

            result.Add(
                new RsrViewModel(new StringsIds("ROSNewRSRDefineProblemStepOneChoiceLabelTooSoft"), DateTime.Now, RSRStatus.Delivered, IconNameRead)
                {
                    RsrData = new RSRResponseInfo()
                    {
                        Id = (++id).ToString(),
                        AutoReplyMessage = Resources.Strings.ROSNewRSRDefineProblemStepOneChoiceLabelTooSoft,
                        Status = RSRStatus.Completed,
                        ReceivedDate = new DateTime(2016, 8, 8)
                    }
                }
            );
        }
    }
}
