/*
 * Plain data for one remote firmware update: target instrument, version, id, and the update and
 * restore data.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace Cloud
{
	public class RemoteFirmwareUpdateInfo
	{
		public string FirmwareVersion { get; set; }

		public HearingInstrumentInfo HearingInstrument { get; set; }

		public string RfuId { get; set; }

		public FirmwareUpdateData UpdateData { get; set; }

		public FirmwareUpdateData RestoreData { get; set; }
	}
}
