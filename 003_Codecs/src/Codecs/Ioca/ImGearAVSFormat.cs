/*
 * Compresses and decompresses image data with a byte-oriented run-length scheme and frames it into
 * segments. RleEncoder and RleDecoder use 128 as an escape: any other byte is a literal, 128,0 is
 * a literal 128, and 128,n,v is n+1 copies of v. Both keep a pending run in _save_info between
 * calls, so data can arrive in slices, but calls must stay in order on one instance. BlockStream
 * wraps each buffered segment (0xFE 0x92, a two-byte big-endian length, then the data) in an
 * eight-byte field introducer and reads such fields back. LiteralStream writes and reads bare
 * segments. When flushed with the end flag, both streams append 0x93 0x00 0x71 0x00.
 */
using System;
using System.IO;
using ImageGear.Core;
using ImageGear.Formats;
using ImageDataDescriptors;
using ToolkitModules;

namespace Codecs.Ioca
{
	internal sealed class RleEncoder : CompressionEncoder
	{
		/// <summary>
		/// A run held open between Encode calls: rle_info 128 marks it pending, and count is how
		/// many copies of val are consumed but not yet written.
		/// </summary>
		private struct RleState
		{
			public byte rle_info;
			public int count;
			public byte val;
		}
		private RleState		_save_info;

		public RleEncoder()
		{
			_save_info.rle_info = 0;
		}

		public override void Encode(FileHandle stream, byte[] data, int offset, int count)
		{
			int position = offset;
			int remaining = count;
			int carried = 0;

			// A run left open by the previous call is either continued or written out.
			if(_save_info.rle_info == 128)
			{
				// The open run is extended only if the new data starts with the same byte and the
				// run is below 255. carried then joins the loop's first run, so the run is not
				// emitted in two pieces. Otherwise the open run is written now, in the same three
				// forms used below.
				if(remaining > 0 && _save_info.val == data[position] && _save_info.count < 255)
				{
					carried = _save_info.count;
				}
				else if(_save_info.count > 1)
				{
					stream.WriteByte(128);
					stream.WriteByte((byte)(_save_info.count - 1));
					stream.WriteByte(_save_info.val);
				}
				else if(_save_info.val == 128)
				{
					stream.WriteByte(128);
					stream.WriteByte(0);
				}
				else
				{
					stream.WriteByte(_save_info.val);
				}
				_save_info.rle_info = 0;
			}

			while(remaining > 0)
			{
				int run = 1;
				// The cap on run + carried keeps a run at 256 bytes at most, so the written count
				// (total - 1 = 255) still fits in one byte.
				while(run < remaining && run + carried < 256 && data[position + run] == data[position])
					run++;

				// Example with nothing carried: data 5,5,5,7 writes 128,2,5 for the three fives.
				// The lone 7 reaches the end of the data, so it is kept open with count 1 and not
				// written yet.
				if(run == remaining && run + carried < 256)
				{
					// The run reaches the end of the data; keep it open for the next call.
					_save_info.rle_info = 128;
					_save_info.count = run + carried;
					_save_info.val = data[position];
					remaining = 0;
				}
				else
				{
					int total = run + carried;
					if(total > 2)
					{
						stream.WriteByte(128);
						stream.WriteByte((byte)(total - 1));
						stream.WriteByte(data[position]);
					}
					else if(total == 2)
					{
						if(data[position] == 128)
						{
							stream.WriteByte(128);
							stream.WriteByte(1);
							stream.WriteByte(data[position]);
						}
						else
						{
							stream.WriteByte(data[position]);
							stream.WriteByte(data[position]);
						}
					}
					else if(data[position] == 128)
					{
						stream.WriteByte(128);
						stream.WriteByte(0);
					}
					else
					{
						stream.WriteByte(data[position]);
					}
					remaining -= run;
					position += run;
				}
				// carried applies only to the first run of the call.
				carried = 0;
			}
		}
	}

