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
		 // Items the Android screens place tips on.
		 PersonalTabs_CustomOption,
		 PersonalCelebration,
		 FineTuneOverlay,
		 DragOptionHandle,
		 CardSmartButtons,
		 CardCenter,
		 BottomMenu_Personal
    }
}
