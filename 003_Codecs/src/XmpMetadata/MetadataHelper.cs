using ImageGear.Core;
using ImageGear.Formats;

namespace XmpMetadata
{
	/// <summary>
	/// Finds the XMP packet a page carries in its metadata and hands it on to a writer. The packet
	/// is kept as an XMP resource block (format PHOTOSHOP, tag 1060), wherever in the tree it sits
	/// (a PSD resource section, or a TIFF or JPEG tag that holds resource blocks).
	/// </summary>
	internal static class MetadataHelper
	{
		private const int XmpResourceID = 1060;
		private const int DataLeafTag = 4;

		/// <summary>
		/// The first XMP resource in the page's metadata, depth first, or null.
		/// </summary>
		public static ImGearMetadataTree FindXmpTree(ImGearMetadataHead metadata)
		{
			return metadata == null ? null : FindXmpTree(metadata.Child as ImGearMetadataTree);
		}

		private static ImGearMetadataTree FindXmpTree(ImGearMetadataTree tree)
		{
			if (tree == null)
			{
				return null;
			}
			if (tree.Format == ImGearMetadataFormats.PHOTOSHOP && tree.Tag == XmpResourceID)
			{
				return tree;
			}
			foreach (ImGearMetadataNode child in tree.Children)
			{
				ImGearMetadataTree found = FindXmpTree(child as ImGearMetadataTree);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Makes the XMP tree one the given format writes: it has to be an XMP resource block; the
		/// PSD writer takes it as it is, a tree of any other kind is emptied so nothing is written.
		/// </summary>
		public static void SetTargetFormat(ImGearMetadataTree tree, ImGearFormats format)
		{
			if (tree == null)
			{
				return;
			}
			if (tree.Format != ImGearMetadataFormats.PHOTOSHOP || tree.Tag != XmpResourceID || format != ImGearFormats.PSD)
			{
				System.Collections.ArrayList children = new System.Collections.ArrayList();
				foreach (ImGearMetadataNode child in tree.Children)
				{
					children.Add(child);
				}
				foreach (ImGearMetadataNode child in children)
				{
					tree.Children.Remove(child);
				}
			}
		}

		/// <summary>
		/// The XMP packet the tree holds, or null when it holds none.
		/// </summary>
		public static byte[] Serialize(ImGearMetadataTree tree)
		{
			if (tree == null)
			{
				return null;
			}
			ImGearMetadataLeaf data = tree.Children.LookUp(DataLeafTag) as ImGearMetadataLeaf;
			return data == null ? null : data.Data as byte[];
		}
	}
}
