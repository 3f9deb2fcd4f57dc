/*
 * Holds one remote firmware update: its id, target instrument, firmware version, and the update
 * and restore data.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;

namespace CyveZo.App.Cloud
{
	public class RemoteFirmwareUpdateInfo
	{
		public String FirmwareVersion { get; set; }

		public HearingInstrumentInfo HearingInstrument { get; set; }

		public String RfuId { get; set; }

		public FirmwareUpdateData UpdateData { get; set; }

		public FirmwareUpdateData RestoreData { get; set; }
	}
}
