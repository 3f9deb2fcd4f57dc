/*
 * Image helpers that crop encoded image bytes and convert bounding boxes between pixel and
 * normalized coordinates.
 */
using System.Drawing;

namespace Gandalf.Helpers.Graphics
{
	public interface IGraphicsHelper
	{
		byte[] CropImage(byte[] imageBytes, RectangleF normalizedBoundingBox);
		byte[] CropImage(byte[] imageBytes, RectangleF normalizedBoundingBox, float scaleBoundingBoxPercent);
		Rectangle ResizeBoundingBoxToFitAspectRatio(Size imageSize, Rectangle boundingBox, Size aspectRatio);
		/// <summary>
		/// NormalizeBoundingBox and GetBoundingBox convert in opposite directions, from pixel boxes
		/// to boxes relative to the image size and back.
		/// </summary>
		RectangleF NormalizeBoundingBox(Size imageSize, Rectangle boundingBox);
		Rectangle GetBoundingBox(Size imageSize, RectangleF normalizedBoundingBox);
		Size ImageSizeFromBytes(byte[] imageBytes);
	}
}
