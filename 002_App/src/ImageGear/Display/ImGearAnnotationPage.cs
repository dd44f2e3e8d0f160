namespace ImageGear.Display
{
	/// <summary>
	/// Base of the annotation pages a page display shows over its image (IImGearPageDisplay.ARTPage).
	/// </summary>
	public abstract class ImGearAnnotationPage
	{
	}
}
