/*
 * Works out the alignment and fit values to apply for an image stored in a given orientation,
 * starting from the requested alignment and fit. Configure chooses, per orientation, whether each
 * axis keeps its alignment, is mirrored, or trades places with the other axis, using the private
 * mapping helpers. For the four orientations that trade axes it also swaps width fitting and
 * height fitting. The results live in three properties with private setters, so after construction
 * only Configure changes them.
 */
using ImageGear.ART;
using ImageGear.ART.XML;
using ImageGear.Display;

namespace PageCoordinates
{
    internal class ViewLayout
    {
        /// <summary>
        /// Backing fields; the constructor sets them to left, top and actual size until Configure
        /// is called.
        /// </summary>
        private ImageGear.Display.ImGearAlignmentHModes horizontalAlignment;
        private ImageGear.Display.ImGearAlignmentVModes verticalAlignment;
        private ImageGear.Display.ImGearFitModes fitMode;

        public ViewLayout()
        {
            this.HAlignment = ImageGear.Display.ImGearAlignmentHModes.LEFT;
            this.VAlignment = ImageGear.Display.ImGearAlignmentVModes.TOP;
            this.FitMode = ImageGear.Display.ImGearFitModes.ACTUAL_SIZE;
        }
        /// <summary>
        /// Gets a horizontal alignment mode.
        /// </summary>
        /// <returns>
        /// An horizontal alignment mode to use for alignment.
        /// </returns>
        public ImageGear.Display.ImGearAlignmentHModes HAlignment
        {
            get
            {
                return this.horizontalAlignment;
            }
            private set
            {
                this.horizontalAlignment = value;
            }
        }
        /// <summary>
        /// Gets a vertical alignment mode.
        /// </summary>
        /// <returns>
        /// A vertical alignment mode to use for alignment.
        /// </returns>
        public ImageGear.Display.ImGearAlignmentVModes VAlignment
        {
            get
            {
                return this.verticalAlignment;
            }
            private set
            {
                this.verticalAlignment = value;
            }
        }
        /// <summary>
        /// Returns the fit mode.
        /// </summary>
        public ImageGear.Display.ImGearFitModes FitMode
        {
            get
            {
                return this.fitMode;
            }
            private set
            {
                this.fitMode = value;
            }
        }
        /// <summary>
        /// Calculates the alignment and fit mode values
        /// to use for the given orientation.
        /// </summary>
        /// <param name="orientation">
        /// Orientation mode of the image.
        /// </param>
        /// <param name="fit">
        /// The fit mode of the image.
        /// </param>
        /// <param name="hAlignment">
        /// Horizontal alignment of the image.
        /// </param>
        /// <param name="vAlignment">
        /// Vertical alignment of the image.
        /// </param>
        public void Configure(ImageGear.Core.ImGearOrientationModes orientation, ImageGear.Display.ImGearFitModes fit, ImageGear.Display.ImGearAlignmentHModes hAlignment, ImageGear.Display.ImGearAlignmentVModes vAlignment)
        {
            // TOP_LEFT keeps both values. TOP_RIGHT mirrors the horizontal value, BOTTOM_LEFT
            // mirrors the vertical one and BOTTOM_RIGHT mirrors both. The four LEFT_/RIGHT_
            // orientations take the horizontal result from the vertical input and the reverse. An
            // orientation outside these eight cases leaves both alignments as they were.
            switch (orientation)
            {
                case ImageGear.Core.ImGearOrientationModes.RIGHT_BOTTOM:
                    // Example: vertical TOP and horizontal LEFT give horizontal RIGHT and vertical
                    // BOTTOM.
                    this.HAlignment = this.VerticalToHorizontalReversed(vAlignment);
                    this.VAlignment = this.HorizontalToVerticalReversed(hAlignment);
                    break;
                case ImageGear.Core.ImGearOrientationModes.BOTTOM_LEFT:
                    this.HAlignment = hAlignment;
                    this.VAlignment = this.MirrorVertical(vAlignment);
                    break;
                case ImageGear.Core.ImGearOrientationModes.TOP_LEFT:
                    this.HAlignment = hAlignment;
                    this.VAlignment = vAlignment;
                    break;
                case ImageGear.Core.ImGearOrientationModes.RIGHT_TOP:
                    // Example: vertical TOP and horizontal LEFT give horizontal RIGHT and vertical
                    // TOP.
                    this.HAlignment = this.VerticalToHorizontalReversed(vAlignment);
                    this.VAlignment = this.HorizontalToVertical(hAlignment);
                    break;
                case ImageGear.Core.ImGearOrientationModes.TOP_RIGHT:
                    this.HAlignment = this.MirrorHorizontal(hAlignment);
                    this.VAlignment = vAlignment;
                    break;
                case ImageGear.Core.ImGearOrientationModes.BOTTOM_RIGHT:
                    this.HAlignment = this.MirrorHorizontal(hAlignment);
                    this.VAlignment = this.MirrorVertical(vAlignment);
                    break;
                case ImageGear.Core.ImGearOrientationModes.LEFT_BOTTOM:
                    // Example: vertical TOP and horizontal LEFT give horizontal LEFT and vertical
                    // BOTTOM.
                    this.HAlignment = this.VerticalToHorizontal(vAlignment);
                    this.VAlignment = this.HorizontalToVerticalReversed(hAlignment);
                    break;
                case ImageGear.Core.ImGearOrientationModes.LEFT_TOP:
                    // Plain axis swap: vertical TOP becomes horizontal LEFT and horizontal LEFT
                    // becomes vertical TOP.
                    this.HAlignment = this.VerticalToHorizontal(vAlignment);
                    this.VAlignment = this.HorizontalToVertical(hAlignment);
                    break;
            }
            // Fitting
            if ((fit == ImageGear.Display.ImGearFitModes.FIT_TO_WIDTH ||
                 fit == ImageGear.Display.ImGearFitModes.FIT_TO_HEIGHT) &&
                (orientation == ImageGear.Core.ImGearOrientationModes.LEFT_TOP ||
                 orientation == ImageGear.Core.ImGearOrientationModes.RIGHT_TOP ||
                 orientation == ImageGear.Core.ImGearOrientationModes.RIGHT_BOTTOM ||
                 orientation == ImageGear.Core.ImGearOrientationModes.LEFT_BOTTOM))
            {
                // Only the axis-swapping orientations exchange the two fit modes; for example,
                // FIT_TO_HEIGHT with LEFT_TOP becomes FIT_TO_WIDTH. Every other fit mode and
                // orientation passes fit through unchanged.
                if (fit == ImageGear.Display.ImGearFitModes.FIT_TO_HEIGHT)
                    this.FitMode = ImageGear.Display.ImGearFitModes.FIT_TO_WIDTH;
                else
                    this.FitMode = ImageGear.Display.ImGearFitModes.FIT_TO_HEIGHT;
            }
            else
                this.FitMode = fit;
        }
        /// <summary>
        /// Swaps LEFT and RIGHT; any other value, such as CENTER, is returned as given.
        /// </summary>
        private ImageGear.Display.ImGearAlignmentHModes MirrorHorizontal(ImageGear.Display.ImGearAlignmentHModes alignment)
        {
            switch (alignment)
            {
                case ImageGear.Display.ImGearAlignmentHModes.LEFT:
                    return ImageGear.Display.ImGearAlignmentHModes.RIGHT;
                case ImageGear.Display.ImGearAlignmentHModes.RIGHT:
                    return ImageGear.Display.ImGearAlignmentHModes.LEFT;
            }
            return alignment;
        }
        /// <summary>
        /// Swaps TOP and BOTTOM; any other value is returned as given.
        /// </summary>
        private ImageGear.Display.ImGearAlignmentVModes MirrorVertical(ImageGear.Display.ImGearAlignmentVModes alignment)
        {
            switch (alignment)
            {
                case ImageGear.Display.ImGearAlignmentVModes.TOP:
                    return ImageGear.Display.ImGearAlignmentVModes.BOTTOM;
                case ImageGear.Display.ImGearAlignmentVModes.BOTTOM:
                    return ImageGear.Display.ImGearAlignmentVModes.TOP;
            }
            return alignment;
        }
        /// <summary>
        /// LEFT maps to TOP and RIGHT to BOTTOM; every other value becomes CENTER.
        /// </summary>
        private ImageGear.Display.ImGearAlignmentVModes HorizontalToVertical(ImageGear.Display.ImGearAlignmentHModes alignment)
        {
            switch (alignment)
            {
                case ImageGear.Display.ImGearAlignmentHModes.LEFT:
                    return ImageGear.Display.ImGearAlignmentVModes.TOP;
                case ImageGear.Display.ImGearAlignmentHModes.RIGHT:
                    return ImageGear.Display.ImGearAlignmentVModes.BOTTOM;
            }
            return ImageGear.Display.ImGearAlignmentVModes.CENTER;
        }
        /// <summary>
        /// TOP maps to LEFT and BOTTOM to RIGHT; every other value becomes CENTER.
        /// </summary>
        private ImageGear.Display.ImGearAlignmentHModes VerticalToHorizontal(ImageGear.Display.ImGearAlignmentVModes alignment)
        {
            switch (alignment)
            {
                case ImageGear.Display.ImGearAlignmentVModes.TOP:
                    return ImageGear.Display.ImGearAlignmentHModes.LEFT;
                case ImageGear.Display.ImGearAlignmentVModes.BOTTOM:
                    return ImageGear.Display.ImGearAlignmentHModes.RIGHT;
            }
            return ImageGear.Display.ImGearAlignmentHModes.CENTER;
        }
        /// <summary>
        /// Reversed mapping: LEFT maps to BOTTOM and RIGHT to TOP; every other value becomes
        /// CENTER.
        /// </summary>
        private ImageGear.Display.ImGearAlignmentVModes HorizontalToVerticalReversed(ImageGear.Display.ImGearAlignmentHModes alignment)
        {
            switch (alignment)
            {
                case ImageGear.Display.ImGearAlignmentHModes.LEFT:
                    return ImageGear.Display.ImGearAlignmentVModes.BOTTOM;
                case ImageGear.Display.ImGearAlignmentHModes.RIGHT:
                    return ImageGear.Display.ImGearAlignmentVModes.TOP;
            }
            return ImageGear.Display.ImGearAlignmentVModes.CENTER;
        }
        /// <summary>
        /// Reversed mapping: BOTTOM maps to LEFT and TOP to RIGHT; every other value becomes
        /// CENTER.
        /// </summary>
        private ImageGear.Display.ImGearAlignmentHModes VerticalToHorizontalReversed(ImageGear.Display.ImGearAlignmentVModes alignment)
        {
            switch (alignment)
            {
                case ImageGear.Display.ImGearAlignmentVModes.BOTTOM:
                    return ImageGear.Display.ImGearAlignmentHModes.LEFT;
                case ImageGear.Display.ImGearAlignmentVModes.TOP:
                    return ImageGear.Display.ImGearAlignmentHModes.RIGHT;
            }
            return ImageGear.Display.ImGearAlignmentHModes.CENTER;
        }
    }
}
