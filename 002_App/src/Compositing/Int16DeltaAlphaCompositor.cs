namespace Compositing {
	using global::ImageGear.Core;
	using global::System;

	
	/// <summary>
	/// Composites 16-bit pixels with alpha over the background using the delta interpolation.
	/// </summary>
	internal class Int16DeltaAlphaCompositor : CompositorBase {
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Int16DeltaAlphaCompositor"/> class.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="scent">The scent.</param>
		/// <param name="alphaindex">The alphaindex.</param>
		public Int16DeltaAlphaCompositor(int width, int height, int scent,  ImGearPixel alphaindex)
			:
			base(width, height, scent, alphaindex) {
		}
		
		/// <summary>
		/// Composites one row of the source.
		/// </summary>
		protected override void ProcessRow(ImGearArrayRef sourceArr) {
			short[] destarrayValue, sourceChanData;
			int sourceAlphaIndexx, originx,

				startxforaj,
				restx;
			uint alphareverse;
			int channelindexa;
			destarrayValue = (short[])composition_.Content;
			sourceChanData = (short[])sourceArr.Content;
			// This is the step from the alpha channel to the next pixel. For example, a pixel size
			// of 4 and alpha index 3 give 1.
			sourceAlphaIndexx = sourcePixelSize_ - sourceAlphaIndex_;
			startxforaj = composition_.Offset;
			originx = sourceArr.Offset;
			restx = compositionLength_;

			while (restx-- != 0) {
			    // Alpha is taken before the channel loop moves originx. The (ushort) cast maps
			    // negative shorts into 32768..65535.
			    alphareverse = (ushort)sourceChanData[originx + sourceAlphaIndex_];

				channelindexa = 0;

				while (channelindexa < sourceAlphaIndex_) {
					// This matches Int16AlphaCompositor except that it calls InterpolateDelta.
					// Only the channels before the alpha index are blended.
					destarrayValue[startxforaj++] = (short)(ushort)alphaManipulator_.InterpolateDelta((ushort)sourceChanData[originx++], background_[channelindexa], alphareverse);
					
					++channelindexa;
				}

				startxforaj += sourceAlphaIndexx;
				originx += sourceAlphaIndexx;
			}
		}
	}
}
