using System;

using App.Flags;
using ImageGear.Core;

namespace DisplayOptions {
	/// <summary>
	/// Converts rows between colour spaces and channel depths. Every channel is first scaled to
	/// one working depth (the deepest channel of either side), then the alpha step and the colour
	/// transform run, extra channels are carried over by position, and the result is scaled to
	/// the target depths.
	/// </summary>
	internal sealed class DefaultColorConverter : ColorConverter {
		private readonly ImGearColorSpace sourceSpace;
		private readonly ImGearColorSpace targetSpace;
		private readonly int sourcePixelSize;
		private readonly int targetPixelSize;
		private readonly object targetAttribs;
		private readonly int[] targetChannels;
		private ColorConverter.ImageSource imageSource;
		private App.Flags.ColumnCodec decoder;
		private App.Flags.ColumnCodec encoder;
		private ImageResampling.ColorTransform transform;
		private App.Compositing.Writers.CompositionStep step;
		private ImageResampling.TransformOptions options = new ImageResampling.TransformOptions();
		private ImGearArrayRef sourceWork;
		private ImGearArrayRef targetWork;
		private int workLength;

		public DefaultColorConverter(ImGearColorSpace sourceSpace, object sourceAttribs, int[] sourceChannels, ImGearColorSpace targetSpace, int[] targetChannels, ColorConverter.ConverterFlags flags) {
			ColorConverterFactory.Validate(ConverterFactory.Instance, sourceSpace, sourceAttribs, sourceChannels, targetSpace, targetChannels);
			this.sourceSpace = sourceSpace;
			this.targetSpace = targetSpace;
			this.targetChannels = targetChannels;
			this.sourcePixelSize = sourceChannels.Length;
			this.targetPixelSize = targetChannels.Length;

			bool indexedSource = sourceSpace.Color == ImGearColorSpaceIDs.I;
			bool indexedTarget = targetSpace.Color == ImGearColorSpaceIDs.I;
			// The palette of an indexed source gives 8-bit colours, so its index width does not
			// set the working depth.
			int depth = FormatPlugins.BitDepthUtil.GetMaxChannelDepth(targetChannels);
			for (int i = 0; i < sourceChannels.Length; i++) {
				depth = Math.Max(depth, (indexedSource && i == 0) ? 8 : sourceChannels[i]);
			}
			imageSource.ColorDepth = depth;
			imageSource.ValueStore = ImageTransforms.RasterHelper.GetValueStoreKind(Math.Max(depth, 8));

			int[] sourceWorkDepths = new int[sourceChannels.Length];
			int[] targetWorkDepths = new int[targetChannels.Length];
			App.Imaging.ArrayHelper.Fill(sourceWorkDepths, 0, sourceWorkDepths.Length, depth);
			App.Imaging.ArrayHelper.Fill(targetWorkDepths, 0, targetWorkDepths.Length, depth);
			// Indexes keep their values: an indexed source is looked up in its palette, and an
			// indexed target takes gray values of its own width.
			if (indexedSource) {
				sourceWorkDepths[0] = (indexedTarget) ? targetChannels[0] : sourceChannels[0];
			}
			if (indexedTarget) {
				targetWorkDepths[0] = targetChannels[0];
				if (!indexedSource) {
					sourceWorkDepths[0] = targetChannels[0];
				}
			}
			decoder = new App.Flags.ColumnCodec(sourceChannels, sourceWorkDepths);
			encoder = new App.Flags.ColumnCodec(targetWorkDepths, targetChannels);

			transform = ImageResampling.ColorTransform.Create(imageSource, sourceSpace, sourceAttribs, targetSpace);
			step = CreateStep();

			if (indexedTarget) {
				targetAttribs = (indexedSource) ? ImageScaling.PaletteUtil.ConvertPalette((ImGearRGBQuad[])sourceAttribs, targetChannels[0]) : ImageScaling.PaletteUtil.CreateDefaultPalette(targetChannels[0]);
			}
		}

		private App.Compositing.Writers.CompositionStep CreateStep() {
			return App.Compositing.Writers.CompositionStep.Create(imageSource, sourceSpace, sourcePixelSize, targetSpace, targetPixelSize, options.Background);
		}

		public override ColorConverter.ImageSource State {
			get {
				return imageSource;
			}
		}

		public override object TargetAttribs {
			get {
				return targetAttribs;
			}
		}

