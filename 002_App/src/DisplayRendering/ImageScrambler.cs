using System;
using ImageGear.Core;
using FormatCodecs;
using ImageScaling;

namespace DisplayRendering
{
	/// <summary>
	/// Scrambles and unscrambles a rectangular region of an image with a
	/// text key.
	/// <para>
	/// Every round interleaves and rotates the columns and the rows of the
	/// region, masks the rows with the key characters and then interleaves
	/// and rotates again.  Unscrambling applies the same steps in reverse
	/// order, so the same key and region restore the original pixels.
	/// </para>
	/// </summary>
	class ImageScrambler
	{
		/// <summary>
		/// The image being worked on.  While a round runs on a binary
		/// image this holds an 8-bit working copy of the region.
		/// </summary>
		private ImGearDIB dib;

		/// <summary>
		/// The key the pixels are scrambled or unscrambled with.
		/// </summary>
		private string key;

		/// <summary>
		/// The region of <see cref="dib" /> that is scrambled or unscrambled.
		/// </summary>
		private ImGearRectangle region;

		/// <summary>
		/// Holds the original binary image while a working copy is in use.
		/// </summary>
		private ImGearDIB original;

		/// <summary>
		/// The clipped region in the coordinates of the original image.
		/// </summary>
		private ImGearRectangle savedRegion;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="source">
		/// the image, the <see cref="dib" />.
		/// </param>
		/// <param name="password">
		/// the key to scramble or unscramble with,
		/// the <see cref="key" />.
		/// </param>
		/// <param name="area">
		/// the area this class will operate on,
		/// the <see cref="region" />.  An empty area means the whole image.
		/// </param>
		public ImageScrambler(ImGearDIB source, string password, ImGearRectangle area)
		{
			int swap;

			dib = source;
			key = password;
			region = area;
			if (area.IsEmpty())
			{
				// special case: work on the whole image.

				region.Left = region.Top = 0;
				// Right and Bottom are inclusive, as every loop over the region runs up to them
				// with <=. A 640x480 image gives Right 639 and Bottom 479.
				region.Right = dib.Width - 1;
				region.Bottom = dib.Height - 1;
			}
			else
			{
				// normalize and clip to the image.

				if (region.Left > region.Right)
				{
					// Put the corners in order first, since the clipping tests below assume Left
					// <= Right.
					swap = region.Left;
					region.Left = region.Right;
					region.Right = swap;
				}
				// A region wholly left of the image shrinks to column 0 instead of becoming empty.
				// For example, Left -10 and Right -3 give 0..0.
				if (region.Right < 0)
				{
					region.Left = region.Right = 0;
				}
				else if (region.Left >= source.Width)
				{
					// A region wholly right of the image shrinks to the last column.
					region.Left = region.Right = source.Width - 1;
				}
				else
				{
					// A region that overlaps the image is cut at its edges.
					if (region.Right >= source.Width)
					{
						region.Right = source.Width - 1;
					}
					if (region.Left < 0)
					{
						region.Left = 0;
					}
				}
				// Rows are ordered and clipped the same way as the columns.
				if (region.Top > region.Bottom)
				{
					swap = region.Top;
					region.Top = region.Bottom;
					region.Bottom = swap;
				}
				if (region.Bottom < 0)
				{
					region.Top = region.Bottom = 0;
				}
				else if (region.Top >= source.Height)
				{
					region.Top = region.Bottom = source.Height - 1;
				}
				else
				{
					if (region.Bottom >= source.Height)
					{
						region.Bottom = source.Height - 1;
					}
					if (region.Top < 0)
					{
						region.Top = 0;
					}
				}
				// Keeps the clipped region. For a binary image PrepareWorkingCopy overwrites it
				// before RestoreWorkingCopy reads it.
				savedRegion = region;
			}
		}

