using System;
using System.Collections.Generic;
using FormatCodecs;
using ImageGear.Core;

namespace ImageGear.Processing
{
	/// <summary>
	/// The colour-reduction engine: turns an RGB, gray or indexed image into an indexed image whose
	/// palette has the asked number of entries (2 to 256). The source pixels are first read as
	/// 8-bit red, green and blue (gray and indexed images through their value or palette; alpha and
	/// extra channels are dropped). Then, by method:
	/// OCTREE builds a colour tree and folds its least used branches until the leaves fit the
	/// palette; MEDIAN splits the box of image colours at the weighted median of its widest channel;
	/// POPULARITY keeps the most frequent colour cells; SCALE, HALFTONE, BAYER and DIFFUSE map onto
	/// a fixed palette (an even colour cube, or a gray ramp for a gray image or fewer than 8
	/// colours) by rounding, a clustered-dot screen, a Bayer matrix or Floyd-Steinberg error
	/// diffusion; BITONAL thresholds the luminance to black and white.
	/// The result has the fewest bits per pixel (1, 2, 4 or 8) that hold the palette.
	/// </summary>
	internal sealed class ReductionHelper
	{
		private ReductionHelper()
		{
		}

		/// <summary>
		/// True when a source image can be reduced into the target space. The target must be
		/// indexed; the source must be an unsigned packed image of the RGB, gray or indexed space
		/// with more than one bit a channel. dither marks the methods that mix neighbouring
		/// intensities: they take an indexed source only when its palette is gray, since mixing
		/// palette colours of unrelated indices means nothing. keepExtraChannels refuses a source
		/// with alpha or extra channels, which an indexed result can't carry; without it they are
		/// dropped.
		/// </summary>
		public static bool CanReduce(ImGearDIB source, ImGearColorSpace target, bool dither, bool keepExtraChannels)
		{
			if (source == null || target == null || !(source is ColorDib))
				return false;
			if (target.Color != ImGearColorSpaceIDs.I)
				return false;
			if (source.Signed || source.BitsPerChannel < 2)
				return false;
			ImGearColorSpaceIDs model = source.ColorSpace.Color;
			if (model != ImGearColorSpaceIDs.RGB && model != ImGearColorSpaceIDs.Gy && model != ImGearColorSpaceIDs.I)
				return false;
			int colorChannels = source.ColorSpace.ColorChannelCount;
			if (source.ChannelCount < colorChannels)
				return false;
			if (keepExtraChannels && source.ChannelCount > colorChannels)
				return false;
			if (model == ImGearColorSpaceIDs.I)
			{
				if (source.Palette == null || source.Palette.Length == 0)
					return false;
				if (dither && !IsGrayPalette(source.Palette))
					return false;
			}
			return true;
		}

		/// <summary>
		/// A new indexed image with a palette of colorCount entries (2 to 256; BITONAL takes 2
		/// only) holding source reduced by method. options may be null for the defaults.
		/// </summary>
		public static ImGearDIB Reduce(ImGearDIB source, ImGearReductionMethods method, int colorCount, ImGearReductionOptions options)
		{
			if (colorCount < 2 || colorCount > 256 || (method == ImGearReductionMethods.BITONAL && colorCount != 2))
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, colorCount);
			if (options == null)
				options = new ImGearReductionOptions();

			int width = source.Width;
			int height = source.Height;
			byte[] rgb = ReadRgb(source);
			bool gray = IsGraySource(source);
			byte[] indices = new byte[width * height];
			ImGearRGBQuad[] palette;

