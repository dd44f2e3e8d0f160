namespace ImageGear.Core {
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Text;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Imaging;
    using System.Management;
    using System.Windows.Forms;


    //------------------------------------------------------
    // Start of ImGearRGBQuad.cs
    // 

    /// <summary>
    /// Specifies the definition of the <see cref="ImGearRGBQuad"></see> struct.
    /// </summary>
    /// <preliminary/>
#if !IG_NO_PARTIAL_CLASSES
    public partial interface IImGearRGBQuad
#else
    public interface IImGearRGBQuad
#endif
    {
        /// <summary>
        /// The amount of red in the color. Valid values are 0 - 255.
        /// </summary>
        byte Red { get; set; }
        /// <summary>
        /// The amount of green in the color. Valid values are 0 - 255.
        /// </summary>
        byte Green { get; set; }
        /// <summary>
        /// The amount of blue in the color. Valid values are 0 - 255.
        /// </summary>
        byte Blue { get; set; }
        /// <summary>
        /// The currently unused variable.
        /// </summary>
        byte Reserved { get; set; }
        /// <summary>
        /// Determines whether this color is a gray color.
        /// </summary>
        /// <returns>True if the color is a gray color. Otherwise false.</returns>
        bool IsGray();
        /// <summary>
        /// Determines whether this color is a gray color where Red, Green and Blue are
        /// all the same value and are equal to value.
        /// </summary>
        /// <param name="value">The value to test for equality.</param>
        /// <returns>True if the color is a gray color where Red, Green and Blue are
        /// all the same value and are equal to value. Otherwise false.</returns>
        bool IsGray(byte value);
    }


    /// <summary>
    /// This structure is used to define colors.
    /// </summary>
    /// <remarks>
    /// Each 8-bit value specifies the relative intensity of red, green, blue components. Valid values for each member are 0 - 255 with 0 = black and 255 = white. 
    /// For example, "red" in this structure is defined by (255,0,0).
    /// </remarks>
    public struct ImGearRGBQuad : INotifyPropertyChanged, IImGearRGBQuad
    {
        private byte red;
        private byte green;
        private byte blue;
        private byte reserved;

        /// <summary>
        /// The default constructor. Used to create an instance of this class. The newly created instance is a gray
        /// color with red, green and blue channel set to the gray value.
        /// </summary>
        public ImGearRGBQuad(int gray)
        {
            red = this.green = this.blue = (byte)gray;
            reserved = 0;

            propertyChanged = null;
        }

        /// <summary>
        /// Copies the color values from a <see cref="ImGearRGBQuad"/> instance.
        /// </summary>
        /// <param name="color">The instance to copy.</param>
        public ImGearRGBQuad(IImGearRGBQuad color)
        {
            red = this.green = this.blue = reserved = 0;
            if (color != null)
            {
                red = color.Red;
                this.green = color.Green;
                this.blue = color.Blue;
                reserved = color.Reserved;
            }

            propertyChanged = null;
        }
        /// <summary>
        /// The default constructor. Used to create an instance of this class.
        /// </summary>
        /// <param name="red">The amount of red in the color. Valid values: 0-255.</param>
        /// <param name="green">The amount of green in the color. Valid values: 0-255.</param>
        /// <param name="blue">The amount of blue in the color. Valid values: 0-255.</param>
        public ImGearRGBQuad(int red, int green, int blue)
        {
            this.red = (byte)red;
            this.green = (byte)green;
            this.blue = (byte)blue;
            reserved = 0;

            propertyChanged = null;
        }
        /// <summary>
        /// The default constructor. Used to create an instance of this class.
        /// </summary>
        /// <param name="red">The amount of red in the color. Valid values: 0-255.</param>
        /// <param name="green">The amount of green in the color. Valid values: 0-255.</param>
        /// <param name="blue">The amount of blue in the color. Valid values: 0-255.</param>
        /// <param name="reserved">The amount of opacity in the color. </param>
        public ImGearRGBQuad(int red, int green, int blue, int reserved)
        {
            this.red = (byte)red;
            this.green = (byte)green;
            this.blue = (byte)blue;
            this.reserved = (byte)reserved;

            propertyChanged = null;
        }

        [NonSerialized]private PropertyChangedEventHandler propertyChanged;
        /// <summary>
        /// This event fires when a property of the object changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { PropertyChangedEventHandler current, previous;
            current = this.propertyChanged; 
            do { previous = current;
            current = global::System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, (PropertyChangedEventHandler) global::System.Delegate.Combine(previous, value), previous);
            } while((object) current != (object) previous);}
            remove { PropertyChangedEventHandler current, previous;
            current = this.propertyChanged;
            do { previous = current;
            current = global::System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, (PropertyChangedEventHandler) global::System.Delegate.Remove(previous, value), previous);
            } while((object) current != (object) previous);}
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.propertyChanged != null)
                this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The amount of red in the color. Valid values are 0 - 255.
        /// </summary>
        public byte Red
        {
            get { return red; }
            set
            {
                if (red != value)
                {
                    red = value;
                    OnPropertyChanged(StringDecoding.StringDecoder2.DecodeString(492986973));
                }
            }
        }

        /// <summary>
        /// The amount of green in the color. Valid values: 0-255.
        /// </summary>
        public byte Green
        {
            get { return this.green; }
            set
            {
                if (this.green != value)
                {
                    this.green = value;
                    OnPropertyChanged(StringDecoding.StringDecoder5.GetString(492986947));
                }
            }
        }

        /// <summary>
        /// The amount of blue in the color. Valid values: 0-255.
        /// </summary>
        public byte Blue
        {
            get { return this.blue; }
            set
            {
                if (this.blue != value)
                {
                    this.blue = value;
                    OnPropertyChanged(StringDecoding.StringDecoder5.GetString(492986972));
                }
            }
        }

        /// <summary>
        /// The currently unused variable.
        /// </summary>
        public byte Reserved
        {
            get { return reserved; }
            set
            {
                if (reserved != value)
                {
                    reserved = value;
                    OnPropertyChanged(App.Strings.StringDecoder.Decode(492986949));
                }
            }
        }

        /// <summary>
        /// Determines whether this color is a gray color.
        /// </summary>
        /// <returns>True if the color is a gray color. Otherwise false.</returns>
        public bool IsGray()
        {
            return (red == this.green && red == this.blue);
        }
        /// <summary>
        /// Determines whether this color is a gray color where Red, Green and Blue are
        /// all the same value and are equal to value.
        /// </summary>
        /// <param name="value">The value to test for equality.</param>
        /// <returns>True if the color is a gray color where Red, Green and Blue are
        /// all the same value and are equal to value. Otherwise false.</returns>
        public bool IsGray(byte value)
        {
            return (value == red && value == this.green && value == this.blue);
        }
    }
    // 
    // End of ImGearRGBQuad.cs
    //------------------------------------------------------

    //------------------------------------------------------
    // Start of ImGearROI.cs
    // 
    /// <summary>
    /// This class defines an arbitrary region of interest (ROI).
    /// </summary>
    /// <remarks>
    /// You construct an ROI by calling a constructor (i.e., <see cref="ImGearROIRectangle"> </see> or <see cref="ImGearROIMask"> </see>) 
    /// to create an initial ROI, and then customize the ROI by adding or subtracting
    /// additional ROIs. Each ROI is defined by a set of points, a bounding rectangle, and a representation.
    /// </remarks>
    /// <seealso cref="ImGearROIMask"/>
    /// <seealso cref="ImGearROIRectangle"/>

    [Serializable]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public abstract class ImGearROI : ICloneable
    {
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Returns a copy of this object.
        /// </summary>
        /// <returns>The copied <see cref="ImGearROI"/>.</returns>
        public abstract ImGearROI Clone();

        /// <summary>
        /// Determines whether the specified point is inside this region of interest
        /// <see cref="ImGearROI"/>.
        /// </summary>
        /// <param name="coordinateX">The x coordinate to test.</param>
        /// <param name="coordinateY">The y coordinate to test.</param>
        /// <returns>True if the point is inside this region of interest. Otherwise false.</returns>
        public abstract bool PointInRegion(int coordinateX, int coordinateY);

		/// <summary>
		///  The leftmost boundary of the selected region.
		/// </summary>
		public Int32 Left;
		/// <summary>
		///  The topmost boundary of the selected region.
		/// </summary>
		public Int32 Top;		

		/// <summary>
		/// A rectangle enclosing the currently selected region.
		/// </summary>
        public abstract ImGearRectangle BoundRectangle{get;}

        public static ImGearROI Intersect(ImGearROI region1, ImGearRectangle imageRect1, ImGearROI region2, ImGearRectangle imageRect2, int offsetX, int offsetY)
        {
            ImGearRectangle rect1;
            ImGearRectangle rect2;
            ImGearPixelArray mask1Row;
            ImGearPixelArray mask2Row;

            if (region1 != null)
                rect1 = region1.BoundRectangle;
            else
                rect1 = imageRect1;
            if (region2 != null)
                rect2 = region2.BoundRectangle;
            else
                rect2 = imageRect2;
            rect2.Offset(-offsetX, -offsetY);
            ImGearRectangle resultBoundRect = rect1;
            if (!resultBoundRect.Intersect(rect2))
                return null;

            if ((region1 == null && region2 == null) || (region1 is ImGearROIRectangle && region2 is ImGearROIRectangle))
                return new ImGearROIRectangle(resultBoundRect.Left, resultBoundRect.Top, resultBoundRect.Width, resultBoundRect.Height);

            ImageScaling.BinaryDib resultMask = new ImageScaling.BinaryDib(resultBoundRect.Width, resultBoundRect.Height, new ImGearColorSpace(ImGearColorSpaceIDs.I), true);
            ImageScaling.BinaryDib mask1 = null;
            ImageScaling.BinaryDib mask2 = null;

            if (region1 is ImGearROIMask)
                mask1 = (ImageScaling.BinaryDib)((ImGearROIMask)region1).Mask;
            if (region2 is ImGearROIMask)
                mask2 = (ImageScaling.BinaryDib)((ImGearROIMask)region2).Mask;

            if (mask1 == null && mask2 == null)
                return new ImGearROIRectangle(resultBoundRect.Left, resultBoundRect.Top, resultBoundRect.Width, resultBoundRect.Height);

            if (mask1 == null)
            {
                for (int j = 0; j < resultBoundRect.Height; j++)
                {
                    mask2Row = mask2.GetRowCopy(resultBoundRect.Left - rect2.Left, j + resultBoundRect.Top - rect2.Top, resultBoundRect.Width);
                    resultMask.UpdateRowFrom(0, j, mask2Row);
                }
                return new ImGearROIMask(resultBoundRect.Left, resultBoundRect.Top, resultMask);
            }

            for (int j = 0; j < resultBoundRect.Height; j++)
            {
                mask1Row = mask1.GetRowCopy(resultBoundRect.Left - rect1.Left, j + resultBoundRect.Top - rect1.Top, resultBoundRect.Width);
                if (mask1Row == null)
                    continue;

                if (mask2 != null)
                {
                    mask2Row = mask2.GetRowCopy(resultBoundRect.Left - rect2.Left, j + resultBoundRect.Top - rect2.Top, resultBoundRect.Width);

                    byte[] a = (byte[])mask1Row.Data;
                    byte[] b = (byte[])mask2Row.Data;

                    for (int i = 0; i<resultBoundRect.Width; i++)
                        a[i] &= b[i];
                }

                resultMask.UpdateRowFrom(0, j, mask1Row);
            }
            return new ImGearROIMask(resultBoundRect.Left, resultBoundRect.Top, resultMask);
        }
    }
}