		/// <summary>
		/// For a binary image, copies the lines of the region into an
		/// 8-bit gray working buffer and works on that buffer.
		/// </summary>
		private void PrepareWorkingCopy()
		{
			ColorDib working;
			int row;
			ImGearPixelArray pixels;

			// Only binary images get a working copy; all others are changed in place.
			if (dib is BinaryDib)
			{
				original = dib;
				// The buffer spans the full image width but only the region's rows. Column indices
				// of the region stay valid in it, while row indices are re-based to 0.
				working = new ColorDib(dib.Width, region.Height, 
					new ImGearColorSpace(ImGearColorSpaceIDs.Gy), 
					new int[] { 8 }, true);
				for (row = 0; row < region.Height; ++row)
				{
					// Whole rows are copied from column 0. The buffer holds one 8-bit gray sample
					// per pixel, so working.Width samples make one row.
					pixels = original.GetRowCopy (0, 
						row + region.Top, working.Width);
					System.Array.Copy 
						(pixels.Data, 0, working.m_Pixels, 
						 working.GetRowOffset(row), working.Width);
				}
				dib = working;
				// Keeps the region in the original image's rows, so RestoreWorkingCopy can write
				// each row back at row + Top.
				savedRegion = region;
				// Bottom is taken from the height while Top still holds its original row. Top is
				// re-based afterwards, so the region covers rows 0 to Height-1 of the buffer.
				region.Bottom = region.Height - 1;
				region.Top = 0;
			}
		}

		/// <summary>
		/// Copies the working buffer back into the original image and
		/// makes the original image current again.  Does nothing when no
		/// working buffer was made.
		/// </summary>
		private void RestoreWorkingCopy()
		{
			int row;
			ImGearPixelArray pixels;

			// original is set only once a binary image got a working copy.
			if (original != null)
			{
				// Back to the original coordinates, so the rows land where they came from and a
				// later round starts from the same region.
				region = savedRegion;
				for (row = 0; row < region.Height; ++row)
				{
					// Whole rows are written back. The columns outside the region hold the
					// unchanged copies made by PrepareWorkingCopy.
					pixels = dib.GetRowCopy (0, row, dib.Width);
					original.UpdateRowFrom (0, row + region.Top, pixels);
				}
				dib = original;
			}
		}

		/// <summary>
		/// Applies a round of scrambling on <see cref="dib" />.
		/// </summary>
		public ImGearDIB Encrypt()
		{
			// binary images are worked on in an 8-bit copy.

			PrepareWorkingCopy();

			// Each step here is undone by its counterpart in Decrypt, taken in the reverse order.
			// A change to this sequence needs the mirror change there.
			Scramble(DisplayRendering.ImageScrambler.Axis.COLS, 
				DisplayRendering.ImageScrambler.Direction.ENCRYPT);
			Scramble(DisplayRendering.ImageScrambler.Axis.ROWS, 
				DisplayRendering.ImageScrambler.Direction.ENCRYPT);

			// mask the rows with the key.
			ApplyKey();
			Scramble(DisplayRendering.ImageScrambler.Axis.COLS, 
				DisplayRendering.ImageScrambler.Direction.ENCRYPT);
			Scramble(DisplayRendering.ImageScrambler.Axis.ROWS, 
				DisplayRendering.ImageScrambler.Direction.ENCRYPT);

			// write a working copy back into the original image.
			RestoreWorkingCopy();
			return dib;
		}

		/// <summary>
		/// Applies a round of unscrambling on <see cref="dib" />.
		/// </summary>
		public ImGearDIB Decrypt()
		{
			// binary images are worked on in an 8-bit copy.

			PrepareWorkingCopy();

			// Undoes the last ROWS and COLS steps of Encrypt first. ApplyKey then removes the mask
			// by XORing it again, and the last two steps undo Encrypt's first ROWS and COLS steps.
			Scramble(DisplayRendering.ImageScrambler.Axis.ROWS, 
				DisplayRendering.ImageScrambler.Direction.DECRYPT);
			Scramble(DisplayRendering.ImageScrambler.Axis.COLS, 
				DisplayRendering.ImageScrambler.Direction.DECRYPT);

			// remove the key mask from the rows.
			ApplyKey();
			Scramble(DisplayRendering.ImageScrambler.Axis.ROWS, 
				DisplayRendering.ImageScrambler.Direction.DECRYPT);
			Scramble(DisplayRendering.ImageScrambler.Axis.COLS, 
				DisplayRendering.ImageScrambler.Direction.DECRYPT);

			// write a working copy back into the original image.
			RestoreWorkingCopy();
			return dib;
		}

