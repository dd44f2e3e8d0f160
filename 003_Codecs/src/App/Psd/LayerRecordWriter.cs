/*
 * Sets up saving and loading of layered PSD images on top of a shared raster codec base. For
 * saving, CreateWriter maps the requested compression onto the format's own compression setting,
 * builds a list of allowed pixel formats and passes both to a color-space converter that returns
 * the page writer. For loading, IsSignatureValid checks the header, and ReadPage builds a layered
 * page from a parsed PsdDocument, its image resources and its extra-channel data. Thumbnails
 * follow a three-step path: CreateAlternateReader parses the document and wraps its thumbnail,
 * then PrepareWriter fills a page from it and DecodePage creates one. The PsdSaveContext options
 * object carries state across these calls, including the chosen compression and the parsed
 * document in hdr.
 */
namespace App.Psd
{
    using ImageGear.Core;
    using ImageGear.Formats;
    using ImageGear.Processing.Layers;
    using ColorConversion;
    using FormatCodecs;

    using System;
    using System.Collections;
    using CodecColorSpaces;

    internal partial class LayerRecordWriter : App.Imaging.Resampling.RasterCodec
    {
        /// <summary>
        /// Default constructor.
        /// Sets default parameters.
        /// </summary>
        ///
        public LayerRecordWriter()
            : base()
        {
            // Add parameters
            InitializeFormatInfo();

            // Control parameters must be added after format info so that CreateDefaultOptions can
            // look them up by name.
            AddControlParameters();
        }

