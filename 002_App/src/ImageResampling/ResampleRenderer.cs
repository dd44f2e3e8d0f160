/*
 * Scales a rectangle of an image's rows. Resample reads every source row the clip rectangle needs
 * into rowBuffer, converting each row through FillRowBuffer and blending it horizontally when the
 * width grows. ResampleRows then builds one destination row at a time by copying or vertically
 * blending the buffered rows. The static helpers sort a DIB by colour space into a one-byte grey
 * pixel or a three-byte RGB pixel. Resample must run before ResampleRows, because it sets the
 * scale factors, rowStride, padding and rowBuffer that ResampleRows reads.
 */
using System;
using App.Contrast;
using App.Strings;
using ColorConversion;
using FormatCapabilities;
using FormatCodecs;
using ImageScaling;
using ImageTransforms;
using ImageGear.Core;
using ImageGear.Processing;

namespace ImageResampling
{
	internal class ResampleRenderer
	{
		/// <summary>
		/// Resets all per-call state, derives the sizes and scale factors, then fills rowBuffer
		/// bottom-up. output starts past the last slot and moves back one stride before each row,
		/// so the first image row read lands in the last slot and later image rows land in lower
		/// slots.
		/// </summary>
		public void Resample(ImGearDIB dib, IImGearRGBQuad rgbQuad, ImGearLUT lut, ImGearColorProfile profile, bool swapRedBlue, ImGearDisplayChannels channels, ImGearRectangle sourceRectangle, ImGearRectangle targetRectangle, ImGearRectangle clipRectangle, DibCacheFactory.CacheSource source)
		{
			this.m_pCache = null;
			this.sourceDib = dib;
			this.sourceRect = new ImGearRectangle(sourceRectangle);
			this.targetRect = new ImGearRectangle(targetRectangle);
			this.clipRect = new ImGearRectangle(clipRectangle);
			this.quad = new ImGearRGBQuad(rgbQuad);
			this.colorProfile = profile;
			this.lineBuffer = null;
			this.lineLength = 0;
			this.bitDepth = 0U;
			this.output = null;
			this.sourceBytesPerPixel = 0;
			this.bytesPerPixel = 0;
			this.topPadding = 0;
			this.bottomPadding = 0;
			int rowOffset = 0;
			// Counts target rows below the clip rectangle, and this count becomes the rowMap index
			// of the clip's first row. For example, target height 100 with clip top 10 and height
			// 50 gives 100 - 60 = 40.
			int skippedRows = this.targetRect.Height - (this.clipRect.Top + this.clipRect.Height);
			this.bitDepth = (uint)ResampleRenderer.GetPixelBitDepth(this.sourceDib);
			this.bytesPerPixel = (int)(this.bitDepth / 8U);
			this.sourceBytesPerPixel = ResampleRenderer.GetPixelBitDepth(this.sourceDib) / 8;
			this.sourceWidth = this.sourceRect.Width;
			this.sourceHeight = this.sourceRect.Height;
			// rowMap is used here as a lookup from a target row to a source row, so only the
			// source rows the clip touches are read.
			this.rowMap = IndexMapper.BuildIndexMap(targetRectangle.Height, sourceRectangle.Height);
			// rowOffset is zero, so the range is exactly the rowMap entries for the clip's first
			// and last rows.
			this.firstSourceRow = this.rowMap[skippedRows] + rowOffset;
			this.lastSourceRow = this.rowMap[skippedRows + this.clipRect.Height - 1] + rowOffset;
			this.sourceRowCount = this.lastSourceRow - this.firstSourceRow + 1;
			this.sourceRowBytes = this.sourceWidth * this.sourceBytesPerPixel;
			this.targetWidth = this.targetRect.Width;
			this.targetHeight = this.targetRect.Height;
			this.targetRowBytes = this.targetWidth * this.bytesPerPixel;
			this.clipWidth = this.clipRect.Width;
			this.clipRowBytes = this.clipWidth * this.bytesPerPixel;
			this.destRowCount = this.targetRect.Height;
			this.scaleY = (double)this.sourceHeight / (double)this.targetHeight;
			this.scaleX = (double)this.sourceWidth / (double)this.targetWidth;
			this.scaleArea = this.scaleX * this.scaleY;
			// These are reciprocals of the scale factors held as fixed-point numbers, stepX and
			// stepY with 24 fraction bits and areaStep with 16. For example, scaleX 0.5 gives 2 *
			// 2^24 = 33554432.
			this.stepX = (int)(1.0 / this.scaleX * 16777216.0);
			this.stepY = (int)(1.0 / this.scaleY * 16777216.0);
			this.areaStep = (int)(1.0 / this.scaleArea * 65536.0);
			// Two row references cover the two neighbours that ResampleRows blends. When shrinking
			// vertically the array grows to scaleY + 3, so scaleY 2.5 gives 5 slots.
			int rowRefCount = 2;
			if (this.scaleY > 1.0)
			{
				rowRefCount = (int)(this.scaleY + 3.0);
			}
			// When both axes shrink, each slot doubles in size, which leaves room for the 16-bit
			// reads done at the end of this method when scaleX is between 1 and 255.
			if (this.scaleY > 1.0 && this.scaleX > 1.0)
			{
				this.rowStride = 2 * ColorDib.GetRowSize(this.clipRect.Width, ResampleRenderer.GetBytesPerPixel(this.sourceDib), ResampleRenderer.GetDestBitDepth(this.sourceDib));
			}
			else
			{
				this.rowStride = ColorDib.GetRowSize(this.clipRect.Width, ResampleRenderer.GetBytesPerPixel(this.sourceDib), ResampleRenderer.GetDestBitDepth(this.sourceDib));
			}
			// lineLength covers a full row of the source DIB, not just the source rectangle,
			// because FillRowBuffer writes whole rows.
			this.lineLength = ColorDib.GetRowSize(this.sourceDib.Width, ResampleRenderer.GetBytesPerPixel(this.sourceDib), ResampleRenderer.GetDestBitDepth(this.sourceDib));
			// One extra row is buffered above and below the needed range when the image has one,
			// so vertical blending can read a neighbour at either edge. For example,
			// firstSourceRow 0 leaves topPadding at 0.
			if (this.firstSourceRow > 0)
			{
				this.topPadding = 1;
			}
			if (this.lastSourceRow < this.sourceRect.Height - 1)
			{
				this.bottomPadding = 1;
			}
			int bufferSize = this.rowStride * (this.sourceRowCount + this.topPadding + this.bottomPadding);
			// The buffer is reused across calls and only reallocated when the new size is larger.
			if (this.rowBuffer == null || this.rowBuffer.Length < bufferSize)
			{
				this.rowBuffer = new byte[bufferSize];
			}
			this.rowRefs = new object[rowRefCount];
			this.rowRefArray = new ImGearArrayRef(this.rowRefs);
			this.firstPixel = new int[this.bytesPerPixel];
			this.pixelValues = new int[this.clipWidth * this.bytesPerPixel];
			this.fractionArray = new short[this.clipWidth];
			this.fractionCursor = BufferCursor.FromArray(this.fractionArray);
			this.indexArray = new int[this.clipWidth];
			this.indexCursor = BufferCursor.FromArray(this.indexArray);
			this.positionArray = new double[this.clipWidth];
			this.positionCursor = BufferCursor.FromArray(this.positionArray);
			this.lineBuffer = new byte[this.lineLength + 2];
			// The cursor starts just past the used area; the fill loop moves it back one stride
			// before each row.
			this.output = BufferCursor.FromBytes(this.rowBuffer, (this.sourceRowCount + this.topPadding + this.bottomPadding) * this.rowStride);
			// When the width grows, each output column maps to the source by pixel centres. For
			// example, with scaleX 0.5 and column 3 at left 0, (3.5 * 0.5) - 0.5 = 1.25, giving
			// index 1 and fraction 0.25.
			if (this.scaleX < 1.0)
			{
				for (int col = 0; col < this.clipWidth; col++)
				{
					this.position = ((double)(col + this.clipRect.Left) + 0.5) * this.scaleX - 0.5;
					if (this.position < 0.0)
					{
						this.position = 0.0;
					}
					int index = (int)this.position;
					this.fraction = this.position - (double)index;
					// The fraction is kept in 1/256 units for 8-bit-style depths and in 1/65536
					// units for 9 to 16 bits, so 0.25 becomes 64 or 16384.
					if (this.bitDepth > 16U || this.bitDepth < 9U)
					{
						this.fractionCursor.SetShort(col, (short)(this.fraction * 256.0));
					}
					else
					{
						this.fractionCursor.SetShort(col, (short)(this.fraction * 65536.0));
					}
					this.indexCursor.SetInt(col, index);
				}
			}
			else if (this.scaleX > 1.0)
			{
				// When the width shrinks, the position marks the far edge of the column's span.
				// For example, scaleX 2.5 with column 0 at left 0 gives 2.5, which is index 2 and
				// fraction 128.
				for (int col = 0; col < this.clipWidth; col++)
				{
					this.position = (double)(col + this.clipRect.Left + 1) * this.scaleX;
					int index = (int)this.position;
					this.positionCursor.SetDouble(col, this.position);
					this.indexCursor.SetInt(col, index);
					this.fractionCursor.SetShort(col, (byte)((this.position - (double)index) * 256.0));
				}
			}
			for (int row = 0; row < this.sourceRowCount + this.topPadding + this.bottomPadding; row++)
			{
				// The image row is the row counter plus the bottom of the source rectangle minus
				// (firstSourceRow + sourceRowCount + bottomPadding), so each pass reads the next
				// image row down.
				this.FillRowBuffer(this.sourceDib, lut, row + (this.sourceRect.Top + this.sourceRect.Height) - (this.firstSourceRow + this.sourceRowCount + this.bottomPadding), this.lineBuffer, this.lineLength, this.bitDepth, this.sourceRect, swapRedBlue, channels, source);
				// The reference is offset to the source rectangle's left edge, so column indices
				// below count from there.
				this.rowRefs[0] = BufferCursor.FromBytes(this.lineBuffer, this.sourceRect.Left * this.bytesPerPixel);
				this.output.Offset -= this.rowStride;
				this.position = 0.0;
				if (this.scaleX > 1.0)
				{
					for (int ch = 0; ch < this.bytesPerPixel; ch++)
					{
						this.firstPixel[ch] = ((BufferCursor)this.rowRefs[0]).Read(ch, (byte)0);
					}
				}
				// At equal widths a converted row is copied byte for byte, using one slot's worth
				// of bytes.
				if (this.scaleX == 1.0)
				{
					for (int i = 0; i < this.rowStride; i++)
					{
						this.output.Write(i, ((BufferCursor)this.rowRefs[0]).Read(i, (byte)0));
					}
				}
				else if (this.scaleX < 1.0)
				{
					for (int col = 0; col < this.clipWidth; col++)
					{
						int left = this.indexCursor.GetInt(col);
						int right;
						// On the last source column the right neighbour is clamped to the same
						// pixel, so the blend never reads past the rectangle's width.
						if (left != this.sourceWidth - 1)
						{
							right = left + 1;
						}
						else
						{
							right = left;
						}
						this.weight = this.fractionCursor.Read(col, (short)0);
						switch (this.bitDepth)
						{
						case 8U:
						case 24U:
						case 32U:
							for (int ch = 0; ch < this.bytesPerPixel; ch++)
							{
								int a = ((BufferCursor)this.rowRefs[0]).Read(left * this.bytesPerPixel + ch, (byte)0);
								int b = ((BufferCursor)this.rowRefs[0]).Read(right * this.bytesPerPixel + ch, (byte)0);
								// This is a linear blend in 1/256 steps. For example, a = 100, b =
								// 200 and weight 64 give 100 + (6400 >> 8) = 125.
								this.output.Write(col * this.bytesPerPixel + ch, (byte)(a + (this.weight * (b - a) >> 8)));
							}
							break;
						case 9U:
						case 10U:
						case 11U:
						case 12U:
						case 13U:
						case 14U:
						case 15U:
						case 16U:
						{
							// For 9 to 16 bits each pixel is one 16-bit sample, so reads and
							// writes index by pixel rather than by byte.
							int a = ((BufferCursor)this.rowRefs[0]).Read(left, (short)0);
							int b = ((BufferCursor)this.rowRefs[0]).Read(right, (short)0);
							this.output.SetShort(col, (short)(a + (this.weight * (b - a) >> 16)));
							break;
						}
						}
					}
				}
			}
			this.position = 0.0;
			// The reference now points at the last slot, which holds the first image row read.
			this.rowRefs[0] = BufferCursor.FromBytes(this.rowBuffer, (this.sourceRowCount - 1 + this.topPadding + this.bottomPadding) * this.rowStride);
			// When the height shrinks, that row's samples seed pixelValues. They are read as bytes
			// unless scaleX is above 1 and at most 255, in which case they are read as 16-bit
			// values.
			if (this.scaleY > 1.0)
			{
				for (int j = 0; j < this.targetRowBytes; j++)
				{
					if (this.scaleX <= 1.0 || this.scaleX > 255.0)
					{
						this.pixelValues[j] = ((BufferCursor)this.rowRefs[0]).Read(j, (byte)0);
					}
					else
					{
						this.pixelValues[j] = ((BufferCursor)this.rowRefs[0]).Read(j, (short)0);
					}
				}
			}
		}

