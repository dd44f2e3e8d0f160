/*
 * Converts pixel rows between two color spaces by decoding a source row into an intermediate
 * buffer, copying that buffer into a second one, and encoding it into the target row. The
 * constructor's steps run in a fixed order: the spaces are stored first, the shared storage kind
 * is derived from them, the codecs are built from that kind, and a palette is prepared last. Only
 * indexed targets get target attributes. Setting any of the three sink properties calls a failure
 * check instead of storing anything.
 */
using System;

using ImageGear.Core;

namespace App.Flags {

    internal sealed class ColorSpaceConverter : ColorConverter {
        private ColorSpaceConverter.ConversionSide source;
        private ColorSpaceConverter.ConversionSide target;
        private ColorConverter.ImageSource imageSource;

        public ColorSpaceConverter(ImageGear.Core.ImGearColorSpace sourceSpace, object sourceAttribs, int[] sourceChannels, ImageGear.Core.ImGearColorSpace targetSpace, int[] targetChannels, ColorConverter.ConverterFlags flags) {
            ColorConverterFactory.Validate(CopyConverterFactory.Instance, sourceSpace, sourceAttribs, sourceChannels, targetSpace, targetChannels);
            SetSpaces(sourceSpace, sourceAttribs, sourceChannels, targetSpace, targetChannels);
            InitImageSource();
            CreateProxies();
            InitTargetAttribs();
        }
        private void SetSpaces(ImageGear.Core.ImGearColorSpace sourceSpace, object sourceAttribs, int[] sourceChannels, ImageGear.Core.ImGearColorSpace targetSpace, int[] targetChannels) {
            source.Space = sourceSpace;
            source.SpaceAttribs = sourceAttribs;
            source.Channels = sourceChannels;
            target.Space = targetSpace;
            target.Channels = targetChannels;
        }
        private void InitImageSource() {
            // The deeper of source and target sets the storage kind, so both proxies hold the same
            // element type and Convert can copy between them directly.
            imageSource.ValueStore = ImageTransforms.RasterHelper.GetValueStoreKind(System.Math.Max(FormatPlugins.BitDepthUtil.GetMaxChannelDepth(source.Channels), FormatPlugins.BitDepthUtil.GetMaxChannelDepth(target.Channels)));
            imageSource.ColorDepth = -1;
        }
        private void CreateProxies() {
            // Both codecs get the target channel table as their last argument, and Convert copies
            // a block sized from the target channel count between their buffers.
            source.Proxy = App.Imaging.Buffers.RowCodec.CreateRowCodecFromTable(source.Channels, imageSource.ValueStore, target.Channels);
            target.Proxy = App.Imaging.Buffers.RowCodec.CreateRowCodecFromTable(target.Channels, imageSource.ValueStore, target.Channels);
        }
        private void InitTargetAttribs() {
            // Attributes are set only for indexed targets, so for any other target TargetAttribs
            // stays null.
            if (ImageGear.Core.ImGearColorSpaceIDs.I == target.Space.Color) {
                // The palette size comes from the bit depth of the first target channel.
                int depth = target.Channels[0];
                if (ImageGear.Core.ImGearColorSpaceIDs.I == source.Space.Color) {
                    // An indexed source carries its palette as an RGBQuad array; here it is
                    // converted to the target depth, while other sources get a default palette.
                    target.SpaceAttribs = ImageScaling.PaletteUtil.ConvertPalette((ImageGear.Core.ImGearRGBQuad[])source.SpaceAttribs, depth);
                }
                else {
                    target.SpaceAttribs = ImageScaling.PaletteUtil.CreateDefaultPalette(depth);
                }
            }
        }
        public override ColorConverter.ImageSource State {
            get {
                return imageSource;
            }
        }
        public override object TargetAttribs {
            get {
                return target.SpaceAttribs;
            }
        }
        public override App.Compositing.Writers.CompositionStep ProgressSink {
            set {
                // WarningSink and InfoSink below follow the same pattern: the setter reports a
                // failure and the value is dropped.
                ImageScaling.Checks.Fail(null, App.Strings.StringDecoder.Decode(492986889));
            }
        }
        public override ImageResampling.ColorTransform WarningSink {
            set {
                ImageScaling.Checks.Fail(null, StringDecoding.StringDecryptor2.GetDecodedString(492986906));
            }
        }
        public override ImageResampling.TransformOptions InfoSink {
            set {
                ImageScaling.Checks.Fail(null, StringDecoding.StringDecryptor2.GetDecodedString(492986880));
            }
        }
        /// <summary>
        /// Attach must run on both sides before Decode, and the copy must come after Decode and
        /// before Encode, or Encode writes stale buffer contents into targetRow. For example, with
        /// count 100 and three target channels, 300 elements are copied.
        /// </summary>
        public override void Convert(ImageGear.Core.ImGearArrayRef sourceRow, ImageGear.Core.ImGearArrayRef targetRow, int count) {
            source.Proxy.Attach(sourceRow, count);
            target.Proxy.Attach(targetRow, count);
            source.Proxy.Decode();
            System.Array.Copy(source.Proxy.ArrayRef.Content, source.Proxy.ArrayRef.Offset, target.Proxy.ArrayRef.Content, target.Proxy.ArrayRef.Offset, count * target.Channels.Length);
            target.Proxy.Encode();
        }
        protected override ImageGear.Core.ImGearDIB CreateOutputImage(ImageGear.Core.ImGearDIB sourceImage) {
            // The output image keeps the source size but takes the target space and channels; any
            // palette is applied after the properties are copied.
            ImageGear.Core.ImGearDIB result = ImageGear.Core.ImGearDIB.Create(sourceImage.Width, sourceImage.Height, target.Space, target.Channels, true);
            ImageGear.Core.ImGearDIB.CopyProperties(result, sourceImage);
            ColorConverterFactory.SetAttributes(result, ColorConverterFactory.ToAttributes(target.SpaceAttribs));
            return result;
        }
        protected override void ApplyToPage(ImageGear.Core.ImGearRasterPage page) {
            ColorConverterFactory.UpdatePage(page);
        }
        protected override void ReleaseResources() {
        }
        /// <summary>
        /// This is a mutable struct held in fields, so the writes in SetSpaces and CreateProxies
        /// update the fields in place; writing to a local copy would lose them.
        /// </summary>
        private struct ConversionSide {
            public ImageGear.Core.ImGearColorSpace Space;
            public object SpaceAttribs;
            public int[] Channels;
            public App.Imaging.Buffers.RowCodec Proxy;
        }
    }
}
