using System.ComponentModel;

namespace ImageGear.Display
{
	/// <summary>
	/// Shows a page display in a property grid as an expandable set of its settings.
	/// </summary>
	public class ImGearPageDisplayConverter : ExpandableObjectConverter
	{
	}
}
