using System.ComponentModel;

namespace ImageGear.Display
{
	/// <summary>
	/// Base of the annotation pages a page display shows over its image (IImGearPageDisplay.ARTPage).
	/// It tells listeners when a property of the page changes.
	/// </summary>
	public abstract class ImGearAnnotationPage : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for the named property.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Draws the visible marks of the page on graphics, placed by the view and the page
		/// display; offsetLeft and offsetTop move the image-coordinate marks.
		/// </summary>
		internal abstract void DrawMarks(IImGearScrollableView imGearScrollableView, ImGearPageDisplay imGearPageDisplay, ႳႳႳ.DrawTarget graphics, int offsetLeft, int offsetTop, bool printing, object dc, int resY);
	}
}
