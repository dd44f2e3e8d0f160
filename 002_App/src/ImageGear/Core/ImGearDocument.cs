using System.Collections.Generic;

namespace ImageGear.Core
{
	/// <summary>
	/// The pages of a file, in order.
	/// </summary>
	public class ImGearDocument
	{
		private List<ImGearPage> pages = new List<ImGearPage>();

		public List<ImGearPage> Pages
		{
			get { return pages; }
		}
	}
}
