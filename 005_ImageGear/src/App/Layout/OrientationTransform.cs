using System;
using System.Windows;
using System.Windows.Media;
using ImageGear.Core;

namespace App.Layout
{
    /// <summary>
    /// Represents the orientation information of the image.
    /// </summary>
    internal sealed class OrientationTransform
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OrientationTransform"/> class.
        /// </summary>
        /// <param name="destWidth">The dest width.</param>
        /// <param name="destHeight">The dest height.</param>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <param name="viewWidth">The view width.</param>
        /// <param name="viewHeight">The view height.</param>
        /// <param name="orientation">The current orientation mode.</param>
        public OrientationTransform(Int32 destWidth, Int32 destHeight, Int32 x, Int32 y, Int32 viewWidth, Int32 viewHeight, ImGearOrientationModes orientation)
        {
            // Places a scaled image in the middle of the view and builds a flip or rotate
            // transform for the given orientation.
            Double offsetX, offsetY;
            ScaleTransform scaleTransform = null;
            RotateTransform rotateTransform = null;

            Double displayWidth = 0;

            switch (orientation)
            {
                // For these four orientations the image is turned a quarter, so its width runs
                // along the view height.
                case ImGearOrientationModes.LEFT_TOP:
                case ImGearOrientationModes.RIGHT_TOP:
                case ImGearOrientationModes.RIGHT_BOTTOM:
                case ImGearOrientationModes.LEFT_BOTTOM:
                    // Integer division: a view height of 100 gives a display width of 33, not
                    // 33.33.
                    displayWidth = viewHeight / 3;
                    break;
                default:
                    displayWidth = viewWidth / 3;
                    break;
            }

            // The same scale is used for both axes so the aspect ratio is kept; a destWidth of
            // zero gives an infinite scale.
            scale = displayWidth / destWidth;
            imageSize = new Size(displayWidth, scale * destHeight);
            offsetX = 0;
            offsetY = 0;
            // Left at identity unless an orientation below changes it; a mode not listed keeps
            // zero offsets and no flip or turn.
            scaleTransform = new ScaleTransform();
            rotateTransform = new RotateTransform();

            switch (orientation)
            {
                case ImGearOrientationModes.TOP_LEFT:
                    offsetX = (Double)(viewWidth - imageSize.Width) / 2;
                    offsetY = (Double)(viewHeight - imageSize.Height) / 2;
                    break;
                case ImGearOrientationModes.TOP_RIGHT:
                    // Flipping mirrors the image across its origin, so the offset moves right by
                    // the image width to bring it back into view.
                    scaleTransform.ScaleX = -scaleTransform.ScaleX;
                    offsetX = (Double)(viewWidth - imageSize.Width) / 2 + imageSize.Width;
                    offsetY = (Double)(viewHeight - imageSize.Height) / 2;
                    break;
                case ImGearOrientationModes.BOTTOM_RIGHT:
                    rotateTransform.Angle = 180;
                    offsetX = (Double)(viewWidth - imageSize.Width) / 2 + imageSize.Width;
                    offsetY = (Double)(viewHeight - imageSize.Height) / 2 + imageSize.Height;
                    break;
                case ImGearOrientationModes.LEFT_TOP:
                    scaleTransform.ScaleX = -scaleTransform.ScaleX;
                    rotateTransform.Angle = -90;
                    // Quarter-turned cases centre with width and height swapped, since the turned
                    // image is imageSize.Height wide on screen.
                    offsetX = (Double)(viewWidth - imageSize.Height) / 2;
                    offsetY = (Double)(viewHeight - imageSize.Width) / 2;
                    break;
                case ImGearOrientationModes.BOTTOM_LEFT:
                    scaleTransform.ScaleY = -scaleTransform.ScaleY;
                    offsetX = (Double)(viewWidth - imageSize.Width) / 2;
                    offsetY = (Double)(viewHeight - imageSize.Height) / 2 + imageSize.Height;
                    break;
                case ImGearOrientationModes.LEFT_BOTTOM:
                    rotateTransform.Angle = -90;
                    offsetX = (Double)(viewWidth - imageSize.Height) / 2;
                    // Turning by -90 moves the image above its origin, so the offset moves down by
                    // the drawn width.
                    offsetY = (Double)(viewHeight - imageSize.Width) / 2 + imageSize.Width;
                    break;
                case ImGearOrientationModes.RIGHT_TOP:
                    rotateTransform.Angle = 90;
                    offsetX = (Double)(viewWidth - imageSize.Height) / 2 + imageSize.Height;
                    offsetY = (Double)(viewHeight - imageSize.Width) / 2;
                    break;
                case ImGearOrientationModes.RIGHT_BOTTOM:
                    scaleTransform.ScaleX = -scaleTransform.ScaleX;
                    rotateTransform.Angle = 90;
                    offsetX = (Double)(viewWidth - imageSize.Height) / 2 + imageSize.Height;
                    offsetY = (Double)(viewHeight - imageSize.Width) / 2 + imageSize.Width;
                    break;
            }

            // Fractional offsets are cut off before adding the caller's x and y.
            offset = new ImGearPoint(x + (Int32)offsetX, y + (Int32)offsetY);

            TransformGroup transformGroup = new TransformGroup();
            // Scale is added before rotate, so the flip happens first; swapping them changes the
            // result for the flipped and turned cases.
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(rotateTransform);
            transform = transformGroup;
        }

        /// <summary>
        /// Gets the display scale factor.
        /// </summary>
        /// <returns>The display scale factor.</returns>
        public Double GetScale()
        {
            return scale;
        }

        /// <summary>
        /// Gets the size of the image.
        /// </summary>
        /// <returns>The size of the image.</returns>
        public Size GetImageSize()
        {
            return imageSize;
        }

        /// <summary>
        /// Gets the image position.
        /// </summary>
        /// <returns>The image position.</returns>
        public ImGearPoint GetOffset()
        {
            return offset;
        }

        /// <summary>
        /// Gets the transform.
        /// </summary>
        /// <returns>The transform.</returns>
        public Transform GetTransform()
        {
            return transform;
        }

        /// <summary>
        /// Display scale factor
        /// </summary>
        Double scale;


        /// <summary>
        /// Displayed image size
        /// </summary>
        Size imageSize;

        /// <summary>
        /// Image position
        /// </summary>
        ImGearPoint offset;

        /// <summary>
        /// Transform to rotate the mark
        /// </summary>
        Transform transform;

    }
}
