using System;

using ImageGear.Core;

namespace App.Flags {
	/// <summary>
	/// Converts rows of one colour space and set of channel depths into another. Apply runs the
	/// conversion over every row of a page and puts the converted image in its place.
	/// </summary>
	internal abstract class ColorConverter {
		/// <summary>
		/// Storage kind of the samples a converter works on, and the one depth all its channels are
		/// scaled to while they are converted.
		/// </summary>
		internal struct ImageSource {
			public ImageTransforms.RasterHelper.ValueStoreKind ValueStore;
			public int ColorDepth;
		}

		/// <summary>
		/// Options of a converter.
		/// </summary>
		[Flags]
		internal enum ConverterFlags {
		}

		/// <summary>
		/// Storage kind and working depth of the converter.
		/// </summary>
		public abstract ImageSource State { get; }

		/// <summary>
		/// Attributes of the target space (the palette of an indexed target), or null.
		/// </summary>
		public abstract object TargetAttribs { get; }

		/// <summary>
		/// Replaces the step that handles the alpha channel.
		/// </summary>
		public abstract App.Compositing.Writers.CompositionStep ProgressSink { set; }

		/// <summary>
		/// Replaces the transform of the colour channels.
		/// </summary>
		public abstract ImageResampling.ColorTransform WarningSink { set; }

		/// <summary>
		/// Replaces the options of the colour transform.
		/// </summary>
		public abstract ImageResampling.TransformOptions InfoSink { set; }

		/// <summary>
		/// Converts count pixels of unpacked samples, one array element per sample, from sourceRow
		/// into targetRow.
		/// </summary>
		public abstract void Convert(ImGearArrayRef sourceRow, ImGearArrayRef targetRow, int count);

		protected abstract ImGearDIB CreateOutputImage(ImGearDIB sourceImage);
		protected abstract void ApplyToPage(ImGearRasterPage page);
		protected abstract void ReleaseResources();

		/// <summary>
		/// Converts the whole image of the page row by row and gives the page the converted image.
		/// </summary>
		public void Apply(ImGearRasterPage page) {
			ImGearDIB source = page.DIB;
			ImGearDIB result = CreateOutputImage(source);
			try {
				int width = source.Width;
				// Rows are read and written unpacked, so packed and run-length images go through
				// the same path as flat ones.
				Array targetSamples = ImGearPixelArray.CreateStorage(width * result.ChannelCount, result.BitsPerChannel);
				ImGearArrayRef targetRow = new ImGearArrayRef(targetSamples);
				for (int row = 0; row < source.Height; row++) {
					ImGearPixelArray sourcePixels = source.GetRowCopy(0, row, width);
					Convert(new ImGearArrayRef(sourcePixels.Data), targetRow, width);
					result.UpdateRowFrom(0, row, new ImGearPixelArray(width, result.ChannelCount, result.BitsPerChannel, targetSamples));
				}
			}
			finally {
				ReleaseResources();
			}
			page.DIB = result;
			ApplyToPage(page);
		}
	}
}
