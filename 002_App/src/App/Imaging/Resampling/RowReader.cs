using ImageGear.Core;
using FormatCodecs;

namespace App.Imaging.Resampling
{
	/// <summary>
	/// The rows of a DIB in the standard form the area resampler averages: 8-bit gray where the
	/// display shows the image gray, 8-bit red, green, blue otherwise, through the LUT and the
	/// colour profile.
	/// </summary>
	internal sealed class RowReader
	{
		/// <summary>
		/// The DIB attached.
		/// </summary>
		private ImGearDIB source;

		/// <summary>
		/// The attached DIB in standard form.
		/// </summary>
		public ImGearDIB m_pStdDib;

		/// <summary>
		/// True when the standard form is gray.
		/// </summary>
		public bool m_bIsGray;

		/// <summary>
		/// Converts dib to the standard form.
		/// </summary>
		public void Attach(ColorDib dib, ImGearLUT lut, ImGearColorProfile profile)
		{
			source = dib;
			ImageGear.Display.DisplayRaster raster = new ImageGear.Display.DisplayRaster(dib, null, lut, profile, new ImGearRGBQuad(255), null);
			m_bIsGray = raster.BytesPerPixel == 1;
			ColorDib standard = m_bIsGray
				? new ColorDib(dib.Width, dib.Height, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 8 }, true)
				: new ColorDib(dib.Width, dib.Height, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, true);
			byte[] pixels = (byte[])standard.m_Pixels;
			for (int y = 0; y < dib.Height; y++)
			{
				byte[] row = raster.GetRow(y);
				int offset = standard.GetRowOffset(y);
				for (int x = 0; x < dib.Width; x++)
				{
					if (m_bIsGray)
					{
						pixels[offset + x] = row[3 * x];
					}
					else
					{
						pixels[offset + 3 * x] = row[3 * x + 2];
						pixels[offset + 3 * x + 1] = row[3 * x + 1];
						pixels[offset + 3 * x + 2] = row[3 * x];
					}
				}
			}
			m_pStdDib = standard;
		}

		/// <summary>
		/// Row row of the standard form.
		/// </summary>
		public ImGearArrayRef GetRow(int row)
		{
			return m_pStdDib.GetRaster(row);
		}

		/// <summary>
		/// The depth of a channel of the attached DIB.
		/// </summary>
		public int GetChannelDepth(int channel)
		{
			return source.ChannelDepths[channel];
		}

		public int GetChannelsPerPixel()
		{
			return m_pStdDib.ChannelCount;
		}

		public int GetRowWidth()
		{
			return m_pStdDib.Width;
		}

		/// <summary>
		/// The samples of one row: channels times width.
		/// </summary>
		public int GetSampleCount()
		{
			return GetChannelsPerPixel() * GetRowWidth();
		}

		/// <summary>
		/// The standard form keeps one byte a sample.
		/// </summary>
		public int GetBytesPerSample()
		{
			return (m_pStdDib.BitsPerChannel + 7) / 8;
		}

		/// <summary>
		/// Whether the samples are deeper than 8 bits.
		/// </summary>
		public bool IsExtendedRange()
		{
			return m_pStdDib.BitsPerChannel > 8;
		}
	}
}
