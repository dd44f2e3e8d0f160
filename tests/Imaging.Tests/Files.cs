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

		public static byte[] Join(params byte[][] parts)
		{
			MemoryStream ms = new MemoryStream();
			foreach (byte[] p in parts)
				ms.Write(p, 0, p.Length);
			return ms.ToArray();
		}

		public static byte[] Ascii(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		public static byte[] Cut(byte[] file, int length)
		{
			byte[] cut = new byte[length];
			System.Array.Copy(file, cut, length);
			return cut;
		}

		public static ImGearPage Load(byte[] file)
		{
			return ImGearFileFormats.LoadPage(new MemoryStream(file), 0);
		}

		public static ImGearPage Read(RasterCodec codec, byte[] file, int pageIndex = 0, ႳႳ.LoadOptions options = null, ImageDataDescriptors.ByteOrder? order = null)
		{
			FileHandle handle = FileHandle.Wrap(new MemoryStream(file));
			if (order.HasValue)
				handle.Order = order.Value;
			return codec.CreatePage(handle, codec.CreateReader(handle, pageIndex, true, options ?? codec.CreateDefaultOptions()), ႳႤႠ.PageParameters.READ_METADATA);
		}

		public static byte[] Row(ImGearPage page, int y)
		{
			return (byte[])page.DIB.GetRowCopy(0, y, page.DIB.Width).Data;
		}

		public static byte[] Save(RasterCodec codec, ImGearPage page, ImGearCompressions compression)
		{
			MemoryStream saved = new MemoryStream();
			FileHandle handle = FileHandle.Wrap(saved);
			codec.WritePage((ImGearRasterPage)page, handle, 0, compression, ImGearSavingModes.OVERWRITE, null, codec.CreateDefaultOptions());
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
