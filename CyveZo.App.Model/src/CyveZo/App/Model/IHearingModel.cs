using System;
using System.ComponentModel;

namespace CyveZo.App.Model
{
	/// <summary>
	/// The root of the model. It exposes the current and live hearing systems and demo mode.
	/// </summary>
	public interface IHearingModel : INotifyPropertyChanged
	{
		#region Events

		/// <summary>
		/// Obsolete. Subscribe to HearingSystemChanged instead.
		/// </summary>
		[Obsolete]
		event CurrentHearingSystemChanged CurrentHearingSystemChanged;
        event EventHandler<HearingSystemChangedEventArgs> HearingSystemChanged;

        #endregion

		#region Properties

		/// <summary>
		/// Flags describing where the app is running.
		/// </summary>
		bool RunningInDevice { get; }
		bool RunningOnDroid { get; }
		HearingInstrumentCheckerBase HearingInstrumentChecker { get; }

		IHearingSystem CurrentHearingSystem { get; }

        /// <summary>
        /// The HearingSystem currently connected. Null while discovering. 
        /// DemoMode in which CurrentHearingSystem is set to an Accessory, even while discovering.
        /// </summary>
        IHearingSystem LiveHearingSystem { get;  }

		/// <summary>
		/// Demo mode can be turned on or off, and its setup comes from DemoModeConfiguration.
		/// </summary>
		bool DemoMode { get; set; }

		IDemoModeConfiguration DemoModeConfiguration { get; }

		#endregion
	}
}
