using System;
using App.Contrast;
using App.Imaging;
using App.Imaging.Accumulation;
using BinaryFilters;
using FormatCapabilities;
using FormatCodecs;
using ImageDataDescriptors;
using ImageGear.Core;
using ImageScaling;
using ImageTransforms;
using StringDecoding;
using ToolkitModules;

namespace ImageGear.Processing
{
	/// <summary>
	/// Geometric processing of pages: flip, crop, rotate, resize, resize the canvas and make a
	/// thumbnail. Every call first checks the licence (with no valid licence it throws
	/// NOT_LICENSED), then asks <see cref="Verifier"/> whether the operation applies to the page,
	/// and refuses with IP_FUNCTION_NOT_APPLICABLE_TO_DIB when it does not. The operations change
	/// the image of the page in place; <see cref="CreateThumbnail"/> returns a new page.
	/// </summary>
	public sealed partial class ImGearProcessing
	{
		private static readonly ImGearProcessingVerifier verifier = new ImGearProcessingVerifier();

		private ImGearProcessing()
		{
		}

		/// <summary>
		/// The checks that tell beforehand whether an operation applies to a page.
		/// </summary>
		public static ImGearProcessingVerifier Verifier
		{
			get
			{
				return verifier;
			}
		}

		/// <summary>
		/// Flips the image of a page about its vertical axis (HORIZONTAL) or its horizontal axis
		/// (VERTICAL).
		/// </summary>
		/// <param name="page">The page to flip.</param>
		/// <param name="flipMode">The direction of the flip.</param>
		public static void Flip(ImGearRasterPage page, ImGearFlipModes flipMode)
		{
			CheckLicense();
			if (!verifier.CanApplyFlip(page))
				Refuse();

			if (page.DIB is BinaryDib)
				MaskOperations.ApplyFlip((BinaryDib)page.DIB, flipMode);
			else
				Flipper.FlipEx((ColorDib)page.DIB, flipMode);
			PageRoiTransforms.FlipRoi(page, flipMode);
		}

		/// <summary>
		/// Cuts the image of a page down to a rectangle, which must lie inside the image.
		/// </summary>
		/// <param name="page">The page to crop.</param>
		/// <param name="left">The first column kept.</param>
		/// <param name="top">The first row kept.</param>
		/// <param name="width">The number of columns kept.</param>
		/// <param name="height">The number of rows kept.</param>
		public static void Crop(ImGearRasterPage page, int left, int top, int width, int height)
		{
			CheckLicense();
			if (!verifier.CanApplyCrop(page))
				Refuse();

			ImGearDIB dib = page.DIB;
			if (left < 0 || top < 0 || width < 1 || height < 1 || left + width > dib.Width || top + height > dib.Height)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, width);

			if (dib is BinaryDib)
				page.DIB = DibBuilder.ConvertDib((BinaryDib)dib, left, top, width, height);
			else
				page.DIB = ImageResampler.ExtractSubImage(dib, left, top, width, height);
			PageRoiTransforms.OffsetRoi(page, width, height, -left, -top);
		}

		/// <summary>
		/// Rotates the image of a page clockwise by a multiple of 90 degrees.
		/// </summary>
		/// <param name="page">The page to rotate.</param>
		/// <param name="rotationValue">The angle of the rotation.</param>
		public static void Rotate(ImGearRasterPage page, ImGearRotationValues rotationValue)
		{
			CheckLicense();
			if (!verifier.CanApplyRotate(page, rotationValue))
				Refuse();

			if (rotationValue == ImGearRotationValues.VALUE_0)
				return;
			if (page.DIB is BinaryDib)
				page.DIB = ImageRotator.RotateByRightAngle((BinaryDib)page.DIB, rotationValue);
			else
				page.DIB = ImageTransformer.RotateImage(page.DIB, rotationValue);
		}

		/// <summary>
		/// Rotates the image of a page clockwise by any angle, picking the nearest source pixel.
		/// </summary>
		/// <param name="page">The page to rotate.</param>
		/// <param name="angle">The angle in degrees.</param>
		/// <param name="rotationMode">CLIP keeps the size of the image, EXPAND grows it to hold
		/// the whole rotated image.</param>
		/// <param name="background">The colour of the uncovered corners; null for white on a 1-bit
		/// image and zero samples on others.</param>
		public static void Rotate(ImGearRasterPage page, double angle, ImGearRotationModes rotationMode, ImGearPixel background)
		{
			CheckLicense();
			if (!verifier.CanApplyRotate(page, rotationMode))
				Refuse();

			RotateByAngle(page, angle, rotationMode, ImGearInterpolations.NEAREST_NEIGHBOR, background);
		}

		/// <summary>
		/// Rotates the image of a page clockwise by any angle with an interpolation: nearest
		/// neighbour, bilinear or bicubic. A 1-bit image always takes the nearest pixel.
		/// </summary>
		/// <param name="page">The page to rotate.</param>
		/// <param name="angle">The angle in degrees.</param>
		/// <param name="rotationMode">CLIP keeps the size of the image, EXPAND grows it to hold
		/// the whole rotated image.</param>
		/// <param name="interpolation">How the rotated pixels are computed.</param>
		/// <param name="background">The colour of the uncovered corners; null for white on a 1-bit
		/// image and zero samples on others.</param>
		public static void Rotate(ImGearRasterPage page, double angle, ImGearRotationModes rotationMode, ImGearInterpolations interpolation, ImGearPixel background)
		{
			CheckLicense();
			if (!verifier.CanApplyRotate(page, rotationMode) || !verifier.CanApplyRotate(page, interpolation))
				Refuse();

			RotateByAngle(page, angle, rotationMode, interpolation, background);
		}

		private static void RotateByAngle(ImGearRasterPage page, double angle, ImGearRotationModes rotationMode, ImGearInterpolations interpolation, ImGearPixel background)
		{
			ImGearDIB dib = page.DIB;
			if (dib is BinaryDib)
			{
				page.DIB = ImageRotator.RotateRaster((BinaryDib)dib, angle, rotationMode, background);
				return;
			}
			if (background == null)
				background = new ImGearPixel(dib.ChannelCount, dib.BitsPerChannel);
			page.DIB = ImageTransformer.RotateByAngle(dib, angle, rotationMode, background, interpolation);
		}

		private static void CheckLicense()
		{
			ImGearLicense.RequireLicense(ToolkitModule.CORE, StringDecoder5.GetString(0x1D626202));
		}

		private static void Refuse()
		{
			ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB);
		}
	}
}
