/*
 * Checks whether an interpolation mode suits a bitmap's palette, and gives a resampler base whose
 * Process drives row-by-row work through overridable hooks. ShouldInterpolate looks only at the
 * options and the source palette. Process calls Initialize once and then ProcessRow once per
 * destination row.
 */
using ImageGear.Core;
using ImageGear.Processing;

namespace BinaryFilters
{
#pragma warning disable 1591
	
	/////////////////////////////////////////////////////////////////////////////
	class InterpolationHelper
	{
			/////////////////////////////////////////////////////////////////////
			private InterpolationHelper(){}

			/////////////////////////////////////////////////////////////////////
			static internal bool ShouldInterpolate(ImGearDIB dib, int width, int height, 
				ImGearInterpolationOptions options)
			{
				// With no options at all the answer is true, the same as for NONE or
				// NEAREST_NEIGHBOR.
				if( options == null )
				{
					return true;
				}
					
				switch( options.Interpolation )
				{
					// PRESERVE_BLACK, PRESERVE_WHITE, GRAYSCALE and any value not listed below all
					// share the default and yield false.
					case ImGearInterpolations.PRESERVE_BLACK:
					case ImGearInterpolations.PRESERVE_WHITE:
					case ImGearInterpolations.GRAYSCALE:
					default:
						return false;

					case ImGearInterpolations.NONE:
						return true;

					case ImGearInterpolations.AVERAGE:
						// AVERAGE, BILINEAR and BICUBIC use the same test: true when there is no
						// palette or the palette passes IsRgbPalette, otherwise whatever
						// IsGrayscale returns.
						if( dib.Palette == null ) return true;
						if( ImageScaling.PaletteUtil.IsRgbPalette( dib.Palette ) ) return true;
						return ImageScaling.PaletteUtil.IsGrayscale( dib.Palette );

					case ImGearInterpolations.BILINEAR:
						if( dib.Palette == null ) return true;
						if( ImageScaling.PaletteUtil.IsRgbPalette( dib.Palette ) ) return true;
						return ImageScaling.PaletteUtil.IsGrayscale( dib.Palette );

					case ImGearInterpolations.NEAREST_NEIGHBOR:
						return true;

					case ImGearInterpolations.BICUBIC:
						if( dib.Palette == null ) return true;
						if( ImageScaling.PaletteUtil.IsRgbPalette( dib.Palette ) ) return true;
						return ImageScaling.PaletteUtil.IsGrayscale( dib.Palette );
				}
		}
	} // InterpolationHelper


	/////////////////////////////////////////////////////////////////////////////
	class ImageResamplerBase
	{
			/////////////////////////////////////////////////////////////////////
			protected	ImGearDIB   m_srcdib,   m_dstdib;
			protected	int			m_srcwidth,	m_srcheight;
			protected	int			m_dstwidth,	m_dstheight;
			protected	double		m_kx,       m_ky;

			protected	int			m_channelcount;
			protected	int			m_pixelsize;
			protected	int			m_channelsize;

			protected	int[]		m_XScaleInfo, m_YScaleInfo;


			/////////////////////////////////////////////////////////////////////
			public ImageResamplerBase(	ImGearDIB	source, 
						ImGearDIB	destination)
			{
				m_srcdib	= source;
				m_dstdib	= destination;

				m_srcwidth	= source.Width;
				m_srcheight	= source.Height;
				m_dstwidth	= destination.Width;
				m_dstheight	= destination.Height;

				m_channelcount = source.ChannelCount;
				// Bits are rounded up to whole bytes, e.g. 12 bits gives (12+7)/8 = 2 and 8 bits
				// gives 1.
				m_channelsize = (source.BitsPerChannel+7)/8;

				// Ratios of source to destination size, e.g. 200/100 = 2.0 when halving. Because
				// the division is in double, a zero destination size gives infinity instead of an
				// exception.
				m_kx		= (double)m_srcwidth / (double)m_dstwidth;
				m_ky		= (double)m_srcheight / (double)m_dstheight;
				
			}
			/////////////////////////////////////////////////////////////////////
			public void Process()
			{
				// Initialize runs before any row, so per-run setup done there is in place for
				// ProcessRow calls 0 through m_dstheight-1.
				Initialize();
				for( int k = 0; k < m_dstheight; k++ )
					ProcessRow(k);
			}

			/////////////////////////////////////////////////////////////////////
			protected virtual void ProcessRow(int row){}
			protected virtual void Initialize(){}


	} // ImageResamplerBase
} // BinaryFilters
