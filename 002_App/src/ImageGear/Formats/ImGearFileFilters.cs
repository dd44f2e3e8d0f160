using System.Collections.Generic;
using FormatPlugins;

namespace ImageGear.Formats
{
	/// <summary>
	/// A list of format filters, in the order they are tried when a stream's format is detected.
	/// </summary>
	public class ImGearFileFilters
	{
		private List<FormatFilter> filters = new List<FormatFilter>();

		/// <summary>
		/// Appends the filter.
		/// </summary>
		internal void Add(FormatFilter filter)
		{
			filters.Add(filter);
		}

		/// <summary>
		/// The first filter with the format id, or null.
		/// </summary>
		internal FormatFilter Get(ImGearFormats format)
		{
			foreach (FormatFilter filter in filters)
			{
				if (filter.Format == format)
				{
					return filter;
				}
			}
			return null;
		}

		/// <summary>
		/// The first filter, among those that detect, whose signature the stream holds at its
		/// start; null if none does. The stream is left at its start, with the byte order that the
		/// detecting filter set; a filter that doesn't detect leaves the order as it found it.
		/// </summary>
		internal FormatFilter Detect(ToolkitModules.FileHandle file)
		{
			ImageDataDescriptors.ByteOrder order = file.Order;
			foreach (FormatFilter filter in filters)
			{
				if (!filter.DetectionEnabled)
				{
					continue;
				}

				file.Seek(0L, FormatCapabilities.StreamPosition.BEGIN);
				bool found;
				try
				{
					found = filter.IsSignatureValid(file);
				}
				catch (System.IO.EndOfStreamException)
				{
					found = false;
				}

				if (found)
				{
					file.Seek(0L, FormatCapabilities.StreamPosition.BEGIN);
					return filter;
				}
				file.Order = order;
			}

			file.Seek(0L, FormatCapabilities.StreamPosition.BEGIN);
			return null;
		}
	}
}