		/// <summary>
		/// Rotates an array.  With a positive <paramref name="shift" />
		/// element i of <paramref name="target" /> takes element
		/// i + shift of <paramref name="source" />; with a negative one
		/// element i of <paramref name="source" /> goes to element
		/// i - shift of <paramref name="target" />.  Indices wrap at
		/// <paramref name="length" />.  A zero shift does nothing.
		/// </summary>
		/// <param name="target">
		/// output buffer.
		/// </param>
		/// <param name="source">
		/// input buffer.
		/// </param>
		/// <param name="length">
		/// length of buffers.
		/// </param>
		/// <param name="shift">
		/// rotation offset.
		/// </param>
		private void Rotate (byte [] target, byte [] source, 
			int length, int shift)
		{
			int i, j;

			// target and source must be different arrays, or samples would be overwritten before
			// they are read. Example with length 5 and shift 2: target becomes source[2], [3],
			// [4], [0], [1]. Shift -2 writes source[0] to target[2] and so on round to source[3]
			// into target[0]. Rotating by -k and then by +k therefore restores the array.
			if (shift > 0)
			{
				// shift % length makes shifts beyond the length wrap. j starts below length and
				// grows by one, so a single subtraction keeps it in range.
				for (i = 0, j = shift % length; i < length; ++i, ++j)
				{
					if (j >= length)
					{
						j -= length;
					}
					target[i] = source[j];
				}
			}
			else if (shift < 0)
			{
				for (i = 0, j = -shift % length; i < length; ++i, ++j)
				{
					if (j >= length)
					{
						j -= length;
					}
					target[j] = source[i];
				}
			}
		}

		/// <summary>
		/// Rotates an array of 16-bit values
		/// (see <see cref="Rotate(byte[], byte[], int, int)" />).
		/// </summary>
		/// <param name="target">
		/// output buffer.
		/// </param>
		/// <param name="source">
		/// input buffer.
		/// </param>
		/// <param name="length">
		/// length of buffers.
		/// </param>
		/// <param name="shift">
		/// rotation offset.
		/// </param>
		private void Rotate (short[] target, short[] source, int length, int shift)
		{
			int i, j;

			if (shift > 0)
			{
				for (i = 0, j = shift % length; i < length; ++i, ++j)
				{
					if (j >= length)
					{
						j -= length;
					}
					target[i] = source[j];
				}
			}
			else if (shift < 0)
			{
				for (i = 0, j = -shift % length; i < length; ++i, ++j)
				{
					if (j >= length)
					{
						j -= length;
					}
					target[j] = source[i];
				}
			}
		}

		/// <summary>
		/// Rotates an array of 32-bit values
		/// (see <see cref="Rotate(byte[], byte[], int, int)" />).
		/// </summary>
		/// <param name="target">
		/// output buffer.
		/// </param>
		/// <param name="source">
		/// input buffer.
		/// </param>
		/// <param name="length">
		/// length of buffers.
		/// </param>
		/// <param name="shift">
		/// rotation offset.
		/// </param>
		private void Rotate (int[] target, int[] source, int length, int shift)
		{
			int i, j;

			if (shift > 0)
			{
				for (i = 0, j = shift % length; i < length; ++i, ++j)
				{
					if (j >= length)
					{
						j -= length;
					}
					target[i] = source[j];
				}
			}
			else if (shift < 0)
			{
				for (i = 0, j = -shift % length; i < length; ++i, ++j)
				{
					if (j >= length)
					{
						j -= length;
					}
					target[j] = source[i];
				}
			}
		}

