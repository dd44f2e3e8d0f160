namespace Compositing {
	using global::ImageGear.Core;
	using global::System;

	
	/// <summary>
	/// Composites 16-bit pixels with alpha over the background.
	/// </summary>
	internal class Int16AlphaCompositor : CompositorBase {
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Int16AlphaCompositor"/> class.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="scent">The scent.</param>
		/// <param name="alphaindex">The alphaindex.</param>
		public Int16AlphaCompositor(int width, int height, int scent, ImGearPixel alphaindex)
			:
			base(width, height, scent,  alphaindex) {
		}
		
		/// <summary>
		/// Composites one row of the source.
		/// </summary>
		protected override void ProcessRow(ImGearArrayRef sourceArr)  {
			short[] destarrayValue;
			short[] sourceChanData;
			int sourceAlphaIndexx;
			int originx, startxforaj;
			int restx;
			uint alphareverse;
			int channelindexa;
			destarrayValue = (short[])composition_.Content;
			sourceChanData = (short[])sourceArr.Content;
			// This is the distance from the alpha channel to the next pixel, added after the color
			// loop. For example, a pixel size of 4 with alpha index 3 steps by 1, so the alpha
			// slot in the composition is not written.
			sourceAlphaIndexx = sourcePixelSize_ - sourceAlphaIndex_;
			startxforaj = composition_.Offset;
			originx = sourceArr.Offset;
			restx = compositionLength_;

			while (restx-- != 0) {
			    // Alpha is read before originx advances. The (ushort) casts treat stored shorts as
			    // 0..65535, and the result is stored back as its low 16 bits.
			    alphareverse = (ushort)sourceChanData[originx + sourceAlphaIndex_];

				channelindexa = 0;

				while (channelindexa < sourceAlphaIndex_) {
					destarrayValue[startxforaj++] = (short)(ushort)alphaManipulator_.Interpolate((uint)(ushort)sourceChanData[originx++], background_[channelindexa], alphareverse);
					++channelindexa;
				}

				startxforaj += sourceAlphaIndexx;
				originx += sourceAlphaIndexx;
			}
		}
	}
}
