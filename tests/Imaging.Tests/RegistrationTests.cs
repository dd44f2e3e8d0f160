using System.IO;
using ImageGear.Core;
using ImageGear.Formats;
using ToolkitModules;
using Xunit;

namespace Imaging.Tests
{
	// Registering the formats. Initialize checks the licence first and, refused, adds nothing;
	// behind that check AddFormats appends its codecs to a filter list, which then finds them.
	[Collection("File formats")]
	public class RegistrationTests
	{
		[Fact]
		public void InitializeRefusesWithoutALicenceAndAddFormatsRegistersTheCodecs()
		{
			ImGearException e = Assert.Throws<ImGearException>(() => ImGearAdvancedFormats.Initialize());
			Assert.Equal(ImGearErrorCodes.NOT_LICENSED, e.ErrorCode);
			Assert.Null(ImGearFileFormats.GetAllFilters().Get(ImGearFormats.PC_PAINTBRUSH));

			ImGearFileFilters filters = Files.AllFormats();
			Assert.IsType<App.Psd.PcxFormat>(filters.Get(ImGearFormats.PC_PAINTBRUSH));
			Assert.IsType<Codecs.Ioca.SunRasterFormat>(filters.Get(ImGearFormats.IMG_FORMAT_RAS));
			Assert.IsType<App.Psd.PnmFormat>(filters.Get(ImGearFormats.IG_FORMAT_PNM));

			byte[] pgm = { (byte)'P', (byte)'5', 10, (byte)'1', 32, (byte)'1', 10, (byte)'9', 10, 4 };
			Assert.IsType<App.Psd.PnmFormat>(filters.Detect(FileHandle.Wrap(new MemoryStream(pgm))));
			byte[] unknown = new byte[64];
			for (int i = 0; i < unknown.Length; i++)
				unknown[i] = 0x7F;
			Assert.Null(filters.Detect(FileHandle.Wrap(new MemoryStream(unknown))));
		}
	}
}
