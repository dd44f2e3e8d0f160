using System.Collections.Generic;

namespace ImageGear.Formats
{
	/// <summary>
	/// The text tables the codecs look their names, extensions and messages up in, by key.
	/// </summary>
	internal static class ImGearLocalisableResources
	{
		/// <summary>
		/// Format names and the messages of the errors a codec raises.
		/// </summary>
		public static readonly ResourceTable FormatsResources = new ResourceTable(new string[]
		{
			"Formats_NAME_ITMG", "ITMG",
			"Formats_EXCEPTION_INTERNAL", "The codec met data it can't handle",
			"Formats_EXCEPTION_GetOptionsID", "The compression of the file is not supported"
		});

		/// <summary>
		/// Default file name extensions.
		/// </summary>
		public static readonly ResourceTable DefaultsResources = new ResourceTable(new string[]
		{
			"Defaults_EXT_ITMG", "itmg"
		});

		/// <summary>
		/// A table of texts by key.
		/// </summary>
		internal sealed class ResourceTable
		{
			private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

			/// <summary>
			/// A table of the key and text pairs given one after the other.
			/// </summary>
			public ResourceTable(string[] pairs)
			{
				for (int i = 0; i + 1 < pairs.Length; i += 2)
				{
					texts[pairs[i]] = pairs[i + 1];
				}
			}

			/// <summary>
			/// The text of the key; a key the table lacks gives the key itself.
			/// </summary>
			public string GetString(string name)
			{
				string text;
				return texts.TryGetValue(name, out text) ? text : name;
			}
		}
	}

	/// <summary>
	/// The full names of the formats.
	/// </summary>
	internal static class ImGearFileFormatNames
	{
		public const string Titan = "ITMG image";
	}
}