		/// <summary>
		/// Rotates the samples of a pixel array by the type of its samples.
		/// </summary>
		/// <param name="target">
		/// pixels that receive the rotated samples.
		/// </param>
		/// <param name="source">
		/// pixels that are rotated.
		/// </param>
		/// <param name="shift">
		/// rotation offset.
		/// </param>
		private void Rotate (ImGearPixelArray target, ImGearPixelArray source, int shift)
		{
			int count;
			System.Type type;

			// The count is in samples, not pixels. A shift that is not a multiple of the channel
			// count moves channel values between neighboring pixels. Only target's element type is
			// inspected, so source must match it and hold at least count samples.
			count = target.PixelCount * target.ChannelCount;

			type = target.Data.GetType().GetElementType();
			if (type == typeof(byte))
			{
				Rotate ((byte[])target.Data, (byte[])source.Data, count, shift);
				return;
			}
			if (type == typeof(short))
			{
				Rotate ((short[])target.Data, (short[])source.Data, count, shift);
				return;
			}
			if (type == typeof(int))
			{
				Rotate ((int[])target.Data, (int[])source.Data, count, shift);
				return;
			}
		}

		/// <summary>
		/// Interleaves an array of 8-bit values.  The array is seen as
		/// lines of <paramref name="stride" /> elements; when scrambling
		/// the columns of these lines are gathered one after another,
		/// when unscrambling they are scattered back.
		/// </summary>
		/// <param name="source">
		/// the array that is read
		/// </param>
		/// <param name="target">
		/// the array that is written
		/// </param>
		/// <param name="remainder">
		/// number of columns that hold one element more
		/// </param>
		/// <param name="jump">
		/// number of full lines
		/// </param>
		/// <param name="stride">
		/// line length
		/// </param>
		/// <param name="direction">
		/// whether to scramble or unscramble
		/// </param>
		private void Interleave (byte [] source, byte [] target, int remainder, 
			int jump, int stride, ImageScrambler.Direction direction)
		{
			int column, line, i, r = 0;

			// The first remainder columns hold jump + 1 elements and the rest hold jump. That
			// makes remainder*(jump+1) + (stride-remainder)*jump = stride*jump + remainder, so
			// every element is visited exactly once. Example with 10 elements and stride 4 (jump
			// 2, remainder 2): scrambling yields source[0,4,8,1,5,9,2,6,3,7], and unscrambling
			// scatters them back. When stride exceeds the array length, jump is 0 and every
			// element keeps its place.
			for (column = 0; column < remainder; ++column)
			{
				i = column;
				if (direction == DisplayRendering.ImageScrambler.Direction.ENCRYPT)
				{
					for (line = 0; line <= jump; ++line)
					{
						target[r++] = source[i];
						i += stride;
					}
				}
				else
				{
					for (line = 0; line <= jump; ++line)
					{
						target[i] = source[r++];
						i += stride;
					}
				}
			}
			for (column = remainder; column < stride; ++column)
			{
				i = column;
				if (direction == DisplayRendering.ImageScrambler.Direction.ENCRYPT)
				{
					for (line = 0; line < jump; ++line)
					{
						target[r++] = source[i];
						i += stride;
					}
				}
				else
				{
					for (line = 0; line < jump; ++line)
					{
						target[i] = source[r++];
						i += stride;
					}
				}
			}
		}

