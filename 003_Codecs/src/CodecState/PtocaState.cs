using System;
using ImageGear.Core;

namespace CodecState
{
	/// <summary>
	/// A coded font of a PTOCA page, as its map coded font field names it: the character set,
	/// the code page, the font typeface and the character width (in 1440ths of an inch, scaled).
	/// </summary>
	internal struct FontEntry
	{
		public ushort GCSGID;
		public ushort CPGID;
		public ushort FGID;
		public ushort wWidth;
	}

	/// <summary>
	/// What the reader of a PTOCA page keeps between control sequences: the presentation space,
	/// the current position, margins and font, the code page, and the text waiting to be drawn.
	/// Positions and sizes are in 1440ths of an inch, multiplied by Factor.
	/// </summary>
	internal struct PtocaState
	{
		/// <summary>
		/// The scale applied to every size and position read.
		/// </summary>
		public double Factor;

		/// <summary>
		/// The size of the presentation space, from its descriptor.
		/// </summary>
		public short Width;
		public short Height;
		public ImGearResolution Res;

		/// <summary>
		/// The presentation text descriptor.
		/// </summary>
		public AfpPtoca.TextPlacement PtocaDescr;

		/// <summary>
		/// The inline position, the baseline position, the inline margin and the baseline
		/// increment.
		/// </summary>
		public uint XPos;
		public uint YPos;
		public uint InlineMargin;
		public int BaselineInc;

		/// <summary>
		/// The text orientation.
		/// </summary>
		public int Orient;

		/// <summary>
		/// The text colour.
		/// </summary>
		public System.Drawing.Color Color;

		/// <summary>
		/// The coded fonts mapped for the page, GridSize of them, and the local id of the one in
		/// use; IsFontChanged is set when the font must be built again before the next text.
		/// </summary>
		public FontEntry[] Grid;
		public int GridSize;
		public byte CodedFont;
		public bool IsFontChanged;

		/// <summary>
		/// The table that turns the page's character codes into the codes drawn.
		/// </summary>
		public byte[] CodePage;

		/// <summary>
		/// The characters waiting to be drawn, OutputSize of them.
		/// </summary>
		public byte[] OutputString;
		public uint OutputSize;
	}
}
