/*
 * Reads a one-bit monochrome raster format whose files start with two bytes of 220.
 * IsSignatureValid checks those bytes, and CreateReader then parses the 512-byte header into a
 * PageRecord, attaching a black/white palette and optionally a metadata tree. ReadPage uses the
 * header's width and height to allocate a one-bit gray page. FillPage then decodes the CCITT data
 * into that page, using Group 3 when the header's Format is 2 and Group 4 otherwise. The
 * PageRecord cast in FillPage and ReadPage means both need the record that CreateReader built.
 */
using System;
using ImageGear.Core;
using ImageGear.Formats;

namespace Codecs.Monochrome
{
	internal sealed class RasterFormatHandler : App.Imaging.Resampling.RasterCodec
	{
		/// <summary>
		/// Reports one page for any stream, and the stream is not read.
		/// </summary>
		public override int GetPageCount(ToolkitModules.FileHandle stream, CodecModel.LoadOptions options)
		{
			return 1;
		}

		public override void FillPage(ImGearRasterPage page, ToolkitModules.FileHandle stream, CodecModel.CodecPage codecPage)
		{
			RasterFormatHandler.PageRecord obj = (RasterFormatHandler.PageRecord)codecPage;
			ImGearDIB dib = page.DIB;
			// The first constructor flag is true for Format 0 or 2, so Format 0 sets it even
			// though it still decodes through DecodeGroup4 below.
			Ccitt.BitPackEncoder encoder = new Ccitt.BitPackEncoder(obj.Header.Format == 0 || obj.Header.Format == 2, false);
			// Format 2 takes the DecodeGroup3 path; every other value, including unknown ones, falls through
			// to DecodeGroup4.
			switch (obj.Header.Format)
			{
			case 2:
				// Height is a signed short, so a header value above 32767 reaches the decoder as a
				// negative row count.
				encoder.DecodeGroup3(stream, 0, dib, (int)obj.Header.Height, 0, false, false, false);
				break;
			default:
				encoder.DecodeGroup4(stream, 0, dib, (int)obj.Header.Height, 0);
				break;
			}
		}

