/*
 * Reads and writes a single-page bilevel raster format whose files start with a 2048-byte text
 * header of sixteen 128-byte records, followed by Group 4 encoded pixels. On load, CreateReader
 * consumes the header and picks out the records it recognises by their name prefix. It turns them
 * into metadata leaves and into width, height, orientation and density in a ReadContext. ReadPage
 * then sizes an empty 1-bit page from that context, and FillPage decodes the pixels into it. On
 * save, WritePage writes the records through WriteHeaderFields, preferring stored metadata and
 * otherwise deriving values from the page, then encodes every raster line.
 */
using System.Collections;
using System.Text;
using ImageGear.Core;
using ImageGear.Formats;
using EncodedStrings;
using RasterFormats;
using ToolkitModules;
using CodecModel;
using PageWriting;
using CodecColorSpaces;
using TextBytes;
using PageLoading;
using ImageEncoders;
using Ccitt;
using ImageDataDescriptors;

namespace AfpPtoca
{
	/// <summary>
	/// Internal class used for handling the CAL image format.
	/// </summary>
	internal sealed class CalFormat : App.Imaging.Resampling.RasterCodec
	{
		/// <summary>
		/// Format identity is set up once per instance, before the codec framework can query it.
		/// </summary>
		public CalFormat()
		{
			InitializeFormatInfo();
		}

		/// <summary>
		/// These names are decoded once, at type initialisation. Each serves both as the prefix
		/// that identifies a record when reading and as the record's leading text when writing.
		/// They must stay declared above _tagIDNameConverterTable: static initialisers run in
		/// textual order, so moving them below would put nulls into the table.
		/// </summary>
		private static string SourceDocIdName = StringDecoderC.DecodeString(1263514817);
		private static string DestDocIdName = StringDecoderC.DecodeString(1263514816);
		private static string TextFileIdName = StringDecoderC.DecodeString(1263514823);
		private static string FigureIdName = StringDecoderC.DecodeString(1263514822);
		private static string SourceGraphName = StringDecoderC.DecodeString(1263514821);
		private static string DocClassName = StringDecoderC.DecodeString(1263514820);
		private static string RasterTypeName = StringDecoderC.DecodeString(1263514842);
		private static string OrientationName = StringDecoderC.DecodeString(1263514841);
		private static string PelCountName = StringDecoderC.DecodeString(1263514840);
		private static string DensityName = StringDecoderC.DecodeString(1263514847);
		private static string NotesName = StringDecoderC.DecodeString(1263514846);
		private static string ApplicationDataName = StringDecoderC.DecodeString(1263514845);
		private static string FosiPubIdName = StringDecoderC.DecodeString(1263514844);

		/// <summary>
		/// The table's order is the order in which WriteHeaderFields emits records, and its length
		/// (13) sets how many records CreateReader reads before the padding. Reading matches
		/// records by prefix, so the order itself is not checked on load.
		/// </summary>
		private static readonly TagEntry[] _tagIDNameConverterTable = new TagEntry[]
		{
			new TagEntry(ImGearCALTagIDs.SourceDocID, SourceDocIdName),	// 301
			new TagEntry(ImGearCALTagIDs.DestDocID, DestDocIdName),			// 302
			new TagEntry(ImGearCALTagIDs.TextFileID, TextFileIdName),			// 303
			new TagEntry(ImGearCALTagIDs.FigureID, FigureIdName),			// 304

			new TagEntry(ImGearCALTagIDs.SourceGraph, SourceGraphName),		// 309
			new TagEntry(ImGearCALTagIDs.DocClass, DocClassName),			// 310

			new TagEntry(ImGearCALTagIDs.RasterType, RasterTypeName),			// 305
			new TagEntry(ImGearCALTagIDs.Orientation, OrientationName),			// 306
			new TagEntry(ImGearCALTagIDs.PelCount, PelCountName),			// 307
			new TagEntry(ImGearCALTagIDs.Density, DensityName),					// 308

			new TagEntry(ImGearCALTagIDs.Notes, NotesName),						// 312

			new TagEntry(ImGearCALTagIDs.ApplicationData, ApplicationDataName),			// 300

			new TagEntry(ImGearCALTagIDs.FOSIPubID, FosiPubIdName)			// 311
		};

