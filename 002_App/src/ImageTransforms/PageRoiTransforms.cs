/*
 * Keeps a raster page's region of interest matched to the image after the page is flipped, shifted
 * or scaled. Each method reads page.ROI and returns early when it is null. Rectangle regions get
 * new edges and size, while mask regions also have their bitmap flipped or resampled. ScaleRoi
 * divides by the current DIB size, so it must run before the page takes its new dimensions.
 */
using ImageGear.Core;
using ImageGear.Processing;
using ImageScaling;

namespace ImageTransforms
{
	internal class PageRoiTransforms
	{
		public static void FlipRoi(ImGearRasterPage page, ImGearFlipModes flipMode)
		{
			if (page.ROI == null)
			{
				return;
			}
			if (page.ROI is ImGearROIRectangle)
			{
				ImGearROIRectangle imGearROIRectangle;
				imGearROIRectangle = (ImGearROIRectangle)page.ROI;
				switch (flipMode)
				{
				case ImGearFlipModes.VERTICAL:
					// Mirrors the top edge across the page height. For example, page height 100,
					// Top 10 and Height 20 give Top 70, covering the same rows after the flip.
					imGearROIRectangle.Top = page.DIB.Height - imGearROIRectangle.Top - imGearROIRectangle.Height;
					break;
				case ImGearFlipModes.HORIZONTAL:
					imGearROIRectangle.Left = page.DIB.Width - imGearROIRectangle.Left - imGearROIRectangle.Width;
					break;
				}
				return;
			}
			if (page.ROI is ImGearROIMask)
			{
				ImGearROIMask imGearROIMask;
				imGearROIMask = (ImGearROIMask)page.ROI;
				switch (flipMode)
				{
				case ImGearFlipModes.VERTICAL:
					// The mask's box moves like a rectangle, and its bits are flipped too so the
					// shape follows the image.
					imGearROIMask.Top = page.DIB.Height - imGearROIMask.Top - imGearROIMask.Mask.Height;
					App.Contrast.MaskOperations.FlipVertical(imGearROIMask.Mask);
					break;
				case ImGearFlipModes.HORIZONTAL:
					imGearROIMask.Left = page.DIB.Width - imGearROIMask.Left - imGearROIMask.Mask.Width;
					App.Contrast.MaskOperations.MirrorHorizontal(imGearROIMask.Mask);
					break;
				}
				return;
			}
		}

		public static void RotatePage(ImGearRasterPage page, double angle, ImGearRotationModes rotationMode)
		{
		}

		public static void ApplyRotationValues(ImGearRasterPage page, ImGearRotationValues rotationValues)
		{
		}

		public static void OffsetRoi(ImGearRasterPage page, int width, int height, int offsetX, int offsetY)
		{
			if (page.ROI == null)
			{
				return;
			}
			page.ROI.Left += offsetX;
			page.ROI.Top += offsetY;
		}

		public static void ScaleRoi(ImGearRasterPage page, int newWidth, int newHeight)
		{
			if (page.ROI == null)
			{
				return;
			}
			// Multiplies before dividing to keep integer precision. For example, Left 50 with
			// width 200 scaled to 100 gives 25.
			page.ROI.Left = page.ROI.Left * newWidth / page.DIB.Width;
			page.ROI.Top = page.ROI.Top * newHeight / page.DIB.Height;
			if (page.ROI is ImGearROIRectangle)
			{
				ImGearROIRectangle imGearROIRectangle = (ImGearROIRectangle)page.ROI;
				imGearROIRectangle.Width = imGearROIRectangle.Width * newWidth / page.DIB.Width;
				imGearROIRectangle.Height = imGearROIRectangle.Height * newHeight / page.DIB.Height;
				return;
			}
			if (page.ROI is ImGearROIMask)
			{
				ImGearROIMask imGearROIMask = (ImGearROIMask)page.ROI;
				int num = imGearROIMask.Mask.Width * newWidth / page.DIB.Width;
				int height = imGearROIMask.Mask.Height * newHeight / page.DIB.Height;
				// Rebuilds the mask at the scaled size, and the cast needs the resampler to return
				// a BinaryDib.
				imGearROIMask.Mask = (BinaryDib)Resampler.Interpolate(imGearROIMask.Mask, num, height, ImGearInterpolationOptions.GetDefault(ImGearInterpolations.NONE));
			}
		}
	}
}
