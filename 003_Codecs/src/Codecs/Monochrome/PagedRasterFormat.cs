namespace Codecs.Monochrome
{
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Formats Plugin for BTR file format.
	/// </summary>
	internal sealed class PagedRasterFormat : App.Imaging.Resampling.RasterCodec
	{
		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public PagedRasterFormat()
		{
			this.SetFormatProperties();
		}

		#region Format Properties

		/// <summary>
		/// Sets the Format Plugin properties.
		/// </summary>
		private void SetFormatProperties()
		{
			m_ID = ImageGear.Formats.ImGearFormats.BTR;
			m_Name = "BTR";
            m_FullName = "Binary Terminal Representation";
			m_DefaultExtension = "btr";
		}

		#endregion

		#region Identify

		/// <summary>
		/// Gets the number of pages in the file.
		/// </summary>
		/// <param name="stream">The stream from which to read the file.</param>
		/// <param name="options">The structure to hold parameters specified by the caller.</param>
		/// <returns>The number of pages.</returns>
		public override int GetPageCount(ToolkitModules.FileHandle stream, CodecModel.LoadOptions options)
		{
			// The format holds exactly one page per file.
			return 1;
		}

        /// <summary>
        /// Transfers the raster data of a page using the storage format from its header.
        /// </summary>
        /// <param name="page">The raster page interface reference.</param>
        /// <param name="stream">The stream holding the image data.</param>
        /// <param name="pageData">The page record holding the header.</param>
        public override void FillPage(ImageGear.Core.ImGearRasterPage page, ToolkitModules.FileHandle stream, CodecModel.CodecPage pageData)
        {
            PagedRasterFormat.PageRecord record = (PagedRasterFormat.PageRecord)pageData;
            ImageGear.Core.ImGearDIB dib = page.DIB;
            Ccitt.BitPackEncoder encoder = new Ccitt.BitPackEncoder(false, false);

            // Storage format 1 takes the 1D decode path and 2 the 2D path; any other value
            // transfers no raster data and leaves the page as allocated.
            if (1 == record.Header.Storageformat)
            {
                encoder.DecodeGroup3(stream, 0, page.DIB, record.Header.Height, 0, false, false, false);
            }
            else
            {
                if (2 == record.Header.Storageformat)
                {
                    encoder.DecodeModifiedRead(stream, 0, page.DIB, record.Header.Height, 0);
                }
            }
        }

		/// <summary>
		/// Reads the page header from a file.
		/// </summary>
		/// <param name="stream">The stream used to read the file.</param>
		/// <param name="pageIndex">The current page to read.</param>
		/// <param name="readMetadata">True if the header fields are to be stored as metadata.</param>
		/// <param name="options">The structure to hold miscellaneous parameters specified by the caller.</param>
		/// <returns>The page record holding the header.</returns>
		public override CodecModel.CodecPage CreateReader(ToolkitModules.FileHandle stream, int pageIndex, bool readMetadata, CodecModel.LoadOptions options)
		{
			PagedRasterFormat.PageRecord record = new PagedRasterFormat.PageRecord();

			// Field order and widths must match WriteFileHeader exactly, since neither side stores
			// offsets: byte, word, byte, word, word, byte, word, byte, byte, 16 bytes, 16 bytes,
			// word, 81 bytes.
			stream.Order = ImageDataDescriptors.ByteOrder.LITTLE_ENDIAN;
			record.Header.Manufacturer = stream.ReadByte();
			record.Header.Version = (ushort)stream.ReadInt16();
			record.Header.Type = stream.ReadByte();
			record.Header.Xres = (ushort)stream.ReadInt16();
			record.Header.Yres = (ushort)stream.ReadInt16();
			record.Header.Bitsperpixel = stream.ReadByte();
			record.Header.Width = (ushort)stream.ReadInt16();
			record.Header.Storageformat = stream.ReadByte();
			record.Header.Transformat = stream.ReadByte();
			record.Header.Previouspage = stream.ReadBytes(16);
			record.Header.Nextpage = stream.ReadBytes(16);
			record.Header.Height = (ushort)stream.ReadInt16();
			// The header totals 1+2+1+2+2+1+2+1+1+16+16+2+81 = 128 bytes, so the compressed data
			// starts at offset 128.
			record.Header.Filler = stream.ReadBytes(81);

            // Resolution is read as whole dots per inch, so both denominators are 1; for example
            // Xres 200 and Yres 100 give 200/1 by 100/1 inches.
            record.Header.Res = new ImageGear.Core.ImGearResolution((int)record.Header.Xres, 1, (int)record.Header.Yres, 1, ImageGear.Core.ImGearResolutionUnits.INCHES);
			record.Header.Res.XDenominator = record.Header.Res.YDenominator = 1;

            // The palette is fixed at two entries: index 0 black and index 1 white, with Reserved
            // cleared on both.
            record.SetPalette(new ImageGear.Core.ImGearRGBQuad[2]);
			record.GetPalette()[0].Red = record.GetPalette()[0].Green = record.GetPalette()[0].Blue = 0x0;
            record.GetPalette()[1].Red = record.GetPalette()[1].Green = record.GetPalette()[1].Blue = 0xFF;
            record.GetPalette()[0].Reserved = record.GetPalette()[1].Reserved = 0x0;

            // Metadata tags 900 to 911 follow header order; 909 and 910 are skipped because the
            // page-link fields are not exported.
            if (readMetadata)
            {
                // The tree's format and tag must stay BTR, because WriteFileHeader only reads page
                // links back from a tree matching both.
                record.SetMetadata(new ImageGear.Core.ImGearMetadataTree(ImageGear.Formats.ImGearMetadataFormats.BTR, (int)ImageGear.Formats.ImGearFormats.BTR));
                record.GetMetadata().Children.Add
                    (new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.BTR, 900,
                    record.Header.Manufacturer, ImageGear.Formats.ImGearNativeDataTypes.BYTE, false));
                record.GetMetadata().Children.Add
                    (new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.BTR, 901,
                    record.Header.Version, ImageGear.Formats.ImGearNativeDataTypes.WORD, false));
                record.GetMetadata().Children.Add
                    (new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.BTR, 902,
                    record.Header.Type, ImageGear.Formats.ImGearNativeDataTypes.BYTE, false));
                record.GetMetadata().Children.Add
                    (new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.BTR, 903,
                    record.Header.Xres, ImageGear.Formats.ImGearNativeDataTypes.WORD, false));
                record.GetMetadata().Children.Add
                    (new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.BTR, 904,
                    record.Header.Yres, ImageGear.Formats.ImGearNativeDataTypes.WORD, false));
                record.GetMetadata().Children.Add
                    (new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.BTR, 905,
                    record.Header.Bitsperpixel, ImageGear.Formats.ImGearNativeDataTypes.BYTE, false));
                record.GetMetadata().Children.Add
                    (new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.BTR, 906,
                    record.Header.Width, ImageGear.Formats.ImGearNativeDataTypes.WORD, false));
                record.GetMetadata().Children.Add
                    (new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.BTR, 907,
                    record.Header.Storageformat, ImageGear.Formats.ImGearNativeDataTypes.BYTE, false));
                record.GetMetadata().Children.Add
                    (new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.BTR, 908,
                    record.Header.Transformat, ImageGear.Formats.ImGearNativeDataTypes.BYTE, false));
                record.GetMetadata().Children.Add
                    (new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.BTR, 911,
                    record.Header.Height, ImageGear.Formats.ImGearNativeDataTypes.WORD, false));
            }

            return record;
		}

		#endregion

		#region Save Page

		/// <summary>
		/// Compute buffer parameters based on metadata contained in the raster page.
		/// </summary>
		/// <param name="page">The raster page from which to compute parameters.</param>
		/// <param name="options">A structure containing miscellaneous parameters specified by the caller of this function.</param>
		/// <param name="compression">The compression to use when saving.</param>
		/// <param name="saveOptions">The options to use when saving.</param>
		/// <param name="flag">The flag passed on to the page buffer builder.</param>
		public override PageWriting.PageWriter CreateWriter(ImageGear.Core.ImGearRasterPage page, CodecModel.LoadOptions options, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSaveOptions saveOptions, bool flag)
		{
            System.Collections.ArrayList colorSpaces = new System.Collections.ArrayList();
            // Pages are converted to linear monochrome at one bit per pixel before saving.
            colorSpaces.Add(new CodecColorSpaces.ColorSpaceEntry(ImageGear.Core.ImGearColorSpaceIDs.I, 1, 0, null));
            PageWriting.PageWriter writer = CodecColorSpaces.ColorSpaceBuilder.Build(page, colorSpaces, saveOptions, flag);
			return writer;
		}

		#endregion

		#region Open / Close

		/// <summary>
		/// Determines if a file is of this format, by reading its header.
		/// </summary>
		/// <param name="stream">The stream from which to read the file header.</param>
		/// <returns>Whether the file is of this format (true/false).</returns>
		public override bool IsSignatureValid(ToolkitModules.FileHandle stream)
		{
            // At least two bytes must be available, otherwise the stream is rejected without
            // reading.
            if (!stream.CanReachPosition(2L))
            {
                return false;
            }
            // A file is accepted only when its first byte is 187 and its second is 1, the values
            // WriteFileHeader writes for Manufacturer and the low part of Version.
            byte value = stream.ReadByte();
            if (value != 187)
            {
                return false;
            }
            value = stream.ReadByte();
            if (value != 1)
            {
                return false;
            }
            return true;
		}

		/// <summary>
		/// Allocate a Decode Params object for this format.
		/// </summary>
		/// <returns>The allocated parameters object.</returns>
		public override CodecModel.LoadOptions CreateDefaultOptions()
		{
			PagedRasterFormat.ReadState state = new PagedRasterFormat.ReadState();
			return state;
		}

		/// <summary>
		/// Allocates and builds a raster page object that includes metadata.
		/// </summary>
		/// <param name="pageData">The structure containing miscellaneous parameters specified by the caller of the function.</param>
		/// <returns>The raster page object.</returns>
		public override ImageGear.Core.ImGearRasterPage ReadPage(CodecModel.CodecPage pageData)
		{
            PagedRasterFormat.PageRecord record = (PagedRasterFormat.PageRecord)pageData;

			int[] channelDepths = {1};
            // The page is built as single-channel monochrome at one bit depth, sized from the
            // header width and height.
            ImageGear.Core.ImGearRasterPage page = new ImageGear.Core.ImGearRasterPage(record.Header.Width, record.Header.Height, new ImageGear.Core.ImGearColorSpace(ImageGear.Core.ImGearColorSpaceIDs.I), channelDepths, false);
            page.DIB.ImageResolution = record.Header.Res;
            // The tree is null when the header was read without metadata.
            page.Metadata.Child = pageData.GetMetadata();

			return page;
		}

		#endregion

		#region Encode/Decode Data

		/// <summary>
		/// Compresses the data of a page and writes it, with its header, to a stream.
		/// </summary>
		/// <param name="page">The raster page to save.</param>
		/// <param name="stream">The stream on which to write the encoded data.</param>
		/// <param name="length">The number of bytes available on the stream.</param>
		/// <param name="compression">The data compression.</param>
		/// <param name="savingMode">The saving mode.</param>
		/// <param name="saveOptions">The options to use when saving.</param>
        /// <param name="options">The structure to hold parameters specified by the caller of the function.</param>
        public override void WritePage(ImageGear.Core.ImGearRasterPage page, ToolkitModules.FileHandle stream, int length, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSavingModes savingMode, ImageGear.Formats.ImGearSaveOptions saveOptions, CodecModel.LoadOptions options)
		{
			PagedRasterFormat.ReadState fh = (PagedRasterFormat.ReadState)options;

			using (PageWriting.PageWriter writer = base.BeginSave(page, options, compression, saveOptions))
			{
				if (writer == null)
					ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.CANT_SAVE_FORMAT, EncodedStrings.StringDecoderB.DecodeString(1263514860), (int)ImageGear.Formats.ImGearFormats.BTR, (int)compression);

                // The header is written before the data, since the decoder expects data right
                // after the fixed header.
                WriteFileHeader(page, stream, fh, writer, compression);

				// Only CCITT_G32D selects 2D coding; every other value, including NONE, is written as
				// 1D data to match the storage format chosen in WriteFileHeader.
				if (compression == ImageGear.Formats.ImGearCompressions.CCITT_G32D)
				{
					this.EncodeG3TwoDimensional(stream, page, writer);
				}
				else
				{
					EncodeG3(stream, page, writer);
				}
			}
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// Encodes the DIB as 1D CCITT Fax data.
		/// </summary>
		/// <param name="stream">The stream on which to write the encoded data.</param>
		/// <param name="page">The raster page from which to take the data.</param>
		/// <param name="writer">The page buffer supplying the rasters.</param>
		private void EncodeG3(ToolkitModules.FileHandle stream, ImageGear.Core.ImGearRasterPage page, PageWriting.PageWriter writer)
		{
			ImageEncoders.RunLengthEncoder encoder = new ImageEncoders.RunLengthEncoder(stream, false, false, page.DIB.Width, CodecState.ScanlineMode.EndOfLine, false, false);
			// The encoder is started before the first row and finished after the last, with the
			// final row flagged so it can close the data.
			encoder.BeginEncoding();

			for (int row = 0; row < page.DIB.Height; row++)
			{
                ImageGear.Core.ImGearArrayRef raster = writer.GetRaster(page.DIB, row, writer);
				int[] data = (int[])raster.Content;
				// The last-row flag is true only for row Height - 1; with zero height no row is
				// encoded.
				encoder.EncodeLine(stream, data, page.DIB.Width, row == page.DIB.Height - 1);
			}

			encoder.FinishEncoding(true);
		}

		/// <summary>
		/// Encodes the DIB as 2D CCITT Fax data.
		/// </summary>
		/// <param name="stream">The stream on which to write the encoded data.</param>
		/// <param name="page">The raster page from which to take the data.</param>
		/// <param name="writer">The page buffer supplying the rasters.</param>
		private void EncodeG3TwoDimensional(ToolkitModules.FileHandle stream, ImageGear.Core.ImGearRasterPage page, PageWriting.PageWriter writer)
		{
			ImageEncoders.TwoDimensionalEncoder encoder = new ImageEncoders.TwoDimensionalEncoder(stream, CodecState.ScanlineMode.TwoDimensional, false, false, page.DIB.Width, -1);
			encoder.BeginEncoding();

			for (int row = 0; row < page.DIB.Height; row++)
			{
                ImageGear.Core.ImGearArrayRef raster = writer.GetRaster(page.DIB, row, writer);
				int[] data = (int[])raster.Content;
				encoder.EncodeLine(stream, data, page.DIB.Width, row == page.DIB.Height - 1);
			}

			encoder.FinishEncoding();
		}

		/// <summary>
		/// Writes the file header of the raster page.
		/// </summary>
		/// <param name="page">The raster page reference.</param>
		/// <param name="stream">The stream in which to save the page.</param>
		/// <param name="state">The structure to hold parameters specified by the caller of the WritePage function.</param>
		/// <param name="writer">The page buffer.</param>
		/// <param name="compression">The compression to use when saving.</param>
        private void WriteFileHeader(ImageGear.Core.ImGearRasterPage page, ToolkitModules.FileHandle stream, PagedRasterFormat.ReadState state, PageWriting.PageWriter writer, ImageGear.Formats.ImGearCompressions compression)
		{
            PagedRasterFormat.PageRecord record = new PagedRasterFormat.PageRecord();

			// These constant values are what IsSignatureValid checks, so changing them makes saved
			// files unrecognised.
			record.Header.Manufacturer = 187;
			record.Header.Version = 1;
			record.Header.Type = 1;
			record.Header.Bitsperpixel = 1;
			record.Header.Transformat = 0;
            ImageGear.Core.ImGearResolution resolution = (ImageGear.Core.ImGearResolution)page.DIB.ImageResolution;
            resolution.ConvertUnits(ImageGear.Core.ImGearResolutionUnits.INCHES);
			// Integer division truncates, so a resolution of 2001/10 inches becomes 200 and passes
			// the check below.
			record.Header.Xres = (ushort)(resolution.XNumerator / resolution.XDenominator);
			record.Header.Yres = (ushort)(resolution.YNumerator / resolution.YDenominator);
			// Only 200 dpi horizontally and 100 or 200 dpi vertically can be saved; any other
			// value raises an error before any header byte is written.
			if (record.Header.Xres != 200)
				ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INVALID_RESOLUTION_VALUE_FOR_FORMAT, EncodedStrings.StringTableFirst.GetString(1263514863), (int)ImageGear.Formats.ImGearFormats.BTR, (int)record.Header.Xres);
			if (record.Header.Yres != 100 && record.Header.Yres != 200)
                ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INVALID_RESOLUTION_VALUE_FOR_FORMAT, EncodedStrings.StringTableFirst.GetString(1263514848), (int)ImageGear.Formats.ImGearFormats.BTR, (int)record.Header.Yres);
			// Width and height are cast to ushort, so dimensions above 65535 wrap silently rather
			// than failing.
			record.Header.Width = (ushort)page.DIB.Width;
			record.Header.Height = (ushort)page.DIB.Height;
			ImageGear.Formats.ImGearCompressions selected = compression;
			// A compression not listed is stored as G3, matching the 1D data SavePage writes.
			switch (selected)
			{
				// Uncompressed saving is stored and encoded as 1D fax, since WritePage sends every
				// compression other than CCITT_G32D to EncodeG3.
				case ImageGear.Formats.ImGearCompressions.NONE:
				default:
                    record.Header.Storageformat = PagedRasterFormat.BTR_COMP_G3;
					break;
                case ImageGear.Formats.ImGearCompressions.CCITT_G3:
                    record.Header.Storageformat = PagedRasterFormat.BTR_COMP_G3;
					break;
				case ImageGear.Formats.ImGearCompressions.CCITT_G32D:
                    record.Header.Storageformat = PagedRasterFormat.BTR_COMP_G3_2D;
					break;
			}
			if (page.Metadata != null)
			{
				ImageGear.Core.ImGearMetadataNode node = page.Metadata.Child;
				if (node != null && node is ImageGear.Core.ImGearMetadataTree)
				{
					ImageGear.Core.ImGearMetadataTree tree = (ImageGear.Core.ImGearMetadataTree)node;
					if (tree.Format == ImageGear.Formats.ImGearMetadataFormats.BTR && tree.Tag == (int)ImageGear.Formats.ImGearFormats.BTR)
					{
                        // Tags 909 and 910 are looked up on save but never added to the tree on
                        // load, so a page loaded by this plug-in carries no page-link leaves.
                        object leaf = tree.Children.LookUp(909);
						if (leaf != null && leaf is ImageGear.Core.ImGearMetadataLeaf)
							record.Header.Previouspage = (byte[])((ImageGear.Core.ImGearMetadataLeaf)leaf).Data;

                        leaf = tree.Children.LookUp(910);
						if (leaf != null && leaf is ImageGear.Core.ImGearMetadataLeaf)
							record.Header.Nextpage = (byte[])((ImageGear.Core.ImGearMetadataLeaf)leaf).Data;
					}
				}
			}

			// Any page-link bytes copied from metadata above are replaced here, so the saved
			// header always holds zeroed 16-byte previous and next page fields and 81 zero filler
			// bytes.
			record.Header.Previouspage = new byte[16];
			record.Header.Nextpage = new byte[16];
			record.Header.Filler = new byte[81];

			// Write order mirrors CreateReader field for field; reordering either side shifts
			// every later field.
			stream.Order = ImageDataDescriptors.ByteOrder.LITTLE_ENDIAN;
			stream.WriteByte(record.Header.Manufacturer);
			stream.WriteUInt16(record.Header.Version);
			stream.WriteByte(record.Header.Type);
			stream.WriteUInt16(record.Header.Xres);
			stream.WriteUInt16(record.Header.Yres);
			stream.WriteByte(record.Header.Bitsperpixel);
			stream.WriteUInt16(record.Header.Width);
			stream.WriteByte(record.Header.Storageformat);
			stream.WriteByte(record.Header.Transformat);
			stream.WriteBytes(record.Header.Previouspage);
			stream.WriteBytes(record.Header.Nextpage);
			stream.WriteUInt16(record.Header.Height);
			stream.WriteBytes(record.Header.Filler);
		}
		#endregion
        #region Encode/Decode
        /// <summary>
        /// Parameters used while reading and saving a file.
        /// </summary>
        public class ReadState : CodecModel.LoadOptions
        {
        }
        /// <summary>
        /// Holds the header of a page.
        /// </summary>
        public class PageRecord : CodecModel.CodecPage
        {
            /// <summary>
            /// The file header of the page.
            /// </summary>
            public PagedRasterFormat.FileHeader Header;

            /// <summary>
            /// Gets the compression method
            /// </summary>
            /// <returns>the compression method</returns>
            public override ImageGear.Formats.ImGearCompressions GetCompression()
            {
                // Any storage format other than 2 is reported as G3, including unknown values.
                if (Header.Storageformat == PagedRasterFormat.BTR_COMP_G3_2D)
                    return ImageGear.Formats.ImGearCompressions.CCITT_G32D;
                return ImageGear.Formats.ImGearCompressions.CCITT_G3;
            }
        }
        #endregion

        /// <summary>
        /// The file structure for the BTR file format.
        /// </summary>
        public struct FileHeader
        {
            /// <summary>
            /// Manufacturer (manID)
            /// </summary>
            public byte Manufacturer;
            /// <summary>
            /// Version number
            /// </summary>
            public ushort Version;
            /// <summary>
            /// Image type (imgType)
            /// </summary>
            public byte Type;
            /// <summary>
            /// H res value of image (dpi) (imgHres)
            /// </summary>
            public ushort Xres;
            /// <summary>
            /// V res value (dpi) (imgVres)
            /// </summary>
            public ushort Yres;
            /// <summary>
            /// Bits per pixel (imgDepth)
            /// </summary>
            public byte Bitsperpixel;
            /// <summary>
            /// Image horiz size (pixels) (imgWide)
            /// </summary>
            public ushort Width;
            /// <summary>
            /// Storage format
            /// </summary>
            public byte Storageformat;
            /// <summary>
            /// Image trans form applied (imgAreaCalc)
            /// </summary>
            public byte Transformat;
            /// <summary>
            /// The previous page id
            /// </summary>
            public byte[] Previouspage;
            /// <summary>
            /// The next page id
            /// </summary>
            public byte[] Nextpage;
            /// <summary>
            /// Image vert size (pixels) (imgHigh)
            /// </summary>
            public ushort Height;
            /// <summary>
            /// Filler of the file header
            /// </summary>
            public byte[] Filler;
            /// <summary>
            /// Resolution block
            /// </summary>
            public ImageGear.Core.ImGearResolution Res;
        }
        /// <summary>
        /// Format specific flags indicating source of compressed data.
        /// </summary>
        public const byte BTR_COMP_G3 = 1; //(normal G3)
        public const byte BTR_COMP_G3_2D = 2; //(Cmprssd G32D)
    }
}
