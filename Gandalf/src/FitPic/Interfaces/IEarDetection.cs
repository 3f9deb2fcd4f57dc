/*
 * Identifies an ear in raw image bytes and returns an EarDetectionResult asynchronously.
 */
namespace Gandalf.FitPic.Interfaces
{
	using Gandalf.FitPic.Models;
	using Gandalf.Helpers.Graphics;
	using System.Threading.Tasks;

	public interface IEarDetection
	{
		Task<EarDetectionResult> IdentifyEarAsync(byte[] imageBytes);
	}
}