		public override CodecModel.CodecPage CreateReader(ToolkitModules.FileHandle stream, int pageIndex, bool readMetadata, CodecModel.LoadOptions options)
		{
			// Rewinds to the start of the stream so the header is read from byte 0, even after the
			// two signature bytes were consumed by IsSignatureValid.
			stream.Order = (ImageDataDescriptors.ByteOrder)0;
			// The header is read field by field in file order: six shorts (12 bytes), two bytes,
			// seven shorts (14 bytes), one int (4 bytes) and a 480-byte block, for 512 bytes in
			// all.
			RasterFormatHandler.PageRecord record = new RasterFormatHandler.PageRecord();
			record.Header.FileID = stream.ReadInt16();
			record.Header.Yorg = stream.ReadInt16();
			record.Header.Xorg = stream.ReadInt16();
			record.Header.Height = stream.ReadInt16();
			record.Header.Width = stream.ReadInt16();
			record.Header.BitsPerPixel = stream.ReadInt16();
			record.Header.Comp = stream.ReadByte();
			record.Header.Format = stream.ReadByte();
			record.Header.CompVers = stream.ReadInt16();
			record.Header.YAspect = stream.ReadInt16();
			record.Header.Xaxis = stream.ReadInt16();
			record.Header.BlockType = stream.ReadInt16();
			record.Header.DispMethod = stream.ReadInt16();
			record.Header.XSeparator = stream.ReadInt16();
			record.Header.YSeparator = stream.ReadInt16();
			record.Header.BlockLen = stream.ReadInt32();
			record.Header.String = stream.ReadBytes(480);
			// The two-entry palette maps index 0 to black and index 1 to white, matching the
			// one-bit page built in ReadPage.
			record.SetPalette(new ImGearRGBQuad[2]);
			record.GetPalette()[0].Red = record.GetPalette()[0].Green = record.GetPalette()[0].Blue = 0;
			record.GetPalette()[1].Red = record.GetPalette()[1].Green = record.GetPalette()[1].Blue = byte.MaxValue;
			record.GetPalette()[0].Reserved = record.GetPalette()[1].Reserved = 0;
			// Metadata is built only on request; without it, ReadPage attaches whatever
			// tree the record already holds.
			if (readMetadata)
			{
				// The tree and every leaf are tagged with format 33, the same value Initialize
				// stores as m_ID. FileID, Width and Height get no leaf; ReadPage uses Width and
				// Height only as page dimensions.
				record.SetMetadata(new ImGearMetadataTree((ImGearMetadataFormats)33, 33));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1104, record.Header.BitsPerPixel, ImGearNativeDataTypes.NDT_INT16, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1114, record.Header.BlockLen, ImGearNativeDataTypes.INT32, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1106, record.Header.Format, ImGearNativeDataTypes.BYTE, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1105, record.Header.Comp, ImGearNativeDataTypes.BYTE, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1107, record.Header.CompVers, ImGearNativeDataTypes.NDT_INT16, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1111, record.Header.DispMethod, ImGearNativeDataTypes.NDT_INT16, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1110, record.Header.BlockType, ImGearNativeDataTypes.NDT_INT16, false));
				// All 480 bytes of the String field are passed for conversion, not just a leading
				// run.
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1115, TextBytes.ByteEncoding.GetString(record.Header.String.Length, record.Header.String, 0), ImGearNativeDataTypes.NDT_AsciiString, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1109, record.Header.Xaxis, ImGearNativeDataTypes.NDT_INT16, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1108, record.Header.YAspect, ImGearNativeDataTypes.NDT_INT16, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1101, record.Header.Xorg, ImGearNativeDataTypes.NDT_INT16, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1100, record.Header.Yorg, ImGearNativeDataTypes.NDT_INT16, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1113, record.Header.YSeparator, ImGearNativeDataTypes.NDT_INT16, false));
				record.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)33, 1112, record.Header.XSeparator, ImGearNativeDataTypes.NDT_INT16, false));
			}
			return record;
		}

		public override PageWriting.PageWriter CreateWriter(ImGearRasterPage page, CodecModel.LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool flag)
		{
			System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
			// The builder is offered exactly one color space entry, so saving goes through that
			// single choice.
			arrayList.Add(new CodecColorSpaces.ColorSpaceEntry(ImGearColorSpaceIDs.I, 1, 0, null));
			return CodecColorSpaces.ColorSpaceBuilder.Build(page, arrayList, saveOptions, flag);
		}

		public override bool IsSignatureValid(ToolkitModules.FileHandle stream)
		{
			// Checks first that two bytes can be reached, so streams that are too short are
			// rejected instead of being read past their end.
			if (!stream.CanReachPosition(2L))
			{
				return false;
			}
			byte[] array = stream.ReadBytes(2);
			// Both signature bytes must equal 220 (0xDC). A file starting 220, 221 fails at the
			// second comparison.
			if (array[0] != 220)
			{
				return false;
			}
			return array[1] == 220;
		}

		public override CodecModel.LoadOptions CreateDefaultOptions()
		{
			// ReaderState declares no members, so the default options carry nothing beyond the
			// base LoadOptions.
			return new RasterFormatHandler.ReaderState();
		}

		public override ImGearRasterPage ReadPage(CodecModel.CodecPage codecPage)
		{
			RasterFormatHandler.PageRecord record = (RasterFormatHandler.PageRecord)codecPage;
			// The page is one bit per pixel in a gray color space, sized straight from the signed
			// header shorts. For example, a header of 1728 × 2200 gives a 1728-wide, 2200-high
			// page.
			ImGearRasterPage imGearRasterPage = new ImGearRasterPage((int)record.Header.Width, (int)record.Header.Height, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[1] { 1 }, false);
			ImGearResolution imGearResolution = new ImGearResolution(ImGearResolutionUnits.METERS);
			// Both axes are set to 0/1 per meter, a zero resolution, because the header supplies
			// no resolution value.
			imGearResolution.XNumerator = imGearResolution.YNumerator = 0;
			imGearResolution.XDenominator = imGearResolution.YDenominator = 1;
			imGearRasterPage.DIB.ImageResolution = imGearResolution;
			// Attaches the tree CreateReader built when readMetadata was true.
			imGearRasterPage.Metadata.Child = codecPage.GetMetadata();
			return imGearRasterPage;
		}

		public override void WritePage(ImGearRasterPage page, ToolkitModules.FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, CodecModel.LoadOptions options)
		{
		}

		public RasterFormatHandler()
		{
			Initialize();
		}

		private void Initialize()
		{
			// The ID 33 here must match the format value used for the metadata nodes in
			// CreateReader.
			m_ID = (ImGearFormats)33;
			// Name and FullName come from the same string-table entry, so they are identical.
			m_Name = EncodedStrings.StringTableFirst.GetString(1263514861);
			m_FullName = EncodedStrings.StringTableFirst.GetString(1263514861);
			m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(1263514863);
		}

		public class ReaderState : CodecModel.LoadOptions
		{
		}

		public class PageRecord : CodecModel.CodecPage
		{
			/// <summary>
			/// Header is a field, not a property, so the member assignments in CreateReader write
			/// into this record's own struct.
			/// </summary>
			public RasterFormatHandler.FileHeader Header;

			[System.Runtime.CompilerServices.SpecialName]
			public override ImGearCompressions GetCompression()
			{
				// Format 2 reports compression 4 and every other value reports 3, the same split
				// FillPage uses to pick DecodeGroup3 over DecodeGroup4.
				if (Header.Format != 2)
				{
					return ImGearCompressions.CCITT_G4;
				}
				return ImGearCompressions.CCITT_G3;
			}
		}

		/// <summary>
		/// Fields are declared in the order CreateReader reads them. The shorts are signed, so
		/// on-disk values above 32767 come through negative.
		/// </summary>
		public struct FileHeader
		{
			public short FileID;

			public short Yorg;

			public short Xorg;

			public short Height;

			public short Width;

			public short BitsPerPixel;

			public byte Comp;

			public byte Format;

			public short CompVers;

			public short YAspect;

			public short Xaxis;

			public short BlockType;

			public short DispMethod;

			public short XSeparator;

			public short YSeparator;

			public int BlockLen;

			public byte[] String;
		}
	}
}
