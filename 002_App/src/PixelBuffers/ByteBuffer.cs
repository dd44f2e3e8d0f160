using System;

namespace PixelBuffers {
	/// <summary>
	/// Represents the solid byte array
	/// </summary>
	internal sealed class ByteBuffer : App.Imaging.Buffers.RowCodec {
		private byte[] line;											// Byte array line
		private int width;												// Byte line width
		private int count;												// Attached row count
		private App.Flags.ColumnCodec codec;							// Color depth translator
		private ImageGear.Core.ImGearArrayRef target = default(ImageGear.Core.ImGearArrayRef);		// Target line

		/// <summary>
		/// Creates new byte array line with specified width
		/// </summary>
		/// <param name="width">Byte array line width</param>
		public ByteBuffer(int width) {
			this.width = width;
		}

		/// <summary>
		/// Creates new byte array line with specified width and depth translator
		/// </summary>
		/// <param name="codec">Depth translator</param>
		public ByteBuffer(App.Flags.ColumnCodec codec) {
			// With a codec, the line width is the codec's length.
			this.width = (this.codec = codec).Length;
		}

		/// <summary>
		/// Returns solid line
		/// </summary>
		public override ImageGear.Core.ImGearArrayRef ArrayRef {
			get { return new ImageGear.Core.ImGearArrayRef(this.line); }
		}

		/// <summary>
		/// Prepares the byte line object to operating with target source
		/// </summary>
		/// <param name="target">Source array</param>
		/// <param name="count">Number of lines to process</param>
		public override void Attach(ImageGear.Core.ImGearArrayRef target, int count) {
			// The line only grows and is reused; after a larger earlier call it holds more than
			// width * count elements.
			if (this.line == null || this.width * count > this.line.Length) {
				this.line = new byte[this.width * count];
			}

			this.target = target;
			this.count = count;
		}

		/// <summary>
		/// Copies the content of byte interleaved array to source
		/// </summary>
		public override void Encode() {
			// The attached content must be an int[]; the cast throws otherwise.
			int[] content = (int[])(object)this.target.Content;
			int offset = this.target.Offset;
			int index = 0;

			if (this.codec != null) {
				// The codec gets the attached row count.
				this.codec.Encode(this.line, index, content, offset, this.count);
				return;
			}

			int remaining = this.width * this.count;
			while (remaining-- != 0) {
				// Without a codec, each byte is widened to an int one to one.
				content[offset++] = this.line[index++];
			}
		}

		/// <summary>
		/// Copies the content of the attached source array to the byte interleaved line
		/// </summary>
		public override void Decode() {
			int[] content = (int[])(object)this.target.Content;
			int offset = this.target.Offset;
			int index = 0;
			int remaining = this.width * this.count;

			if (this.codec != null) {
				this.codec.Decode(this.line, index, content, offset, this.count);
				return;
			}

			while (remaining-- != 0) {
				// The byte cast keeps only the low 8 bits of each int.
				this.line[index++] = (byte)content[offset++];
			}
		}
	}
}
