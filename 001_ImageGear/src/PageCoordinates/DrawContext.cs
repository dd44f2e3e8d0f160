using System.Drawing;

namespace PageCoordinates
{
	/// <summary>
	/// What a mark renderer draws on and tests against.
	/// </summary>
	internal class DrawContext
	{
		internal readonly Graphics m_graphics;

		/// <summary>
		/// True while drawing for a printer; selection handles are then left out.
		/// </summary>
		internal readonly bool m_printing;

		public DrawContext(Graphics graphics, bool printing)
		{
			m_graphics = graphics;
			m_printing = printing;
		}
	}
}
