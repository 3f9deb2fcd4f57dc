/*
 * Pairs the left and right hearing aids and works out one connection status for the session from
 * theirs when it is built.
 */
namespace Gandalf
{
	public class FittingSession
	{
		public FittingSession(HearingAid leftHearingAid, HearingAid rightHearingAid)
		{
			LeftHearingAid = leftHearingAid;
			RightHearingAid = rightHearingAid;
			// Both aids must be non-null, or reading their status here throws.
			ConnectionStatus = RetrieveConnectionStatus(LeftHearingAid.ConnectionStatus, RightHearingAid.ConnectionStatus);
		}

		string RetrieveConnectionStatus(string leftConnectionStatus, string rightConnectionStatus)
		{
			// If either side is null or blank, for example left "ok" and right "", the result is
			// "Error". Only two non-blank statuses give "Connected", whatever their text.
			if (string.IsNullOrWhiteSpace(leftConnectionStatus) || string.IsNullOrWhiteSpace(rightConnectionStatus))
			{
				return "Error";
			}

			return "Connected";
		}

		public HearingAid LeftHearingAid { get; }
		public HearingAid RightHearingAid { get; }
		public string ConnectionStatus { get; }
	}
}