		/// <summary>
		/// Returns 8 for bitonal DIBs, for grey without alpha or extra channels, and for indexed
		/// images of at most 8 bits per channel with no palette or with a grey or bitonal palette.
		/// Every other case returns 24, so the result is only ever 8 or 24.
		/// </summary>
		public static int GetPixelBitDepth(ImGearDIB dib)
		{
			if (dib is BinaryDib)
			{
				return 8;
			}
			ImGearColorSpace colorSpace = dib.ColorSpace;
			switch (colorSpace.Value & ImGearColorSpaceIDs.ColorMask)
			{
			case ImGearColorSpaceIDs.Gy:
				if (colorSpace.ContainsAlpha || colorSpace.ContainsExtra)
				{
					return 24;
				}
				return 8;
			case ImGearColorSpaceIDs.I:
				if (dib.BitsPerChannel > 8)
				{
					return 24;
				}
				if (dib.Palette == null)
				{
					return 8;
				}
				if (PaletteUtil.IsGrayscale(dib.Palette) || PaletteUtil.IsBitonal(dib.Palette))
				{
					return 8;
				}
				return 24;
			default:
				return 24;
			}
		}

		/// <summary>
		/// Follows the same decision tree as GetPixelBitDepth, with its 8-bit cases mapping to grey
		/// and its 24-bit cases to RGB. The two methods need to stay in step.
		/// </summary>
		public static ImGearColorSpace BuildColorSpace(ImGearDIB dib)
		{
			ImGearColorSpaceIDs colorSpaceId = ImGearColorSpaceIDs.NONE;
			if (!(dib is BinaryDib))
			{
				ImGearColorSpace colorSpace = dib.ColorSpace;
				switch (colorSpace.Value & ImGearColorSpaceIDs.ColorMask)
				{
				case ImGearColorSpaceIDs.Gy:
					if (colorSpace.ContainsAlpha || colorSpace.ContainsExtra)
					{
						colorSpaceId = ImGearColorSpaceIDs.RGB;
					}
					else
					{
						colorSpaceId = ImGearColorSpaceIDs.Gy;
					}
					break;
				case ImGearColorSpaceIDs.I:
					if (dib.BitsPerChannel > 8)
					{
						colorSpaceId = ImGearColorSpaceIDs.RGB;
					}
					else if (dib.Palette == null || PaletteUtil.IsGrayscale(dib.Palette) || PaletteUtil.IsBitonal(dib.Palette))
					{
						colorSpaceId = ImGearColorSpaceIDs.Gy;
					}
					else
					{
						colorSpaceId = ImGearColorSpaceIDs.RGB;
					}
					break;
				default:
					colorSpaceId = ImGearColorSpaceIDs.RGB;
					break;
				}
			}
			else
			{
				colorSpaceId = ImGearColorSpaceIDs.Gy;
			}
			return new ImGearColorSpace(colorSpaceId);
		}

