using ImageGear.Core;

namespace ImageResampling
{
	/// <summary>
	/// Settings a converter uses around its colour transform.
	/// </summary>
	internal sealed class TransformOptions
	{
		/// <summary>
		/// Colour that pixels with alpha are composited over when the target has no alpha; null
		/// composites over black.
		/// </summary>
		public ImGearPixel Background;
	}
}
