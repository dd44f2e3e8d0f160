/*
 * Holds the binary record types for archived annotations: arrows, point lists, decimal-text
 * integers, strings, plain integers, raw bytes and measured lines. Each type reads itself field by
 * field from a FileHandle in a fixed order and writes back in that same order through its Save
 * override. Integers travel as 32-bit values, and text is null-terminated. Arrow records end with
 * a point list in the same layout PointSet uses: the capacity, then the count, then only the
 * defined X/Y pairs.
 */
using System;

namespace Archive
{
	internal class ArrowAnnotation : PageCoordinates.ArchiveData
	{	
		
		public const int SizeReserved = 4;	// reserved bytes
		public const int DefAngle = 15;		// default angle
		public const int DefLength = 15;	// default length

		public int lArrowType;				//Specifies the type of arrow: either a V-shaped arrow or a triangular arrow (see "Arrow Types" later in this chapter).
		public int lArrowAngle;				//Specifies the angle of the arrowhead, in counterclockwise degrees, relative to the 2D coordinate space, with 90 degrees pointing up.
		public int lArrowLength;			//Specifies the length of the segments of the arrowhead.
		public int lArrowEnd;				//Indicates whether an arrowhead is to be placed at the end of a vector or polyline. The ART_EXPORT_ARROW_END structure uses these values: ART_EXPORT_ARROW_END_NONE and ART_EXPORT_ARROW_END_LAST.
		public int[] lReserved;				//Four longwords, reserved
		public PointSet apPoints;


		/// <summary>
		/// Preallocates the reserved array and a two-point list, because ReadFrom fills these in
		/// place instead of allocating them.
		/// </summary>
		public ArrowAnnotation()
		{
			lArrowType = 0;
			lArrowAngle = DefAngle;
			lArrowLength = DefLength;
			lArrowEnd = 0;
			apPoints = new PointSet(2);
			lReserved = new int[SizeReserved];
		}

		/// <summary>
		/// Layout is four fields, four reserved ints, the capacity and count, then count X/Y pairs,
		/// which is 40 + 8n bytes; for example, two points take 56 bytes.
		/// </summary>
		public static ArrowAnnotation ReadFrom(ToolkitModules.FileHandle reader, uint size)
		{
			ArrowAnnotation res;
			int i;
			PointSet BigBuffer;
			global::ImageGear.Core.ImGearPoint[] Buffer;
			int j;

			res = new ArrowAnnotation();

			res.lArrowType = reader.ReadInt32();
			res.lArrowAngle = reader.ReadInt32();
			res.lArrowLength = reader.ReadInt32();
			res.lArrowEnd = reader.ReadInt32();

			for (i = 0; i < SizeReserved; i ++)
				res.lReserved[i] = reader.ReadInt32();

			BigBuffer = res.apPoints;

			BigBuffer.lMaxPoints = reader.ReadInt32();
			BigBuffer.lPoints = reader.ReadInt32();
			// A negative capacity is rejected here as well, since any count of zero or more then
			// exceeds it; this check comes before the array allocation below.
			if (BigBuffer.lPoints < 0 || BigBuffer.lPoints > BigBuffer.lMaxPoints)
				throw new System.IO.InvalidDataException("Invalid point count in arrow annotation.");
			// Replaces the two-point array from the constructor with one sized to the stored
			// capacity, leaving the slots past lPoints zeroed.
			BigBuffer.ptPoint = new global::ImageGear.Core.ImGearPoint[BigBuffer.lMaxPoints];

			Buffer = BigBuffer.ptPoint;

			for (j = 0; j < BigBuffer.lPoints; j ++)
			{
				Buffer[j].X = reader.ReadInt32();
				Buffer[j].Y = reader.ReadInt32();
			}
			return res;
		}
		
