namespace ImageGear.Evaluation
{
	using ImageGear.Core;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	#region True Color watermark

	/// <summary>
	/// Summary description for ImGearWMTrueColor.
	/// </summary>
	internal sealed partial class TrueColorWatermark : UserControl
	{
		private ImGearPixel transparentColor;

		/// <summary>
		/// WMTrueColor CTR
		/// </summary>
		public TrueColorWatermark()
		{
			InitializeComponent();

			// Three channels of 8 bits each; indices 0 to 2 below must stay within this channel
			// count.
			transparentColor = new ImGearPixel(3, 8);

			// All channels zero makes black the transparent key, so black pixels of the logo are
			// skipped when blending.
			transparentColor[0] = 0;
			transparentColor[1] = 0;
			transparentColor[2] = 0;
		}

		/// <summary>
		/// WMTrueColor DW
		/// </summary>
		public int DesignWidth
		{
			// Fixed logo size, 557 by 433, independent of the control's actual size.
			get
			{
				return 557;
			}
		}

		/// <summary>
		/// WMTrueColor DH
		/// </summary>
		public int DesignHeight
		{
			get
			{
				return 433;
			}
		}

		/// <summary>
		/// Returns transparent color of logo.
		/// </summary>
		public ImGearPixel TransparentColor
		{
			get
			{
				return this.transparentColor;
			}
		}
	}

	#endregion

}
