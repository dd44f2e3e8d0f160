/*
 * Holds one scroll bar's range, page, position and mode as public mutable fields, with a type
 * converter attached.
 */
using System.ComponentModel;

namespace ImageGear.Display
{
	[TypeConverter(typeof(ImGearScrollComponentInfoConverter))]
	public struct ImGearScrollComponentInfo
	{
		public int														Max;
		public int														Min;
		public int														Page;
		public int														Pos;
		public ImGearScrollBarModes						Mode;
	}
}