		/// <summary>
		/// Writes only the defined points, not the full capacity, so a reader rebuilds the spare
		/// slots from lMaxPoints.
		/// </summary>
		public static void WriteTo(ArrowAnnotation arrow, ToolkitModules.FileHandle writer)
		{			
			PointSet BigBuffer;
			global::ImageGear.Core.ImGearPoint[] Buffer;
			int i;

			writer.WriteInt32((arrow.lArrowType));
			writer.WriteInt32((arrow.lArrowAngle));
			writer.WriteInt32((arrow.lArrowLength));
			writer.WriteInt32((arrow.lArrowEnd));

			for (i = 0; i < SizeReserved; i ++)
				writer.WriteInt32((arrow.lReserved[i]));

			BigBuffer = arrow.apPoints;

			writer.WriteInt32((BigBuffer.lMaxPoints));
			writer.WriteInt32((BigBuffer.lPoints));

			Buffer = BigBuffer.ptPoint;

			for (i = 0; i < BigBuffer.lPoints; i ++)
			{
				writer.WriteInt32((Buffer[i].X));
				writer.WriteInt32((Buffer[i].Y));
			}
		}

		public override void Save(ToolkitModules.FileHandle writer)
		{
			WriteTo(this, writer);
		}
	}

	/// <summary>
	/// A point array whose capacity (lMaxPoints) can exceed the count in use (lPoints); only the
	/// first lPoints entries are serialized.
	/// </summary>
	internal class PointSet : PageCoordinates.ArchiveData
	{
		public int lMaxPoints;		// Maximum number of points
		public int lPoints;			// Number of currently defined points 
        public global::ImageGear.Core.ImGearPoint[] ptPoint;

		/// <summary>
		/// Starts with the count equal to the capacity, so every slot counts as defined.
		/// </summary>
		public PointSet(int count)				
		{
			lMaxPoints = count;
			lPoints = count;
			ptPoint = new global::ImageGear.Core.ImGearPoint[lMaxPoints];
		}

		/// <summary>
		/// Leaves lPoints at zero, so one slot is allocated but no point is defined yet.
		/// </summary>
		public PointSet()					
		{
			lMaxPoints = 1;
			ptPoint = new global::ImageGear.Core.ImGearPoint[1];
		}

		/// <summary>
		/// Example: Length 4 and Count 2 allocate four slots and read two X/Y pairs, which is 16
		/// bytes after the two counts.
		/// </summary>
		public static PointSet ReadPoints(ToolkitModules.FileHandle reader, uint size)
		{
			int Length = reader.ReadInt32();
			int Count = reader.ReadInt32();
			if (Count < 0 || Count > Length)
				throw new System.IO.InvalidDataException("Invalid point count in point list.");

			PointSet res = new PointSet(Length);
			res.lMaxPoints = Length;
			// Needed because the constructor set lPoints to Length, not to the stored count.
			res.lPoints = Count;

			var Buffer = res.ptPoint;
			for (var i = 0; i < res.lPoints; ++i)
			{
				Buffer[i].X = reader.ReadInt32();
				Buffer[i].Y = reader.ReadInt32();
			}
			return res;
		}

		public static void WritePoints(PointSet points, ToolkitModules.FileHandle writer)
		{			  
			writer.WriteInt32((points.lMaxPoints));
			writer.WriteInt32((points.lPoints));

			//Buffer has same point coordinates as ptPoint
            global::ImageGear.Core.ImGearPoint[] Buffer = (global::ImageGear.Core.ImGearPoint[])points.ptPoint;

			for (int i = 0; i < points.lPoints; i ++)
			{
				writer.WriteInt32((Buffer[i].X));
				writer.WriteInt32((Buffer[i].Y));
			}
		}

		public override void Save(ToolkitModules.FileHandle writer)
		{
			WritePoints(this, writer);
		}
	}

	/// <summary>
	/// Stores an integer as decimal text followed by a zero byte, unlike IntegerAnnotation, which
	/// uses a binary Int32.
	/// </summary>
	internal class TextIntegerAnnotation : PageCoordinates.ArchiveData
	{	
		public const int SizeOfData = 10;	//sizeof(lSize)+sizeof(values)+1
		public int Value = -1;
		public TextIntegerAnnotation(){}

		public TextIntegerAnnotation(int value)
		{
			Value = value;
		}

