using ImageGear.Core;
using ImageGear.Formats;
using ToolkitModules;
using PageLoading;
using FormatCapabilities;
using PageWriting;
using TextBytes;
using CodecModel;
using System;
using System.Collections;
using ImageDataDescriptors;

namespace Codecs.Monochrome
{
	/// <summary>
	/// Class to manage the loading format of Xerox images.
	/// </summary>
	internal sealed class InterpressFormat : App.Imaging.Resampling.RasterCodec
	{
		#region Constants specific to Xerox6 image format.

		public const long HEADER_DATA_OFFSEY = 472;
		/// <summary>
		/// The offset to the height in the xerox image header.
		/// </summary>
		public const long TO_HEIGHT_UFFSET = 474;
		/// <summary>
		/// The offset to the width in the xerox image header.
		/// </summary>
		public const long TO_WIDTH_UFFSET      = 478;

		/// <summary>
		/// The offset to the image resolution nominator in the xerox image header.
		/// </summary>
		public const long TO_NOMINATOR_UFFSET  = 496;

		/// <summary>
		/// The offset to the image data in the xerox image header.
		/// </summary>
		public const long TO_IMAGE_DATA_UFFSET = 502;

        /// <summary>
        /// Start of Image
        /// </summary>
        public const byte SOI = 0x70;
        /// <summary>
        /// End of Image
        /// </summary>
        public const int EOI = 0x71;

        /// <summary>
        /// The Written ID to indicate RAW pixels.
        /// </summary>
        public const int RAW = 0;

        public const int MODE1 = 1;

        public const int MODE2 = 2;

        public const int MODE3 = 3;

        public const int FONT = 0x1;

        public const int BITABOVE = 0x2;

        public const int PREBIT = 0x3;

        public const int HT5 = 0x4;

        public const int HT16 = 0xF;

        public const int ERRORP = 0x10;
		
		/// <summary>
		/// The trailing space is part of the 36-character signature compared in IsSignatureValid.
		/// </summary>
		public const string MAGIC_STR1_0 = "Interpress/Xerox/1.0/ImgFormat/1.00 ";
		public const string MAGIC_STR2_0 = "Interpress/Xerox/2.0/ImgFormat/2.00 ";
		#endregion


		/// <summary>
		/// Xerox6 format constructor.
		/// </summary>
		public InterpressFormat( )
		{
			_Init_Data( );
			_Init_Version( );
		}

		/// <summary>
		/// Is called by a calling application to save a raster page into a file in the Xerox6 format and compression.
		/// </summary>
		///
		/// <param name="page">
		/// The raster page that will be saved to the file.
		/// </param>
		///
		/// <param name="options">
		/// Options of the page to save (no care).
		/// </param>
		///
		/// <param name="compression">
		/// The raster page compression to use when writing data to the file (no care).
		/// </param>
		///
		/// <param name="saveOptions">
		/// Additional options that define how to save raster data to the file (no care).
		/// </param>
		///
		/// <param name="morePages">
		/// Allows library to notify calling application if there are more pages.
		/// </param>
		///
		/// <returns>
		/// Always null.
		/// </returns>
		///
		/// <remarks>
		/// This function has no code.
		/// </remarks>
		public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool morePages)
		{
			ArrayList xerox_data_list = new ArrayList();
			PageWriter file_header = null;

			return file_header;
		}

		/// <summary>
		/// Is called by a calling application to create the raster page of a file in the Xerox6 format.
		/// </summary>
		///
		/// <param name="header">
		/// A valid file information class. Xerox6 format will cast it to <b><see cref="InterpressFormat.ImageHeader"/></b> to read information from file.
		/// </param>
		///
		/// <returns>
		/// A valid <b><see cref="ImGearRasterPage"/></b> instance.
		/// </returns>
		public override ImGearRasterPage ReadPage(CodecPage header)
		{
			ImageHeader file_header = (ImageHeader)header;

			// create the 1-bit image
			int[] tmp = new int[1];
			tmp[0] = 1;
			ImGearRasterPage raster_page = null;
			raster_page = new ImGearRasterPage
				(
				file_header.Width,
				file_header.Height,
				new ImGearColorSpace(ImGearColorSpaceIDs.I),
				tmp,
				false);

			// add image resolution dpi
			raster_page.DIB.ImageResolution = file_header.res;


			// retrieve attached meta data
			raster_page.Metadata.Child = file_header.GetMetadata();


			return raster_page;
		}