		/// <summary>
		/// Follows the same decision tree again, giving 1 byte for grey results and 3 for RGB
		/// results.
		/// </summary>
		public static int GetBytesPerPixel(ImGearDIB dib)
		{
			int result = 0;
			if (!(dib is BinaryDib))
			{
				ImGearColorSpace colorSpace = dib.ColorSpace;
				switch (colorSpace.Value & ImGearColorSpaceIDs.ColorMask)
				{
				case ImGearColorSpaceIDs.Gy:
					if (colorSpace.ContainsAlpha || colorSpace.ContainsExtra)
					{
						result = 3;
					}
					else
					{
						result = 1;
					}
					break;
				case ImGearColorSpaceIDs.I:
					if (dib.BitsPerChannel > 8)
					{
						result = 3;
					}
					else if (dib.Palette == null || PaletteUtil.IsGrayscale(dib.Palette) || PaletteUtil.IsBitonal(dib.Palette))
					{
						result = 1;
					}
					else
					{
						result = 3;
					}
					break;
				default:
					result = 3;
					break;
				}
			}
			else
			{
				result = 1;
			}
			return result;
		}

		/// <summary>
		/// Every branch returns 8.
		/// </summary>
		public static int GetDestBitDepth(ImGearDIB dib)
		{
			int num = 0;
			if (!(dib is BinaryDib))
			{
				ImGearColorSpace colorSpace = dib.ColorSpace;
				ImGearColorSpaceIDs value = colorSpace.Value & ImGearColorSpaceIDs.ColorMask;
				if (value != ImGearColorSpaceIDs.I)
				{
					num = 8;
				}
				else
				{
					num = 8;
				}
			}
			else
			{
				num = 8;
			}
			return num;
		}

