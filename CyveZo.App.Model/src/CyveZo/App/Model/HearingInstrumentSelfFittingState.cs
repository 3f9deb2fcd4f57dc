/*
 * Stages of self fitting; NotStarted is the default value.
 */
namespace Model
{
	public enum HearingInstrumentSelfFittingState
	{
		NotStarted,
		HearingProfileAssesment,
		HearingProfilePersonalizationDemo
	}
}