		/// <summary>
		/// Is called by a calling application to determine if a file is a Xerox6 format image file.
		/// </summary>
		///
		/// <param name="stream">
		/// The stream to use when reading from the file.
		/// </param>
		/// 
		///
		/// <returns>
		/// true if the file appears to be a Xerox6 image, false otherwise.
		/// </returns>
		///
		/// <remarks>
		/// The file identifier is verified.
		/// </remarks>
		public override bool IsSignatureValid(FileHandle stream)
		{
			bool is_interpress_file = false;

			// Files shorter than the 36-byte signature are rejected without reading.
			if (stream.CanReachPosition(36))
			{
				// must have "Interpress/Xerox/2.0/ImgFormat/2.00" or "Interpress/Xerox/1.0/ImgFormat/1.00"
				byte[] data = stream.ReadBytes(36);
				string temp = ByteEncoding.GetString(36, data, 0);

                // Check for xerox version 1.0
                if (temp.CompareTo(EncodedStrings.StringDecoderB.DecodeString(0x4B4FB4E8)) == 0)
                    is_interpress_file = true;
                // Check for xerox version 2.0
                else if (temp.CompareTo(EncodedStrings.StringTableFirst.GetString(0x4B4FB4EC)) == 0)
                    is_interpress_file = true;
			}
			return (is_interpress_file);
		}

		/// <summary>
		/// Is called by a calling application to load the Xerox6 format information.
		/// </summary>
		///
		/// <param name="stream">
		/// The stream to use when reading from the file.
		/// </param>
		///
		/// <param name="pageIndex">
		/// The page data to use for reading the information.
		/// </param>
		///
		/// <param name="loadMetadata">
		/// Whether or not to also store the Xerox6 metadata tree
		/// in the returned file information.
		/// </param>
		///
		/// <param name="options">
		/// Specifies how to interpret and load format specific information.
		/// </param>
		///
		/// <returns>
		/// A <b><see cref="InterpressFormat.ImageHeader"/></b> that contains the Xerox6 format information.
		/// </returns>
		public override CodecPage CreateReader(FileHandle stream , int pageIndex ,bool loadMetadata, LoadOptions options)
		{
			ImageHeader file = new ImageHeader();

			// read the file information
			file.ReadFromStream(stream);

			if (loadMetadata)
			{
				file.SetMetadata(new ImGearMetadataTree((ImGearMetadataFormats)42, 42));
			}

			// return file information to calling application
			return file;
		}

 
        public override LoadOptions CreateDefaultOptions()
        {
            return null;
        }

		/// <summary>
		/// Is called internally to estimate the number of images contained within a Xerox6 image file.
		/// </summary>
		///
		/// <param name="stream">
		/// The stream to use when reading from the file.
		/// </param>
		///
		/// <param name="options">
		/// Specifies how to interpret and load image specific information.
		/// </param>
		///
		/// <remarks>
		/// There is only one image per Xerox6 file.
		/// </remarks>
		public override int GetPageCount(FileHandle stream , LoadOptions options)
		{
            return 1;
		}

