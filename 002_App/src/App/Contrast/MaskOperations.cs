/*
 * Flips or mirrors binary images stored as one array of run transitions per row. ApplyFlip picks
 * the operation: VERTICAL reverses the row order by swapping row references, and any other mode
 * mirrors each row in place. Blank rows are left as they are.
 */
using System;
using ImageGear.Core;
using ImageScaling;
using ImageTransforms;

namespace App.Contrast
{	
	internal sealed class MaskOperations 
	{
		private MaskOperations()
		{	
		}

		public static void ApplyFlip(BinaryDib dib, ImGearFlipModes mode)
		{
			// This loop returns on its first pass, so it acts as an if.
			while (ImGearFlipModes.VERTICAL != mode)
			{
				MirrorHorizontal(dib);
				return;
			}
			FlipVertical(dib);
		}

		public static void FlipVertical(BinaryDib dib)
		{
			for (int i = 0, j = dib.Height - 1; i < j; i++, j--)
			{
				int[] tmp = dib.Rasters[i];
				dib.Rasters[i] = dib.Rasters[j];
				dib.Rasters[j] = tmp;
			} // end for
		}

		public static void MirrorHorizontal(BinaryDib dib)
		{
			int[] buffer = RasterHelper.AllocateRaster(dib.Width);
			for (int iRow = 0; iRow < dib.Height; iRow++)
			{
				int[] row = dib.Rasters[iRow];
				if (RasterHelper.IsBlank(row)) continue;

				// a transition at position 0 is skipped
				int first = 0 < row[1] ? 1 : 2;
				int j = 1;
				if (BinaryDib.BlackColor == BinaryDib.GetRunColor(row[0] - 3))
					buffer[j++] = 0;

				// Transitions are read right to left and reflected. With width 10, transitions at
				// 2 and 5 become 5 and 8.
				for (int k = row[0] - 4; k >= first; k--)
					buffer[j++] = dib.Width - row[k];

				buffer[j++] = dib.Width;
				buffer[j++] = dib.Width;
				buffer[j++] = dib.Width;

				// buffer[0] records the used length. The row array is replaced only when it is too
				// short for the result.
				if (row.Length < (buffer[0] = j))
					dib.Rasters[iRow] = RasterHelper.CopyRaster(buffer);
				else
					Array.Copy(buffer, 0, row, 0, j);
			} // end for iRow
		} // end void
	} // end class
} // end namespace
