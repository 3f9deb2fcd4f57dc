/*
 * Follows the hearing model's current hearing system and raises HearingInstrumentConnected when
 * the left or right instrument reports a State change while connected. CreateAsync stores
 * DeviceInfo and resolves the hearing model. Setting the model subscribes to its
 * CurrentHearingSystemChanged event and loads its current system at once. Each time the system is
 * replaced, PropertyChanged subscriptions move from the old left and right instruments to the new
 * ones. The info and data-model properties return null for a side that is missing or Disconnected,
 * so callers get between zero and two entries.
 */
using System;
using CyveZo.App.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CyveZo.App.Common.Extensions;
using CyveZo.App.Cloud.Extensions;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.App.Cloud
{
	public sealed class AppRegistrationInfo
	{
		public event EventHandler<HearingInstrumentConnectedEventArgs> HearingInstrumentConnected;

		public void OnHearingInstrumentConnected(IHearingInstrument instrument)
		{
			HearingInstrumentConnected.Raise(this, new HearingInstrumentConnectedEventArgs(instrument));
		}

		private AppRegistrationInfo()
		{

		}

		/// <summary>
		/// DeviceInfo is assigned before the model is awaited, so a null deviceInfo fails before
		/// any model lookup. Because the method is async, that ArgumentNullException reaches the
		/// caller through the returned task.
		/// </summary>
		public static async Task<AppRegistrationInfo> CreateAsync(IDeviceInfo deviceInfo)
		{
			return new AppRegistrationInfo() 
			{ 
				DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo)), 
				HearingModel = (await Common.Singleton.Get<IHearingModel>()) 
			};
		}

		private IHearingModel _hearingModel;
		private IHearingModel HearingModel
		{
			get
			{
				return _hearingModel;
			}
			set
			{
				// Unsubscribe from the previous model first, so a replaced model no longer calls
				// back into this object.
				if (HearingModel != null)
				{
					HearingModel.CurrentHearingSystemChanged -= CurrentHearingSystemChangedHandler;
				}

				_hearingModel = value;
				// Load the model's current system now, because CurrentHearingSystemChanged only
				// reports later changes. The HearingSystem setter then hooks up the instruments.
				HearingSystem = value?.CurrentHearingSystem;

				if (HearingModel != null)
				{
					HearingModel.CurrentHearingSystemChanged += CurrentHearingSystemChangedHandler;
				}
			}
		}

		public IDeviceInfo DeviceInfo { get; private set; }

		/// <summary>
		/// Yields left before right and skips null sides. Unlike HearingInstrumentInfos, it also
		/// includes instruments whose State is Disconnected.
		/// </summary>
		public IEnumerable<IHearingInstrument> HearingInstruments
		{
			get
			{
				if (HILeft != null)
				{
					yield return HILeft;
				}
				if (HIRight != null)
				{
					yield return HIRight;
				}
			}
		}
		public IEnumerable<HearingInstrumentInfo> HearingInstrumentInfos
		{
			get
			{
				if (HILeftInfo != null)
				{
					yield return HILeftInfo;
				}
				if (HIRightInfo != null)
				{
					yield return HIRightInfo;
				}
			}
		}

		/// <summary>
		/// True when at least one side exists and is not Disconnected, the same test the two info
		/// properties use.
		/// </summary>
		public bool HasConnectedHearingInstruments
		{
			get
			{
				return (HILeftInfo != null || HIRightInfo != null);
			}
		}

		private IHearingSystem _hearingSystem;
		private IHearingSystem HearingSystem
		{
			get
			{
				return _hearingSystem;
			}
			// Deregister the old instruments before the field changes, then register the new ones.
			// Setting the same system again does not subscribe the handler twice, and a null
			// system leaves nothing subscribed.
			set
			{
				DeRegisterHI(HearingSystem?.Left);
				DeRegisterHI(HearingSystem?.Right);
				_hearingSystem = value;
				RegisterHI(HearingSystem?.Left);
				RegisterHI(HearingSystem?.Right);
			}
		}

		public IHearingInstrument HILeft
		{
			get
			{
				return HearingSystem?.Left;
			}
		}


		/// <summary>
		/// Calls ToInfo on every get, so repeated reads do not share a cached result.
		/// </summary>
		public HearingInstrumentInfo HILeftInfo
		{
			get
			{
				if (HILeft == null || HILeft.State == Model.HearingInstrumentState.Disconnected)
				{
					return null;
				}
				return HILeft?.ToInfo();
			}
		}
		public IHearingInstrument HIRight
		{
			get
			{
				return HearingSystem?.Right;
			}
		}
		public HearingInstrumentInfo HIRightInfo
		{
			get
			{
				if (HIRight == null || HIRight.State == Model.HearingInstrumentState.Disconnected)
				{
					return null;
				}
				return HIRight?.ToInfo();
			}
		}

		public HearingInstrumentDataModel HILeftModel
		{
			get
			{
				return HILeftInfo?.ToHIDataModel();
			}
		}
		public HearingInstrumentDataModel HIRightModel
		{
			get
			{
				return HIRightInfo?.ToHIDataModel();
			}
		}

        /// <summary>
        /// Reads HearingModel without a null check, so it relies on the model that CreateAsync
        /// resolved.
        /// </summary>
        public bool IsInDemoMode
        {
            get
            {
                return HearingModel.DemoMode;
            }
        }

		private void DeRegisterHI(IHearingInstrument hi)
		{
			if (hi == null)
			{
				return;
			}
			hi.PropertyChanged -= HearingInstrument_PropertyChanged;
		}

		private void RegisterHI(IHearingInstrument hi)
		{
			if (hi == null)
			{
				return;
			}
			hi.PropertyChanged += HearingInstrument_PropertyChanged;
		}
		private void CurrentHearingSystemChangedHandler(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
		{
			HearingSystem = newHearingSystem;
		}

		/// <summary>
		/// Raises the event only when the changed property is State and the instrument is now
		/// Connected. Other property changes, and State changes to any other value, are ignored.
		/// </summary>
		private void HearingInstrument_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var hi = sender as IHearingInstrument;

			if (hi.State == Model.HearingInstrumentState.Connected)
			{
				if (e.PropertyName == nameof(IHearingInstrument.State))
				{
					OnHearingInstrumentConnected(hi);
				}
			}
		}
	}
}
