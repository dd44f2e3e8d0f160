using System;

namespace ImageGear.Core
{
	/// <summary>
	/// A page of a document: its image, if it has one, and its metadata.
	/// </summary>
	public abstract class ImGearPage
	{
		private ImGearDIB dib;
		private ImGearMetadataHead metadata = new ImGearMetadataHead();
		private IImGearOrientation orientation = new ImGearOrientation(ImGearOrientationModes.TOP_LEFT);

		/// <summary>
		/// The pixels of the page, or null for a page without an image.
		/// </summary>
		public ImGearDIB DIB
		{
			get { return dib; }
			set { dib = value; }
		}

		/// <summary>
		/// The metadata of the page.
		/// </summary>
		public ImGearMetadataHead Metadata
		{
			get { return metadata; }
		}

		/// <summary>
		/// Where the first row and column of the image are shown; TOP_LEFT unless a codec or a
		/// caller sets another.
		/// </summary>
		public IImGearOrientation Orientation
		{
			get { return orientation; }
			set { orientation = value; }
		}

		/// <summary>
		/// A copy of the page with its own copy of the image and of the metadata nodes.
		/// </summary>
		public virtual ImGearPage Clone()
		{
			ImGearPage copy = (ImGearPage)MemberwiseClone();
			if (orientation != null)
			{
				copy.orientation = new ImGearOrientation(orientation.Value);
			}
			if (dib != null)
			{
				copy.dib = ImGearDIB.Create(dib.Width, dib.Height, new ImGearColorSpace(dib.ColorSpace.Value), dib.ChannelDepths, false);
				ImGearDIB.Copy(copy.dib, dib);
			}
			copy.metadata = new ImGearMetadataHead();
			copy.metadata.Child = metadata.Child == null ? null : metadata.Child.Clone();
			return copy;
		}
	}
}