		public override App.Compositing.Writers.CompositionStep ProgressSink {
			set {
				step = value;
			}
		}

		public override ImageResampling.ColorTransform WarningSink {
			set {
				transform = value;
			}
		}

		public override ImageResampling.TransformOptions InfoSink {
			set {
				// The alpha step is rebuilt for the new background.
				options = value ?? new ImageResampling.TransformOptions();
				step = CreateStep();
			}
		}

		public override void Convert(ImGearArrayRef sourceRow, ImGearArrayRef targetRow, int count) {
			if (sourceWork == null || workLength < count) {
				sourceWork = ImageTransforms.RasterHelper.CreateArray(ImageTransforms.RasterHelper.ColorModeType.STANDARD, imageSource.ValueStore, sourcePixelSize, count);
				targetWork = ImageTransforms.RasterHelper.CreateArray(ImageTransforms.RasterHelper.ColorModeType.STANDARD, imageSource.ValueStore, targetPixelSize, count);
				workLength = count;
			}
			Rescale(decoder, sourceRow, sourceWork, count);
			// The alpha step sees the source first; its buffer holds the colours to convert
			// (composited over the background when the target has no alpha), and it then writes
			// the target alpha.
			step.ConvertToDestination(sourceWork, count);
			transform.Convert(step.Buffer, sourcePixelSize, targetWork, targetPixelSize, count);
			step.ConvertToSource(targetWork, count);
			CopyExtraChannels(count);
			Rescale(encoder, targetWork, targetRow, count);
		}

		/// <summary>
		/// Extra channels go to the same extra position in the target; target extras without a
		/// source stay 0.
		/// </summary>
		private void CopyExtraChannels(int count) {
			int sourceStart = sourceSpace.ExtraStartIndex, targetStart = targetSpace.ExtraStartIndex;
			int sourceExtras = sourcePixelSize - sourceStart, targetExtras = targetPixelSize - targetStart;
			if (targetExtras <= 0) {
				return;
			}
			Array source = sourceWork.Content, target = targetWork.Content;
			for (int i = 0; i < count; i++) {
				for (int e = 0; e < targetExtras; e++) {
					uint value = (e < sourceExtras) ? ImageResampling.ColorTransform.ReadSample(source, i * sourcePixelSize + sourceStart + e) : 0;
					ImageResampling.ColorTransform.WriteSample(target, i * targetPixelSize + targetStart + e, value);
				}
			}
		}

		/// <summary>
		/// Runs the codec from one row to the other, whatever their storage kinds.
		/// </summary>
		private static void Rescale(App.Flags.ColumnCodec codec, ImGearArrayRef sourceRow, ImGearArrayRef targetRow, int count) {
			Array source = sourceRow.Content, target = targetRow.Content;
			int s = sourceRow.Offset, t = targetRow.Offset;
			if (source is byte[]) {
				if (target is byte[]) codec.Encode((byte[])source, s, (byte[])target, t, count);
				else if (target is short[]) codec.Encode((byte[])source, s, (short[])target, t, count);
				else codec.Encode((byte[])source, s, (int[])target, t, count);
			}
			else if (source is short[]) {
				if (target is byte[]) codec.Encode((short[])source, s, (byte[])target, t, count);
				else if (target is short[]) codec.Encode((short[])source, s, (short[])target, t, count);
				else codec.Encode((short[])source, s, (int[])target, t, count);
			}
			else {
				if (target is byte[]) codec.Encode((int[])source, s, (byte[])target, t, count);
				else if (target is short[]) codec.Encode((int[])source, s, (short[])target, t, count);
				else codec.Encode((int[])source, s, (int[])target, t, count);
			}
		}

		protected override ImGearDIB CreateOutputImage(ImGearDIB sourceImage) {
			ImGearDIB result = ImGearDIB.Create(sourceImage.Width, sourceImage.Height, targetSpace, targetChannels, true);
			ImGearDIB.CopyProperties(result, sourceImage);
			ColorConverterFactory.SetAttributes(result, ColorConverterFactory.ToAttributes(targetAttribs));
			return result;
		}

		protected override void ApplyToPage(ImGearRasterPage page) {
			ColorConverterFactory.UpdatePage(page);
		}

		protected override void ReleaseResources() {
			sourceWork = null;
			targetWork = null;
			workLength = 0;
		}
	}
}