        /// <summary>
        /// Prepares a page for saving: selects the compression and
        /// the pixel formats the page may be converted to.
        /// </summary>
        /// <param name="page">Page to save.</param>
        /// <param name="options">Format instance.</param>
        /// <param name="compression">Image's compression scheme.</param>
        /// <param name="saveOptions">Save options.</param>
        /// <param name="completeConstruction">Set to false for getting sidecar segment.</param>
        /// <returns>Page writer, or null if the compression is not supported.</returns>
        public override PageWriting.PageWriter CreateWriter(ImGearRasterPage page, CodecModel.LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool completeConstruction)
        {
            PsdSaveContext context;
            ArrayList formats;
            ImGearColorSpace colorSpace;
            ImGearColorSpace alphaColorSpace;
            bool addGray;
            // Apart from ConversionMode, the conversion settings take all their values from the
            // arguments and the format list built below, so a new instance is made on every call.
            PageWriting.PageWriter.SaveConversionOptions conversion = new PageWriting.PageWriter.SaveConversionOptions();
            // get format specific save options
            context = (PsdSaveContext)options;

            // The options object is cast to PsdSaveContext without a check, so options from
            // another format throw InvalidCastException. Only NONE, RLE and DEFLATE map to a PSD
            // scheme, and DEFLATE is stored as the predictor variant.
            if (compression == ImGearCompressions.NONE)
            {
                context.nSaveCompressed = PsdCompression.NONE;
            }
            else if (compression == ImGearCompressions.RLE)
            {
                context.nSaveCompressed = PsdCompression.RLE;
            }
            else if (compression == ImGearCompressions.DEFLATE)
            {
                context.nSaveCompressed = PsdCompression.DEFLATE_PRED;
            }
            else
            {
                // Null tells the caller the compression is unsupported. No formats are built and
                // the context's compression field keeps whatever value it had.
                return null;
            }

            // These are the pixel formats the converter may target. Every entry is 8 bits per
            // channel except the first, which allows 1-bit I.
            formats = new ArrayList();
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 1, 0, null));
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 8, 0, null));
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.RGB, 8, 0, null));
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.RGBEx, 8, 0, null));
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.RGBA, 8, 0, null));
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.RGBAEx, 8, 0, null));

            // The 8-bit Gy entry is dropped only when the page has a DIB whose color space
            // contains alpha, has more than one color channel and has a first channel deeper than
            // 8 bits. For example, 16-bit RGBA drops it, while 8-bit RGBA or a page with no DIB
            // keeps it.
            addGray = true;
            if (page.DIB != null)
            {
                // Both locals read the same DIB color space: one for the alpha test and one for
                // the channel-count test.
                alphaColorSpace = page.DIB.ColorSpace;
                if (alphaColorSpace.ContainsAlpha)
                {
                    colorSpace = page.DIB.ColorSpace;
                    if (colorSpace.ColorChannelCount > 1)
                    {
                        // Only ChannelDepths[0] is examined, so depth in the other channels does
                        // not affect the choice.
                        if (page.DIB.ChannelDepths[0] > 8)
                        {
                            addGray = false;
                        }
                    }
                }
            }

            if (addGray)
            {
                formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.Gy, 8, 0, null));
            }

            // The remaining gray and CMYK entries are added whatever the page holds.
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.GyEx, 8, 0, null));
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.GyA, 8, 0, null));
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.GyAEx, 8, 0, null));
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.CMYK, 8, 0, null));
            formats.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.CMYKEx, 8, 0, null));

            conversion.CompleteConstruction = completeConstruction;
            // Without save options the optimal conversion mode is used. With no save options the
            // color space is also standardized.
            conversion.ConversionMode = saveOptions != null ? saveOptions.ConversionMode : ImGearRasterConversionModes.RCM_OPTIMAL;
            conversion.SupportedPixelFormats = formats;
            // when not embeding the profile we want to convert to SRGB
            conversion.StandardizeColorSpace = saveOptions == null || !saveOptions.EmbedColorProfile;
            // The converter receives the page together with these settings, and its result is
            // returned as the writer. CompleteConstruction is passed through unchanged for the
            // sidecar case.
            return ColorConversion.ColorSpaceBuilder.Convert(page, conversion);
        }

        /// <summary>
        /// Checks file signature to determine if it is PSD or not.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public override bool IsSignatureValid(ToolkitModules.FileHandle stream)
        {
            // The result stays false unless both the stream check and the byte comparison pass, so
            // a stream that fails the position test is rejected without reading.
            bool bResult = false;
            byte[] sSignature;

            if (stream.CanReachPosition(4))
            {
                sSignature = stream.ReadBytes(6);
                // The read bytes must match PSD_FILE_SIGNATURE under BytesEqual, and the byte at
                // index 5 must equal 1.
                if (BytesEqual(MetadataSupport.MetadataWriter.PsdConstants.PSD_FILE_SIGNATURE, sSignature) && (sSignature[5] == 1))
                {
                    bResult = true;
                }
            }

            return bResult;
        }
        /// <summary>
        /// This method reads segment from the given file stream and returns filled ImGearRasterPage.
        /// </summary>
        /// <param name="page">Stream manipulator.</param>
        /// <returns>Image page or segment.</returns>
        public override ImGearRasterPage ReadPage(CodecModel.CodecPage page)
        {
            // The codec page must be a PsdDocument, or the cast throws.
            PsdDocument document = (PsdDocument)page;
            int[] channelDepths = null;
            int channelCount = 0;
            bool mainChannelsOnly = true;
            ImGearColorSpace colorSpace;
            ImGearSize size = new ImGearSize();

            ImGearLayeredPage layeredPage = null;
            ImGearMetadataTree resourcesTree;
            ImGearMetadataTree profileTree;
            ImGearMetadataLeaf profileLeaf;
            ImGearMetadataTree namesTree;
            ImGearMetadataLeaf namesLeaf;
            ImGearMetadataTree displayInfoTree;
            ImGearMetadataLeaf displayInfoLeaf;
            const ImGearPSDTagIDs resourcesTag = ImGearPSDTagIDs.IMAGE_RESOURCES;

            // When the resolved info reports no channel depths, nothing is built and the method
            // returns null.
            ExtraChannelInfo channelInfo = ResolveExtraChannelInfo(document, -1);
            if (channelInfo.chDepth.Length > 0)
            {
                colorSpace = new ImGearColorSpace(channelInfo.ColorSpaceValue);

                // With the locals as initialized (channelCount 0, mainChannelsOnly true), this
                // sets nDibChannels to 0. The document's extra-channel count is added only when
                // mainChannelsOnly is false.
                channelInfo.nDibChannels = channelCount + ((mainChannelsOnly) ? 0 : document.nExtraChannels);

                channelDepths = channelInfo.chDepth;
                // The header's column and row counts become the width and height. The same size,
                // depths and color space are then used for both the DIB and the composition
                // properties.
                size.Width = (int)document.psdFileHdr.dwColumns;
                size.Height = (int)document.psdFileHdr.dwRows;
                layeredPage = new ImGearLayeredPage(size.Width, size.Height, colorSpace, channelDepths, false);

                layeredPage.DIB.ImageResolution = document.res;

                // The document's metadata tree is attached to the page. The image-resources
                // subtree is looked up from it next.
                layeredPage.Metadata.Child = document.GetMetadata();
                layeredPage.CompositionDimensions = size;
                layeredPage.CompositionChanellDepths = channelDepths;
                layeredPage.CompositionColorSpace = colorSpace;

                // Each of the three resources below follows the same pattern: child index 1 is
                // used as the data leaf only if it is an ImGearMetadataLeaf, and otherwise that
                // resource is skipped.
                resourcesTree = (ImGearMetadataTree)document.GetMetadata().Children.LookUp(
                    resourcesTag);
                if (resourcesTree != null)
                {
                    profileTree = (ImGearMetadataTree)resourcesTree.Children.LookUp(
                        ImGearPHOTOSHOPTagIDs.ICC_PROFILE);
                    if (profileTree != null)
                    {
                        profileLeaf = null;
                        if (profileTree.Children[1] is ImGearMetadataLeaf)
                        {
                            profileLeaf = (ImGearMetadataLeaf)profileTree.Children[1];
                        }
                        if (profileLeaf != null)
                        {
                            try
                            {
                                // A profile that fails to parse is reported as a warning with the
                                // exception message, and loading continues without a color
                                // profile.
                                layeredPage.ColorProfile = new ImGearColorProfile((byte[])profileLeaf.Data);
                            }
                            catch (Exception ex)
                            {
                                ImGearWarning.Report(
                                    ImGearErrorCodes.CANT_READ_PROFILE,
                                    ex.Message);
                            }
                        }
                    }

                    namesTree = (ImGearMetadataTree)resourcesTree.Children.LookUp(
                        ImGearPHOTOSHOPTagIDs.AlphaChannelsNames);
                    if (namesTree != null)
                    {
                        namesLeaf = null;
                        if (namesTree.Children[1] is ImGearMetadataLeaf)
                        {
                            namesLeaf = (ImGearMetadataLeaf)namesTree.Children[1];
                        }
                        if (namesLeaf != null)
                        {
                            // The parsed names are stored on the document so the extra-channel
                            // parsing below can label the channels.
                            document.ExtraChannelsNames = ExtraChannelSupport.ExtraChannelParser.ExtraChannelHelper.ParseChannelNames((byte[])namesLeaf.Data);
                        }
                    }

                    displayInfoTree = (ImGearMetadataTree)resourcesTree.Children.LookUp(
                        ImGearPHOTOSHOPTagIDs.DisplayInfo);
                    if (displayInfoTree != null)
                    {
                        displayInfoLeaf = null;
                        if (displayInfoTree.Children[1] is ImGearMetadataLeaf)
                        {
                            displayInfoLeaf = (ImGearMetadataLeaf)displayInfoTree.Children[1];
                        }
                        if (displayInfoLeaf != null)
                        {
                            // The raw display-info bytes are kept. Their presence decides below
                            // whether extra channels are parsed or created with defaults.
                            document.ExtraChannelsInfo = (byte[])displayInfoLeaf.Data;
                        }
                    }
                }

                ImGearExtraChannelInfo[] extraChannels = null;
                // Without layer data, extra channels come from the display-info bytes when
                // present, or else from defaults sized by nExtraChannels.
                if (document.lpLayer == null)
                {
                    if (document.ExtraChannelsInfo != null)
                    {
                        ExtraChannelSupport.ExtraChannelParser.AlphaMode alphaMode = ExtraChannelSupport.ExtraChannelParser.AlphaMode.None;
                        if (document.bMainPageAlphaPresent)
                        {
                            alphaMode = ExtraChannelSupport.ExtraChannelParser.AlphaMode.MainPageAlpha;
                        }

                        // This check comes after the main-page alpha check, so when both flags are
                        // set FirstChannelUnknown wins.
                        if (document.bFirstExtraChannelUnknown)
                        {
                            alphaMode = ExtraChannelSupport.ExtraChannelParser.AlphaMode.FirstChannelUnknown;
                        }

                        extraChannels = ExtraChannelSupport.ExtraChannelParser.Parse(document.ExtraChannelsInfo, document.ExtraChannelsNames, alphaMode);
                    }
                    else
                    {
                        extraChannels = ExtraChannelSupport.ExtraChannelParser.CreateDefault(document.nExtraChannels);
                    }
                }
                else
                {
                    // With layer data, extra-channel info is built only when the first extra
                    // channel is unknown, from a new 14-byte buffer with no names. Otherwise it
                    // stays null.
                    if (document.bFirstExtraChannelUnknown)
                    {
                        extraChannels = ExtraChannelSupport.ExtraChannelParser.Parse(new byte[14], null, ExtraChannelSupport.ExtraChannelParser.AlphaMode.FirstChannelUnknown);
                    }
                }

                // The info is attached only to a ColorDib DIB on a document with at least one
                // extra channel. In every other case the parsed array is dropped.
                if (((layeredPage.DIB != null) &&
                    (document.nExtraChannels > 0) &&
                    (layeredPage.DIB is FormatCodecs.ColorDib)))
                {
                    layeredPage.DIB.ExtraChannelInfo = extraChannels;
                }
            }

            // Exit method
            return layeredPage;
        }

        /// <summary>
        /// Returns the number of pages in the file.
        /// </summary>
        /// <param name="stream">Stream manipulator.</param>
        /// <param name="options">Image format parameters.</param>
        /// <returns>Number of pages.</returns>
        public override int GetPageCount(ToolkitModules.FileHandle stream, CodecModel.LoadOptions options)
        {
            // Every stream is reported as one page; stream and options are not read.
            return 1;
        }

        /// <summary>
        /// This method reads the embedded thumbnail from the stream.
        /// </summary>
        /// <param name="stream">Stream manipulator.</param>
        /// <param name="index">Thumbnail identifier.</param>
        /// <param name="autoCreate">Thumbnail request flag.</param>
        /// <param name="options">Image format parameters.</param>
        /// <returns>Thumbnail, or null if the file has none.</returns>
        public override FormatPlugins.PartialImage CreateAlternateReader(ToolkitModules.FileHandle stream, int index, bool autoCreate, CodecModel.LoadOptions options)
        {
            PsdDocument document;
            PsdSaveContext context;

            // The parsed document is stored on the caller's options as hdr, so the options object
            // is changed as a side effect of this call.
            document = (PsdDocument)CreateReader(stream, index, true, options);
            context = (PsdSaveContext)options;
            context.hdr = document;

            // A thumbnail reader is returned only when the document exists and its thumbnail size
            // is above zero. Otherwise null means the file has no thumbnail.
            if (context.hdr != null && context.hdr.psdThumbnail.dwSize > 0)
            {
                return new PsdThumbnailReader(context.hdr.psdThumbnail);
            }

            return null;
        }

        /// <summary>
        /// This method fills the given page from the thumbnail.
        /// </summary>
        /// <param name="page">Destination page.</param>
        /// <param name="stream">Format instance.</param>
        /// <param name="thumbnail">Corresponding thumbnail.</param>
        public override void PrepareWriter(ImGearRasterPage page, ToolkitModules.FileHandle stream, FormatPlugins.PartialImage thumbnail)
        {
            PsdThumbnailReader reader;
            // A null thumbnail leaves the page untouched. A non-null thumbnail must be a
            // PsdThumbnailReader, or the cast throws.
            if (thumbnail != null)
            {
                reader = (PsdThumbnailReader)thumbnail;
                reader.Fill(page, stream);
            }
        }
        /// <summary>
        /// This method creates an image page from the thumbnail.
        /// </summary>
        /// <param name="thumbnail">Corresponding thumbnail.</param>
        /// <returns>Filled image page.</returns>
        public override ImGearRasterPage DecodePage(FormatPlugins.PartialImage thumbnail)
        {
            ImGearRasterPage page;
            // The thumbnail must come from CreateAlternateReader of this format, or the cast throws.
            PsdThumbnailReader reader = (PsdThumbnailReader)thumbnail;
            page = reader.CreatePage();
            return page;
        }

        /// <summary>
        /// This method allocates space for a format-specific settings.
        /// </summary>
        /// <returns>Default settings.</returns>
        public override CodecModel.LoadOptions CreateDefaultOptions()
        {
            // A new context is made on each call. The two values are looked up by name among the
            // parameters the constructor registers, and the int and bool casts throw if a stored
            // value has another type.
            PsdSaveContext options = new PsdSaveContext();
            options.ReadLayerIndex = (int)m_Parameters.GetByName(EncodedStrings.StringTableFirst.GetString(1263514818)).Value;
            options.bLoadFirstExtraChannelAsAlpha = (bool)m_Parameters.GetByName(EncodedStrings.StringTableFirst.GetString(1263514830)).Value;
            return options;
        }
    }
}
