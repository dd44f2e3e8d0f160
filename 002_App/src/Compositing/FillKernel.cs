namespace Compositing {
	using global::ImageGear.Core;
	using global::System;
	using global::App.Compositing.Kernels;

	
	/// <summary>
	/// Copies the 32-bit alpha channel of the composition into the source.
	/// </summary>
	internal class FillKernel : CopyKernel {
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FillKernel"/> class.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="scent">The scent.</param>
		/// <param name="alphaindex">The alphaindex.</param>
		public FillKernel(int width, int height, int scent, int alphaindex)
			:
			base(width, height, scent, alphaindex) {
		}
		
		/// <summary>
		/// Copies the alpha channel of the composition into the source array.
		/// </summary>
		public override void ConvertToSource(ImGearArrayRef sourceArr, int count) {
			// Capping at compositionLength_ keeps a larger count from reading past the composition
			// row. composition_ is read with the source pixel size and alpha index, and sourceArr
			// is written with the destination ones.
			CopyAlphaChannel(composition_, sourcePixelSize_, 
			  sourceAlphaIndex_, sourceArr, destinationPixelSize_, destinationAlphaIndex_, 
			  Math.Min(compositionLength_, count));
		}
		
		/// <summary>
		/// Copies one channel between two 32-bit arrays.
		/// </summary>
		/// <param name="sourceArr">The source arr.</param>
		/// <param name="sourcePixelSize">The source pixel size.</param>
		/// <param name="sourceAlphaIndex">Index of the source alpha channel.</param>
		/// <param name="destinationArr">The destination arr.</param>
		/// <param name="destinationPixelSize">The destination pixel size.</param>
		/// <param name="destinationAlphaIndex">Index of the destination alpha channel.</param>
		/// <param name="count">The count.</param>
		public static void CopyAlphaChannel(ImGearArrayRef sourceArr, int sourcePixelSize, int sourceAlphaIndex, ImGearArrayRef destinationArr, int destinationPixelSize, int destinationAlphaIndex, int count) {
			int[] destination, source;
			int destinationIndex, sourceidx;

			// Both arrays must hold int. Content of another element type fails the cast.
			source = (int[])sourceArr.Content;
			destination = (int[])destinationArr.Content;
			sourceidx = sourceArr.Offset + sourceAlphaIndex;
			destinationIndex = destinationArr.Offset + destinationAlphaIndex;
			
			// count must not be negative. A count of 0 copies nothing.
			while (count-- != 0) {
				destination[destinationIndex] = source[sourceidx];

				// One int moves per pixel, and all other channels stay as they are. For example,
				// pixel sizes 4 and 2 with alpha indices 3 and 1 read 3, 7, 11 and write 1, 3, 5.
				destinationIndex += destinationPixelSize;
				sourceidx += sourcePixelSize;
			}
		}
	}
}
