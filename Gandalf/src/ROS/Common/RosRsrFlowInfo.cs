/*
 * Defines the when, problem, ear side and state values of an RSR flow.
 */
using System;
using System.Linq;

namespace Gandalf.ROS.Common
{
    public enum RsrWhenDefinition
    {
        Undefined = 0,
        AllThetime = 1,
        EnvironmentQuiet = 2,
		EnvironmentSmallGroupOfPeople = 3,
        EnvironmentOutdoors = 4,
        EnvironmentListeningToMusic = 5,
        SoundsLoud = 6,
        SoundsSoft = 7,
        SoundsSpeech = 8,
        SoundsOwnVoice = 9,
        SoundsWind = 10,
        EnvironmentNoise = 11,

        EnvironmentPhoneCall = 12, // These three are from RAT V 1.3
        EnvironmentStreamingAudio = 13,
    }

	/// <summary>
	/// Powers of two, so problems combine: TooLoud | Muffled is 5, and None is 0.
	/// </summary>
	[Flags]
	public enum RsrProblemDefinition
	{
		None = 0,
		TooLoud = 1,
		TooSoft = 2,
		Muffled = 4,
		TooSharp = 8,
		Static = 16,
		Fluctuation = 32,
		Other = 64,
	}

    /// <summary>
    /// Both is 2, between Left 1 and Right 3, so the values neither order the sides left to right
    /// nor combine as bit flags.
    /// </summary>
    public enum RsrEarside
    {
        Undefined = 0,
        Left = 1,
        Both = 2,
        Right = 3
    }

    public enum RsrFlowState
    {
        New = 0,
        Sent = 1,
        Failed = 2,
        Closed = 3,
    }
}