	internal sealed class BlockStream : CompressedStream
	{
		private const ImGearErrorCodes SegmentNotFoundError = ImGearErrorCodes.DATA_STREAM_INCOMPLETE;

		/// <summary>
		/// When writing, block_size is both the capacity of write_buffer and the fill level at
		/// which Write flushes. When reading, read_pos counts bytes consumed in the current field,
		/// and remaining_bytes_in_strip is that field's size after its introducer.
		/// </summary>
		private ushort	block_size;
		private int		read_pos;
		private int		write_pos;
		private ushort	segment_size;
		private ushort	remaining_bytes_in_strip;
		private byte[]	write_buffer;
		private long	block_count;
		private ImGearRasterPage    _Page;
		private FileHandle _File;
		private ImGearCompressions  _Compression;

		public BlockStream(Stream stream, ByteOrder mode, bool bPacket, ushort initialBlockSize, ushort remainingBytesInStrip) :
			base(stream, mode, bPacket)
		{
			write_pos = 0;
			read_pos = 0;
			block_size = initialBlockSize;
			segment_size = block_size;
			remaining_bytes_in_strip = remainingBytesInStrip;
			write_buffer = new byte[block_size];
			block_count = 0;
		}

		public BlockStream(Stream stream, ByteOrder mode, bool bPacket, ushort initialBlockSize, ImGearRasterPage page, FileHandle file, ImGearCompressions compression) :
			base(stream, mode, bPacket)
		{
			read_pos = 0;
			write_pos = 0;
			block_size = initialBlockSize;
			segment_size = block_size;
			write_buffer = new byte[block_size];
			block_count = 0;
			_Page = page;
			_Compression = compression;
			_File = file;
		}

		/// <summary>
		/// Moves to the next field once read_pos has used up the current one. It reads a big-endian
		/// length, subtracts the eight introducer bytes and skips the six bytes after the length; a
		/// length of 112 leaves 104.
		/// </summary>
		private void ReadBlock()
		{
			if(read_pos != remaining_bytes_in_strip)
				return;

			read_pos = 0;
			byte hi = (byte) BaseStream.ReadByte();
			byte lo = (byte) BaseStream.ReadByte();
			remaining_bytes_in_strip = (ushort) (((hi << 8) | lo) - 8);
			byte[] introducer = new byte[6];
			BaseStream.Read(introducer, 0, 6);
		}

		/// <summary>
		/// A segment-header byte counts toward read_pos only once write_pos is nonzero. Each
		/// counted byte may finish the field, so ReadBlock is checked after every one.
		/// </summary>
		private void CountHeaderByte()
		{
			if(write_pos != 0)
				read_pos++;
			ReadBlock();
		}

		public override byte ReadByte()
		{
			if(read_pos == remaining_bytes_in_strip)
				ReadBlock();

			// A new segment header is read before the first data byte and whenever the current
			// segment's length is used up.
			if(write_pos == segment_size || write_pos == 0)
			{
				byte marker = 0;
				byte type = 0;
				// Scans for the 0xFE 0x92 marker and also stops at end of stream. If the scan ends
				// without the marker, ThrowError reports DATA_STREAM_INCOMPLETE.
				while(true)
				{
					marker = (byte) BaseStream.ReadByte();
					CountHeaderByte();
					if(marker == 0xFE)
						type = (byte) BaseStream.ReadByte();
					CountHeaderByte();
					if(BaseStream.Length <= BaseStream.Position)
						break;
					if(marker == 0xFE && type == 0x92)
						break;
				}
				if(marker != 0xFE || type != 0x92)
					ImGearException.ThrowError(SegmentNotFoundError, EncodedStrings.StringTableFirst.GetString(1263514857));

				byte hi = (byte) BaseStream.ReadByte();
				CountHeaderByte();
				byte lo = (byte) BaseStream.ReadByte();
				CountHeaderByte();
				write_pos = 0;
				segment_size = (ushort) ((hi << 8) | lo);
			}

			write_pos++;
			read_pos++;
			// ReadByte returns -1 at end of stream, which becomes EndOfStreamException rather than
			// a 0xFF byte.
			int value = BaseStream.ReadByte();
			if(value == -1)
				throw new EndOfStreamException();
			return (byte) value;
		}

