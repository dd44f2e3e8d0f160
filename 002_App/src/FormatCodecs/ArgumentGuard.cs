using System;
using ImageScaling;

namespace FormatCodecs
{
	/// <summary>
	/// Whole-image operations on the run-length rows of a <see cref="BinaryDib"/>.
	/// </summary>
	internal static class ArgumentGuard
	{
		/// <summary>
		/// Swaps black and white in every row of image, in place. A row's colour changes at the same
		/// columns as before, so inverting only moves the row's start colour: a transition at column
		/// 0 is added at the front of the row, or removed when the row already starts with one. A
		/// blank (null) row, which is all white, becomes an all-black row.
		/// </summary>
		public static void Invert(BinaryDib image)
		{
			int[][] rasters = image.Rasters;
			int width = image.Width;
			for (int row = 0; row < rasters.Length; row++)
			{
				rasters[row] = InvertRow(rasters[row], width);
			}
		}

		private static int[] InvertRow(int[] runs, int width)
		{
			if (runs == null)
			{
				// All white: one black run over the whole row.
				return new int[] { 5, 0, width, width, width };
			}
			int used = runs[0];
			int[] result;
			if (used > 1 && runs[1] == 0)
			{
				// Starts black: dropping the leading transition makes the first run white.
				result = new int[used - 1];
				Array.Copy(runs, 2, result, 1, used - 2);
			}
			else
			{
				result = new int[used + 1];
				result[1] = 0;
				Array.Copy(runs, 1, result, 2, used - 1);
			}
			result[0] = result.Length;
			return result;
		}
	}
}
