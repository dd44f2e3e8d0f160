using System;
using ToolkitModules;

namespace RasterFormats
{
	/// <summary>
	/// Decodes the scan lines of a GEM bit image. A scan line holds its bit planes one after the
	/// other, m_BytesPerScanLine bytes each, coded with solid runs (a byte with the top bit the
	/// colour and the low seven bits the count), pattern runs (0, count, then m_PatternLength bytes
	/// repeated count times), literal runs (0x80, count, then count bytes) and, in front of the
	/// line, a vertical replication (0, 0, 0xFF, count) that repeats the next line count times.
	/// </summary>
	internal abstract class RleDecoder
	{
		protected int bitsPerPixel;

		protected int m_BytesPerScanLine;

		protected int m_PatternLength;

		/// <summary>
		/// The number of rows that the line read last stands for (its vertical replication).
		/// </summary>
		public int m_RepeatCount = 1;

		/// <summary>
		/// The bytes of the bit plane being decoded.
		/// </summary>
		protected byte[] m_Plane;

		/// <summary>
		/// The index of the bit plane being decoded.
		/// </summary>
		protected int m_PlaneIndex;

		/// <summary>
		/// Row buffer, offset and pixel count of the DecodeRows call in progress.
		/// </summary>
		protected byte[] m_Destination;

		protected int m_DestinationOffset;

		protected int m_Width;

		/// <summary>
		/// True where DecodeRows hands out the repeats of a replicated line by itself, one a call;
		/// otherwise the caller repeats the row m_RepeatCount times.
		/// </summary>
		protected bool m_ReplaysRepeats;

		private int m_RepeatsLeft;

		protected RleDecoder()
		{
		}

		/// <summary>
		/// Decodes the next scan line into destination at offset, width pixels. A decoder working
		/// on single planes (one bit a pixel) writes the packed bits; the others write one byte a
		/// pixel through NextPlane and FinishDecoding.
		/// </summary>
		public void DecodeRows(FileHandle stream, byte[] destination, int offset, int width)
		{
			m_Destination = destination;
			m_DestinationOffset = offset;
			m_Width = width;
			if (m_RepeatsLeft > 0)
			{
				// the line being repeated is handed out again
				m_RepeatsLeft--;
				FinishDecoding();
				return;
			}
			if (m_Plane == null || m_Plane.Length < m_BytesPerScanLine)
			{
				m_Plane = new byte[m_BytesPerScanLine];
			}
			m_RepeatCount = 1;
			int planes = Math.Max(1, bitsPerPixel);
			for (m_PlaneIndex = 0; m_PlaneIndex < planes; m_PlaneIndex++)
			{
				DecodePlane(stream, m_PlaneIndex == 0);
				if (planes == 1)
				{
					Array.Copy(m_Plane, 0, destination, offset, Math.Min(m_BytesPerScanLine, destination.Length - offset));
				}
				NextPlane();
			}
			FinishDecoding();
			if (m_ReplaysRepeats)
			{
				m_RepeatsLeft = m_RepeatCount - 1;
			}
		}

		/// <summary>
		/// Called after each bit plane of a line has been decoded into m_Plane.
		/// </summary>
		public abstract void NextPlane();

		/// <summary>
		/// Called after the last bit plane of a line.
		/// </summary>
		public abstract void FinishDecoding();

		private void DecodePlane(FileHandle stream, bool firstPlane)
		{
			int position = 0;
			while (position < m_BytesPerScanLine)
			{
				byte code = stream.ReadByte();
				if (code == 0)
				{
					byte count = stream.ReadByte();
					if (count == 0)
					{
						// 0, 0, 0xFF, n: the line that follows is used n times
						stream.ReadByte();
						int repeat = stream.ReadByte();
						if (firstPlane && position == 0)
						{
							m_RepeatCount = Math.Max(1, repeat);
						}
						continue;
					}
					byte[] pattern = stream.ReadBytes(m_PatternLength);
					for (int i = 0; i < count; i++)
					{
						for (int j = 0; j < m_PatternLength && position < m_BytesPerScanLine; j++)
						{
							m_Plane[position++] = pattern[j];
						}
					}
				}
				else if (code == 0x80)
				{
					int count = stream.ReadByte();
					for (int i = 0; i < count; i++)
					{
						byte value = stream.ReadByte();
						if (position < m_BytesPerScanLine)
						{
							m_Plane[position++] = value;
						}
					}
				}
				else
				{
					byte value = (byte)((code & 0x80) != 0 ? 0xFF : 0x00);
					int count = code & 0x7F;
					for (int i = 0; i < count && position < m_BytesPerScanLine; i++)
					{
						m_Plane[position++] = value;
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds pixels of up to eight bits from the bit planes of a line: plane p gives bit p of
	/// the pixel value. The row is written one byte a pixel.
	/// </summary>
	internal abstract class PlaneMergingDecoder : RleDecoder
	{
		protected byte[] m_Pixels;

		protected PlaneMergingDecoder(int bitDepth, int bytesPerScanLine, int patternLength)
		{
			bitsPerPixel = bitDepth;
			m_BytesPerScanLine = bytesPerScanLine;
			m_PatternLength = patternLength;
			m_ReplaysRepeats = true;
		}

		public override void NextPlane()
		{
			if (m_PlaneIndex == 0)
			{
				if (m_Pixels == null || m_Pixels.Length < m_Width)
				{
					m_Pixels = new byte[m_Width];
				}
				Array.Clear(m_Pixels, 0, m_Width);
			}
			int bit = 1 << m_PlaneIndex;
			for (int x = 0; x < m_Width && (x >> 3) < m_BytesPerScanLine; x++)
			{
				if ((m_Plane[x >> 3] & (0x80 >> (x & 7))) != 0)
				{
					m_Pixels[x] |= (byte)bit;
				}
			}
		}

		public override void FinishDecoding()
		{
			Array.Copy(m_Pixels, 0, m_Destination, m_DestinationOffset, m_Width);
		}
	}

	/// <summary>
	/// Decoder of the four-plane GEM images (sixteen colours): the row is written packed, two
	/// pixels a byte, the first in the high nibble.
	/// </summary>
	internal sealed class FourPlaneDecoder : PlaneMergingDecoder
	{
		public FourPlaneDecoder(int bitDepth, int bytesPerScanLine, int patternLength, int alignedRowSize)
			: base(bitDepth, bytesPerScanLine, patternLength)
		{
		}

		public override void FinishDecoding()
		{
			for (int x = 0; x < m_Width; x += 2)
			{
				int high = m_Pixels[x] & 0x0F;
				int low = x + 1 < m_Width ? m_Pixels[x + 1] & 0x0F : 0;
				m_Destination[m_DestinationOffset + (x >> 1)] = (byte)(high << 4 | low);
			}
		}
	}

	/// <summary>
	/// Decoder of the eight-plane GEM images (256 grey levels).
	/// </summary>
	internal sealed class EightPlaneDecoder : PlaneMergingDecoder
	{
		public EightPlaneDecoder(int bitDepth, int bytesPerScanLine, int patternLength, int alignedRowSize)
			: base(bitDepth, bytesPerScanLine, patternLength)
		{
		}
	}
}
