namespace Compositing {
	using global::ImageGear.Core;
	using global::System;

	
	/// <summary>
	/// Composites 8-bit pixels with alpha over the background.
	/// </summary>
	internal class ByteAlphaCompositor : CompositorBase {
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ByteAlphaCompositor"/> class.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="scent">The scent.</param>
		/// <param name="alphaindex">The alphaindex.</param>
		public ByteAlphaCompositor(int width, int height, int scent, ImGearPixel alphaindex)
			:
			base(width, height, scent, alphaindex) {
		}
		
		/// <summary>
		/// Composites one row of the source.
		/// </summary>
		protected override void ProcessRow(ImGearArrayRef sourceArr) {
			byte[] destarrayValue;
			byte[] sourceChanData;
			int sourceAlphaIndexx;
			int originx;
			int startxforaj;
			int restx;
			uint alphareverse;
			int channelindexa;

			destarrayValue = (byte[])composition_.Content;
			sourceChanData = (byte[])sourceArr.Content;
			// This is the step from the alpha channel to the next pixel. For example, a pixel size
			// of 4 and alpha index 3 give 1.
			sourceAlphaIndexx = sourcePixelSize_ - sourceAlphaIndex_;
			startxforaj = composition_.Offset;
			originx = sourceArr.Offset;
			restx = compositionLength_;

			while (restx-- != 0) {
			    // Alpha is read before the color loop advances originx.
			    alphareverse = sourceChanData[originx + sourceAlphaIndex_];

				channelindexa = 0;

				while (channelindexa < sourceAlphaIndex_) {
					// Byte data needs no sign cast, and the interpolated value is truncated to a
					// byte. Channels from the alpha index onward are skipped rather than written.
					destarrayValue[startxforaj++] = (byte)alphaManipulator_.InterpolateDelta(sourceChanData[originx++], background_[channelindexa], alphareverse);
					
					++channelindexa;
				}

				startxforaj += sourceAlphaIndexx;
				originx += sourceAlphaIndexx;
			}
		}
	}
}
