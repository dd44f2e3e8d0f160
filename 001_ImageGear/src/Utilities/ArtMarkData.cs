using System;
using System.Runtime.InteropServices;
using Archive;
using ImageGear.Core;
using PageCoordinates;
using ToolkitModules;

namespace Headers
{
	/// <summary>
	/// Logical font as the binary format stores it: 60 bytes, the face name in single bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal class LogFont
	{
		public const int FaceSize = 32;
		public int lfHeight;
		public int lfWidth;
		public int lfEscapement;
		public int lfOrientation;
		public int lfWeight;
		public byte lfItalic;
		public byte lfUnderline;
		public byte lfStrikeOut;
		public byte lfCharSet;
		public byte lfOutPrecision;
		public byte lfClipPrecision;
		public byte lfQuality;
		public byte lfPitchAndFamily;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = FaceSize)]
		public string lfFaceName = String.Empty;
	}

	/// <summary>
	/// Header at the start of the marks of a page.
	/// </summary>
	internal class ArtFileHeader
	{
		public const int SizeOfStruct = 8;
		public int dwDataFormat;
		public int dwReserved;

		public static ArtFileHeader Read(FileHandle reader)
		{
			ArtFileHeader header = new ArtFileHeader();
			header.dwDataFormat = reader.ReadInt32();
			header.dwReserved = reader.ReadInt32();
			return header;
		}

		public void Write(FileHandle writer)
		{
			writer.WriteInt32(dwDataFormat);
			writer.WriteInt32(dwReserved);
		}
	}

	/// <summary>
	/// The attributes of one mark (164 bytes) and the named blocks that follow it.
	/// </summary>
	internal class ArtMarkData
	{
		public const int SizeOfStruct = 164;
		public const int SizeReserved = 10;

		public int dwType;
		public int rcBounds_left;
		public int rcBounds_top;
		public int rcBounds_right;
		public int rcBounds_bottom;
		/// <summary>Colours as 0x00BBGGRR; -1 when there is none.</summary>
		public int rgbColor1;
		public int rgbColor2;
		public int bHighlighting;
		public int bTransparent;
		public int uLineSize;
		public int uReserved1;
		public int uReserved2;
		public LogFont lfFont = new LogFont();
		public int bReserved3;
		public int dwTime;
		public int bVisible = 1;
		public int dwReserved4;
		public int[] lReserved3 = new int[SizeReserved];

		readonly AnnotationList blocks = new AnnotationList();

		internal AnnotationList Blocks
		{
			get { return blocks; }
		}

		public void SetText(string name, ArchiveData data)
		{
			blocks.AddOrReplace(new ArchiveEntry(name, data));
		}

		public ArchiveData GetBlock(string name)
		{
			ArchiveEntry entry = blocks.GetByName(name);
			return entry == null ? null : entry.mData;
		}

		/// <summary>
		/// The point list of the mark, whichever block kind holds it.
		/// </summary>
		public PointSet GetPoints()
		{
			ArchiveData data = GetBlock(Utilities.ArtPageWriter.ART_BLOCK_ANODAT);
			if (data is PointSet)
				return (PointSet)data;
			if (data is ArrowAnnotation)
				return ((ArrowAnnotation)data).apPoints;
			if (data is LineAnnotation)
			{
				PointSet points = new PointSet(LineAnnotation.SizePoints);
				Array.Copy(((LineAnnotation)data).ptPoint, points.ptPoint, LineAnnotation.SizePoints);
				return points;
			}
			return null;
		}

		/// <summary>
		/// The id stored with the mark; -1 when it has none.
		/// </summary>
		public int GetMarkId()
		{
			TextIntegerAnnotation id = GetBlock(Utilities.ArtPageWriter.ART_BLOCK_INDEX) as TextIntegerAnnotation;
			return id == null ? -1 : id.Value;
		}

		public string GetGroupName()
		{
			StringAnnotation name = GetBlock(Utilities.ArtPageWriter.ART_BLOCK_GROUP) as StringAnnotation;
			return name == null ? String.Empty : name.Value;
		}

		public static int FromColor(IImGearRGBQuad color)
		{
			if (color == null)
				return -1;
			return color.Red | (color.Green << 8) | (color.Blue << 16);
		}

		public static IImGearRGBQuad ToColor(int value)
		{
			if (value == -1)
				return null;
			return new ImGearRGBQuad(value & 0xFF, (value >> 8) & 0xFF, (value >> 16) & 0xFF);
		}

		public static ArtMarkData Read(FileHandle reader)
		{
			ArtMarkData data = new ArtMarkData();
			data.dwType = reader.ReadInt32();
			data.rcBounds_left = reader.ReadInt32();
			data.rcBounds_top = reader.ReadInt32();
			data.rcBounds_right = reader.ReadInt32();
			data.rcBounds_bottom = reader.ReadInt32();
			data.rgbColor1 = reader.ReadInt32();
			data.rgbColor2 = reader.ReadInt32();
			data.bHighlighting = reader.ReadInt32();
			data.bTransparent = reader.ReadInt32();
			data.uLineSize = reader.ReadInt32();
			data.uReserved1 = reader.ReadInt32();
			data.uReserved2 = reader.ReadInt32();
			LogFont font = data.lfFont;
			font.lfHeight = reader.ReadInt32();
			font.lfWidth = reader.ReadInt32();
			font.lfEscapement = reader.ReadInt32();
			font.lfOrientation = reader.ReadInt32();
			font.lfWeight = reader.ReadInt32();
			byte[] flags = reader.ReadBytes(8);
			font.lfItalic = flags[0];
			font.lfUnderline = flags[1];
			font.lfStrikeOut = flags[2];
			font.lfCharSet = flags[3];
			font.lfOutPrecision = flags[4];
			font.lfClipPrecision = flags[5];
			font.lfQuality = flags[6];
			font.lfPitchAndFamily = flags[7];
			byte[] face = reader.ReadBytes(LogFont.FaceSize);
			int length = Array.IndexOf(face, (byte)0);
			font.lfFaceName = TextBytes.ByteEncoding.GetString(length < 0 ? face.Length : length, face, 0);
			data.bReserved3 = reader.ReadInt32();
			data.dwTime = reader.ReadInt32();
			data.bVisible = reader.ReadInt32();
			data.dwReserved4 = reader.ReadInt32();
			for (int i = 0; i < SizeReserved; i++)
				data.lReserved3[i] = reader.ReadInt32();
			return data;
		}

		public void Write(FileHandle writer)
		{
			writer.WriteInt32(dwType);
			writer.WriteInt32(rcBounds_left);
			writer.WriteInt32(rcBounds_top);
			writer.WriteInt32(rcBounds_right);
			writer.WriteInt32(rcBounds_bottom);
			writer.WriteInt32(rgbColor1);
			writer.WriteInt32(rgbColor2);
			writer.WriteInt32(bHighlighting);
			writer.WriteInt32(bTransparent);
			writer.WriteInt32(uLineSize);
			writer.WriteInt32(uReserved1);
			writer.WriteInt32(uReserved2);
			writer.WriteInt32(lfFont.lfHeight);
			writer.WriteInt32(lfFont.lfWidth);
			writer.WriteInt32(lfFont.lfEscapement);
			writer.WriteInt32(lfFont.lfOrientation);
			writer.WriteInt32(lfFont.lfWeight);
			writer.WriteBytes(new byte[] { lfFont.lfItalic, lfFont.lfUnderline, lfFont.lfStrikeOut, lfFont.lfCharSet,
				lfFont.lfOutPrecision, lfFont.lfClipPrecision, lfFont.lfQuality, lfFont.lfPitchAndFamily });
			byte[] face = new byte[LogFont.FaceSize];
			byte[] name = TextBytes.ByteEncoding.GetBytes(lfFont.lfFaceName ?? String.Empty);
			Array.Copy(name, face, Math.Min(name.Length, LogFont.FaceSize - 1));
			writer.WriteBytes(face);
			writer.WriteInt32(bReserved3);
			writer.WriteInt32(dwTime);
			writer.WriteInt32(bVisible);
			writer.WriteInt32(dwReserved4);
			for (int i = 0; i < SizeReserved; i++)
				writer.WriteInt32(lReserved3[i]);
		}
	}
}