		public void FlushBlock(bool endFlag)
		{
			Stream stream = BaseStream;
			// The length counts 8 introducer bytes, 4 segment-header bytes and the data. For
			// example, 100 data bytes give 112, or 135 on the first block, plus 4 when the end
			// bytes follow.
			ushort fieldLength = (ushort) (block_count == 0 ? write_pos + 35 : write_pos + 12);
			if(endFlag)
				fieldLength += 4;
			stream.WriteByte((byte) (fieldLength >> 8));
			stream.WriteByte((byte) (fieldLength & 0xFF));

			uint fieldId = 0xD3EEFB00;
			byte[] header = new byte[4];
			header[0] = (byte) (fieldId >> 24);
			header[1] = (byte) (fieldId >> 16);
			header[2] = (byte) (fieldId >> 8);
			header[3] = (byte) fieldId;
			stream.Write(header, 0, 4);
			stream.WriteByte(0);
			stream.WriteByte(0);

			// The file header is written only once, between the first field's introducer and its
			// segment.
			if(block_count == 0)
				IocaFormat.WriteFileHeader(_Page, _File, _Compression);

			stream.WriteByte(0xFE);
			stream.WriteByte(0x92);
			stream.WriteByte((byte) (write_pos >> 8));
			stream.WriteByte((byte) (write_pos & 0xFF));
			stream.Write(write_buffer, 0, write_pos);
			write_pos = 0;
			read_pos = 0;
			block_count++;

			if(endFlag)
			{
				stream.WriteByte(0x93);
				stream.WriteByte(0);
				stream.WriteByte(0x71);
				stream.WriteByte(0);
			}
		}

		public void FinishBlock()
		{
			FlushBlock(false);
		}

		/// <summary>
		/// Flushing happens only when the buffer is already full, before the copy. length must fit
		/// in the space left in write_buffer, or Array.Copy throws ArgumentException.
		/// </summary>
		public override void Write(byte[] bytes, int offset, int length)
		{
			if(write_pos == block_size)
				FinishBlock();
			Array.Copy(bytes, offset, write_buffer, write_pos, length);
			write_pos += length;
		}
	}

	internal sealed class RleDecoder : CompressionDecoder
	{
		private struct RleState
		{
			public byte rle_info;
			public int count;
			public byte val;
		}
		/// <summary>
		/// rle_info 128 marks a run whose remaining count copies of val did not fit in the previous
		/// buffer.
		/// </summary>
		private RleState		_save_info;

		public RleDecoder()
		{
		}