		public static TextIntegerAnnotation Read(ToolkitModules.FileHandle reader, uint size)
		{
			TextIntegerAnnotation res = new TextIntegerAnnotation();

			// Reads at most SizeOfData bytes even if the record is larger.
			int NumBytes = Math.Min(SizeOfData, (int)size);
			byte[] RawData = reader.ReadBytes(NumBytes);
            string HexString;

			int ii;
			// ii ends at the first zero byte, or at NumBytes if there is none; for the bytes "42"
			// followed by a zero, ii is 2.
			for(ii=0; ii<NumBytes; ii++ )
				if (RawData[ii] == 0)
					break;

            HexString = TextBytes.ByteEncoding.GetString(ii, RawData, 0);
			// Convert.ToInt32 throws FormatException on non-digit text and OverflowException
			// outside the Int32 range; empty text gives 0.
			if (HexString.Length > 0)
				res.Value = System.Convert.ToInt32(HexString, 10);
			else
				res.Value = 0;

			return res;
		}
		public override void Save(ToolkitModules.FileHandle writer)
		{
			byte[] HexString = this.ToBytes();
			writer.WriteBytes(HexString);
		}

		/// <summary>
		/// For example, 42 becomes the three bytes '4', '2', zero.
		/// </summary>
		public override byte[] ToBytes()
		{
            string Out;

            Out = Value.ToString();
            return TextBytes.ByteEncoding.GetBytes(Out + "\0" );
		}
	}

  	
	internal class StringAnnotation : PageCoordinates.ArchiveData
	{	
		public string Value = "";
		public StringAnnotation(){}
		public StringAnnotation(string text)
		{
			Value = "";
			Value = text;
		}

		/// <summary>
		/// Consumes all size bytes, but keeps only the text before the first zero byte.
		/// </summary>
		public static StringAnnotation Read(ToolkitModules.FileHandle reader, uint size)
		{
			StringAnnotation res = new StringAnnotation();

			int NumBytes = (int)size;
			byte[] Name = reader.ReadBytes(NumBytes);

			int ii;
			for(ii=0; ii<NumBytes; ii++ )
				if (Name[ii] == 0)
					break;

            res.Value = TextBytes.ByteEncoding.GetString(ii, Name, 0);

			return res;
		}

		public override void Save(ToolkitModules.FileHandle writer)
		{
			byte[] HexString = this.ToBytes();
			writer.WriteBytes(HexString);
		}

		/// <summary>
		/// Appends the zero terminator, so "abc" is saved as four bytes; a null Value yields just
		/// the terminator.
		/// </summary>
		public override byte[] ToBytes()
		{
            string Out;

            Out = Value;
            return TextBytes.ByteEncoding.GetBytes(Out + "\0");
		}
	}


	internal class IntegerAnnotation : PageCoordinates.ArchiveData
	{
		public const int SizeOfData = 10;	//sizeof(lSize)+sizeof(values)+1
		public int Value = -1;
		public IntegerAnnotation(){}

		public IntegerAnnotation(int value)
		{
			Value = value;
		}

		/// <summary>
		/// When the record is shorter than four bytes, nothing is read and Value becomes 0.
		/// </summary>
		public static IntegerAnnotation Read(ToolkitModules.FileHandle reader, uint size)
		{
			IntegerAnnotation res = new IntegerAnnotation();

			int NumBytes = System.Math.Min(SizeOfData, (int)size);

			if (NumBytes >= sizeof(int))
				res.Value = reader.ReadInt32();
			else
				res.Value = 0;

			return res;
		}

		public override void Save(ToolkitModules.FileHandle writer)
		{			
			byte[] HexString = this.ToBytes();
			writer.WriteBytes(HexString);
		}

		/// <summary>
		/// Always returns a SizeOfData-byte array: the Int32 is written at its start through
		/// OutBuff, and the remaining bytes stay zero from allocation.
		/// </summary>
		public override byte[] ToBytes()
		{			
			byte[] HexString;
			ToolkitModules.FileHandle OutBuff;

			HexString = new byte[SizeOfData];
			OutBuff = ToolkitModules.FileHandle.FromBytes(HexString);
			OutBuff.WriteInt32(Value);
			return HexString;
		}

	}
    
	/// <summary>
	/// Keeps the record bytes exactly as read; Text interprets them as a string only on demand.
	/// </summary>
	internal class BinaryAnnotation : PageCoordinates.ArchiveData
	{
		public byte[] RawData;

		public BinaryAnnotation(){}
		public BinaryAnnotation(string text)
		{			
			RawData = TextBytes.ByteEncoding.GetBytes(text);
		}

