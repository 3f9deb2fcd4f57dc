/*
 * Carries the sticky volume flag both ways: model changes to EnableStickyVolumeControl are written
 * with SetStickyVC, and notifications from the aid are read back into the model with GetStickyVC.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
	/// <summary>
	/// Two-way link between the sticky volume flag and the model.
	/// </summary>
	public class HIEnableStickyVCPipe : HIPlatformInstrumentPipe<GNEnableStickyVC>
	{
		public override string[] ModelProperties => new[] { nameof(HearingInstrument.EnableStickyVolumeControl) };

		public override async Task ApplyValue(GNEnableStickyVC property, HearingInstrument instrument)
		{
			await property.SetStickyVC(instrument.EnableStickyVolumeControl);
		}

		/// <summary>
		/// Because this is async void, the caller returns before GetStickyVC completes, and the
		/// model is set only once the read finishes.
		/// </summary>
		public override async void ValueChanged(GNEnableStickyVC property, HearingInstrument instrument)
		{
			instrument.EnableStickyVolumeControl = await property.GetStickyVC();
		}
	}
}