		public override void Decode(FileHandle stream, byte[] buffer, int offset, int count)
		{
			int remaining = count;
			int position = offset;

			// Continue a run that did not fit into the previous call.
			if(_save_info.rle_info == 128)
			{
				// A pending run longer than count fills the whole range and stays pending;
				// otherwise it ends here and decoding continues after it. Example: 10 pending with
				// count 4 fills 4 bytes and leaves 6.
				if(_save_info.count > count)
				{
					App.Imaging.ArrayHelper.Fill(buffer, position, count, _save_info.val);
					remaining = 0;
					_save_info.count -= count;
				}
				else
				{
					App.Imaging.ArrayHelper.Fill(buffer, position, _save_info.count, _save_info.val);
					remaining -= _save_info.count;
					_save_info.rle_info = 0;
					position += _save_info.count;
				}
			}

			while(remaining > 0)
			{
				// If input runs out, the method returns early and leaves the rest of the range
				// unchanged.
				if(stream.Position >= stream.Length)
					return;
				byte code = stream.ReadByte();
				if(code != 128)
				{
					remaining--;
					buffer[position++] = code;
					continue;
				}

				if(stream.Position >= stream.Length)
					return;
				byte repeat = stream.ReadByte();
				if(repeat == 0)
				{
					remaining--;
					buffer[position++] = 128;
					continue;
				}

				if(stream.Position >= stream.Length)
					return;
				byte value = stream.ReadByte();
				// A count byte n means n+1 copies, so one run covers 2 to 256 bytes.
				int runLength = repeat + 1;
				if(remaining >= runLength)
				{
					remaining -= runLength;
					App.Imaging.ArrayHelper.Fill(buffer, position, runLength, value);
					position += runLength;
				}
				else
				{
					// The part of the run beyond this call's range is saved. For example, a run of
					// 6 with 4 bytes left fills 4 and keeps 2 pending.
					_save_info.rle_info = 128;
					_save_info.count = runLength - remaining;
					_save_info.val = value;
					App.Imaging.ArrayHelper.Fill(buffer, position, remaining, value);
					position += remaining;
					remaining = 0;
				}
			}
		}
	}

	internal sealed class LiteralStream : CompressedStream
	{
		private ushort block_size;
		private int write_pos;
		private int segment_size;
		private byte[] write_buffer;

		public LiteralStream(Stream stream, ByteOrder mode, bool bPacket, ushort initialBlockSize) :
			base(stream, mode, bPacket)
		{
			write_pos = 0;
			block_size = initialBlockSize;
			segment_size = block_size;
			write_buffer = new byte[block_size];
		}

		public override byte ReadByte()
		{
			// At a segment boundary, two marker bytes are skipped without checking, and the next
			// two give the segment length.
			if(write_pos == segment_size || write_pos == 0)
			{
				BaseStream.ReadByte();
				BaseStream.ReadByte();
				byte hi = (byte) BaseStream.ReadByte();
				byte lo = (byte) BaseStream.ReadByte();
				segment_size = (hi << 8) | lo;
				write_pos = 0;
			}
			// Once more than block_size bytes have come from one segment, four bytes are skipped
			// and the count restarts; their length is not used.
			if(write_pos > block_size)
			{
				BaseStream.ReadByte();
				BaseStream.ReadByte();
				BaseStream.ReadByte();
				BaseStream.ReadByte();
				write_pos = 0;
			}
			write_pos++;
			int value = BaseStream.ReadByte();
			if(value == -1)
				throw new EndOfStreamException();
			return (byte) value;
		}

		/// <summary>
		/// Unlike BlockStream, segments are written with no field introducer.
		/// </summary>
		public void FlushBlock(bool endFlag)
		{
			BaseStream.WriteByte(0xFE);
			BaseStream.WriteByte(0x92);
			BaseStream.WriteByte((byte) (write_pos >> 8));
			BaseStream.WriteByte((byte) (write_pos & 0xFF));
			BaseStream.Write(write_buffer, 0, write_pos);
			write_pos = 0;
			if(!endFlag)
				return;
			BaseStream.WriteByte(0x93);
			BaseStream.WriteByte(0);
			BaseStream.WriteByte(0x71);
			BaseStream.WriteByte(0);
		}

		public override void Write(byte[] bytes, int offset, int length)
		{
			// A full buffer is written out as a segment before new bytes are copied in; no end
			// bytes are added here.
			if(write_pos == block_size)
			{
				BaseStream.WriteByte(0xFE);
				BaseStream.WriteByte(0x92);
				BaseStream.WriteByte((byte) (write_pos >> 8));
				BaseStream.WriteByte((byte) (write_pos & 0xFF));
				BaseStream.Write(write_buffer, 0, write_pos);
				write_pos = 0;
			}
			Array.Copy(bytes, offset, write_buffer, write_pos, length);
			write_pos += length;
		}
	}
}
