using ImageGear.Core;
using Xunit;

namespace Imaging.Tests
{
	// Build, combine and apply look-up tables.
	public class LookUpTableTests
	{
		static ImGearFullLUT Inverting()
		{
			ImGearFullLUT lut = new ImGearFullLUT(8, false, 8, false);
			for (int i = 0; i < 256; i++)
				lut[i] = 255 - i;
			return lut;
		}

		[Fact]
		public void FullTableConcatenatedWithItsInverseIsTheIdentity()
		{
			ImGearLUT both = Inverting().Concatenate(Inverting());
			for (int i = 0; i < 256; i++)
				Assert.Equal(i, both[i]);
			Assert.Equal(200, Inverting()[55]);
		}

		[Fact]
		public void FullTableIndexWrapsByTheInputMask()
		{
			ImGearFullLUT lut = Inverting();
			Assert.Equal(lut[255], lut[-1]);
			Assert.Equal(lut[0], lut[256]);
		}

		[Fact]
		public void CopyFromAndCloneKeepTheEntries()
		{
			ImGearFullLUT copy = new ImGearFullLUT(8, false, 8, false);
			copy.CopyFrom(Inverting());
			ImGearLUT clone = copy.Clone();
			Assert.Equal(245, copy[10]);
			Assert.Equal(245, clone[10]);
		}

		[Fact]
		public void ConcatenatingMismatchedDepthsIsRefused()
		{
			ImGearFullLUT wide = new ImGearFullLUT(16, false, 16, false);
			ImGearException e = Assert.Throws<ImGearException>(() => Inverting().Concatenate(wide));
			Assert.Equal(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, e.ErrorCode);
		}

		[Fact]
		public void ConcatenatingAWiderTableTakesItsOutputDepth()
		{
			ImGearFullLUT wide = new ImGearFullLUT(8, false, 16, false);
			for (int i = 0; i < 256; i++)
				wide[i] = 4 * i;
			ImGearLUT both = Inverting().Concatenate(wide);
			Assert.Equal(16, both.OutputDepth);
			Assert.Equal(1020, both[0]);
		}

		[Fact]
		public void LinearTableRoundsAndClampsToTheOutputRange()
		{
			ImGearLinearLUT lut = new ImGearLinearLUT(8, false, 8, false);
			lut.Slope = 2;
			lut.Intercept = 0.5;
			Assert.Equal(21, lut[10]);
			Assert.Equal(255, lut[200]);
			Assert.Throws<ImGearException>(() => lut[1] = 3);
		}

		[Fact]
		public void LinearTablesComposeSlopeAndIntercept()
		{
			ImGearLinearLUT invert = new ImGearLinearLUT(8, false, 8, false);
			invert.Slope = -1;
			invert.Intercept = 255;
			ImGearLinearLUT both = (ImGearLinearLUT)invert.Concatenate(invert);
			Assert.Equal(1.0, both.Slope);
			Assert.Equal(0.0, both.Intercept);
			// The result clamps to the second table's output range.
			ImGearLinearLUT widen = new ImGearLinearLUT(8, false, 16, false);
			widen.Slope = 257;
			Assert.Equal(65535, invert.Concatenate(widen)[0]);
			Assert.Throws<ImGearException>(() => invert.Concatenate(Inverting()));
		}
	}

	// Licence settings; with no valid licence the check refuses.
	public class LicenseTests
	{
		[Fact]
		public void CheckRefusesEvenAfterSettingsAreGiven()
		{
			ImGearLicense.SetSolutionName("Imaging.Tests");
			ImGearLicense.SetSolutionKey(1, 2, 3, 4);
			ImGearLicense.SetOEMLicenseKey("not a key");
			ImGearException e = Assert.Throws<ImGearException>(() => ImGearLicense.RequireLicense(ToolkitModules.ToolkitModule.CORE, "TIFF"));
			Assert.Equal(ImGearErrorCodes.NOT_LICENSED, e.ErrorCode);
			Assert.False(ImGearLicense.VerifyLicense());
			Assert.Throws<ImGearException>(() => ImGearLicense.ValidateSaveLicense(true));
		}
	}
}
