using System;
using System.IO;
using System.IO.Compression;
using ToolkitModules;

namespace App.Compression
{
	/// <summary>
	/// Inflates deflate data a piece at a time, for a reader that decodes rows of several
	/// compressed channels in turn from one file. Each channel keeps its own InflateState; the
	/// compressed bytes are pulled through the state's read callback from where that channel
	/// stopped, and System.IO.Compression.DeflateStream does the decoding.
	/// </summary>
	internal static class Inflater
	{
		/// <summary>
		/// Where a state stands: before a zlib header, or inside the deflate data.
		/// </summary>
		internal enum InflateMode
		{
			Header,
			Inflating
		}

		/// <summary>
		/// The window size of a zlib stream, as a power of two (8 to 15).
		/// </summary>
		internal enum InflateCode
		{
		}

		/// <summary>
		/// Reads up to count compressed bytes into buffer at offset; returns how many were read,
		/// 0 at the end of the input.
		/// </summary>
		internal delegate int DataReadCallback(ref InflateState state, byte[] buffer, int offset, long count);

		/// <summary>
		/// The decoding state of one deflate stream.
		/// </summary>
		internal sealed class InflateState
		{
			public InflateMode nMode;
			/// <summary>The file the compressed bytes are read from.</summary>
			public FileHandle iob;
			/// <summary>The most compressed bytes read at a time.</summary>
			public long dwChunkBufSize;
			public DataReadCallback pfnDflDataRead;
			/// <summary>True once the input has no more bytes.</summary>
			public bool bIsEOD;
			internal long inputPosition;
			internal DeflateStream decoder;
			internal byte[] output;
			internal int outputStart;
			internal int outputCount;

			/// <summary>
			/// Forgets the stream: header expected next, nothing pending.
			/// </summary>
			public void Reset()
			{
				nMode = InflateMode.Header;
				iob = null;
				dwChunkBufSize = 0;
				pfnDflDataRead = null;
				bIsEOD = false;
				inputPosition = 0;
				if (decoder != null)
				{
					decoder.Dispose();
				}
				decoder = null;
				output = null;
				outputStart = 0;
				outputCount = 0;
			}
		}

		/// <summary>
		/// Starts decoding the deflate data at the file's position (after the zlib header); any
		/// window size up to 32K is decoded. Returns 0, or 1 when the state has no read callback or
		/// a preset dictionary is asked for.
		/// </summary>
		public static int Initialize(ref InflateState state, FileHandle source, InflateMode mode, int flags, InflateCode windowBits, int outputSize, int dictionaryLength)
		{
			if (state.pfnDflDataRead == null || dictionaryLength != 0)
			{
				return 1;
			}
			state.iob = source;
			state.nMode = mode;
			state.inputPosition = source.Position;
			state.output = new byte[Math.Max(outputSize, 1)];
			state.outputStart = 0;
			state.outputCount = 0;
			state.decoder = new DeflateStream(new CallbackStream(state), CompressionMode.Decompress);
			return 0;
		}

		/// <summary>
		/// Decodes until at least wanted bytes are pending or the deflate data ends (the state then
		/// expects a header again); available is set to the bytes pending. The file is left after
		/// the compressed bytes taken so far. Returns 0, or 1 for data that cannot be decoded.
		/// </summary>
		public static int Inflate(ref InflateState state, int wanted, ref long available)
		{
			int result = 0;
			if (state.outputStart > 0)
			{
				Array.Copy(state.output, state.outputStart, state.output, 0, state.outputCount);
				state.outputStart = 0;
			}
			if (state.output == null || state.output.Length < wanted)
			{
				byte[] larger = new byte[wanted];
				if (state.output != null)
				{
					Array.Copy(state.output, 0, larger, 0, state.outputCount);
				}
				state.output = larger;
			}
			while (state.decoder != null && state.outputCount < wanted)
			{
				int read;
				try
				{
					read = state.decoder.Read(state.output, state.outputCount, state.output.Length - state.outputCount);
				}
				catch (InvalidDataException)
				{
					read = 0;
					result = 1;
				}
				if (read <= 0)
				{
					state.decoder.Dispose();
					state.decoder = null;
					state.nMode = InflateMode.Header;
					break;
				}
				state.outputCount += read;
			}
			if (state.iob != null)
			{
				state.iob.Position = state.inputPosition;
			}
			available = state.outputCount;
			return result;
		}

		/// <summary>
		/// Moves count pending bytes into target at offset. Returns 0, or 1 when fewer were
		/// pending (those are moved).
		/// </summary>
		public static int ReadOutput(ref InflateState state, byte[] target, long offset, long count)
		{
			int moved = (int)Math.Min(count, state.outputCount);
			if (moved > 0)
			{
				Array.Copy(state.output, state.outputStart, target, offset, moved);
				state.outputStart += moved;
				state.outputCount -= moved;
			}
			return moved < count ? 1 : 0;
		}

		/// <summary>
		/// The compressed input as a stream, read through the state's callback from where the
		/// state's last read ended.
		/// </summary>
		private sealed class CallbackStream : Stream
		{
			private readonly InflateState state;

			public CallbackStream(InflateState state)
			{
				this.state = state;
			}

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return false; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				if (state.bIsEOD)
				{
					return 0;
				}
				InflateState current = state;
				long wanted = state.dwChunkBufSize > 0 ? Math.Min(count, state.dwChunkBufSize) : count;
				state.iob.Position = state.inputPosition;
				int read = state.pfnDflDataRead(ref current, buffer, offset, wanted);
				if (read <= 0)
				{
					state.bIsEOD = true;
					return 0;
				}
				state.inputPosition += read;
				return read;
			}

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}
		}
	}
}
