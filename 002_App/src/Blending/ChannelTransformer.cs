using System;

namespace Blending {
	/// <summary>
	/// Translates the color values between different color depths
	/// </summary>
	internal sealed class ChannelTransformer {
		private BinaryFilters.Packer[] packers;						// Array of translation maps

		/// <summary>
		/// Translates the color components to the new depth
		/// </summary>
		/// <param name="source">Source</param>
		/// <param name="offset">Offset in source</param>
		/// <param name="destination">Destination</param>
		public void ForwardFromBytes(byte[] source, int offset, uint[] destination) {
			// The packer count sets the channel count; source must hold at least offset +
			// packers.Length values.
			for (int i = 0; i < this.packers.Length; ++i) {
				destination[i] = this.packers[i].Encode(source[offset++]);
			}
		}

		/// <summary>
		/// Translates the color components to the new depth
		/// </summary>
		/// <param name="source">Source</param>
		/// <param name="offset">Offset in source</param>
		/// <param name="destination">Destination</param>
		public void ForwardFromShorts(short[] source, int offset, uint[] destination) {
			for (int i = 0; i < this.packers.Length; ++i) {
				// The ushort cast keeps 16-bit values unsigned, so -1 is read as 65535, not
				// sign-extended.
				destination[i] = this.packers[i].Encode((ushort)source[offset++]);
			}
		}

		/// <summary>
		/// Translates the color components to the new depth
		/// </summary>
		/// <param name="source">Source</param>
		/// <param name="offset">Offset in source</param>
		/// <param name="destination">Destination</param>
		public void ForwardFromInts(int[] source, int offset, uint[] destination) {
			for (int i = 0; i < this.packers.Length; ++i) {
				destination[i] = this.packers[i].Encode((uint)source[offset++]);
			}
		}

		/// <summary>
		/// Translates the color components back to the old depth
		/// </summary>
		/// <param name="source">Source</param>
		/// <param name="destination">Destination</param>
		/// <param name="offset">Offset in destination</param>
		public void ReverseToBytes(uint[] source, byte[] destination, int offset) {
			for (int i = 0; i < this.packers.Length; ++i) {
				// The cast keeps only the low 8 bits, so Decode must return values that fit a
				// byte.
				destination[offset++] = (byte)this.packers[i].Decode(source[i]);
			}
		}

		/// <summary>
		/// Translates the color components back to the old depth
		/// </summary>
		/// <param name="source">Source</param>
		/// <param name="destination">Destination</param>
		/// <param name="offset">Offset in destination</param>
		public void ReverseToShorts(uint[] source, short[] destination, int offset) {
			for (int i = 0; i < this.packers.Length; ++i) {
				// Going through ushort stores values up to 65535 in a short's 16 bits.
				destination[offset++] = (short)(ushort)this.packers[i].Decode(source[i]);
			}
		}

		/// <summary>
		/// Translates the color components back to the old depth
		/// </summary>
		/// <param name="source">Source</param>
		/// <param name="destination">Destination</param>
		/// <param name="offset">Offset in destination</param>
		public void ReverseToInts(uint[] source, int[] destination, int offset) {
			for (int i = 0; i < this.packers.Length; ++i) {
				destination[offset++] = (int)this.packers[i].Decode(source[i]);
			}
		}

		/// <summary>
		/// Creates the table of highest values for the given color depths
		/// </summary>
		/// <param name="depths">Color depths</param>
		public static uint[] CreateHighestTables(int[] depths) {
			uint[] result = new uint[depths.Length];
			// One entry per depth; a depth outside the table range throws.
			for (int i = 0; i < depths.Length; ++i) result[i] = ImageDataDescriptors.ColorLimits.HighestValues[depths[i]];
			return result;
		}

		/// <summary>
		/// Creates the table of middle values for the given color depths
		/// </summary>
		/// <param name="depths">Color depths</param>
		public static uint[] CreateMiddleTables(int[] depths) {
			uint[] result = new uint[depths.Length];
			for (int i = 0; i < depths.Length; ++i) result[i] = ImageDataDescriptors.ColorLimits.MiddleValues[depths[i]];
			return result;
		}
		
	}
}
