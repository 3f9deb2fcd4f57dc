/*
 * Extends the tracker transport so that its ExecuteAsync runs each time the app gains focus; it
 * subscribes to app-state changes on construction.
 */
using System;
using Model.Managers;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.External.Persistence;

namespace Gandalf.Services.Tracking
{
	public class ExternalTrackerTransportService : ExternalTrackerTransport, IExternalTrackerTransportService
	{
		private readonly IAppStateManager _appStateManager;

		public ExternalTrackerTransportService(IEventPersistence eventPersistence, INativeTracker nativeTracker, IAppStateManager appStateManager) : base(eventPersistence, nativeTracker)
		{
			_appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));

			_appStateManager.AppStateChanged += this.AppStateManager_AppStateChanged;
        }
        protected virtual void AppStateManager_AppStateChanged(object sender, AppStateChangedEventArgs e)
		{
			// Only a focus change that leaves the app focused counts; losing focus does nothing.
			// The handler is virtual, so a subclass can change the trigger.
			if (e.IsAppFocusedChanged && _appStateManager.IsAppFocused)
			{
				this.ExecuteAsync();
			}
		}
	}
}