		/// <summary>
		/// Interleaves an array of 16-bit values
		/// (see <see cref="Interleave(byte[], byte[], int, int, int, Direction)" />).
		/// </summary>
		/// <param name="source">
		/// the array that is read
		/// </param>
		/// <param name="target">
		/// the array that is written
		/// </param>
		/// <param name="remainder">
		/// number of columns that hold one element more
		/// </param>
		/// <param name="jump">
		/// number of full lines
		/// </param>
		/// <param name="stride">
		/// line length
		/// </param>
		/// <param name="direction">
		/// whether to scramble or unscramble
		/// </param>
		private void Interleave (short[] source, short[] target, int remainder, 
			int jump, int stride, ImageScrambler.Direction direction)
		{
			int column, line, i, r = 0;

			for (column = 0; column < remainder; ++column)
			{
				i = column;
				if (direction == DisplayRendering.ImageScrambler.Direction.ENCRYPT)
				{
					for (line = 0; line <= jump; ++line)
					{
						target[r++] = source[i];
						i += stride;
					}
				}
				else
				{
					for (line = 0; line <= jump; ++line)
					{
						target[i] = source[r++];
						i += stride;
					}
				}
			}
			for (column = remainder; column < stride; ++column)
			{
				i = column;
				if (direction == DisplayRendering.ImageScrambler.Direction.ENCRYPT)
				{
					for (line = 0; line < jump; ++line)
					{
						target[r++] = source[i];
						i += stride;
					}
				}
				else
				{
					for (line = 0; line < jump; ++line)
					{
						target[i] = source[r++];
						i += stride;
					}
				}
			}
		}

		/// <summary>
		/// Interleaves an array of 32-bit values
		/// (see <see cref="Interleave(byte[], byte[], int, int, int, Direction)" />).
		/// </summary>
		/// <param name="source">
		/// the array that is read
		/// </param>
		/// <param name="target">
		/// the array that is written
		/// </param>
		/// <param name="remainder">
		/// number of columns that hold one element more
		/// </param>
		/// <param name="jump">
		/// number of full lines
		/// </param>
		/// <param name="stride">
		/// line length
		/// </param>
		/// <param name="direction">
		/// whether to scramble or unscramble
		/// </param>
		private void Interleave (int[] source, int[] target, int remainder, int jump, 
			int stride, ImageScrambler.Direction direction)
		{
			int column, line, i, r = 0;

			for (column = 0; column < remainder; ++column)
			{
				i = column;
				if (direction == DisplayRendering.ImageScrambler.Direction.ENCRYPT)
				{
					for (line = 0; line <= jump; ++line)
					{
						target[r++] = source[i];
						i += stride;
					}
				}
				else
				{
					for (line = 0; line <= jump; ++line)
					{
						target[i] = source[r++];
						i += stride;
					}
				}
			}
			for (column = remainder; column < stride; ++column)
			{
				i = column;
				if (direction == DisplayRendering.ImageScrambler.Direction.ENCRYPT)
				{
					for (line = 0; line < jump; ++line)
					{
						target[r++] = source[i];
						i += stride;
					}
				}
				else
				{
					for (line = 0; line < jump; ++line)
					{
						target[i] = source[r++];
						i += stride;
					}
				}
			}
		}

		/// <summary>
		/// Interleaves the samples of a pixel array by the type of its samples
		/// (see <see cref="Interleave(byte[], byte[], int, int, int, Direction)" />).
		/// </summary>
		/// <param name="source">
		/// the pixels that are read
		/// </param>
		/// <param name="target">
		/// the pixels that are written
		/// </param>
		/// <param name="remainder">
		/// number of columns that hold one element more
		/// </param>
		/// <param name="jump">
		/// number of full lines
		/// </param>
		/// <param name="stride">
		/// line length
		/// </param>
		/// <param name="direction">
		/// whether to scramble or unscramble
		/// </param>
		private void Interleave (ImGearPixelArray source, ImGearPixelArray target, 
			int remainder, int jump, int stride, ImageScrambler.Direction direction)
		{
			System.Type type;

			// Only source's element type is inspected; target must have the same one.
			type = source.Data.GetType().GetElementType();
			if (type == typeof(byte))
			{
				Interleave ((byte[])source.Data, 
					(byte[])target.Data, remainder, jump, stride, direction);
			}
			else if (type == typeof(short))
			{
				Interleave ((short[])source.Data, 
					(short[])target.Data, remainder, jump, stride, direction);
			}
			else if (type == typeof(int))
			{
				Interleave ((int[])source.Data, 
					(int[])target.Data, remainder, jump, stride, direction);
			}
		}

