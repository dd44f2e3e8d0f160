using System;
using System.Text;

namespace PixelBuffers {
	/// <summary>
	/// Creates the target allocator
	/// </summary>
	internal sealed class PixelBufferFactory {

		/// <summary>
		/// Creates new target allocator
		/// </summary>
		private PixelBufferFactory() {
		}

		/// <summary>
		/// Creates new line allocator
		/// </summary>
		/// <param name="kind">Type of allocator to create</param>
		/// <param name="width">Line width</param>
		/// <returns>Allocator</returns>
		public static App.Imaging.Buffers.RowCodec Create(ImageTransforms.RasterHelper.ValueStoreKind kind, int width) {
			switch (kind) {
				case ImageTransforms.RasterHelper.ValueStoreKind.BYTE:
					return new ByteBuffer(width);

				case ImageTransforms.RasterHelper.ValueStoreKind.SHORT:
					return new Int16IntBuffer(width);

				case ImageTransforms.RasterHelper.ValueStoreKind.INT:
					// INT leaves the switch and falls through to the Int32CopyBuffer below.
					break;

				default:
					// The error carries the unknown kind as its value; the return only satisfies
					// the compiler.
					ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, App.Strings.StringDecoder.Decode(492986940), (int)kind);
					return null;
			}

			return new Int32CopyBuffer(width);
		}

		/// <summary>
		/// Creates new depth translating allocator
		/// </summary>
		/// <param name="kind">Type of allocator to create</param>
		/// <param name="codec">Depth translator</param>
		/// <returns>Allocator</returns>
		public static App.Imaging.Buffers.RowCodec CreateForCodec(ImageTransforms.RasterHelper.ValueStoreKind kind, App.Flags.ColumnCodec codec) {
			// Same mapping as Create, but each buffer translates depth through the codec.
			switch (kind) {
				case ImageTransforms.RasterHelper.ValueStoreKind.BYTE:
					return new ByteBuffer(codec);

				case ImageTransforms.RasterHelper.ValueStoreKind.SHORT:
					return new Int16IntBuffer(codec);

				case ImageTransforms.RasterHelper.ValueStoreKind.INT:
					return new Int32CopyBuffer(codec);

				default:
					ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoding.StringDecoder5.GetString(492986914), (int)kind);
					return null;
			}
		}
	}
}
