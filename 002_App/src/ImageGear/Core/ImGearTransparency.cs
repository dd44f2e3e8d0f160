namespace ImageGear.Core
{
	/// <summary>
	/// The transparency of a page: the colour that shows where the image is transparent.
	/// </summary>
	public class ImGearTransparency
	{
		private IImGearRGBQuad displayColor;

		/// <summary>
		/// A transparency whose transparent pixels have the given colour.
		/// </summary>
		public ImGearTransparency(int red, int green, int blue)
		{
			displayColor = new ImGearRGBQuad(red, green, blue);
		}

		/// <summary>
		/// The colour of the transparent pixels.
		/// </summary>
		public IImGearRGBQuad DisplayColor
		{
			get { return displayColor; }
		}
	}
}
