namespace ImageGear.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents an extra channel that holds one colour: its values say how much of that colour
    /// covers each pixel.
    /// </summary>
    public class ImGearColorChannelInfo : ImGearExtraChannelInfo
    {
        private ImGearColorSpace m_colorSpace;
        private ImGearPixel m_colorValue;

        /// <summary>
        /// Creates a blank instance for CreateEmptyChannelInfo; CopyTo fills it.
        /// </summary>
        internal ImGearColorChannelInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImGearColorChannelInfo"/> class.
        /// </summary>
        /// <param name="colorSpace">
        /// The <see cref="ImGearColorSpace"/> in which <paramref name="colorValue"/> is given.
        /// </param>
        /// <param name="colorValue">
        /// The colour of the channel. The instance keeps its own copy.
        /// </param>
        public ImGearColorChannelInfo(ImGearColorSpace colorSpace, ImGearPixel colorValue)
        {
            m_colorSpace = colorSpace;
            m_colorValue = CopyPixel(colorValue);
        }

        /// <summary>
        /// Gets the colour space in which the channel's colour is given.
        /// </summary>
        public ImGearColorSpace ColorSpace
        {
            get
            {
                return m_colorSpace;
            }
        }

        /// <summary>
        /// Returns a copy of the channel's colour, so changing it leaves the channel as it is.
        /// </summary>
        public ImGearPixel GetColorValueCopy()
        {
            return CopyPixel(m_colorValue);
        }

        private static ImGearPixel CopyPixel(ImGearPixel pixel)
        {
            return pixel == null ? null : pixel.Clone();
        }

        internal override ImGearExtraChannelInfo CreateEmptyChannelInfo()
        {
            return new ImGearColorChannelInfo();
        }

        internal override void CopyTo(ImGearExtraChannelInfo cInfo)
        {
            base.CopyTo(cInfo);
            ImGearColorChannelInfo target = cInfo as ImGearColorChannelInfo;
            if (target != null)
            {
                target.m_colorSpace = m_colorSpace;
                target.m_colorValue = CopyPixel(m_colorValue);
            }
        }
    }
    /// <summary>
    /// Represents a color mask channel.
    /// </summary>
    public class ImGearMaskColorChannelInfo : ImGearColorChannelInfo
    {
        /// <summary>
        /// Holds the type's default value until the public constructor or the Mode setter replaces
        /// it.
        /// </summary>
        private ImGearMaskChannelModes m_mode = new ImGearMaskChannelModes();

        /// <summary>
        /// Creates a blank instance for CreateEmptyChannelInfo. It still marks the channel as Mask,
        /// so even an empty copy target reports the mask type.
        /// </summary>
        internal ImGearMaskColorChannelInfo()
        {
            m_Type = ImGearExtraChannelType.Mask;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImGearMaskColorChannelInfo"/> class with specified parameters.
        /// </summary>
        /// <param name="mode">
        /// The <see cref="ImGearMaskChannelModes"/> constant that specifies the mode to use for a mask channel.
        /// </param>
        /// <param name="colorSpace">
        /// The <see cref="ImGearColorSpace"/> constant that specifies the early color model for GIF, PNG, BMP, TIFF or similar formats that have palette.
        /// </param>
        /// <param name="colorValue">
        /// The color value that is used for color channels - maps into BMP and TIFF color palette or for indexed images only.
        /// </param>
        public ImGearMaskColorChannelInfo(
            ImGearMaskChannelModes mode,
            ImGearColorSpace colorSpace,
            ImGearPixel colorValue)
            : base(colorSpace, colorValue)
        {
            // Set after the base constructor has run, so Mask is the type the instance ends with.
            m_Type = ImGearExtraChannelType.Mask;
            m_mode = mode;
        }
        /// <summary>
        /// Gets or sets mode to use for a mask channel.
        /// </summary>
        public ImGearMaskChannelModes Mode
        {
            get
            {
                return m_mode;
            }
            set
            {
                m_mode = value;
            }
        }

        /// <summary>
        /// Returns this derived type rather than a base instance, so a target made here has the
        /// mode field that CopyTo fills.
        /// </summary>
        internal override ImGearExtraChannelInfo CreateEmptyChannelInfo()
        {
            return new ImGearMaskColorChannelInfo();
        }

        internal override void CopyTo(ImGearExtraChannelInfo cInfo)
        {
            base.CopyTo(cInfo);
            // The base fields are copied first for any target. The mode is copied only when the
            // target is also a mask color channel; other targets get the base fields and no error.
            if (cInfo is ImGearMaskColorChannelInfo)
            {
                ImGearMaskColorChannelInfo cici = cInfo as ImGearMaskColorChannelInfo;
                cici.m_mode = this.m_mode;
            }
        }
    }
    /// <summary>
    /// Represents a spot mask channel.
    /// </summary>
    public class ImGearMaskSpotChannelInfo : ImGearSpotChannelInfo
    {
        /// <summary>
        /// Holds the type's default value until the public constructor or the Mode setter replaces
        /// it.
        /// </summary>
        private ImGearMaskChannelModes m_mode = new ImGearMaskChannelModes();

        /// <summary>
        /// Blank instance for CreateEmptyChannelInfo, still typed as Mask.
        /// </summary>
        internal ImGearMaskSpotChannelInfo()
        {
            m_Type = ImGearExtraChannelType.Mask;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImGearMaskSpotChannelInfo"/> class with specified parameters.
        /// </summary>
        /// <param name="mode">
        /// The <see cref="ImGearMaskChannelModes"/> constant that specifies the mode to use for a mask channel.
        /// </param>
        /// <param name="vendorId">
        /// The <see cref="ImGearSpotColorVendorID"/> constant that specifies the ID of the company that defined this spot color.
        /// </param>
        /// <param name="colorId">
        /// The color ID for this particular spot color.
        /// </param>
        public ImGearMaskSpotChannelInfo(
            ImGearMaskChannelModes mode,
            ImGearSpotColorVendorID vendorId,
            long colorId)
            : base(vendorId, colorId)
        {
            // Assigned after the base constructor, so Mask is the final type.
            m_Type = ImGearExtraChannelType.Mask;
            m_mode = mode;
        }
        /// <summary>
        /// Gets or sets mode to use for a mask channel.
        /// </summary>
        public ImGearMaskChannelModes Mode
        {
            get
            {
                return m_mode;
            }
            set
            {
                m_mode = value;
            }
        }

        internal override ImGearExtraChannelInfo CreateEmptyChannelInfo()
        {
            return new ImGearMaskSpotChannelInfo();
        }

        internal override void CopyTo(ImGearExtraChannelInfo cInfo)
        {
            base.CopyTo(cInfo);
            // The mode is copied only to a mask spot target; any other target keeps just what
            // base.CopyTo wrote.
            if (cInfo is ImGearMaskSpotChannelInfo)
            {
                ImGearMaskSpotChannelInfo cici = cInfo as ImGearMaskSpotChannelInfo;
                cici.m_mode = this.m_mode;
            }
        }
    }
}