			switch (method)
			{
				case ImGearReductionMethods.OCTREE:
					palette = ReduceOctree(rgb, indices, colorCount, options.Octree == null ? 8 : options.Octree.MaxLevel);
					break;
				case ImGearReductionMethods.MEDIAN:
					palette = ReduceMedianCut(rgb, indices, colorCount, options.Median == null || options.Median.SplitByPopulation);
					break;
				case ImGearReductionMethods.POPULARITY:
					palette = ReducePopularity(rgb, indices, colorCount, options.Popularity == null ? 5 : options.Popularity.ColorPrecision);
					break;
				case ImGearReductionMethods.SCALE:
				case ImGearReductionMethods.HALFTONE:
				case ImGearReductionMethods.BAYER:
				case ImGearReductionMethods.DIFFUSE:
					palette = ReduceToFixedPalette(rgb, indices, width, height, colorCount, gray, method, options);
					break;
				case ImGearReductionMethods.BITONAL:
					palette = ReduceBitonal(rgb, indices, options.Bitonal == null ? 128 : options.Bitonal.Threshold);
					break;
				default:
					ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, (int)method);
					return null;
			}

			return CreateIndexedImage(source, indices, palette, colorCount);
		}

		/// <summary>
		/// The pixels as 8-bit red, green, blue triples, row after row.
		/// </summary>
		private static byte[] ReadRgb(ImGearDIB source)
		{
			int width = source.Width;
			int height = source.Height;
			int channels = source.ChannelCount;
			ImGearColorSpaceIDs model = source.ColorSpace.Color;
			int[] depths = source.ChannelDepths;
			ImGearRGBQuad[] palette = source.Palette;
			byte[] rgb = new byte[width * height * 3];
			uint[] samples = new uint[width * channels];
			int target = 0;

			for (int y = 0; y < height; y++)
			{
				ReadSamples(source.GetRowCopy(0, y, width).Data, samples);
				for (int x = 0; x < width; x++)
				{
					int first = x * channels;
					if (model == ImGearColorSpaceIDs.I)
					{
						uint index = samples[first];
						ImGearRGBQuad color = (palette != null && index < palette.Length) ? palette[index] : new ImGearRGBQuad(0);
						rgb[target] = color.Red;
						rgb[target + 1] = color.Green;
						rgb[target + 2] = color.Blue;
					}
					else if (model == ImGearColorSpaceIDs.Gy)
					{
						byte value = To8Bits(samples[first], depths[0]);
						rgb[target] = rgb[target + 1] = rgb[target + 2] = value;
					}
					else
					{
						rgb[target] = To8Bits(samples[first], depths[0]);
						rgb[target + 1] = To8Bits(samples[first + 1], depths[1]);
						rgb[target + 2] = To8Bits(samples[first + 2], depths[2]);
					}
					target += 3;
				}
			}
			return rgb;
		}

		/// <summary>
		/// Copies a row of byte, short or int samples into unsigned values.
		/// </summary>
		private static void ReadSamples(Array data, uint[] samples)
		{
			int count = Math.Min(data.Length, samples.Length);
			for (int i = 0; i < count; i++)
				samples[i] = ImageResampling.ColorTransform.ReadSample(data, i);
		}

		/// <summary>
		/// A sample of depth bits spread over 0 to 255: 4-bit 15 gives 255, 16-bit 32768 gives 128.
		/// </summary>
		private static byte To8Bits(uint value, int depth)
		{
			if (depth == 8)
				return (byte)value;
			ulong max = (depth >= 32) ? uint.MaxValue : ((1UL << depth) - 1);
			if (value > max)
				value = (uint)max;
			return (byte)((value * 255UL + max / 2) / max);
		}

		private static bool IsGraySource(ImGearDIB source)
		{
			ImGearColorSpaceIDs model = source.ColorSpace.Color;
			if (model == ImGearColorSpaceIDs.Gy)
				return true;
			return model == ImGearColorSpaceIDs.I && IsGrayPalette(source.Palette);
		}

		private static bool IsGrayPalette(ImGearRGBQuad[] palette)
		{
			if (palette == null)
				return false;
			foreach (ImGearRGBQuad color in palette)
			{
				if (!color.IsGray())
					return false;
			}
			return true;
		}

		/// <summary>
		/// The indexed result: 1, 2, 4 or 8 bits a pixel, whichever first holds colorCount entries,
		/// with the source's resolution and a palette of exactly colorCount entries (entries the
		/// method left unused are black).
		/// </summary>
		private static ImGearDIB CreateIndexedImage(ImGearDIB source, byte[] indices, ImGearRGBQuad[] palette, int colorCount)
		{
			int depth = 1;
			while ((1 << depth) < colorCount)
				depth *= 2;
			int width = source.Width;
			int height = source.Height;
			ImGearDIB result = ImGearDIB.Create(width, height, new ImGearColorSpace(ImGearColorSpaceIDs.I), new int[] { depth }, true);
			ImGearDIB.CopyProperties(result, source);
			result.ExtraChannelInfo = null;
			result.Signed = false;

			ImGearRGBQuad[] fullPalette = new ImGearRGBQuad[colorCount];
			for (int i = 0; i < colorCount; i++)
				fullPalette[i] = (i < palette.Length) ? palette[i] : new ImGearRGBQuad(0);
			result.Palette = fullPalette;

			for (int y = 0; y < height; y++)
			{
				byte[] row = new byte[width];
				Array.Copy(indices, y * width, row, 0, width);
				result.UpdateRowFrom(0, y, new ImGearPixelArray(width, 1, depth, row));
			}
			return result;
		}

		private static int Luminance(byte[] rgb, int offset)
		{
			return (rgb[offset] * 299 + rgb[offset + 1] * 587 + rgb[offset + 2] * 114 + 500) / 1000;
		}

		private static int Pack(int red, int green, int blue)
		{
			return (red << 16) | (green << 8) | blue;
		}

		/// <summary>
		/// The index of the palette entry nearest to a colour, by squared distance.
		/// </summary>
		private static int FindNearest(ImGearRGBQuad[] palette, int red, int green, int blue)
		{
			int best = 0;
			int bestDistance = int.MaxValue;
			for (int i = 0; i < palette.Length; i++)
			{
				int dr = palette[i].Red - red;
				int dg = palette[i].Green - green;
				int db = palette[i].Blue - blue;
				int distance = dr * dr + dg * dg + db * db;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = i;
					if (distance == 0)
						break;
				}
			}
			return best;
		}

		private sealed class OctreeNode
		{
			public OctreeNode[] Children;
			public bool IsLeaf;
			public long Count;
			public long Red;
			public long Green;
			public long Blue;
			public int PaletteIndex = -1;
		}

		/// <summary>
		/// Every pixel is added to a tree of maxLevel levels whose branch at level l is chosen by
		/// bit 7 - l of red, green and blue. While there are more leaves than colorCount, the
		/// deepest branch with the fewest pixels is folded into one leaf, or, where that would leave
		/// fewer leaves than asked, only its least used leaves are joined. Each leaf gives the mean
		/// colour of its pixels, and a pixel takes the leaf its path ends in.
		/// </summary>
		private static ImGearRGBQuad[] ReduceOctree(byte[] rgb, byte[] indices, int colorCount, int maxLevel)
		{
			maxLevel = Math.Max(1, Math.Min(8, maxLevel));
			List<OctreeNode>[] reducible = new List<OctreeNode>[maxLevel];
			for (int level = 0; level < maxLevel; level++)
				reducible[level] = new List<OctreeNode>();
			OctreeNode root = new OctreeNode();
			reducible[0].Add(root);
			int leafCount = 0;

			for (int offset = 0; offset < rgb.Length; offset += 3)
			{
				OctreeNode node = root;
				for (int level = 0; level < maxLevel; level++)
				{
					int branch = OctreeBranch(rgb, offset, level);
					if (node.Children == null)
						node.Children = new OctreeNode[8];
					OctreeNode child = node.Children[branch];
					if (child == null)
					{
						child = new OctreeNode();
						node.Children[branch] = child;
						if (level + 1 == maxLevel)
						{
							child.IsLeaf = true;
							leafCount++;
						}
						else
							reducible[level + 1].Add(child);
					}
					node = child;
				}
				node.Count++;
				node.Red += rgb[offset];
				node.Green += rgb[offset + 1];
				node.Blue += rgb[offset + 2];
			}

			while (leafCount > colorCount)
			{
				int level = maxLevel - 1;
				while (level > 0 && reducible[level].Count == 0)
					level--;
				List<OctreeNode> candidates = reducible[level];
				if (candidates.Count == 0)
					break;
				int pick = 0;
				long fewest = long.MaxValue;
				for (int i = 0; i < candidates.Count; i++)
				{
					long count = SubtreeCount(candidates[i]);
					if (count < fewest)
					{
						fewest = count;
						pick = i;
					}
				}
				OctreeNode folded = candidates[pick];
				List<OctreeNode> children = new List<OctreeNode>();
				foreach (OctreeNode child in folded.Children)
				{
					if (child != null)
						children.Add(child);
				}
				int excess = leafCount - colorCount;
				if (children.Count - 1 > excess)
				{
					// Folding the whole branch would leave fewer leaves than asked: only its
					// excess + 1 least used leaves become one, which their branches share.
					children.Sort(delegate(OctreeNode a, OctreeNode b) { return a.Count.CompareTo(b.Count); });
					OctreeNode shared = new OctreeNode();
					shared.IsLeaf = true;
					for (int i = 0; i <= excess; i++)
						AddTo(shared, children[i]);
					for (int branch = 0; branch < 8; branch++)
					{
						if (folded.Children[branch] != null && children.IndexOf(folded.Children[branch]) <= excess)
							folded.Children[branch] = shared;
					}
					leafCount -= excess;
					break;
				}
				candidates.RemoveAt(pick);
				foreach (OctreeNode child in children)
					AddTo(folded, child);
				folded.Children = null;
				folded.IsLeaf = true;
				leafCount -= children.Count - 1;
			}

			List<ImGearRGBQuad> palette = new List<ImGearRGBQuad>();
			CollectLeaves(root, palette);

			for (int offset = 0, pixel = 0; offset < rgb.Length; offset += 3, pixel++)
			{
				OctreeNode node = root;
				for (int level = 0; !node.IsLeaf; level++)
					node = node.Children[OctreeBranch(rgb, offset, level)];
				indices[pixel] = (byte)node.PaletteIndex;
			}
			return palette.ToArray();
		}

		private static void AddTo(OctreeNode target, OctreeNode source)
		{
			target.Count += source.Count;
			target.Red += source.Red;
			target.Green += source.Green;
			target.Blue += source.Blue;
		}

		private static int OctreeBranch(byte[] rgb, int offset, int level)
		{
			int shift = 7 - level;
			return (((rgb[offset] >> shift) & 1) << 2) | (((rgb[offset + 1] >> shift) & 1) << 1) | ((rgb[offset + 2] >> shift) & 1);
		}

		/// <summary>
		/// The pixels under a node that is not a leaf: the counts of its leaves, whose own sums
		/// hold the pixels.
		/// </summary>
		private static long SubtreeCount(OctreeNode node)
		{
			if (node.IsLeaf || node.Children == null)
				return node.Count;
			long count = 0;
			foreach (OctreeNode child in node.Children)
			{
				if (child != null)
					count += SubtreeCount(child);
			}
			return count;
		}

		private static void CollectLeaves(OctreeNode node, List<ImGearRGBQuad> palette)
		{
			if (node.IsLeaf)
			{
				// A leaf that several branches share is entered once.
				if (node.PaletteIndex >= 0)
					return;
				node.PaletteIndex = palette.Count;
				long count = Math.Max(1, node.Count);
				palette.Add(new ImGearRGBQuad((int)((node.Red + count / 2) / count), (int)((node.Green + count / 2) / count), (int)((node.Blue + count / 2) / count)));
				return;
			}
			if (node.Children == null)
				return;
			foreach (OctreeNode child in node.Children)
			{
				if (child != null)
					CollectLeaves(child, palette);
			}
		}

		private sealed class ColorBox
		{
			public List<int> Colors = new List<int>();
			public long Count;

			/// <summary>
			/// The channel (0 red, 1 green, 2 blue) with the widest range, and that range.
			/// </summary>
			public int WidestChannel(out int range)
			{
				int[] min = { 255, 255, 255 };
				int[] max = { 0, 0, 0 };
				foreach (int color in Colors)
				{
					for (int channel = 0; channel < 3; channel++)
					{
						int value = Channel(color, channel);
						if (value < min[channel])
							min[channel] = value;
						if (value > max[channel])
							max[channel] = value;
					}
				}
				int widest = 1;
				for (int channel = 0; channel < 3; channel++)
				{
					if (max[channel] - min[channel] > max[widest] - min[widest])
						widest = channel;
				}
				range = max[widest] - min[widest];
				return widest;
			}
		}

		private static int Channel(int color, int channel)
		{
			return (color >> (16 - 8 * channel)) & 0xFF;
		}

		/// <summary>
		/// All distinct colours start in one box. Until there are colorCount boxes, a box with at
		/// least two colours (the most populous one, or with splitByPopulation false the one with
		/// the widest range) is split across its widest channel where half of its pixels lie on
		/// either side. Each box gives the mean colour of its pixels.
		/// </summary>
		private static ImGearRGBQuad[] ReduceMedianCut(byte[] rgb, byte[] indices, int colorCount, bool splitByPopulation)
		{
			Dictionary<int, int> histogram = new Dictionary<int, int>();
			for (int offset = 0; offset < rgb.Length; offset += 3)
			{
				int color = Pack(rgb[offset], rgb[offset + 1], rgb[offset + 2]);
				int count;
				histogram.TryGetValue(color, out count);
				histogram[color] = count + 1;
			}

			List<ColorBox> boxes = new List<ColorBox>();
			ColorBox first = new ColorBox();
			foreach (KeyValuePair<int, int> entry in histogram)
			{
				first.Colors.Add(entry.Key);
				first.Count += entry.Value;
			}
			boxes.Add(first);

			while (boxes.Count < colorCount)
			{
				ColorBox split = null;
				long best = -1;
				foreach (ColorBox box in boxes)
				{
					if (box.Colors.Count < 2)
						continue;
					long score;
					if (splitByPopulation)
						score = box.Count;
					else
					{
						int range;
						box.WidestChannel(out range);
						score = range;
					}
					if (score > best)
					{
						best = score;
						split = box;
					}
				}
				if (split == null)
					break;

				int widestRange;
				int channel = split.WidestChannel(out widestRange);
				split.Colors.Sort(delegate(int a, int b) { return Channel(a, channel).CompareTo(Channel(b, channel)); });
				long half = split.Count / 2;
				long running = 0;
				int cut = 0;
				while (cut < split.Colors.Count - 1)
				{
					running += histogram[split.Colors[cut]];
					cut++;
					if (running >= half)
						break;
				}
				ColorBox upper = new ColorBox();
				upper.Colors.AddRange(split.Colors.GetRange(cut, split.Colors.Count - cut));
				split.Colors.RemoveRange(cut, split.Colors.Count - cut);
				foreach (int color in upper.Colors)
					upper.Count += histogram[color];
				split.Count -= upper.Count;
				boxes.Add(upper);
			}

			ImGearRGBQuad[] palette = new ImGearRGBQuad[boxes.Count];
			Dictionary<int, int> lookup = new Dictionary<int, int>();
			for (int i = 0; i < boxes.Count; i++)
			{
				long red = 0, green = 0, blue = 0, count = 0;
				foreach (int color in boxes[i].Colors)
				{
					int weight = histogram[color];
					red += (long)Channel(color, 0) * weight;
					green += (long)Channel(color, 1) * weight;
					blue += (long)Channel(color, 2) * weight;
					count += weight;
					lookup[color] = i;
				}
				count = Math.Max(1, count);
				palette[i] = new ImGearRGBQuad((int)((red + count / 2) / count), (int)((green + count / 2) / count), (int)((blue + count / 2) / count));
			}

			for (int offset = 0, pixel = 0; offset < rgb.Length; offset += 3, pixel++)
				indices[pixel] = (byte)lookup[Pack(rgb[offset], rgb[offset + 1], rgb[offset + 2])];
			return palette;
		}

		/// <summary>
		/// Colours are counted in cells that keep precision bits of each channel; the colorCount
		/// most frequent cells give the palette, each as the mean colour of its pixels, and every
		/// pixel takes the nearest entry.
		/// </summary>
		private static ImGearRGBQuad[] ReducePopularity(byte[] rgb, byte[] indices, int colorCount, int precision)
		{
			precision = Math.Max(1, Math.Min(8, precision));
			int shift = 8 - precision;
			Dictionary<int, long[]> cells = new Dictionary<int, long[]>();
			for (int offset = 0; offset < rgb.Length; offset += 3)
			{
				int key = ((rgb[offset] >> shift) << (2 * precision)) | ((rgb[offset + 1] >> shift) << precision) | (rgb[offset + 2] >> shift);
				long[] cell;
				if (!cells.TryGetValue(key, out cell))
				{
					cell = new long[4];
					cells[key] = cell;
				}
				cell[0]++;
				cell[1] += rgb[offset];
				cell[2] += rgb[offset + 1];
				cell[3] += rgb[offset + 2];
			}

			List<long[]> ranked = new List<long[]>(cells.Values);
			ranked.Sort(delegate(long[] a, long[] b) { return b[0].CompareTo(a[0]); });
			int used = Math.Min(colorCount, ranked.Count);
			ImGearRGBQuad[] palette = new ImGearRGBQuad[used];
			for (int i = 0; i < used; i++)
			{
				long[] cell = ranked[i];
				long count = cell[0];
				palette[i] = new ImGearRGBQuad((int)((cell[1] + count / 2) / count), (int)((cell[2] + count / 2) / count), (int)((cell[3] + count / 2) / count));
			}

			Dictionary<int, byte> nearest = new Dictionary<int, byte>();
			for (int offset = 0, pixel = 0; offset < rgb.Length; offset += 3, pixel++)
			{
				int color = Pack(rgb[offset], rgb[offset + 1], rgb[offset + 2]);
				byte index;
				if (!nearest.TryGetValue(color, out index))
				{
					index = (byte)FindNearest(palette, rgb[offset], rgb[offset + 1], rgb[offset + 2]);
					nearest[color] = index;
				}
				indices[pixel] = index;
			}
			return palette;
		}

		/// <summary>
		/// The levels of red, green and blue of the largest even colour cube that fits colorCount
		/// entries, grown one channel at a time, the channel with the fewest levels first (green, then
		/// red, then blue on a tie): 256 gives 6 red, 7 green, 6 blue (252 entries), 16 gives 2, 3, 2.
		/// </summary>
		private static int[] GetCubeLevels(int colorCount)
		{
			int[] levels = { 1, 1, 1 };
			int[] order = { 1, 0, 2 };
			bool grown = true;
			while (grown)
			{
				grown = false;
				int smallest = int.MaxValue;
				foreach (int channel in order)
					smallest = Math.Min(smallest, levels[channel]);
				foreach (int channel in order)
				{
					if (levels[channel] != smallest)
						continue;
					levels[channel]++;
					if (levels[0] * levels[1] * levels[2] <= colorCount)
					{
						grown = true;
						break;
					}
					levels[channel]--;
				}
			}
			return levels;
		}

		/// <summary>
		/// Maps every pixel onto a fixed palette: for a gray image, or fewer than 8 colours, a ramp
		/// of colorCount grays applied to the luminance; otherwise the colour cube of
		/// <see cref="GetCubeLevels"/>, each channel quantized on its own. SCALE rounds each value to
		/// the nearest level (or with DontScalePixels keeps its top bits); HALFTONE and BAYER round
		/// up where the fraction of a level exceeds the screen threshold of the pixel; DIFFUSE
		/// rounds and passes the error on to the next pixels.
		/// </summary>
		private static ImGearRGBQuad[] ReduceToFixedPalette(byte[] rgb, byte[] indices, int width, int height, int colorCount, bool gray, ImGearReductionMethods method, ImGearReductionOptions options)
		{
			bool useRamp = gray || colorCount < 8;
			int[] levels = useRamp ? new int[] { colorCount } : GetCubeLevels(colorCount);
			int planes = levels.Length;

			ImGearRGBQuad[] palette;
			if (useRamp)
			{
				palette = new ImGearRGBQuad[colorCount];
				for (int i = 0; i < colorCount; i++)
					palette[i] = new ImGearRGBQuad(LevelValue(i, colorCount));
			}
			else
			{
				palette = new ImGearRGBQuad[levels[0] * levels[1] * levels[2]];
				for (int r = 0; r < levels[0]; r++)
					for (int g = 0; g < levels[1]; g++)
						for (int b = 0; b < levels[2]; b++)
							palette[(r * levels[1] + g) * levels[2] + b] = new ImGearRGBQuad(LevelValue(r, levels[0]), LevelValue(g, levels[1]), LevelValue(b, levels[2]));
			}

			// The pixel values to quantize, one plane per level count.
			int[] values = new int[width * height * planes];
			for (int pixel = 0, offset = 0; pixel < width * height; pixel++, offset += 3)
			{
				if (useRamp)
					values[pixel] = Luminance(rgb, offset);
				else
				{
					values[pixel * 3] = rgb[offset];
					values[pixel * 3 + 1] = rgb[offset + 1];
					values[pixel * 3 + 2] = rgb[offset + 2];
				}
			}

			int[] quantized = new int[values.Length];
			switch (method)
			{
				case ImGearReductionMethods.SCALE:
					bool truncate = options.Scale != null && options.Scale.DontScalePixels;
					for (int i = 0; i < values.Length; i++)
					{
						int count = levels[i % planes];
						quantized[i] = truncate ? values[i] * count / 256 : (values[i] * (count - 1) + 127) / 255;
					}
					break;
				case ImGearReductionMethods.HALFTONE:
					OrderedDither(values, quantized, width, height, levels, CreateClusteredDotScreen(options.Halftone == null ? 4 : options.Halftone.CellSize));
					break;
				case ImGearReductionMethods.BAYER:
					OrderedDither(values, quantized, width, height, levels, CreateBayerMatrix(options.Bayer == null ? 4 : options.Bayer.MatrixSize));
					break;
				default:
					DiffuseError(values, quantized, width, height, levels, options.Diffuse == null || options.Diffuse.Serpentine);
					break;
			}

			for (int pixel = 0; pixel < width * height; pixel++)
			{
				if (useRamp)
					indices[pixel] = (byte)quantized[pixel];
				else
					indices[pixel] = (byte)((quantized[pixel * 3] * levels[1] + quantized[pixel * 3 + 1]) * levels[2] + quantized[pixel * 3 + 2]);
			}
			return palette;
		}

		/// <summary>
		/// The 8-bit value of level index of count levels spread evenly from 0 to 255.
		/// </summary>
		private static int LevelValue(int index, int count)
		{
			return count < 2 ? 0 : (index * 255 + (count - 1) / 2) / (count - 1);
		}

		/// <summary>
		/// A value lies between two levels; it takes the upper one where its fraction of the step
		/// exceeds the screen threshold at the pixel's place in the tiled screen.
		/// </summary>
		private static void OrderedDither(int[] values, int[] quantized, int width, int height, int[] levels, double[,] screen)
		{
			int planes = levels.Length;
			int size = screen.GetLength(0);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					double threshold = screen[y % size, x % size];
					for (int plane = 0; plane < planes; plane++)
					{
						int i = (y * width + x) * planes + plane;
						int count = levels[plane];
						double scaled = values[i] * (count - 1) / 255.0;
						int level = (int)Math.Floor(scaled);
						if (scaled - level > threshold && level < count - 1)
							level++;
						quantized[i] = level;
					}
				}
			}
		}

		/// <summary>
		/// The thresholds of a Bayer matrix of side 2, 4, 8 or 16 (other sizes take the nearest one
		/// below, at least 2), each (rank + 0.5) / side².
		/// </summary>
		private static double[,] CreateBayerMatrix(int size)
		{
			int side = 2;
			while (side * 2 <= Math.Min(16, size))
				side *= 2;
			int[,] rank = { { 0, 2 }, { 3, 1 } };
			for (int n = 2; n < side; n *= 2)
			{
				int[,] next = new int[n * 2, n * 2];
				for (int y = 0; y < n; y++)
				{
					for (int x = 0; x < n; x++)
					{
						int value = rank[y, x] * 4;
						next[y, x] = value;
						next[y, x + n] = value + 2;
						next[y + n, x] = value + 3;
						next[y + n, x + n] = value + 1;
					}
				}
				rank = next;
			}
			return ToThresholds(rank, side);
		}

		/// <summary>
		/// A clustered-dot screen of side 2 to 16: the cells are ranked by their distance from the
		/// centre of the cell, nearest first, so the dot of bright values grows from the centre.
		/// </summary>
		private static double[,] CreateClusteredDotScreen(int size)
		{
			int side = Math.Max(2, Math.Min(16, size));
			int cells = side * side;
			int[] order = new int[cells];
			double[] distance = new double[cells];
			double centre = side / 2.0;
			for (int i = 0; i < cells; i++)
			{
				double dx = i % side + 0.5 - centre;
				double dy = i / side + 0.5 - centre;
				// The angle breaks ties between cells at one distance, so the dot grows around.
				distance[i] = (dx * dx + dy * dy) * cells + (Math.Atan2(dy, dx) + Math.PI) / (2 * Math.PI);
				order[i] = i;
			}
			Array.Sort(distance, order);
			int[,] rank = new int[side, side];
			for (int i = 0; i < cells; i++)
				rank[order[i] / side, order[i] % side] = i;
			return ToThresholds(rank, side);
		}

		private static double[,] ToThresholds(int[,] rank, int side)
		{
			double[,] thresholds = new double[side, side];
			for (int y = 0; y < side; y++)
				for (int x = 0; x < side; x++)
					thresholds[y, x] = (rank[y, x] + 0.5) / (side * side);
			return thresholds;
		}

		/// <summary>
		/// Floyd-Steinberg: each value, with the error it received, is rounded to the nearest level,
		/// and its error goes 7/16 to the next pixel of the row, 3/16, 5/16 and 1/16 to the three
		/// below. With serpentine every other row runs right to left.
		/// </summary>
		private static void DiffuseError(int[] values, int[] quantized, int width, int height, int[] levels, bool serpentine)
		{
			int planes = levels.Length;
			double[] current = new double[(width + 2) * planes];
			double[] next = new double[(width + 2) * planes];
			for (int y = 0; y < height; y++)
			{
				bool reverse = serpentine && (y % 2 == 1);
				int step = reverse ? -1 : 1;
				for (int n = 0; n < width; n++)
				{
					int x = reverse ? width - 1 - n : n;
					for (int plane = 0; plane < planes; plane++)
					{
						int i = (y * width + x) * planes + plane;
						int count = levels[plane];
						int slot = (x + 1) * planes + plane;
						double value = Math.Max(0.0, Math.Min(255.0, values[i] + current[slot]));
						int level = (int)Math.Floor(value * (count - 1) / 255.0 + 0.5);
						level = Math.Max(0, Math.Min(count - 1, level));
						quantized[i] = level;
						double error = value - LevelValue(level, count);
						current[slot + step * planes] += error * 7 / 16;
						next[slot - step * planes] += error * 3 / 16;
						next[slot] += error * 5 / 16;
						next[slot + step * planes] += error / 16;
					}
				}
				double[] swap = current;
				current = next;
				next = swap;
				Array.Clear(next, 0, next.Length);
			}
		}

		/// <summary>
		/// Black (entry 0) below the luminance threshold, white (entry 1) from it on.
		/// </summary>
		private static ImGearRGBQuad[] ReduceBitonal(byte[] rgb, byte[] indices, int threshold)
		{
			for (int offset = 0, pixel = 0; offset < rgb.Length; offset += 3, pixel++)
				indices[pixel] = (byte)(Luminance(rgb, offset) >= threshold ? 1 : 0);
			return new ImGearRGBQuad[] { new ImGearRGBQuad(0), new ImGearRGBQuad(255) };
		}

	}
}
