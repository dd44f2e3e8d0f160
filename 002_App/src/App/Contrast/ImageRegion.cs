/*
 * Turns an optional rectangle into a working region inside the image: a null or empty rectangle
 * means the whole image, the origin is clamped inside the bounds, the size is shrunk to fit, and
 * inclusive right and bottom edges are derived.
 */
namespace App.Contrast {
	using global::ImageGear.Core;
	/// <summary>
	/// Clamps a working rectangle to the bounds of an ImGearDIB.
	/// General base class for different configurations.
	/// </summary>
	internal class ImageRegion {
		public int m_rectleft;
		public int m_recttop;
		public int m_rectwidth;
		public int m_rectheight;
		public int m_rectright;
		public int m_rectbottom;
		public ImageRegion(ImGearDIB pSrcDIB, IImGearRectangle rect) {
			if (rect == null || rect.IsEmpty() == true) {
				m_rectleft = 0;
				m_recttop = 0;
				m_rectwidth = pSrcDIB.Width;
				m_rectheight = pSrcDIB.Height;
			} else {
				m_rectleft = rect.Left;
				m_recttop = rect.Top;
				m_rectwidth = rect.Width;
				m_rectheight = rect.Height;
			}

			if (m_rectleft < 0) {
				m_rectleft = 0;
			} else if (m_rectleft >= pSrcDIB.Width) {
				m_rectleft = pSrcDIB.Width - 1;
			}

			if (m_recttop < 0) {
				m_recttop = 0;
			} else if (m_recttop >= pSrcDIB.Height) {
				m_recttop = pSrcDIB.Height - 1;
			}

			// E.g. on a 100-wide image, left 90 with width 50 shrinks the width to 10.
			if (m_rectleft + m_rectwidth > pSrcDIB.Width) {
				m_rectwidth = pSrcDIB.Width - m_rectleft;
			}

			if (m_recttop + m_rectheight > pSrcDIB.Height) {
				m_rectheight = pSrcDIB.Height - m_recttop;
			}

			// Edges are inclusive: left 10 with width 5 gives right 14.
			m_rectright = m_rectleft + m_rectwidth - 1;
			m_rectbottom = m_recttop + m_rectheight - 1;
		}
	}
}