		/// <summary>
		/// Is called internally to perform custom saving tasks.
		/// </summary>
		///
		/// <param name="page">
		/// The raster page that will be saved to the file.
		/// </param>
		///
		/// <param name="stream">
		/// The file stream to write to.
		/// </param>
		///
		/// <param name="pageIndex">
		/// The page index of the page on which this function should operate.
		/// </param>
		///
		/// <param name="compression">
		/// The raster page compression to use when writing data to the file.
		/// </param>
		///
		/// <param name="mode">
		/// Defines how the data should be saved (see <b><see cref="ImGearSavingModes"/></b>).
		/// </param>
		///
		/// <param name="saveOptions">
		/// Additional options that the calling application needs to specify
		/// to define how to save raster data to the file.
		/// </param>
		///
		/// <param name="options">
		/// Options of the page to save.
		/// </param>
		///
		/// <remarks>
		/// Xerox6 format supports 1-bit color type.
		/// </remarks>
		public override void WritePage(ImGearRasterPage page, FileHandle stream, int pageIndex, ImGearCompressions compression,
								ImGearSavingModes mode, ImGearSaveOptions saveOptions, LoadOptions options)
		{
			using (PageWriter xerox_data = BeginSave(page, options, compression, saveOptions))
			{
				if (xerox_data == null)
					ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, EncodedStrings.StringTableThird.GetString(0x4B4FB4EA), 42, (int)compression);
			}
		}

		/// <summary>
		/// Is called internally to decode the image data of a Xerox6 file into the raster page.
		/// </summary>
		///
		/// <param name="page">
		/// The raster page that receives the image rows.
		/// </param>
		///
		/// <param name="stream">
		/// The stream to use when reading from the file.
		/// </param>
		///
		/// <param name="header">
		/// The file information of the image.
		/// </param>
		public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage header)
		{
			ImageHeader file_header = (ImageHeader)header;
			ImageScaling.BinaryDib dib = (ImageScaling.BinaryDib)page.DIB;
			int zero_count = 0;
			int pattern = 0;
			int bit_count = 0;
			int next_mode = 0;
			byte bit_buffer = 0;

			// Rows are padded to a 32-bit boundary, so a width of 33 gives 64 bits, or 8 bytes.
			int row_bytes = ((dib.Width + 31) & -32) >> 3;
			int[] pixels = ImageTransforms.RasterHelper.AllocateRaster(dib.Width);
			byte[] packed_row = new byte[row_bytes];

			// read the image data header
			byte[] data_header = stream.ReadBytes(12);
			// Header fields are big-endian 16-bit values; byte 10 must be the start-of-image
			// marker and byte 11 gives the mode of the first row.
			int version = (data_header[4] << 8) + data_header[5];
			int xor_distance = (data_header[6] << 8) + data_header[7];
			int row_bits = (data_header[8] << 8) + data_header[9];
			int mode = data_header[11];

			// The XOR distance is limited to 5..8 and the version to 0 or 1; anything else is
			// treated as a corrupt file.
			if (data_header[10] != SOI || version < 0 || version > 1 || xor_distance < 5 || xor_distance > 8 || row_bits <= 0)
				ImGearException.ThrowError(ImGearErrorCodes.CANT_READ_PIXELS, EncodedStrings.StringDecoderB.DecodeString(0x4B4FB4EA));

			// Eight extra entries hold the trailing mode byte that a raw row carries after its
			// pixels.
			byte[] current_row = new byte[row_bits + 8];
			byte[] previous_row = new byte[row_bits];

			// Decoding stops early at the end-of-image mode; rows not reached are left as the page
			// holds them.
			for (int row = 0; row < dib.Height && mode != EOI; row++)
			{
				int position;

				if (mode > MODE3)
				{
					ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringTableFirst.GetString(0x4B4FB4E3));
				}
				else if (mode == RAW)
				{
					// uncompressed bits followed by the mode of the next row
					for (position = 0; position < row_bits + 8; position++)
					{
						if (bit_count == 0)
						{
							bit_buffer = stream.ReadByte();
							bit_count = 8;
						}
						// Bits are taken most significant first, one bit per entry of the row
						// buffer.
						current_row[position] = (byte)(bit_buffer >> 7);
						bit_buffer <<= 1;
						bit_count--;
					}

					next_mode = 0;
					// The 8 bits after the pixels form the next row's mode, most significant bit
					// first.
					for (int i = 0; i < 8; i++)
					{
						next_mode <<= 1;
						next_mode |= current_row[row_bits + i];
					}
				}
				else
				{
					position = 0;
					while (true)
					{
						// read a code of one, two or three nibbles
						int code = 0;
						int nibbles = 1;
						while (true)
						{
							if (bit_count == 0)
							{
								bit_buffer = stream.ReadByte();
								bit_count = 8;
							}
							code <<= 4;
							code |= bit_buffer >> 4;
							bit_buffer <<= 4;
							bit_count -= 4;

							// A code ends after one nibble when its top two bits are 10, after two
							// when bit 7 is clear, and always after three.
							if (nibbles == 1 && (code & 12) == 8)
								break;
							if (nibbles == 2 && (code & 128) <= 0)
								break;
							if (nibbles == 3)
								break;
							nibbles++;
						}

						if (nibbles == 1)
						{
							zero_count = 0;
							pattern = GetPattern(code & 3);
						}
						else if (nibbles == 2)
						{
							// end of row, the code gives the mode of the next row
							if (code <= 3 || code == EOI)
							{
								next_mode = code;
								break;
							}

							// Two-nibble codes up to 103 give up to 25 zero nibbles before a
							// single-bit pattern; for example 0x29 means 10 zero nibbles followed
							// by pattern 0100.
							if (code <= 103)
							{
								zero_count = code >> 2;
								pattern = GetPattern(code & 3);
							}
							else if (code <= 127)
							{
								// Codes 104 to 127 carry a pattern in bits 1-4 and at most one
								// zero nibble; pattern 4 is remapped to 3.
								pattern = (code >> 1) & HT16;
								if (pattern == 4)
									pattern = 3;
								zero_count = code & 1;
							}
						}
						else
						{
							pattern = code & HT16;
							zero_count = (code >> 4) & 63;
							// A three-nibble code with an empty pattern is a long zero run: 64
							// times the count less 1 nibbles, the final four zero bits coming from
							// the pattern itself.
							if (pattern == 0)
							{
								zero_count <<= 6;
								zero_count--;
							}
						}

						// zero nibbles followed by the 4-bit pattern
						zero_count <<= 2;
						// A run that would overflow the row, or a negative count, aborts decoding
						// rather than writing past the buffer.
						if (zero_count < 0 || zero_count + 4 > row_bits - position)
							ImGearException.ThrowError(ImGearErrorCodes.CANT_READ_PIXELS, EncodedStrings.StringTableFirst.GetString(0x4B4FB4ED));
						App.Imaging.ArrayHelper.Fill(current_row, position, zero_count, (byte)0);
						position += zero_count;
						for (int bit = 3; bit >= 0; bit--)
							current_row[position++] = (byte)((pattern >> bit) & 1);
					}

					// Bits after the last code of the row are cleared so data from the previous
					// row does not remain.
					App.Imaging.ArrayHelper.Fill(current_row, position, row_bits - position, (byte)0);
				}

				// undo the XOR prediction
				if (mode == MODE1 || mode == MODE3)
				{
					// Mode 1 XORs with the same bit of the previous row; mode 3 XORs with the
					// already decoded bit xor_distance positions to the left, with zero before the
					// start of the row.
					for (position = 0; position < row_bits; position++)
					{
						byte xor_value;
						if (mode == MODE1)
							xor_value = previous_row[position];
						else
							xor_value = position >= xor_distance ? current_row[position - xor_distance] : (byte)0;
						current_row[position] ^= xor_value;
					}
				}

				// The decoded row, after prediction, becomes the reference for the next mode 1
				// row.
				Array.Copy(current_row, 0, previous_row, 0, row_bits);

				// pack the bits of the row
				App.Imaging.ArrayHelper.Fill(packed_row, (byte)0);
				// Only as many bits as fit in the padded row are packed; any surplus row_bits are
				// dropped.
				int packed_bits = Math.Min(row_bits, row_bytes * 8);
				for (position = 0; position < packed_bits; position++)
					packed_row[position / 8] = (byte)(packed_row[position / 8] | current_row[position] << (7 - position % 8));

				ImageTransforms.RasterHelper.EncodeRuns(packed_row, 0, pixels, dib.Width);
				dib.Rasters[row] = ImageTransforms.RasterHelper.CopyRaster(pixels);
				mode = next_mode;
			}
		}

		#region Private functions

		/// <summary>
		/// Is called internally once to handle versioning changes.
		/// </summary>
		private void _Init_Version( )
		{
		}
		
		/// <summary>
		/// Is called internally once to initialize class variables and data.
		/// </summary>
		private void _Init_Data( )
		{
			// Data members of base class that need to be initialized always
			m_ID = (ImGearFormats)42;					// Format's ID
            m_Name = EncodedStrings.StringDecoderB.DecodeString(0x4B4FB4EF);        // Short name.
            m_FullName = EncodedStrings.StringDecoderA.DecodeString(0x4B4FB4E3);  // Long name.
            m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(0x4B4FB4EC);	// Default extension.
		}
		
		private int GetPattern( int mode )
		{
			// Maps 0..3 to a single set bit: 0 gives 8 (1000) and 3 gives 1 (0001).
			return 1<<(3-mode);
		}


		#endregion
		/// <summary>
		/// Class inherited from <b><see cref="CodecPage"/></b> to implement
		/// custom handling of the format information.
		/// </summary>
		///
		/// <remarks>
		/// This class contains auxiliary routines to ease access to the
		/// file information associated with the Xerox6 file format.
		/// </remarks>
		private class ImageHeader : CodecPage
		{
			/// <summary>
			/// Width of the image.
			/// </summary>
			public short Width;

			/// <summary>
			/// Height of the image.
			/// </summary>
			public short Height;

			/// <summary>
			/// Resolution of the image.
			/// </summary>
			public ImGearResolution res;

			#region Constructors
			
			/// <summary>
			/// Default constructor.
			/// </summary>
			public ImageHeader( )
			{
				res = new ImGearResolution();
				res.Units = ImGearResolutionUnits.INCHES;
				res.XNumerator=res.YNumerator=0;res.XDenominator=res.YDenominator=1;

            }
			#endregion

			#region Methods
			/// <summary>
			/// Reads Xerox6 file information from the file stream.
			/// </summary>
			///
			/// <param name="stream">
			/// Stream to use when reading the file information from the file.
			/// </param>
			///
			/// <remarks>
			/// This routine aids reading the file information form the file.
			/// This information is then available for whomever wants to use
			/// it via other routines.
			/// </remarks>
			public void ReadFromStream(FileHandle stream)
			{
				stream.Order = ByteOrder.BIG_ENDIAN;
				// Get image Height
				stream.Seek(TO_HEIGHT_UFFSET, StreamPosition.BEGIN); Height = stream.ReadInt16();
				// Get image Width
				stream.Seek(TO_WIDTH_UFFSET, StreamPosition.BEGIN); Width = stream.ReadInt16();
				// Get Resolution
                stream.Seek(TO_NOMINATOR_UFFSET, StreamPosition.BEGIN);
				// The file stores one resolution value used for both axes, as a numerator then a
				// denominator.
				res.XNumerator = res.YNumerator = stream.ReadInt16();
				res.XDenominator = res.YDenominator = stream.ReadInt16();
				//Image DATA       
				stream.Seek(TO_IMAGE_DATA_UFFSET, StreamPosition.BEGIN);     
				SetPalette(new ImGearRGBQuad[2]);
				// Palette entry 0 is white and entry 1 is black, so a set bit is drawn black.
				GetPalette()[0].Red = GetPalette()[0].Green = GetPalette()[0].Blue = Byte.MaxValue;
				GetPalette()[1].Red = GetPalette()[1].Green = GetPalette()[1].Blue = 0;
			}
			#endregion
			#region Properties
			/// <summary>
			/// Compression of the image.
			/// </summary>
			public override ImGearCompressions GetCompression()
			{
				return ImGearCompressions.NONE;
			}
	 
			#endregion
		}
	};
};
