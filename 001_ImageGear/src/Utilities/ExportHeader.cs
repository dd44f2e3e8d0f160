using System;

namespace Utilities
{	
	/// <summary>
	/// Summary description for ART_EXPORT.
	/// </summary>
	internal class ExportHeader
	{
		/// <summary>
		/// The header is 5 ints plus 28 reserved ints, 33 * 4 = 132 bytes, which must equal
		/// SizeOfStruct.
		/// </summary>
		public const int SizeReserved			= 28;	//reserved, must be set to 0
		// structure size
		public const int SizeOfStruct			= 132;	// sizeof (ART_EXPORT)

		public const uint ART_EXPORT_MAGIC_NUMBER = 0xD2A45F9C;//	special validation number

		public int lSize;		// Size of this structure
		public uint lMagic;		// must always be ART_EXPORT_MAGIC_NUMBER
		public int lVersion;				// Version number of this ArtExport header in the form
		// 0xWWXXYYZZ to mean WW.XX.YY.revZZ
		public int dwPageSize;				// Invalid (Value = 0) Page size in pixels. 	
											// If PageSize = 0 then a single page is produced
											// If PageSize != 0 then separate pages are produced

		public int dwPageCount;				// Invalid (Value = 0) Number of pages to export.
											// Only pages from current frame are
											// exported and are limited to Nframes
		public int[] lReserved;
		/// <summary>
		/// dwPageCount is left at 0.
		/// </summary>
		public ExportHeader ()
		{
			lReserved = new int[SizeReserved];
			lSize = SizeOfStruct;
			lMagic = ART_EXPORT_MAGIC_NUMBER;
			lVersion = 0x000202BA;
			dwPageSize = 0;
		}

		#region Copy/Load/Save routines
		/// <summary>
		/// Field order must match Read, since the header is a flat sequence of ints.
		/// </summary>
		public static void Write (ExportHeader header, ToolkitModules.FileHandle writer)
		{
			int i;

			writer.WriteInt32((header.lSize));
			writer.WriteUInt32(header.lMagic);
			writer.WriteInt32((header.lVersion));
			writer.WriteInt32((header.dwPageSize));
			writer.WriteInt32((header.dwPageCount));

			for (i = 0; i < SizeReserved; i ++)
				writer.WriteInt32((header.lReserved[i]));

		}

		public static ExportHeader Read (ToolkitModules.FileHandle reader)
		{
			ExportHeader res;
			int i;

			res = new ExportHeader();

			res.lSize			= reader.ReadInt32();
			// The cast keeps the bit pattern, so a magic number that is negative as an int still
			// compares equal to ART_EXPORT_MAGIC_NUMBER.
			res.lMagic			= (uint)reader.ReadInt32();
			res.lVersion		= reader.ReadInt32();
			res.dwPageSize		= reader.ReadInt32();
			res.dwPageCount		= reader.ReadInt32();
			for (i = 0; i < SizeReserved; i ++)
				res.lReserved[i] = reader.ReadInt32();

			return res;
		}
		#endregion

		#region Validation routines
		/// <summary>
		/// Only null and the magic number are checked. lSize, lVersion and the page fields are not
		/// checked.
		/// </summary>
		public static bool IsValid(ExportHeader header)
		{
			do
			{
				if (header == null)
					break;
				if (header.lMagic != ART_EXPORT_MAGIC_NUMBER)
					break;

				return true;
			}
			while (false);		// Always exit this loop after one pass.

			return false;
		}
		#endregion
	}
}
