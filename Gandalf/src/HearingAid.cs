/*
 * Immutable pairing of a hearing aid's side label with its connection status text.
 */
namespace Gandalf
{
	public class HearingAid
	{
		public HearingAid(string side, string connectionStatus)
		{
			ConnectionStatus = connectionStatus;
			Side = side;
		}

		public string ConnectionStatus { get; }
		public string Side { get; }
	}
}
