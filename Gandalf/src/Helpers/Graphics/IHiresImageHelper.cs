/*
 * Prepares the high-resolution capture, then captures image bytes, calling back with a TimeSpan
 * when capture starts; a token can cancel the capture.
 */
namespace Gandalf.Helpers.Graphics
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	public interface IHiResImageHelper
	{
		Task PrepareAsync();

		Task<byte[]> CaptureAsync(Action<TimeSpan> captureStarted, CancellationToken cancellationToken);
	}
}
