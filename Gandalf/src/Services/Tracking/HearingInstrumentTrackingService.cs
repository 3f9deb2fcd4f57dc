/*
 * Sends a mix-in tracking event whenever the live hearing system switches between no instrument
 * with mix-in and at least one. The starting value is read on construction without reporting.
 * After that, each MixInState change recomputes the flag across all instruments. Only a real flip
 * is sent, along with the current environment, program index and call state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Gandalf.Managers.CallManager;
using Model;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Extensions;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Common;

namespace Gandalf.Services.Tracking
{
	public class HearingInstrumentTrackingService : IHearingInstrumentTrackingService, IDisposable
	{
		private readonly IHearingModel _hearingModel;
		private readonly IProgramManager _programManager;
		private readonly ICallManager _callManager;
		private readonly ITracker _tracker;
		private bool _isMixinActive;

		public HearingInstrumentTrackingService(IHearingModel hearingModel, IProgramManager programManager, ICallManager callManager, ITracker tracker)
		{
			_hearingModel = hearingModel;
			_programManager = programManager;
			_callManager = callManager;
			_tracker = tracker; 
			this.AttachToHearingInstrumentsChanges(_hearingModel.LiveHearingSystem);
		}

		public void Dispose()
		{
			// Detaches from whatever LiveHearingSystem returns now, while the constructor attached
			// to the one it returned then.
			this.DetachToHearingInstrumentsChanges(_hearingModel.LiveHearingSystem);
		}

		private	void HiPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "MixInState")
			{
				this.SetIsMixinActive(GetIsMixinActive(_hearingModel.LiveHearingSystem));
			}
		}

		private bool GetIsMixinActive(IHearingSystem hearingSystem)
		{
			return hearingSystem.HearingInstruments.Any(hi => hi.MixInState != HIMixInState.NoMixIn);
		}

		private void SetIsMixinActive(bool value)
		{
			// For example, both instruments at NoMixIn gives false. One switching away gives true
			// and sends one event. The second switching too stays true, so nothing more is sent.
			if (value != _isMixinActive)
			{
				_isMixinActive = value;
				_tracker.MixInEvent().StatusChanged(_programManager.GetCurrentSelectedEnvironmentID(), _programManager.GetCurrentSelectedProgramIndex().ToUInt(), _callManager.IsInCall, _isMixinActive);
			}
		}

		private void AttachToHearingInstrumentsChanges(IHearingSystem hearingSystem)
		{
			_isMixinActive = GetIsMixinActive(hearingSystem);
			hearingSystem.HearingInstruments.ForEach(hi => hi.PropertyChanged += this.HiPropertyChanged);
		}

		private void DetachToHearingInstrumentsChanges(IHearingSystem hearingSystem)
		{
			hearingSystem.HearingInstruments.ForEach(hi => hi.PropertyChanged -= this.HiPropertyChanged);
		}
	}
}