		/// <summary>
		/// Returns 8 unless the DIB is grey with more than 8 bits per channel, in which case it
		/// returns that channel depth, for example 12.
		/// </summary>
		public static int GetSourceBitDepth(ImGearDIB dib)
		{
			int depth = 8;
			if (!(dib is BinaryDib))
			{
				ImGearColorSpace colorSpace = dib.ColorSpace;
				if ((colorSpace.Value & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.Gy && dib.BitsPerChannel > 8)
				{
					depth = dib.BitsPerChannel;
				}
			}
			return depth;
		}

		/// <summary>
		/// Returns one or three entries of 8, by the same grey-or-RGB decision. The indexed case
		/// tests the first entry of ChannelDepths rather than BitsPerChannel.
		/// </summary>
		public static int[] GetChannelDepths(ImGearDIB dib)
		{
			int count = 0;
			int depth = 0;
			if (!(dib is BinaryDib))
			{
				ImGearColorSpace colorSpace = dib.ColorSpace;
				switch (colorSpace.Value & ImGearColorSpaceIDs.ColorMask)
				{
				case ImGearColorSpaceIDs.Gy:
					if (colorSpace.ContainsAlpha || colorSpace.ContainsExtra)
					{
						count = 3;
					}
					else
					{
						count = 1;
					}
					depth = 8;
					break;
				case ImGearColorSpaceIDs.I:
					depth = 8;
					if (dib.ChannelDepths[0] > 8)
					{
						count = 3;
					}
					else if (dib.Palette == null || PaletteUtil.IsGrayscale(dib.Palette) || PaletteUtil.IsBitonal(dib.Palette))
					{
						count = 1;
					}
					else
					{
						count = 3;
					}
					break;
				default:
					count = 3;
					depth = 8;
					break;
				}
			}
			else
			{
				count = 1;
				depth = 8;
			}
			int[] array = new int[count];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = depth;
			}
			return array;
		}

