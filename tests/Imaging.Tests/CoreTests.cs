using ImageGear.Core;
using Xunit;

namespace Imaging.Tests
{
	public class ResolutionTests
	{
		[Fact]
		public void ConvertsDotsPerMetreToDotsPerInch()
		{
			ImGearResolution res = new ImGearResolution(11811, 1, 11811, 1, ImGearResolutionUnits.METERS);
			res.ConvertUnits(ImGearResolutionUnits.INCHES);
			Assert.Equal(ImGearResolutionUnits.INCHES, res.Units);
			Assert.Equal(300.0, (double)res.XNumerator / res.XDenominator, 1);
		}

		[Fact]
		public void AspectRatioIsPinnedTo72DotsPerInch()
		{
			ImGearResolution res = new ImGearResolution(2, 1, 1, 1, ImGearResolutionUnits.NO_ABS);
			res.ConvertUnits(ImGearResolutionUnits.INCHES);
			Assert.Equal(144.0, (double)res.XNumerator / res.XDenominator, 3);
			Assert.Equal(72.0, (double)res.YNumerator / res.YDenominator, 3);
		}

		[Fact]
		public void AspectRatioConvertsToDotsPerCentimetre()
		{
			ImGearResolution res = new ImGearResolution(1, 1, 1, 1, ImGearResolutionUnits.NO_ABS);
			res.ConvertUnits(ImGearResolutionUnits.CENTIMETERS);
			Assert.Equal(72 / 2.54, (double)res.XNumerator / res.XDenominator, 2);
			Assert.Equal(72 / 2.54, (double)res.YNumerator / res.YDenominator, 2);
		}

		[Fact]
		public void ZeroDenominatorIsReadAsOne()
		{
			ImGearResolution res = new ImGearResolution(5, 0, 5, 0, ImGearResolutionUnits.INCHES);
			res.ConvertUnits(ImGearResolutionUnits.NO_ABS);
			Assert.Equal(1, res.XDenominator);
			Assert.Equal(ImGearResolutionUnits.NO_ABS, res.Units);
		}
	}
}
