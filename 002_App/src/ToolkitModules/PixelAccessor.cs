/*
 * Provides the base for single-channel pixel accessors, together with a factory. The constructor
 * keeps the channel index and that channel's highest allowed value, which subclasses use to locate
 * samples and clamp writes. CreateAccessor picks byte, short or int storage from the storage depth
 * of the widest channel. If no storage kind is found, it returns a null accessor instead.
 */
namespace ToolkitModules
{
    // 
    // general abstract class for accessors that read and write
    // one channel of interleaved pixel data
    // 
    internal abstract class PixelAccessor : PixelBuffer
    {
        public uint HighestColor;
        public int Number;

        protected PixelAccessor(int[] channelDepths, int channel)
            : base(1)
        {
            // Number is assigned inside the index expression, so it is already set when the
            // channel's depth is looked up.
            HighestColor = ImageDataDescriptors.ColorLimits.HighestValues[channelDepths[Number = channel]];
        }

        // 
        // simple factory method
        // 
        public static PixelBuffer CreateAccessor(int[] channelDepths, int channel, int count, bool isSigned)
        {
            // A store kind of zero gives a NullPixelAccessor, before any depth check is made.
            if (ImageTransforms.RasterHelper.GetStoreKind(channelDepths) == 0)
                return new DisplayRendering.NullPixelAccessor();

            int bits = FormatPlugins.BitDepthUtil.GetStorageDepth(FormatPlugins.BitDepthUtil.GetMaxChannelDepth(channelDepths));

            if (8 == bits)
                return new BytePixelAccessor(channelDepths, channel);

            if (16 == bits)
                return new ShortPixelAccessor(channelDepths, channel, isSigned);

            if (32 == bits)
                return new IntPixelAccessor(channelDepths, channel);

            // Any storage depth other than 8, 16 or 32 raises an invalid-parameter error that
            // reports the maximum channel depth.
            ImageGear.Core.ImGearException.
                ThrowError(ImageGear.Core.ImGearErrorCodes.
                PARAMETER_HAS_INVALID_VALUE, StringDecoding.StringDecoder5.GetString(492986931),
                FormatPlugins.BitDepthUtil.GetMaxChannelDepth(channelDepths));
            // This line is reached only if ThrowError returns.
            return null;
        }
    }
}
