namespace Gandalf.FitPic
{
	/// <summary>
	/// Capture steps run in declaration order, from Framing to AllEarsCaptured.
	/// </summary>
	public enum CaptureState
	{
		/// <summary>
		/// Initial state where the camera isn't activated
		/// </summary>
		Framing,
		/// <summary>
		/// The face is optimaly placed in the camera frame. Good time to activate EarInPosition
		/// </summary>
		Framed,
		/// <summary>
		/// The ear canal is directed towards the camera. Initiate eardetection.
		/// </summary>
		EarInPosition,
		/// <summary>
		/// Detect whether the ear is parallel with a centered view
		/// </summary>
		EarDetection,
		/// <summary>
		/// Could not detect an ear
		/// </summary>
		EarDetectionFailed,
		/// <summary>
		/// Got one ear (understood as the ear with the device in it)
		/// </summary>
		PostCapture,
		/// <summary>
		/// Got both ears - left and right. Returns result
		/// </summary>
		AllEarsCaptured
	}

	/// <summary>
	/// None is the default before any framing result exists.
	/// </summary>
	public enum FaceFramingState
	{
		None,
		InPosition,
		TooFar,
		TooClose,
		NotCentered,
		Tilted,
		NoFaceDetected,
	}
}
