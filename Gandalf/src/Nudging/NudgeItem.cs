namespace Gandalf.Nudging
{ 
	/// <summary>
	/// Values start at 9901 after NoItem and go up by one each; add new items only at the end so
	/// existing values do not change.
	/// </summary>
	public enum NudgeItem
	{
		 NoItem = 0

		, AllAroundProgram = 9901
		, RestaurantProgram
		, OutdoorProgram
		, MusicProgram
		, TopCaroussel
		, QuickButtonsAll
		, QuickButtonNoiseFilter
		, QuickButtonSpeechClarity
		, QuickButtonHearEveryone 
		, QuickButtonNoiseFilterWind
		, QuickButtonTrebleAndBass
        , QuickButtonSpeechFocus
        , ProgramOverViewThumb
        , SoundEnhancer
        , Cards
        , AssistAndRemoteTab
        , Mixin
        , NonRechargeableBatteryPresent
        , RechargeableBatteryPresent
        , UltraFocusProgram,
		 // Items the Android screens place tips on; the last three are the items above by the
		 // names of their Android views (the fine tuning's button, the program overview's drag
		 // handle, the tab that holds the remote services).
		 PersonalTabs_CustomOption,
		 PersonalCelebration,
		 CardSmartButtons,
		 CardCenter,
		 FineTuneOverlay = SoundEnhancer,
		 DragOptionHandle = ProgramOverViewThumb,
		 BottomMenu_Personal = AssistAndRemoteTab
    }
}