		/// <summary>
		/// Scrambles or unscrambles every row or every column of the region.
		/// The line length of the interleaving is the average character
		/// code of the key; the rotation of each line is the key character
		/// at the line's index.
		/// </summary>
		/// <param name="axis">
		/// when <see cref="DisplayRendering.ImageScrambler.Axis.COLS" />, along the columns of data
		/// in <see cref="dib" />.  Otherwise across rows.
		/// </param>
		/// <param name="direction">
		/// if <see cref="DisplayRendering.ImageScrambler.Direction.ENCRYPT" /> then this routine
		/// is scrambling, otherwise, unscrambling.
		/// </param>
		private void Scramble (ImageScrambler.Axis axis, ImageScrambler.Direction direction)
		{
			int CharacterSum, i, j, k, m, jump, size;
			ImGearPixelArray pixels;
			ImGearPixelArray buffer;

			#region Compute the average of the characters in the key.

			// The key must hold at least one character, since its length divides the sum and wraps
			// the key indices. The characters add up as UTF-16 code values.
			for (CharacterSum = 0, i = 0; i < key.Length; ++i)
			{
				CharacterSum += key[i];
			}
			// Integer division truncates, so codes 65 and 66 give 131 / 2 = 65. This average is
			// the interleave stride for every line.
			CharacterSum /= key.Length;

			if (axis == DisplayRendering.ImageScrambler.Axis.ROWS)
			{
				size = region.Width;
			}
			else
			{
				size = region.Height;
			}
			// The line length is counted in samples. A 200-pixel row of 3 channels gives size 600;
			// with stride 65 that is jump 9 and m 15.
			size *= dib.ChannelCount;
			jump = size / CharacterSum;

			#endregion

			// jump and m depend only on the key and the region size, so Decrypt recomputes the
			// same values given the same key and region.
			m = size % CharacterSum;

			#region ROWS
			if (axis == DisplayRendering.ImageScrambler.Axis.ROWS)
			{
				for (j=region.Top;j<=region.Bottom;++j)
				{
					pixels = dib.GetRowCopy(region.Left, j, region.Width);
					// The buffer matches pixels in sample count and depth, as Interleave and
					// Rotate assume.
					buffer = new ImGearPixelArray (pixels.PixelCount, 
						pixels.ChannelCount, dib.BitsPerChannel);
					
					if (direction == DisplayRendering.ImageScrambler.Direction.ENCRYPT)
					{
						Interleave (pixels, buffer, 
							m, jump, CharacterSum, direction);

						// The key character is picked by the absolute row index, so unscrambling
						// needs the region at the same position, not just the same size. For
						// binary images this is the re-based row of the working copy. Rotating by
						// -k here is undone by +k in the unscramble branch.
						k = -key[j % key.Length];
						Rotate (pixels, buffer, k);
						dib.UpdateRowFrom (region.Left, j, pixels);
					}
					else
					{
						// the scrambling steps in reverse order.
						k = key[j % key.Length];
						Rotate (buffer, pixels, k);

						Interleave (buffer, pixels, 
							m, jump, CharacterSum, direction);
						dib.UpdateRowFrom (region.Left, j, pixels);
					}
				}
			}
			#endregion
			else
			{
				#region COLS
				for (i=region.Left;i<=region.Right;++i)
				{
					pixels = dib.GetColumnCopy(i, region.Top, region.Height);
					buffer = new ImGearPixelArray (pixels.PixelCount, 
						pixels.ChannelCount, dib.BitsPerChannel);
					
					if (direction == DisplayRendering.ImageScrambler.Direction.ENCRYPT)
					{
						Interleave (pixels, buffer, 
							m, jump, CharacterSum, direction);

						// Picked by the absolute column. The working copy of a binary image keeps
						// the original column indices.
						k = -key[i % key.Length];
						Rotate (pixels, buffer, k);
						dib.UpdateColumnFrom (i, region.Top, pixels);
					}
					else
					{
						// the scrambling steps in reverse order.
						k = key[i % key.Length];
						Rotate (buffer, pixels, k);

						Interleave (buffer, pixels, 
							m, jump, CharacterSum, direction);
						dib.UpdateColumnFrom (i, region.Top, pixels);
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// XORs a row of 8-bit samples with the characters of the key.
		/// </summary>
		/// <param name="samples">
		/// input character/byte array.
		/// </param>
		private void XorKey (byte[] samples)
		{
			int i,j,count;
			byte character;

			// Each row is masked starting from the first key character, so every row gets the same
			// mask. XORing it twice restores the row, which is why Encrypt and Decrypt both call
			// ApplyKey.
			count = region.Width*dib.ChannelCount;
			for (j=i=0;i<count;++i,++j)
			{
				if (j >= key.Length)
				{
					j-=key.Length;	// start over at the first key character
				}
				// Only the low 8 bits of each character are used.
				character = (byte)key[j];
				samples[i]^=character;
			}
		}

		/// <summary>
		/// XORs a row of 16-bit samples with the characters of the key.
		/// </summary>
		/// <param name="samples">
		/// input character/short array.
		/// </param>
		private void XorKey (short[] samples)
		{
			int i,j,count;
			short character;

			count = region.Width*dib.ChannelCount;
			for (j=i=0;i<count;++i,++j)
			{
				if (j >= key.Length)
				{
					j-=key.Length;	// start over at the first key character
				}
				// The cast keeps all 16 bits of the character. Codes above 32767 become negative
				// but XOR the same bits.
				character = (short)key[j];
				samples[i]^=character;
			}
		}

		/// <summary>
		/// XORs a row of 32-bit samples with the characters of the key.
		/// </summary>
		/// <param name="samples">
		/// input character/int array.
		/// </param>
		private void XorKey (int[] samples)
		{
			int i,j,count;
			int character;

			count = region.Width*dib.ChannelCount;
			for (j=i=0;i<count;++i,++j)
			{
				if (j >= key.Length)
				{
					j-=key.Length;	// start over at the first key character
				}
				character = key[j];
				samples[i]^=character;
			}
		}

		/// <summary>
		/// XORs every row of the <see cref="region" /> in
		/// <see cref="dib" /> with the string in <see cref="key" />.
		/// </summary>
		private void ApplyKey ()
		{
			ImGearPixelArray pixels;
			Type type;
			Int32 row;

			// Bottom is inclusive, so the last row of the region is masked too.
			for (row=region.Top; row<=region.Bottom; ++row)
			{
				pixels = dib.GetRowCopy(region.Left, row, region.Width);
				type = pixels.Data.GetType().GetElementType();
				if (type == typeof(byte))
				{
					XorKey ((byte[])pixels.Data);
				}
				else if (type == typeof(short))
				{
					XorKey ((short[])pixels.Data);
				}
				else if (type == typeof(int))
				{
					XorKey ((int[])pixels.Data);
				}
				dib.UpdateRowFrom (region.Left, row, pixels);
			}
		}
		/// <summary>
		/// Indicates the axis that is worked along.
		/// </summary>
		public enum Axis
		{
			/// <summary>
			/// Columns.
			/// </summary>
			COLS = 0,

			/// <summary>
			/// Rows.
			/// </summary>
			ROWS = 1
		}

		/// <summary>
		/// Indicates whether to scramble or unscramble.
		/// </summary>
		public enum Direction
		{
			/// <summary>
			/// Indicates to scramble an image.
			/// </summary>
			ENCRYPT = 0,

			/// <summary>
			/// Indicates to unscramble an image.
			/// </summary>
			DECRYPT = 1
		}
	}
}