		/// <summary>
		/// Writes destination row `row` into target using the state left by Resample. Rows outside
		/// 0 to destRowCount - 1 return without writing.
		/// </summary>
		public void ResampleRows(ImGearArrayRef target, int column, int row)
		{
			if (row < 0 || row >= this.destRowCount)
			{
				return;
			}
			this.output = BufferCursor.FromArrayRef(target);
			int destRow = row;
			if (this.scaleY == 1.0)
			{
				// The slot is counted from the end because rowBuffer holds rows in reverse. For
				// example, destRowCount 10, row 0 and bottomPadding 1 give slot 10.
				this.rowRefs[0] = BufferCursor.FromBytes(this.rowBuffer, (this.destRowCount - destRow - 1 + this.bottomPadding) * this.rowStride);
				Array.Copy(this.rowBuffer, (this.destRowCount - destRow - 1 + this.bottomPadding) * this.rowStride, this.output.Data, this.output.Offset, this.rowStride);
				return;
			}
			// Only a growing height continues past this point; other scales return with target
			// unchanged.
			if (!(this.scaleY < 1.0))
			{
				return;
			}
			// The source position is found from pixel centres, as in the horizontal case. For
			// example, scaleY 0.5, clip top 0 and row 5 give 2.25, which is sourceRow 2 with
			// weight 64 in 1/256 units.
			this.position = ((double)(this.clipRect.Top + destRow) + 0.5) * this.scaleY - 0.5;
			if (this.position < 0.0)
			{
				this.position = 0.0;
			}
			int sourceRow = (int)this.position;
			if (this.bitDepth > 16U || this.bitDepth < 9U)
			{
				this.weight = (byte)((this.position - (double)sourceRow) * 256.0);
			}
			else
			{
				this.weight = (short)((this.position - (double)sourceRow) * 65536.0);
			}
			// The slot is again counted from the end of the reversed buffer and shifted by
			// topPadding.
			this.rowRefs[0] = BufferCursor.FromBytes(this.rowBuffer, (this.sourceRect.Height - this.firstSourceRow - sourceRow - 1 + this.topPadding) * this.rowStride);
			// The slot one stride lower holds the next image row. On the last image row with no
			// padding above, the same row is reused, so the blend reads no slot outside the
			// buffered range.
			if (sourceRow != this.sourceRect.Height - 1 || this.topPadding != 0)
			{
				this.rowRefs[1] = BufferCursor.MovedBy((BufferCursor)this.rowRefs[0], -this.rowStride);
			}
			else
			{
				this.rowRefs[1] = BufferCursor.Copy((BufferCursor)this.rowRefs[0]);
			}
			switch (this.bitDepth)
			{
			case 8U:
				// Each pixel is blended as in the horizontal pass, so a = 10, b = 30 and weight
				// 128 give 20.
				for (int i = 0; i < this.clipRowBytes; i += this.bytesPerPixel)
				{
					int a = ((BufferCursor)this.rowRefs[0]).Read(i, (byte)0);
					int b = ((BufferCursor)this.rowRefs[1]).Read(i, (byte)0);
					this.output.Write(i, (byte)(a + (this.weight * (b - a) >> 8)));
				}
				return;
			case 9U:
			case 10U:
			case 11U:
			case 12U:
			case 13U:
			case 14U:
			case 15U:
			case 16U:
				for (int i = 0; i < this.clipWidth; i++)
				{
					int a = ((BufferCursor)this.rowRefs[0]).Read(i, (short)0);
					int b = ((BufferCursor)this.rowRefs[1]).Read(i, (short)0);
					this.output.SetShort(i, (short)(a + (this.weight * (b - a) >> 16)));
				}
				return;
			case 24U:
			case 32U:
				// Channels form the outer loop and pixels the inner loop, and each byte is blended
				// on its own.
				for (int ch = 0; ch < this.bytesPerPixel; ch++)
				{
					for (int i = 0; i < this.clipRowBytes; i += this.bytesPerPixel)
					{
						int a = ((BufferCursor)this.rowRefs[0]).Read(i + ch, (byte)0);
						int b = ((BufferCursor)this.rowRefs[1]).Read(i + ch, (byte)0);
						this.output.Write(i + ch, (byte)(a + (this.weight * (b - a) >> 8)));
					}
				}
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Writes one image row into buffer by one of three paths. The cache conversion covers
		/// RGB-like spaces, grey with alpha or extra channels, and grey that is deeper than 8 bits
		/// or has a LUT. Indexed images with a colour palette or more than 8 bits are expanded
		/// through the palette. Plain grey and grey or bitonal palettes take the direct copy.
		/// </summary>
		public void FillRowBuffer(ImGearDIB dib, ImGearLUT lut, int row, byte[] buffer, int length, uint depth, ImGearRectangle sourceRectangle, bool swapRedBlue, ImGearDisplayChannels channels, DibCacheFactory.CacheSource source)
		{
			ImGearRectangle outputRect = new ImGearRectangle(0, 0, sourceRectangle.Width, 1);
			ImGearRectangle lineRect = new ImGearRectangle(0, 0, sourceRectangle.Width, 1);
			ImGearRectangle sourceRow = new ImGearRectangle(sourceRectangle.Left, row, sourceRectangle.Width, 1);
			bool useCache = false;
			bool directCopy = false;
			ImGearColorSpace colorSpace = dib.ColorSpace;
			switch (colorSpace.Value & ImGearColorSpaceIDs.ColorMask)
			{
			case ImGearColorSpaceIDs.Gy:
				if (dib.ColorSpace.ContainsAlpha || dib.ColorSpace.ContainsExtra)
				{
					useCache = true;
				}
				else
				{
					directCopy = true;
				}
				if (dib.BitDepth > 8 || lut != null)
				{
					useCache = true;
				}
				break;
			case ImGearColorSpaceIDs.I:
				if (dib.BitsPerChannel <= 8)
				{
					if (dib.Palette == null || PaletteUtil.IsGrayscale(dib.Palette) || PaletteUtil.IsBitonal(dib.Palette))
					{
						directCopy = true;
					}
				}
				break;
			default:
				useCache = true;
				break;
			}
			if (useCache)
			{
				// The reader is attached on the first cached row; later rows only move its
				// rectangles. Resample clears m_pCache, so each Resample call attaches the reader
				// again.
				if (this.m_pCache == null)
				{
					ImGearInterpolationOptions options = ImGearInterpolationOptions.GetDefault(ImGearInterpolations.NONE);
					this.m_pCache = DibCacheFactory.CreateReader();
					this.m_pCache.Source = source;
					((DibCacheFactory.DibCacheConfig)this.m_pCache)._CacheDIBReader = true;
					this.m_pCache.Attach(dib, sourceRow, lineRect, outputRect, options, InterpolationMode.NONE, 0, 0);
				}
				this.m_pCache.SetRectangles(sourceRow, lineRect, outputRect);
				ChannelBuffer data = DibCacheFactory.ConvertRows(this.m_pCache, lut, null, this.quad, channels, this.colorProfile);
				// When conversion yields several channels but the depth is 8 or less, the data is
				// copied into a buffer three times larger and only the first byte of each triple
				// is kept.
				if (data.ChannelsQty > 1 && depth <= 8U)
				{
					byte[] expanded = new byte[buffer.Length * 3];
					data.CopyRowsTo(expanded, 0);
					for (int k = 0; k < buffer.Length; k++)
					{
						buffer[k] = expanded[k * 3];
					}
				}
				else
				{
					data.CopyRowsTo(buffer, 0);
				}
				// Red and blue are swapped only for 24-bit output, by exchanging bytes 0 and 2 of
				// each triple across length bytes.
				if (depth != 24U || !swapRedBlue)
				{
					return;
				}
				for (int k = 0; k < length; k += 3)
				{
					byte red = buffer[k];
					buffer[k] = buffer[k + 2];
					buffer[k + 2] = red;
				}
				return;
			}
			BufferCursor raster = BufferCursor.FromArrayRef(dib.GetRaster(row));
			if (!directCopy)
			{
				ImGearRGBQuad[] palette = dib.Palette;
				int channelCount = dib.ChannelCount;
				// Each pixel's index is taken from its first byte and written out as three bytes
				// in red, green, blue order.
				for (int x = 0; x < dib.Width; x++)
				{
					int index = raster.GetByte(x * channelCount);
					buffer[3 * x + 2] = palette[index].Blue;
					buffer[3 * x + 1] = palette[index].Green;
					buffer[3 * x] = palette[index].Red;
				}
				return;
			}
			if (!(dib is BinaryDib))
			{
				// Grey data is already one byte per pixel, so length bytes are copied from the
				// raster's start.
				Array.Copy(raster.Data, raster.Offset, buffer, 0, length);
				return;
			}
			BinaryDib binaryDib = (BinaryDib)dib;
			int[] bits = binaryDib.Rasters[row];
			int[] blankBits = RasterHelper.CreateBlankRaster(binaryDib.Width);
			// A raster reported blank is replaced by a freshly made blank raster before its runs
			// are unpacked into buffer.
			if (RasterHelper.IsBlank(bits))
			{
				bits = blankBits;
			}
			RasterHelper.UnpackRuns(bits, buffer, 0, -1);
		}

		private ImGearDIB sourceDib;

		private ImGearRectangle sourceRect;

		private ImGearRectangle targetRect;

		private ImGearRectangle clipRect;

		private IImGearRGBQuad quad;

		private ImGearColorProfile colorProfile;

		private int[] rowMap;

		/// <summary>
		/// This reader is created lazily by FillRowBuffer and cleared at the start of each Resample
		/// call.
		/// </summary>
		public DibCacheFactory.DibCacheReader m_pCache;

		private int rowStride;

		private int sourceRowCount;

		private int destRowCount;

		private int clipRowBytes;

		private int clipWidth;

		/// <summary>
		/// This holds the converted source rows in reverse image order, with optional padding rows
		/// at both ends. Its length can exceed the current need, because it is only reallocated
		/// when too small.
		/// </summary>
		private byte[] rowBuffer;

		/// <summary>
		/// Slot 0 and slot 1 hold the cursors for the two rows being blended.
		/// </summary>
		private object[] rowRefs;

		private ImGearArrayRef rowRefArray;

		private int[] firstPixel;

		private int[] pixelValues;

		private short[] fractionArray;

		private BufferCursor fractionCursor;

		private int[] indexArray;

		private BufferCursor indexCursor;

		private double[] positionArray;

		private BufferCursor positionCursor;

		private byte[] lineBuffer;

		private double scaleX;

		private double scaleY;

		private double scaleArea;

		private double position;

		private double fraction;

		/// <summary>
		/// The blend weight for the current column or row, in 1/256 or 1/65536 units depending on
		/// bitDepth.
		/// </summary>
		private short weight;

		private int stepX;

		private int stepY;

		private int areaStep;

		private int sourceHeight;

		private int sourceWidth;

		private int targetHeight;

		private int sourceRowBytes;

		private int targetRowBytes;

		private int targetWidth;

		private int firstSourceRow;

		private int lastSourceRow;

		private int lineLength;

		private uint bitDepth;

		private int sourceBytesPerPixel;

		private int bytesPerPixel;

		private BufferCursor output;

		/// <summary>
		/// Each padding field is 1 when an extra neighbouring row above or below the needed range
		/// was buffered, and 0 otherwise.
		/// </summary>
		private int topPadding;

		private int bottomPadding;
	}
}
