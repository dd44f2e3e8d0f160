/*
 * Subclasses describe a selection by reporting its type and a read-only list of its points.
 */
using System.Collections.ObjectModel;
using ImageGear.Core;

namespace ImageGear.ART
{
	public abstract class ImGearARTSelection
	{
		public abstract ImGearARTSelectionType SelectionType
		{
			get;
		}

		public abstract ReadOnlyCollection<ImGearPoint> SelectionPoints
		{
			get;
		}
	}
}
