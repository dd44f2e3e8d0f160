/*
 * Converts interleaved multi-channel pixel data between byte, short and int arrays, passing every
 * sample through a per-channel Packer that the constructor builds once from a source and a target
 * depth. Each Encode and Decode overload walks count pixels and visits the channels in order for
 * each one, reading one source element and writing one destination element per channel. Both
 * arrays therefore advance by count times Length elements. The packers array is the only shared
 * state and is not reassigned after construction. Short and int inputs are read as unsigned before
 * reaching the Packer, and results are narrowed by plain casts to the destination element type.
 */
using BinaryFilters;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace App.Flags
{
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification="This class is used by the other libs")]
	internal sealed class ColumnCodec
	{
		/// <summary>
		/// One Packer per channel, indexed by channel position; its length is the number of
		/// elements that make up one pixel.
		/// </summary>
		private Packer[] packers;

		/// <summary>
		/// sourceDepths sets the channel count. targetDepths must have at least as many entries, or
		/// the loop throws IndexOutOfRangeException, and any extra entries are ignored. A null
		/// sourceDepths throws NullReferenceException on its Length.
		/// </summary>
		public ColumnCodec(int[] sourceDepths, int[] targetDepths)
		{
			packers = new Packer[sourceDepths.Length];
			for(int channel = 0; channel < sourceDepths.Length; channel++)
			{
				// Channel i pairs sourceDepths[i] with targetDepths[i]; for depths {8, 12} and
				// {16, 16}, channel 1 gets Packer.Create(12, 16).
				packers[channel] = Packer.Create(sourceDepths[channel], targetDepths[channel]);
			}
		}

		/// <summary>
		/// Number of channels, which is also the number of array elements each pixel occupies in
		/// both source and destination.
		/// </summary>
		public int Length
		{
			[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
			get
			{
				return packers.Length;
			}
		}

		/// <summary>
		/// Offsets are element indices, not byte counts: with Length 3 and count 2, six elements
		/// are read from sourceOffset and six are written from destinationOffset. Bounds are not
		/// checked up front, so an array that is too short throws IndexOutOfRangeException part way
		/// through, after earlier pixels were already written.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Encode(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int count)
		{
			// Post-decrement tests the old value, so the body runs count times and a count of 0
			// writes nothing.
			while(count-- != 0)
			#region for each pixel
			{
				// UNPACK & LUT   SOURCE --> BYTE
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel
					destination[destinationOffset++] = (byte)packers[channel].Encode(source[sourceOffset++]);
				} // END FOR EACHCHANNEL

				// no need to convert - BYTE --> BYTE - was handled in LUT
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// The Packer result is cast to ushort and then to short, which keeps its low 16 bits as a
		/// signed pattern: a result of 40000 is stored as -25536, and reading it back through a
		/// ushort cast gives 40000 again.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Encode(byte[] source, int sourceOffset, short[] destination, int destinationOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				// UNPACK, LUT, & CONVERT   SOURCE --> INT16
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel
					destination[destinationOffset++] = (short)((ushort)packers[channel].Encode(source[sourceOffset++]));
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// For an int destination, the Packer result is stored by a plain int cast with no range
		/// adjustment.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Encode(byte[] source, int sourceOffset, int[] destination, int destinationOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				// UNPACK, LUT, & CONVERT   SOURCE --> INT32
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel 
					destination[destinationOffset++] = (int)packers[channel].Encode(source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion END FOR EACH PIXEL
		}

		/// <summary>
		/// Each short sample is cast to ushort before encoding, so negative values are read as
		/// their unsigned 16-bit pattern: -1 reaches the Packer as 65535.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Encode(short[] source, int sourceOffset, byte[] destination, int destinationOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				// UNPACK & LUT   SOURCE --> BYTE
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel
					destination[destinationOffset++] = (byte)packers[channel].Encode((ushort)source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// Combines the unsigned read of short input with the ushort-then-short store, so a 16-bit
		/// pattern goes through the Packer without sign extension on either side.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Encode(short[] source, int sourceOffset, short[] destination, int destinationOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				// UNPACK & LUT   SOURCE --> INT16
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel
					destination[destinationOffset++] = (short)((ushort)packers[channel].Encode((ushort)source[sourceOffset++]));
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// The unsigned read means a source value of -1 reaches the Packer as 65535 rather than
		/// being sign-extended into the int path.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Encode(short[] source, int sourceOffset, int[] destination, int destinationOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				// UNPACK & LUT   SOURCE --> INT32
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel 
					destination[destinationOffset++] = (int)packers[channel].Encode((ushort)source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion END FOR EACH PIXEL
		}

		/// <summary>
		/// Int samples are cast to uint, so -1 reaches the Packer as 4294967295. The byte cast on
		/// output keeps only the low 8 bits of the result, so 300 becomes 44.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Encode(int[] source, int sourceOffset, byte[] destination, int destinationOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				// LUT   SOURCE --> BYTE
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store the processed pixel
					destination[destinationOffset++] = (byte)packers[channel].Encode((uint)source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// Uses the same uint read as the other int-source overloads and the same 16-bit store as
		/// every short destination.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Encode(int[] source, int sourceOffset, short[] destination, int destinationOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				// LUT, & CONVERT   SOURCE --> INT16
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store the processed pixel
					destination[destinationOffset++] = (short)((ushort)packers[channel].Encode((uint)source[sourceOffset++]));
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Encode(int[] source, int sourceOffset, int[] destination, int destinationOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				// LUT, & CONVERT   SOURCE --> INT32
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store the processed pixel
					destination[destinationOffset++] = (int)packers[channel].Encode((uint)source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// Decode overloads take the destination array and offset first and the source second, the
		/// reverse of Encode. When both arrays share an element type, swapped arguments still
		/// compile and run in the wrong direction. Each element goes through its channel's
		/// Packer.Decode.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Decode(byte[] destination, int destinationOffset, byte[] source, int sourceOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// The byte source is passed to Packer.Decode with no cast, and the result
					// keeps its low 8 bits.
					destination[destinationOffset++] = (byte)packers[channel].Decode(source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// Output is narrowed through ushort, so a Decode result above 32767 is stored as a
		/// negative short.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Decode(short[] destination, int destinationOffset, byte[] source, int sourceOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel 
					destination[destinationOffset++] = (short)((ushort)packers[channel].Decode(source[sourceOffset++]));
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Decode(int[] destination, int destinationOffset, byte[] source, int sourceOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel 
					destination[destinationOffset++] = (int)packers[channel].Decode(source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// Short input is read as ushort, matching the Encode overloads, so a value stored by an
		/// Encode into a short array reaches Packer.Decode as the unsigned number the Packer
		/// produced.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Decode(byte[] destination, int destinationOffset, short[] source, int sourceOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel
					destination[destinationOffset++] = (byte)packers[channel].Decode((ushort)source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// Both ends keep the 16-bit pattern: a stored -25536 is decoded from 40000, and a result
		/// of 40000 is stored as -25536.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Decode(short[] destination, int destinationOffset, short[] source, int sourceOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel
					destination[destinationOffset++] = (short)((ushort)packers[channel].Decode((ushort)source[sourceOffset++]));
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Decode(int[] destination, int destinationOffset, short[] source, int sourceOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel 
					destination[destinationOffset++] = (int)packers[channel].Decode((ushort)source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// Int input is read as uint, as in the int Encode overloads, and the byte result keeps its
		/// low 8 bits.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Decode(byte[] destination, int destinationOffset, int[] source, int sourceOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel 
					destination[destinationOffset++] = (byte)packers[channel].Decode((uint)source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Decode(short[] destination, int destinationOffset, int[] source, int sourceOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel
					destination[destinationOffset++] = (short)((ushort)packers[channel].Decode((uint)source[sourceOffset++]));
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}

		/// <summary>
		/// Values pass through uint on the way in and a plain int cast on the way out.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062", Justification="This class is used by the other libs")]
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification="This class is used by the other libs")]
		public void Decode(int[] destination, int destinationOffset, int[] source, int sourceOffset, int count)
		{
			while(count-- != 0)
			#region for each pixel
			{
				for(int channel = 0; channel < packers.Length; channel++)
				{
					// store unpacked pixel 
					destination[destinationOffset++] = (int)packers[channel].Decode((uint)source[sourceOffset++]);
				} // END FOR EACHCHANNEL
			} // END FOR EACHPIXEL
			#endregion
		}
	}
}
