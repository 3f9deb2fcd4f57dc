/*
 * Tracks the hearing instruments of the current hearing system and raises
 * HearingInstrumentConnected whenever one of them reports State changing to Connected. CreateAsync
 * fetches the IHearingModel singleton and assigns it. The HearingModel setter subscribes to system
 * changes and sets HearingSystem. The HearingSystem setter moves PropertyChanged handlers from the
 * old left and right instruments to the new ones. The Info and Model properties are computed on
 * every read and leave out instruments whose state is Disconnected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Cloud.Extensions;

using CyveZo.XPlatform.CloudCommonData.Models;

using Common;
using Common.Extensions;
using Model;

namespace Cloud
{
	public sealed class HearingInstrumentConnectedEventArgs : EventArgs
	{
		public HearingInstrumentConnectedEventArgs(IHearingInstrument instrument)
		{
			Instrument = instrument;
		}

		public IHearingInstrument Instrument { get; private set; }
	}

	public sealed class AppRegistrationInfo
	{
		private AppRegistrationInfo()
		{
		}

		/// <summary>
		/// The constructor is private, so this is the only way to build an instance. Assigning
		/// HearingModel in the initializer runs its setter, which hooks the model and instrument
		/// events before the instance is returned.
		/// </summary>
		public static async Task<AppRegistrationInfo> CreateAsync(IDeviceInfo deviceInfo)
		{
			if (deviceInfo == null)
				throw new ArgumentNullException(nameof(deviceInfo));

			return new AppRegistrationInfo
			{
				DeviceInfo = deviceInfo,
				HearingModel = await Singleton.Get<IHearingModel>()
			};
		}

		public event EventHandler<HearingInstrumentConnectedEventArgs> HearingInstrumentConnected;

		public void OnHearingInstrumentConnected(IHearingInstrument instrument)
		{
			HearingInstrumentConnected.Raise(this, new HearingInstrumentConnectedEventArgs(instrument));
		}

		public IDeviceInfo DeviceInfo { get; private set; }

		/// <summary>
		/// Yields left, then right, skipping null sides, so there are zero to two items. Unlike
		/// HearingInstrumentInfos, disconnected instruments are still included here.
		/// </summary>
		public IEnumerable<IHearingInstrument> HearingInstruments
		{
			get
			{
				if (HILeft != null)
					yield return HILeft;
				if (HIRight != null)
					yield return HIRight;
			}
		}

		public IEnumerable<HearingInstrumentInfo> HearingInstrumentInfos
		{
			get
			{
				if (HILeftInfo != null)
					yield return HILeftInfo;
				if (HIRightInfo != null)
					yield return HIRightInfo;
			}
		}

		/// <summary>
		/// True when at least one side exists and is not in the Disconnected state.
		/// </summary>
		public bool HasConnectedHearingInstruments => HILeftInfo != null || HIRightInfo != null;

		public IHearingInstrument HILeft => HearingSystem?.HILeft;

		/// <summary>
		/// Calls ToInfo again on each read. The result is null when there is no left instrument or
		/// when it is Disconnected.
		/// </summary>
		public HearingInstrumentInfo HILeftInfo => HILeft?.State == HearingInstrumentState.Disconnected ? null : HILeft?.ToInfo();

		public IHearingInstrument HIRight => HearingSystem?.HIRight;

		public HearingInstrumentInfo HIRightInfo => HIRight?.State == HearingInstrumentState.Disconnected ? null : HIRight?.ToInfo();

		public HearingInstrumentDataModel HILeftModel => HILeftInfo?.ToHIDataModel();

		public HearingInstrumentDataModel HIRightModel => HIRightInfo?.ToHIDataModel();

		public bool IsInDemoMode => HearingModel.DemoMode;

		private IHearingModel HearingModel
		{
			get { return hearingModel; }
			// Unsubscribes from the previous model before replacing it, so an old model's system
			// changes no longer reach this instance. Setting HearingSystem here also re-registers
			// the instrument handlers.
			set
			{
				if (HearingModel != null)
				{
					HearingModel.CurrentHearingSystemChanged -= CurrentHearingSystemChangedHandler;
				}
				hearingModel = value;
				HearingSystem = value?.CurrentHearingSystem;
				if (HearingModel != null)
				{
					HearingModel.CurrentHearingSystemChanged += CurrentHearingSystemChangedHandler;
				}
			}
		}

		private IHearingSystem HearingSystem
		{
			get { return hearingSystem; }
			set
			{
				// Deregisters from the old system's instruments before swapping the field and
				// registers on the new ones after it. Reversing this order would leave handlers on
				// the old instruments or skip the new ones.
				DeRegisterHI(HearingSystem?.HILeft);
				DeRegisterHI(HearingSystem?.HIRight);
				hearingSystem = value;
				RegisterHI(HearingSystem?.HILeft);
				RegisterHI(HearingSystem?.HIRight);
			}
		}

		private void DeRegisterHI(IHearingInstrument hi)
		{
			if (hi == null)
				return;
			hi.PropertyChanged -= HearingInstrument_PropertyChanged;
		}

		private void RegisterHI(IHearingInstrument hi)
		{
			if (hi == null)
				return;
			hi.PropertyChanged += HearingInstrument_PropertyChanged;
		}

		private void CurrentHearingSystemChangedHandler(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
		{
			HearingSystem = newHearingSystem;
		}

		private IHearingSystem hearingSystem;
		private IHearingModel hearingModel;

		private void HearingInstrument_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var hi = sender as IHearingInstrument;
			// Fires only when the property that changed is State and its new value is Connected.
			// Other property changes and other states are ignored.
			if (hi.State == HearingInstrumentState.Connected && e.PropertyName == nameof(hi.State))
			{
				OnHearingInstrumentConnected(hi);
			}
		}
	}
}
