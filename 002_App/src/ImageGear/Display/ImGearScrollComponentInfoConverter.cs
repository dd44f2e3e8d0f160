using System.ComponentModel;

namespace ImageGear.Display
{
	/// <summary>
	/// Shows the range, page, position and mode of a scroll bar in a property grid as expandable
	/// fields.
	/// </summary>
	public class ImGearScrollComponentInfoConverter : ExpandableObjectConverter
	{
	}
}
