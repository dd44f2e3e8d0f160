using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ImageGear.Core;
using ImageGear.Formats;
using ToolkitModules;
using PageWriting;

namespace ImageEncoders
{
	/// <summary>
	/// Writes 8-bit RGB pages as JPEG data, for the thumbnails that other formats embed; the
	/// encoding is System.Drawing's.
	/// </summary>
	internal static class PsdEncoder
	{
		/// <summary>
		/// The kind of JPEG data written.
		/// </summary>
		internal enum PsdChannelKind
		{
			/// <summary>Baseline JPEG.</summary>
			Default = 0
		}

		/// <summary>
		/// The settings of one JPEG write.
		/// </summary>
		internal sealed class PsdChannelMode
		{
			public int SaveType;
			/// <summary>Quality, 1 (smallest) to 100 (best).</summary>
			public int SaveQuality;
			public int DecimationType;
			public bool SaveExif;
			public int Predictor;
		}

		/// <summary>
		/// A writer for the page if it is 8-bit RGB, else null.
		/// </summary>
		public static PageWriter CreateWriter(ImGearPage page, PsdChannelMode mode, bool forSaving, ImGearSaveOptions options)
		{
			ArrayList supported = new ArrayList();
			supported.Add(new CodecColorSpaces.ColorSpaceEntry(ImGearColorSpaceIDs.RGB, 8, 0, null));
			return CodecColorSpaces.ColorSpaceBuilder.Build(page, supported, options, forSaving);
		}

		/// <summary>
		/// Writes the page's rows, as the writer gives them, as JPEG data at the stream's position.
		/// </summary>
		public static void Write(ImGearRasterPage page, FileHandle stream, ImGearSaveOptions options, PsdChannelMode mode, PageWriter writer)
		{
			int width = page.DIB.Width;
			int height = page.DIB.Height;
			using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
			{
				BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
				try
				{
					// The locked rows hold blue, green, red a pixel.
					byte[] row = new byte[width * 3];
					for (int y = 0; y < height; y++)
					{
						ImGearArrayRef raster = writer.GetRaster(page.DIB, y, writer);
						byte[] pixels = (byte[])raster.Content;
						for (int x = 0; x < width; x++)
						{
							row[x * 3] = pixels[raster.Offset + x * 3 + 2];
							row[x * 3 + 1] = pixels[raster.Offset + x * 3 + 1];
							row[x * 3 + 2] = pixels[raster.Offset + x * 3];
						}
						Marshal.Copy(row, 0, new System.IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row.Length);
					}
				}
				finally
				{
					bitmap.UnlockBits(data);
				}
				ImageCodecInfo jpeg = null;
				foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
				{
					if (codec.FormatID == ImageFormat.Jpeg.Guid)
					{
						jpeg = codec;
					}
				}
				EncoderParameters parameters = new EncoderParameters(1);
				parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)System.Math.Max(1, System.Math.Min(100, mode.SaveQuality)));
				MemoryStream encoded = new MemoryStream();
				bitmap.Save(encoded, jpeg, parameters);
				stream.WriteBytes(encoded.ToArray());
			}
		}
	}
}
