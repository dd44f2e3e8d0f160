namespace PageCoordinates
{
	/// <summary>
	/// What a mark renderer draws on and tests against: the surface and the page.
	/// </summary>
	internal class Ⴀ
	{
		public Ⴀ(System.Drawing.Graphics graphics, ImageGear.ART.ImGearARTPage page)
		{
			Graphics = graphics;
			Page = page;
		}

		public System.Drawing.Graphics Graphics { get; private set; }

		public ImageGear.ART.ImGearARTPage Page { get; private set; }
	}
}
