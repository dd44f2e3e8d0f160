using System;

using ImageGear.Core;

namespace ImageGear.Processing.Layers
{
	/// <summary>
	/// Represents an image layer in a set of image layers.
	/// </summary>
	public class ImGearImageLayer : ImGearLayer
	{
		/// <summary>
		/// Image for this layer.
		/// </summary>
		private ImGearPage m_pImage;
		/// <summary>
		/// Location of the <see cref="ImGearImageLayer"/>.
		/// </summary>
		protected ImGearPoint m_rcPoint = new ImGearPoint(0, 0);
		/// <summary>
		/// Opacity of the <see cref="ImGearImageLayer"/>.
		/// </summary>
		protected int m_nOpacity = 255;
		/// <summary>
		/// The default constructor for the <see cref="ImGearImageLayer"/>.
		/// </summary>
		[Obsolete("ImGearImageLayer() constructor will be removed from the public API in a future release. Use ImGearImageLayer(ImGearPage) constructor instead.", false)]
		protected ImGearImageLayer()
		{
		}
		/// <summary>
		/// The page is stored as passed, not copied, so caller and layer share it.
		/// </summary>
		public ImGearImageLayer(ImGearPage page)
		{
			m_pImage = page;
		}
		/// <summary>
		/// Returns the type of the <see cref="ImGearImageLayer"/>.
		/// </summary>
		public override ImGearLayerType Type { get { return ImGearLayerType.Image; } }
		/// <summary>
		/// Returns the <see cref="ImGearPage"/> that is represented by this <see cref="ImGearImageLayer"/>.
		/// </summary>
		public ImGearPage Image { get { return m_pImage; } }
		/// <summary>
		/// Property that sets and gets the coordinates of the <see cref="ImGearImageLayer"/>.
		/// </summary>
		public ImGearPoint Location
		{
			get { return m_rcPoint; }
			set { m_rcPoint = value; }
		}
		/// <summary>
		/// Property that sets and gets the Opacity of the <see cref="ImGearImageLayer"/>.
		/// </summary>
		public int Opacity
		{
			get { return m_nOpacity; }
			set { m_nOpacity = value; }
		}

		internal override ImGearLayer CreateInstance()
		{
			// This instance has no page until CopyTo assigns a clone of the source's page.
			return new ImGearImageLayer();
		}

		internal override void CopyTo(ImGearLayer desc)
		{
			// Base-class state is copied first. The image-specific fields are copied only when the
			// target is an image layer.
			base.CopyTo (desc);

			if (desc is ImGearImageLayer)
			{
				ImGearImageLayer desc_ = (ImGearImageLayer)desc;
				// The copy gets its own cloned page, so changes to it do not reach the source.
				// This requires the source layer to have a page.
				desc_.m_pImage = m_pImage.Clone();
				desc_.m_rcPoint.X = m_rcPoint.X;
				desc_.m_rcPoint.Y = m_rcPoint.Y;
				desc_.m_nOpacity = m_nOpacity;
			}
		}
	}
}