		//<summary>
		// Set the basic information about the current format.
		//</summary>
		private void InitializeFormatInfo()
		{
			// These values come from the format registry and the string tables; the rest of the
			// framework reports the format through them.
			m_ID = ImGearFormats.CAL;
			m_Name = StringDecoderA.DecodeString(1263514823);
			m_FullName = StringTableFirst.GetString(1263514833);
			m_DefaultExtension = StringTableFirst.GetString(1263514839);
		}

		/// <summary>
		/// Returns the number of pages in a CAL file, which is always one.
		/// </summary>
		public override int GetPageCount(FileHandle s, LoadOptions options)
		{
			// The count is fixed; the stream is not read, so this succeeds even for a truncated
			// file.
			return 1;
		}

		/// <summary>
		/// Decodes the raster portions of a CAL page to create an ImGearPage.
		/// </summary>
		public override void FillPage(ImGearRasterPage imagePage, FileHandle s, CodecPage codecinfo)
		{
			// The cast requires codecinfo to be the ReadContext built by CreateReader, whose
			// header supplies the row count and orientation.
			ReadContext actioncode = (ReadContext)codecinfo;
			// Prepare resulting page
			System.Diagnostics.Debug.Assert(null != imagePage.DIB);

			// Decoding uses Header.Height from the pel count record. A file without that record
			// has height 0.
			BitPackEncoder dec = new BitPackEncoder(false, false);
			dec.DecodeGroup4(s, 0, imagePage.DIB, actioncode.Header.Height, 0);
			// Save orientation information
			imagePage.Orientation = new ImGearOrientation(actioncode.Header.Orient);
		}

		/// <summary>
		/// Determines whether or not the passed character is a digit.
		/// </summary>
		/// <param name="value">The character to check.</param>
		/// <returns><b>true</b> if the character is a digit between 0-9; otherwise, <b>false</b>.</returns>
		private bool IsDigit(byte value)
		{
			// Only ASCII '0' to '9' count; signs, spaces and decimal points are treated as
			// separators by ReadNumber.
			return (value >= (byte)'0') && (value <= (byte)'9');
		}

		/// <summary>
		/// Compares the first prefix.Length bytes of data with prefix and stops at the first
		/// mismatch.
		/// </summary>
		private bool StartsWith(byte[] data, byte[] prefix)
		{
			bool matches = true;
			for (int index = 0; index < prefix.Length; index++)
				if (data[index] != prefix[index])
				{
					matches = false;
					break;
				}

			return matches;
		}

		/// <summary>
		/// Skips non-digit characters and reads the decimal number that follows.
		/// </summary>
		private int ReadNumber(byte[] data, ref int position)
		{
			// Skips any leading non-digits, such as the record name and separators. If no digit
			// remains, the result is 0 and position ends at data.Length.
			while (position < data.Length && !IsDigit(data[position]))
				position++;

			int number = 0;
			// Accumulates decimal digits and leaves position on the first non-digit, so a second
			// call continues with the next number. For example, "270,90" yields 270 with position
			// at the comma, then 90 on the next call. The checked arithmetic raises
			// OverflowException for values above int.MaxValue instead of wrapping.
			while (position < data.Length && IsDigit(data[position]))
			{
				number = checked(10 * number + (data[position] - (byte)'0'));
				position++;
			}
			return number;
		}

