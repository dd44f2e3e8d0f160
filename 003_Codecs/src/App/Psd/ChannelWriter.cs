using System.IO;
using System.IO.Compression;
using ImageGear.Core;
using ToolkitModules;

namespace App.Psd
{
	/// <summary>
	/// Writes one channel of a page as PSD ZIP data: a zlib stream (header, deflate data,
	/// Adler-32) of all its rows, each 8-bit row optionally stored as the differences of
	/// neighbouring samples (ZIP with prediction). CMYK samples are stored inverted and 1-bit rows
	/// with black as a set bit, as the raw and RLE writers store them.
	/// </summary>
	internal sealed class ChannelWriter
	{
		private readonly ImGearDIB dib;
		private readonly PsdHeader header;
		private readonly PageWriting.PageWriter writer;
		private readonly bool usePredictor;

		public ChannelWriter(ImGearDIB dib, PsdHeader header, PageWriting.PageWriter writer, bool usePredictor)
		{
			this.dib = dib;
			this.header = header;
			this.writer = writer;
			this.usePredictor = usePredictor;
		}

		/// <summary>
		/// Writes the zlib stream of the channel at the stream's position.
		/// </summary>
		public void Write(FileHandle stream, int channel)
		{
			int width = dib.Width;
			int depth = writer.ChannelDepths[0];
			int channelCount = writer.ChannelDepths.Length;
			int rowLength = (width * depth + 7) >> 3;
			bool binary = dib is ImageScaling.BinaryDib;
			bool invertBits = false;
			if (binary && dib.Palette != null && dib.Palette.Length > 1)
			{
				ImGearRGBQuad[] palette = dib.Palette;
				invertBits = palette[0].Red + palette[0].Green + palette[0].Blue < palette[1].Red + palette[1].Green + palette[1].Blue;
			}
			byte[] row = new byte[rowLength];
			uint adlerA = 1;
			uint adlerB = 0;
			MemoryStream compressed = new MemoryStream();
			using (DeflateStream deflater = new DeflateStream(compressed, CompressionMode.Compress, true))
			{
				for (int y = 0; y < dib.Height; y++)
				{
					ImGearArrayRef raster = writer.GetRaster(dib, y, writer);
					if (binary)
					{
						ImageTransforms.RasterHelper.UnpackRuns((int[])raster.Content, row, 0, width);
						if (invertBits)
						{
							for (int i = 0; i < rowLength; i++)
							{
								row[i] = (byte)~row[i];
							}
						}
					}
					else
					{
						byte[] content = (byte[])raster.Content;
						int offset = raster.Offset + channel;
						for (int x = 0; x < width; x++)
						{
							row[x] = content[offset];
							offset += channelCount;
						}
						if (header.wMode == 4 && channel < 4)
						{
							for (int x = 0; x < width; x++)
							{
								row[x] = (byte)(255 - row[x]);
							}
						}
						if (usePredictor && depth == 8)
						{
							for (int x = width - 1; x > 0; x--)
							{
								row[x] = (byte)(row[x] - row[x - 1]);
							}
						}
					}
					for (int i = 0; i < rowLength; i++)
					{
						adlerA = (adlerA + row[i]) % 65521;
						adlerB = (adlerB + adlerA) % 65521;
					}
					deflater.Write(row, 0, rowLength);
				}
			}
			// zlib header: deflate with a 32K window, default level, no dictionary.
			stream.WriteByte((byte)0x78);
			stream.WriteByte((byte)0x9C);
			stream.WriteBytes(compressed.ToArray());
			uint adler = (adlerB << 16) | adlerA;
			stream.WriteByte((byte)(adler >> 24));
			stream.WriteByte((byte)(adler >> 16));
			stream.WriteByte((byte)(adler >> 8));
			stream.WriteByte((byte)adler);
		}
	}
}
