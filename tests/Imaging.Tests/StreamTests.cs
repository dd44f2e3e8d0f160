using System;
using System.IO;
using FormatCapabilities;
using ImageDataDescriptors;
using ToolkitModules;
using Xunit;

namespace Imaging.Tests
{
	// Buffered reading of streams, with read-ahead for streams that can't seek.
	public class StreamTests
	{
		// A stream that hands out its bytes once, front to back, as a network stream would.
		sealed class ForwardOnlyStream : MemoryStream
		{
			public ForwardOnlyStream(byte[] data) : base(data) { }
			public override bool CanSeek { get { return false; } }
		}

		static byte[] Data(int length)
		{
			byte[] data = new byte[length];
			for (int i = 0; i < length; i++)
				data[i] = (byte)(i * 7 + i / 251);
			return data;
		}

		[Fact]
		public void ForwardOnlyStreamIsReadAheadAndCanBeSeekedBack()
		{
			byte[] data = Data(3 * 1024 * 1024 + 17);
			using (FileHandle file = FileHandle.Create(new ForwardOnlyStream(data), ByteOrder.BIG_ENDIAN, true))
			{
				Assert.IsType<ReadAheadStream>(file);
				Assert.Equal((data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3], file.ReadInt32());
				file.Seek(2 * 1024 * 1024, StreamPosition.BEGIN);
				Assert.Equal(data[2 * 1024 * 1024], file.ReadByte());
				file.Seek(10, StreamPosition.BEGIN);
				Assert.Equal(new[] { data[10], data[11], data[12] }, file.ReadBytes(3));
				Assert.Equal(data.Length, file.Length);
				Assert.True(file.CanReachPosition(data.Length - 1));
				Assert.False(file.CanReachPosition(data.Length + 1));
				file.Seek(-1, StreamPosition.END);
				Assert.Equal(data[data.Length - 1], file.ReadByte());
			}
		}

		[Fact]
		public void ByteOrderDecidesHowNumbersAreReadAndWritten()
		{
			FileHandle file = FileHandle.CreateEmptyMemory();
			file.Order = ByteOrder.LITTLE_ENDIAN;
			file.WriteInt32(0x01020304);
			file.Order = ByteOrder.BIG_ENDIAN;
			file.WriteInt16(0x0506);
			file.Seek(0, StreamPosition.BEGIN);
			Assert.Equal(new byte[] { 4, 3, 2, 1, 5, 6 }, file.ReadBytes(6));
		}

		[Fact]
		public void ReadingPastTheEndFails()
		{
			using (FileHandle file = FileHandle.Create(new ForwardOnlyStream(Data(10)), ByteOrder.BIG_ENDIAN, true))
			{
				file.ReadBytes(8);
				Assert.ThrowsAny<Exception>(() => file.ReadInt32());
			}
		}
	}
}
