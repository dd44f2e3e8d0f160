using System.IO;
using System.Text;
using App.Imaging.Resampling;
using ImageGear.Core;
using ImageGear.Formats;
using ToolkitModules;
using Xunit;

// Tests run one at a time: the format registry and the licence state are shared, and Mono's
// System.Drawing (libgdiplus) is not safe to use from several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Imaging.Tests
{
	// Shared by the codec tests: files are built in code, read through the registry or a codec,
	// and written through a codec's WritePage, just behind the save licence check.
	static class Files
	{
		static readonly object registering = new object();

		// Adds each filter whose format the registry doesn't hold yet.
		public static void Register(params FormatPlugins.FormatFilter[] codecs)
		{
			lock (registering)
			{
				foreach (FormatPlugins.FormatFilter codec in codecs)
					if (ImGearFileFormats.Filters.Get(codec.Format) == null)
						ImGearFileFormats.Filters.Add(codec);
			}
		}

		// A new filter list holding what the library registers (AddFormats, behind Initialize's licence check).
		public static ImGearFileFilters AllFormats()
		{
			ImGearFileFilters filters = new ImGearFileFilters();
			typeof(ImGearAdvancedFormats).GetMethod("AddFormats", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { filters });
			return filters;
		}

		public static byte[] Join(params byte[][] parts)
		{
			MemoryStream ms = new MemoryStream();
			foreach (byte[] p in parts)
				ms.Write(p, 0, p.Length);
			return ms.ToArray();
		}

		public static byte[] BigEndian16(params int[] values)
		{
			byte[] b = new byte[values.Length * 2];
			for (int i = 0; i < values.Length; i++)
			{
				b[i * 2] = (byte)(values[i] >> 8);
				b[i * 2 + 1] = (byte)values[i];
			}
			return b;
		}

		public static byte[] BigEndian32(params int[] values)
		{
			byte[] b = new byte[values.Length * 4];
			for (int i = 0; i < values.Length; i++)
			{
				b[i * 4] = (byte)(values[i] >> 24);
				b[i * 4 + 1] = (byte)(values[i] >> 16);
				b[i * 4 + 2] = (byte)(values[i] >> 8);
				b[i * 4 + 3] = (byte)values[i];
			}
			return b;
		}

		public static byte[] Ascii(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		public static FileHandle Text(string text)
		{
			return FileHandle.FromBytes(Ascii(text));
		}

		public static byte[] Cut(byte[] file, int length)
		{
			byte[] cut = new byte[length];
			System.Array.Copy(file, cut, length);
			return cut;
		}

		public static ImGearPage Load(byte[] file, int pageIndex = 0)
		{
			return ImGearFileFormats.LoadPage(new MemoryStream(file), pageIndex);
		}

		public static ImGearPage Read(RasterCodec codec, byte[] file, int pageIndex = 0, CodecModel.LoadOptions options = null, ImageDataDescriptors.ByteOrder? order = null)
		{
			FileHandle handle = FileHandle.Wrap(new MemoryStream(file));
			if (order.HasValue)
				handle.Order = order.Value;
			return codec.CreatePage(handle, codec.CreateReader(handle, pageIndex, true, options ?? codec.CreateDefaultOptions()), PageLoading.PageParameters.READ_METADATA);
		}

		public static ImGearRasterPage Page(int width, int height, ImGearColorSpaceIDs space, int[] depths, byte[][] rows)
		{
			ImGearRasterPage page = new ImGearRasterPage(width, height, new ImGearColorSpace(space), depths, true);
			int depth = 0;
			foreach (int d in depths)
				depth += d;
			for (int y = 0; y < height; y++)
				page.DIB.UpdateRowFrom(0, y, new ImGearPixelArray(width, 1, depth, rows[y]));
			return page;
		}

		public static byte[] Row(ImGearPage page, int y)
		{
			return (byte[])page.DIB.GetRowCopy(0, y, page.DIB.Width).Data;
		}

		// Writes the page into saved (a new stream if none is given) and answers all the stream holds.
		public static byte[] Save(RasterCodec codec, ImGearPage page, ImGearCompressions compression,
			ImGearSavingModes mode = ImGearSavingModes.OVERWRITE, MemoryStream saved = null)
		{
			saved = saved ?? new MemoryStream();
			FileHandle handle = FileHandle.Wrap(saved);
			codec.WritePage((ImGearRasterPage)page, handle, 0, compression, mode, null, codec.CreateDefaultOptions());
			handle.Flush();
			return saved.ToArray();
		}

		public static void AssertSameRows(ImGearPage expected, ImGearPage actual)
		{
			Assert.Equal(expected.DIB.Width, actual.DIB.Width);
			Assert.Equal(expected.DIB.Height, actual.DIB.Height);
			for (int y = 0; y < expected.DIB.Height; y++)
				Assert.Equal(Row(expected, y), Row(actual, y));
		}
	}
}
