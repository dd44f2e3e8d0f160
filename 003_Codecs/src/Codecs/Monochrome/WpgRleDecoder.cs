/*
 * Decodes one row of run-length data. It fills runs, copies literal bytes, or stops at a repeat
 * code and returns through repeatCount how many times the row readers should copy the previous
 * row.
 */
using System;
using ImageGear.Core;
using ToolkitModules;

namespace Codecs.Monochrome
{
	internal sealed class WpgRleDecoder : CompressionDecoder
	{
		public WpgRleDecoder()
		{
		}

		/// <summary>
		/// High bit set: the low 7 bits are the run length and the next byte is the value; a length
		/// of 0 takes the count from the next byte and fills with 255. High bit clear: copy that
		/// many literal bytes, or if 0, read repeatCount and return. RunSpace clips writes to the
		/// buffer, and literal bytes that do not fit are read and discarded.
		/// </summary>
		public void Decode(FileHandle stream, byte[] buffer, int offset, int count, ref int repeatCount)
		{
			repeatCount = 0;
			int num = 0;
			int total = 0;
			while (total < count)
			{
				byte b = stream.ReadByte();
				int num2;
				if ((b & 128) > 0)
				{
					num2 = b & 127;
					byte val;
					if (num2 > 0)
					{
						val = stream.ReadByte();
					}
					else
					{
						num2 = stream.ReadByte() & 255;
						val = 255;
					}
					App.Imaging.ArrayHelper.Fill(buffer, num + offset, RunSpace(buffer, num + offset, num2), val);
					num += num2;
				}
				else
				{
					num2 = b & 127;
					if (num2 <= 0)
					{
						repeatCount = stream.ReadByte() & 255;
						return;
					}
					int fit = RunSpace(buffer, num + offset, num2);
					stream.ReadFully(buffer, num + offset, fit);
					for (int i = fit; i < num2; i++)
					{
						stream.ReadByte();
					}
					num += num2;
				}
				total += num2;
			}
		}

		private static int RunSpace(byte[] buffer, int position, int length)
		{
			return Math.Max(0, Math.Min(length, buffer.Length - position));
		}

		public override void Decode(FileHandle stream, byte[] buffer, int offset, int count)
		{
		}
	}
}
