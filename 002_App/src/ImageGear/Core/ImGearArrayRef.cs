using System;

namespace ImageGear.Core
{
	/// <summary>
	/// A reference into a typed array: the array itself (byte[], short[], int[] ...) and the index
	/// of the first element the reference points at. Rows of a DIB are handed out this way, so a
	/// reader indexes Content from Offset on.
	/// </summary>
	public class ImGearArrayRef
	{
		private Array content;
		private int offset;

		/// <summary>
		/// An empty reference, with no array and offset 0.
		/// </summary>
		public ImGearArrayRef()
		{
		}

		/// <summary>
		/// A reference to the start of an array.
		/// </summary>
		public ImGearArrayRef(Array content)
			: this(content, 0)
		{
		}

		/// <summary>
		/// A reference to element offset of an array.
		/// </summary>
		public ImGearArrayRef(Array content, int offset)
		{
			this.content = content;
			this.offset = offset;
		}

		/// <summary>
		/// The array referred to.
		/// </summary>
		public Array Content
		{
			get { return content; }
		}

		/// <summary>
		/// The index of the first element referred to.
		/// </summary>
		public int Offset
		{
			get { return offset; }
			set { offset = value; }
		}
	}
}
