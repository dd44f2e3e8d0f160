using System;
using ToolkitModules;

namespace AfpPtoca
{
	/// <summary>
	/// Packs the bytes of a CUT row: a packet byte with the high bit set repeats the next byte
	/// (low seven bits) times; a packet byte without it is followed by that many literal bytes. A
	/// zero packet byte ends a row and is written by the caller.
	/// </summary>
	internal sealed class RunLengthEncoder : CompressionEncoder
	{
		/// <summary>
		/// What the coder writes around the packets.
		/// </summary>
		public enum EncoderMode
		{
			/// <summary>
			/// Packets only: no row length and no end-of-row mark.
			/// </summary>
			RAW = 0
		}

		private const Int32 MaxPacket = 127;

		public RunLengthEncoder(EncoderMode mode)
		{
		}

		/// <summary>
		/// Writes count bytes of data from offset as packets. Runs of three or more equal bytes
		/// become repeat packets; the bytes between them go out as literal packets.
		/// </summary>
		public override void Encode(FileHandle stream, Byte[] data, Int32 offset, Int32 count)
		{
			Int32 position = offset;
			Int32 end = offset + count;
			Int32 literalStart = position;

			while (position < end)
			{
				Int32 run = 1;
				while (position + run < end && run < MaxPacket && data[position + run] == data[position])
				{
					run++;
				}

				if (run >= 3)
				{
					WriteLiterals(stream, data, literalStart, position - literalStart);
					stream.WriteByte((Byte)(0x80 | run));
					stream.WriteByte(data[position]);
					position += run;
					literalStart = position;
				}
				else
				{
					position += run;
				}
			}
			WriteLiterals(stream, data, literalStart, end - literalStart);
		}

		private void WriteLiterals(FileHandle stream, Byte[] data, Int32 offset, Int32 count)
		{
			while (count > 0)
			{
				Int32 packet = Math.Min(count, MaxPacket);
				stream.WriteByte((Byte)packet);
				stream.Write(data, offset, packet);
				offset += packet;
				count -= packet;
			}
		}
	}
}