		public static BinaryAnnotation Read(ToolkitModules.FileHandle reader, uint size)
		{
			BinaryAnnotation res = new BinaryAnnotation();

			res.RawData = reader.ReadBytes((int)size);

			return res;
		}
		/// <summary>
		/// The getter returns null when no data is held and stops at the first zero byte; the
		/// setter ignores null and writes no terminator.
		/// </summary>
		public string Text
		{
			get
			{
				string res = null;

				if (RawData != null)
				{
					int ii;
					for(ii=0; ii<RawData.Length; ii++ )
						if (RawData[ii] == 0)
							break;                    
					res = TextBytes.ByteEncoding.GetString(ii, RawData, 0);	
				}
                return res;
			}
			set
			{
				if (value != null)
					RawData = TextBytes.ByteEncoding.GetBytes(value);
			}
		}

		public override void Save(ToolkitModules.FileHandle writer)
		{
			byte[] HexString = this.ToBytes();
			writer.WriteBytes(HexString);
		}
		/// <summary>
		/// Returns the held array itself, so a later change to RawData's contents also changes what
		/// is saved.
		/// </summary>
		public override byte[] ToBytes()
		{
			return RawData;
		}
	}

	/// <summary>
	/// A fixed-size record with no count fields: seven ints, four reserved ints and exactly two
	/// points, which is 60 bytes.
	/// </summary>
	internal class LineAnnotation : PageCoordinates.ArchiveData
	{
		public const int SizeReserved = 4; 
		public const int SizePoints = 2;

		public int lAspectNumeratorX;
		public int lAspectDenominatorX;
		public int lAspectNumeratorY;
		public int lAspectDenominatorY;
		public int lEndLineLength1;
		public int lEndLineLength2;
		public int lPrecision;
		public int[] lReserved;
        public global::ImageGear.Core.ImGearPoint[] ptPoint;
		
		/// <summary>
		/// Both arrays must exist before Read, which writes into them by index.
		/// </summary>
		public LineAnnotation()
		{
			lReserved = new int[SizeReserved];
            ptPoint = new global::ImageGear.Core.ImGearPoint[SizePoints];
		}

		public static LineAnnotation Read(ToolkitModules.FileHandle reader, uint size)
		{
			LineAnnotation res;
			int i;

			res = new LineAnnotation();

			res.lAspectNumeratorX = reader.ReadInt32();
			res.lAspectDenominatorX = reader.ReadInt32();
			res.lAspectNumeratorY = reader.ReadInt32();
			res.lAspectDenominatorY = reader.ReadInt32();
			res.lEndLineLength1 = reader.ReadInt32();
			res.lEndLineLength2 = reader.ReadInt32();
			res.lPrecision = reader.ReadInt32();
			for (i = 0; i < SizeReserved; i ++)
				res.lReserved[i] = reader.ReadInt32();

            global::ImageGear.Core.ImGearPoint[] Buffer = res.ptPoint;
			for (i = 0; i < SizePoints; i++)      
			{
				Buffer[i].X = reader.ReadInt32();
				Buffer[i].Y = reader.ReadInt32();
			}

			return res;
		}

		/// <summary>
		/// Writes fields in the same order Read consumes them; reordering either method breaks
		/// files written by the other.
		/// </summary>
		public static void Write(LineAnnotation line, ToolkitModules.FileHandle writer)
		{			
			int i;

			writer.WriteInt32((line.lAspectNumeratorX));
			writer.WriteInt32((line.lAspectDenominatorX));
			writer.WriteInt32((line.lAspectNumeratorY));
			writer.WriteInt32((line.lAspectDenominatorY));
			writer.WriteInt32((line.lEndLineLength1));
			writer.WriteInt32((line.lEndLineLength2));
			writer.WriteInt32((line.lPrecision));
			for (i = 0; i < SizeReserved; i ++)
				writer.WriteInt32((line.lReserved[i]));

            global::ImageGear.Core.ImGearPoint[] Buffer = line.ptPoint;
			for (i = 0; i < SizePoints; i ++)
			{
				writer.WriteInt32((Buffer[i].X));
				writer.WriteInt32((Buffer[i].Y));
			}
            
		}

		public override void Save(ToolkitModules.FileHandle writer)
		{
			Write(this, writer);
		}
	}
}