		/// <summary>
		/// Reads the CAL header records and derives the page size, orientation and resolution.
		/// </summary>
		public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool readMetadata, LoadOptions options)
		{
			// These defaults stand in whenever a record is absent: 1 bit per pixel, TOP_LEFT, zero
			// size, and zero density in inches with denominators of 1.
			ReadContext context = new ReadContext();
			context.Header.Compression = 0;
			context.Header.BitCount = 1;
			context.Header.Orient = ImGearOrientationModes.TOP_LEFT;
			context.Header.Width = 0;
			context.Header.Height = 0;
			context.Header.Res.XDenominator = 1;
			context.Header.Res.YDenominator = 1;
			context.Header.Res.XNumerator = 0;
			context.Header.Res.YNumerator = 0;
			context.Header.Res.Units = ImGearResolutionUnits.INCHES;

			TagValues tClassTwoFields = new TagValues();
			// Exactly one 128-byte record is read per table entry. A record whose start matches
			// none of the names is dropped. When two records match the same name, the later one
			// replaces the earlier.
			for (int index = 0; index < _tagIDNameConverterTable.Length; index++)
			{
				byte[] strField = stream.ReadBytes(128);
				if (StartsWith(strField, ByteEncoding.GetBytes(SourceDocIdName)))
					tClassTwoFields.SourceDocId = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(DestDocIdName)))
					tClassTwoFields.DestDocId = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(TextFileIdName)))
					tClassTwoFields.TextFileId = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(FigureIdName)))
					tClassTwoFields.FigureId = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(SourceGraphName)))
					tClassTwoFields.SourceGraph = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(DocClassName)))
					tClassTwoFields.DocClass = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(RasterTypeName)))
					tClassTwoFields.RasterType = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(OrientationName)))
					tClassTwoFields.Orientation = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(PelCountName)))
					tClassTwoFields.PelCount = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(DensityName)))
					tClassTwoFields.Density = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(NotesName)))
					tClassTwoFields.Notes = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(ApplicationDataName)))
					tClassTwoFields.SpecVersion = strField;
				else if (StartsWith(strField, ByteEncoding.GetBytes(FosiPubIdName)))
					tClassTwoFields.fosipubid = strField;
			}
			// The header always spans 16 records. With 13 table entries, this reads the remaining
			// 3 × 128 = 384 bytes, leaving the stream after byte 2048.
			tClassTwoFields.Padding = stream.ReadBytes(128 * (16 - _tagIDNameConverterTable.Length));

			// Each present record is kept as its full raw 128 bytes. WriteHeaderFields can then
			// copy it back unchanged when the page is saved again.
			if (readMetadata)
			{
				context.SetMetadata(new ImGearMetadataTree((ImGearMetadataFormats)2, (int)ImGearFormats.CAL));
				if (tClassTwoFields.SourceDocId != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.SourceDocID, tClassTwoFields.SourceDocId, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.DestDocId != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.DestDocID, tClassTwoFields.DestDocId, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.TextFileId != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.TextFileID, tClassTwoFields.TextFileId, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.FigureId != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.FigureID, tClassTwoFields.FigureId, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.SourceGraph != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.SourceGraph, tClassTwoFields.SourceGraph, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.DocClass != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.DocClass, tClassTwoFields.DocClass, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.RasterType != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.RasterType, tClassTwoFields.RasterType, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.Orientation != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.Orientation, tClassTwoFields.Orientation, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.PelCount != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.PelCount, tClassTwoFields.PelCount, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.Density != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.Density, tClassTwoFields.Density, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.Notes != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.Notes, tClassTwoFields.Notes, ImGearNativeDataTypes.NDT_AsciiString, false));
				// The ApplicationData record is held in the SpecVersion field but stored under the
				// ApplicationData tag id.
				if (tClassTwoFields.SpecVersion != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.ApplicationData, tClassTwoFields.SpecVersion, ImGearNativeDataTypes.NDT_AsciiString, false));
				if (tClassTwoFields.fosipubid != null)
					context.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)2, (int)ImGearCALTagIDs.FOSIPubID, tClassTwoFields.fosipubid, ImGearNativeDataTypes.NDT_AsciiString, false));
			}

			// Orientation: rotation angle followed by line direction
			if (tClassTwoFields.Orientation != null)
			{
				// The record carries two numbers: rotation first, then line direction. For
				// example, 90 then 270 selects LEFT_BOTTOM. Any pair not listed keeps the TOP_LEFT
				// default.
				int position = 0;
				int rotation = ReadNumber(tClassTwoFields.Orientation, ref position);
				int lineDirection = ReadNumber(tClassTwoFields.Orientation, ref position);

				if (rotation == 270 && lineDirection == 270)
					context.Header.Orient = ImGearOrientationModes.RIGHT_TOP;
				else if (rotation == 270 && lineDirection == 90)
					context.Header.Orient = ImGearOrientationModes.RIGHT_BOTTOM;
				else if (rotation == 90 && lineDirection == 270)
					context.Header.Orient = ImGearOrientationModes.LEFT_BOTTOM;
				else if (rotation == 90 && lineDirection == 90)
					context.Header.Orient = ImGearOrientationModes.LEFT_TOP;
				else if (rotation == 180 && lineDirection == 270)
					context.Header.Orient = ImGearOrientationModes.BOTTOM_RIGHT;
				else if (rotation == 180 && lineDirection == 90)
					context.Header.Orient = ImGearOrientationModes.BOTTOM_LEFT;
				else if (rotation == 0 && lineDirection == 270)
					context.Header.Orient = ImGearOrientationModes.TOP_LEFT;
				else if (rotation == 0 && lineDirection == 90)
					context.Header.Orient = ImGearOrientationModes.TOP_RIGHT;
			}

			// Pel count: width followed by height
			if (tClassTwoFields.PelCount != null)
			{
				// Width comes first, then height. For example, digits 002550 and 003300 give a
				// width of 2550 and a height of 3300.
				int position = 0;
				context.Header.Width = ReadNumber(tClassTwoFields.PelCount, ref position);
				context.Header.Height = ReadNumber(tClassTwoFields.PelCount, ref position);
			}

			// Density applies to both directions
			if (tClassTwoFields.Density != null)
			{
				// A single density value is applied to both axes over the denominator of 1, in
				// inches. For example, 0300 gives 300 × 300 dots per inch.
				int position = 0;
				context.Header.Res.XNumerator = ReadNumber(tClassTwoFields.Density, ref position);
				context.Header.Res.YNumerator = context.Header.Res.XNumerator;
			}

			// A two-entry palette is used: index 0 is black and index 1 is white.
			context.SetPalette(new ImGearRGBQuad[2]);
			ImGearRGBQuad[] palette = context.GetPalette();
			palette[0].Red = palette[0].Green = palette[0].Blue = 0;
			palette[1].Red = palette[1].Green = palette[1].Blue = 255;
			palette[0].Reserved = palette[1].Reserved = 0;
			return context;
		}

		public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool flag)
		{
			// ColorSpaceBuilder receives a single colour-space entry, so the page is prepared for
			// saving against that one target only.
			ArrayList colorSpaces = new ArrayList();
			colorSpaces.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 1, 0, null));
			PageWriter writer = ColorSpaceBuilder.Build(page, colorSpaces, saveOptions, flag);
			return writer;
		}

		public override bool IsSignatureValid(FileHandle stream)
		{
			// Files shorter than 256 bytes are rejected before reading.
			if (!stream.CanReachPosition(256L))
				return false;

			stream.Order = ByteOrder.BIG_ENDIAN;
			byte[] header = stream.ReadBytes(256);
			// The file is accepted if its first 256 bytes start with any of three fixed prefixes.
			return StartsWith(header, ByteEncoding.GetBytes(StringTableThird.GetString(1263514817)))
			       || StartsWith(header, ByteEncoding.GetBytes(StringTableFirst.GetString(1263514798)))
			       || StartsWith(header, ByteEncoding.GetBytes(StringDecoderB.DecodeString(1263514842)));
		}

		public override LoadOptions CreateDefaultOptions()
		{
			// WritePage casts its options back to WriteContext, so save options must come from
			// here.
			WriteContext context = new WriteContext();
			return context;
		}

		public override ImGearRasterPage ReadPage(CodecPage codecPage)
		{
			// The page is created as 1-bit grey with the header's dimensions but no pixels yet.
			// FillPage fills in the pixels afterwards.
			ReadContext context = (ReadContext)codecPage;
			int[] bitDepths = new int[] { 1 };
			ImGearRasterPage page = new ImGearRasterPage(context.Header.Width, context.Header.Height,
			                                             new ImGearColorSpace(ImGearColorSpaceIDs.Gy), bitDepths, false);
			page.DIB.ImageResolution = context.Header.Res;
			// Attaches the metadata tree that CreateReader built from the header records.
			page.Metadata.Child = context.GetMetadata();
			return page;
		}

		private void WriteHeaderFields(ImGearRasterPage page, FileHandle stream, WriteContext context, PageWriter writer, ImGearCompressions compression)
		{
			bool hasCalMetadata = false;
			ImGearMetadataNode metadata = page.Metadata.Child;
			ImGearMetadataTree mtd = null;
			// Stored records are reused only when the page's metadata root is a tree of format 2
			// tagged as CAL, which is what CreateReader produces.
			if (metadata != null)
			{
				if (metadata is ImGearMetadataTree)
				{
					mtd = (ImGearMetadataTree)metadata;
					if (mtd.Format == (ImGearMetadataFormats)2 &&
					    mtd.Tag == (int)ImGearFormats.CAL)
					{
						hasCalMetadata = true;
					}
				}
			}

			for (int index = 0; index < _tagIDNameConverterTable.Length; index++)
			{
				if (hasCalMetadata)
				{
					// A leaf found for the tag is written as its raw bytes, with no padding added.
					// Leaves from CreateReader are already 128 bytes long, which keeps the header
					// aligned.
					ImGearMetadataNode leaf = mtd.Children.LookUp
						((int)_tagIDNameConverterTable[index].tagId);
					if (leaf != null)
					{
						if (leaf is ImGearMetadataLeaf)
						{
							stream.WriteBytes(
								(byte[])((ImGearMetadataLeaf)leaf).Data);
							continue;
						}
					}
				}
				// If nothing is there default to decoded things
				string strRepr = _tagIDNameConverterTable[index].tagName + StringTableFirst.GetString(1263514846);
				switch (_tagIDNameConverterTable[index].tagId)
				{
					case ImGearCALTagIDs.RasterType:
						strRepr += StringTableFirst.GetString(1263514797);
						break;
					case ImGearCALTagIDs.PelCount:
						// Both dimensions are zero-padded to six digits. For example, 2550 × 3300
						// becomes 002550, a separator, then 003300. ReadNumber parses this back in
						// the same order.
						strRepr += page.DIB.Width.ToString().PadLeft(6, '0') +
						           StringTableSecond.GetString(1263514830) +
						           page.DIB.Height.ToString().PadLeft(6, '0');
						break;
					case ImGearCALTagIDs.Density:
						// The density is expressed in inches, and only the X value is written,
						// padded to four digits. For example, 300 becomes 0300. The reader applies
						// that one value to both axes.
						ImGearResolution resolution = (ImGearResolution)page.DIB.ImageResolution;
						resolution.ConvertUnits(ImGearResolutionUnits.INCHES);
						strRepr += resolution.XNumerator.ToString().PadLeft(4, '0');
						break;
					case ImGearCALTagIDs.Orientation:
						// Each of the eight orientation modes maps to its own fixed text; any
						// other value uses a default text.
						ImGearOrientationModes orient =
							page.Orientation.Value;
						switch (orient)
						{
							case ImGearOrientationModes.TOP_LEFT:
								strRepr += StringTableSecond.GetString(1263514829);
								break;
							case ImGearOrientationModes.TOP_RIGHT:
								strRepr += StringTableFirst.GetString(1263514845);
								break;
							case ImGearOrientationModes.BOTTOM_RIGHT:
								strRepr += StringDecoderA.DecodeString(1263514822);
								break;
							case ImGearOrientationModes.BOTTOM_LEFT:
								strRepr += StringDecoderC.DecodeString(1263514843);
								break;
							case ImGearOrientationModes.LEFT_TOP:
								strRepr += StringTableFirst.GetString(1263514796);
								break;
							case ImGearOrientationModes.RIGHT_TOP:
								strRepr += StringTableFirst.GetString(1263514844);
								break;
							case ImGearOrientationModes.RIGHT_BOTTOM:
								strRepr += StringDecoderA.DecodeString(1263514821);
								break;
							case ImGearOrientationModes.LEFT_BOTTOM:
								strRepr += StringTableFirst.GetString(1263514838);
								break;
							default:
								strRepr += StringDecoderC.DecodeString(1263514835);
								break;
						}
						break;
					case ImGearCALTagIDs.Notes:
						strRepr += StringDecoderB.DecodeString(1263514841);
						break;
					default:
						strRepr += StringTableFirst.GetString(1263514837);
						break;
				}
				stream.WriteBytes(ByteEncoding.GetBytes(strRepr.PadRight(128, ' ')));
			}
			// The remaining 16 − 13 = 3 records are written as 128 spaces each. This brings the
			// header to 2048 bytes, the same amount CreateReader consumes.
			for (int index = 0; index < 16 - _tagIDNameConverterTable.Length; index++)
			{
				string paddingBuf = new string(' ', 128);
				stream.WriteBytes(ByteEncoding.GetBytes(paddingBuf));
			}
		}

		/// <summary>
		/// Encodes the raster portions of a CAL page.
		/// </summary>
		public override void WritePage(ImGearRasterPage page, FileHandle stream,
		                              int pageIndex, ImGearCompressions compression,
		                              ImGearSavingModes savingMode,
		                              ImGearSaveOptions saveOptions, LoadOptions options)
		{
			// The cast requires options to be the WriteContext from CreateDefaultOptions.
			WriteContext context = (WriteContext)options;
			using (PageWriter outBuffer = base.BeginSave(page, options, compression, saveOptions))
			{
				// A missing writer means the page cannot be brought into a savable form, and an
				// error is raised with the format and compression.
				if (outBuffer == null)
				{
					ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, StringDecoderA.DecodeString(1263514830),
					                           (int)ImGearFormats.CAL, (int)compression);
				}
				// The header must be written before the encoder starts, so that the pixel data
				// begins right after the 2048 header bytes.
				WriteHeaderFields(page, stream, context, outBuffer, compression);
				HuffmanEncoder g4Encoder = new HuffmanEncoder(stream, false, false,
				                                              page.DIB.Width);
				g4Encoder.BeginEncoding();
				// Lines are fetched through the writer in top-to-bottom order. A line whose
				// content is null is replaced by a blank raster of page width. The final argument
				// marks the last line so the encoder can close the image.
				for (int line = 0; line < page.DIB.Height; line++)
				{
					ImGearArrayRef raster = outBuffer.GetRaster(page.DIB, line,
					                                            outBuffer);
					int[] pixels = (int[])raster.Content;
					if (pixels == null) // blank line
						pixels = ImageTransforms.RasterHelper.CreateBlankRaster(page.DIB.Width);
					g4Encoder.EncodeLine(stream, pixels, page.DIB.Width,
					             line == (page.DIB.Height - 1));
				} // for lines
				g4Encoder.FinishEncoding();
			} // using
		}

		/// <summary>
		/// Pairs a tag id with its record name. The pairing connects metadata leaves to records
		/// when writing.
		/// </summary>
		private struct TagEntry
		{
			public ImGearCALTagIDs tagId;
			public string tagName;

			public TagEntry(ImGearCALTagIDs id, string name)
			{
				tagId = id;
				tagName = name;
			}
		}

		/// <summary>
		/// Header record values.
		/// Strings are kept in their native form until interpretation is needed.
		/// </summary>
		public struct TagValues
		{
			/// <summary>
			/// Each field holds the whole 128-byte record as read, including its name prefix, and
			/// stays null when no record matched.
			/// </summary>
			public byte[] SourceDocId;
			public byte[] DestDocId;
			public byte[] TextFileId;
			public byte[] FigureId;
			public byte[] SourceGraph;
			public byte[] DocClass;
			public byte[] RasterType;
			public byte[] Orientation;
			public byte[] PelCount;
			public byte[] Density;
			public byte[] Notes;
			/// <summary>
			/// Holds the trailing 384 filler bytes of the header.
			/// </summary>
			public byte[] Padding;
			public byte[] fosipubid;
			public byte[] SpecVersion;
		}

		/// <summary>
		/// Size related information about CAL
		/// </summary>
		public struct FileHeader
		{
			/// <summary>
			/// Values derived by CreateReader from the header records and consumed by ReadPage and
			/// FillPage.
			/// </summary>
			public int Width;
			public int Height;
			public ushort BitCount;
			public int Compression;
			public ImGearResolution Res;
			public ImGearOrientationModes Orient;
		}

		public class WriteContext : LoadOptions
		{
		}

		/// <summary>
		/// Carries the parsed header from CreateReader to ReadPage and FillPage. Its metadata and
		/// palette are set through the base class.
		/// </summary>
		public class ReadContext : CodecPage
		{
			public FileHeader Header;

			[System.Runtime.CompilerServices.SpecialName]
			public override ImGearCompressions GetCompression()
			{
				// Pixel data is always reported as CCITT Group 4, whatever the header records
				// contain.
				return ImGearCompressions.CCITT_G4;
			}
		}
	}
}
