using ImageGear.Core;
namespace ImageGear.Processing
{
	/// <summary>
	/// ImGearProcessingverifier requirements checking class.
	/// </summary>
	public sealed class ImGearProcessingVerifier
	{
		internal ImGearProcessingVerifier()
		{
		}

		/// <summary>
		/// A page is usable only if it is not null and is either a vector page or a raster page
		/// whose image is not empty; any other page kind is refused.
		/// </summary>
		bool IsPageSupported(ImGearPage page)
		{
			if (page == null)
			{
				return false;
			}

			// The license check runs only after the null test, so a null page returns false
			// without reaching it; empty raster pages and unknown page kinds still pass through it
			// before being rejected.
			ImGearLicense.RequireLicense(ToolkitModules.ToolkitModule.CORE,
				StringDecoding.StringDecoder5.GetString( 0x1D626202 ));
			if (page is ImGearVectorPage)
			{
				return true;
			}
			else if (page is ImGearRasterPage)
			{
				return !page.DIB.IsEmpty();
			}
			else
				return false;
		}


		/// <summary>
		/// Indicates whether an image can be flipped or not.
		/// </summary>
		/// <param name="page">A source <see cref="T:ImGearPage"/>.</param>
		///<seealso cref="T:ImGearPage"/>
		///<returns>
		/// True If an image can be flipped.
		/// False If an image can't be flipped.
		/// </returns>
		public bool CanApplyFlip(ImGearPage page)
		{
			if (!IsPageSupported(page))
			{
				return false;
			}

			ImGearVectorPage vectorPage = 
				page as ImGearVectorPage;
			// Raster pages have no per-operation restrictions, so only vector pages are asked
			// whether they support the operation.
			if (vectorPage != null)
			{
				return (vectorPage.SupportsOperations(App.Imaging2.ImageOperations.Flip));
			}
			return true;
		}

		/// <summary>
		/// Indicates whether an image can be cropped or not.
		/// </summary>
		/// <param name="page">A source <see cref="T:ImGearPage"/>.</param>
		/// <returns>
		/// True if an image can be cropped.
		/// False if an image can't be cropped.
		/// </returns>
		///<seealso cref="T:ImGearPage"/>
		public bool CanApplyCrop(ImGearPage page)
		{
			if (!IsPageSupported(page))
			{
				return false;
			}

			ImGearVectorPage vectorPage = 
				page as ImGearVectorPage;
			if (vectorPage != null)
			{
				return (vectorPage.SupportsOperations(App.Imaging2.ImageOperations.Crop));
			}
			return true;
		}

		/// <summary>
		/// Indicates whether an image can be rotated or not.
		/// </summary>
		/// <param name="page">A source <see cref="T:ImGearPage"/>.</param>
		/// <param name="rotationMode">A value specifying the type of rotation operation.</param>
		/// <returns>
		/// True if an image can be rotated.
		/// False if an image can't be rotated.
		/// </returns>
		///<seealso cref="T:ImGearPage"/>
		public bool CanApplyRotate(ImGearPage page, ImGearRotationModes rotationMode)
		{
			if (!IsPageSupported(page))
			{
				return false;
			}

			ImGearVectorPage vectorPage = 
				page as ImGearVectorPage;
			if (vectorPage != null)
			{
				// The rotation mode does not change the result; only page support and vector
				// capability decide it.
				return (vectorPage.SupportsOperations(App.Imaging2.ImageOperations.Rotate));
			}
			return true;
		}

		/// <summary>
		/// Indicates whether an image can be rotated or not.
		/// </summary>
		/// <param name="page">A source <see cref="T:ImGearPage"/>.</param>
		/// <param name="interpolation">Indicates the type of <see cref="T:ImGearInterpolations"/> that will be used.</param>
		/// <returns>
		/// True if an image can be rotated.
		/// False if an image can't be rotated.
		/// </returns>
		///<seealso cref="T:ImGearPage"/>
		///<seealso cref="T:ImGearInterpolations"/>
		public bool CanApplyRotate(ImGearPage page, ImGearInterpolations interpolation)
		{
			if (!IsPageSupported(page))
			{
				return false;
			}

			ImGearVectorPage vectorPage = 
				page as ImGearVectorPage;
			// A vector page must support rotation before the interpolation is looked at at all.
			if (vectorPage != null && !vectorPage.SupportsOperations(
					App.Imaging2.ImageOperations.Rotate))
				return false;

			if (interpolation == ImGearInterpolations.NEAREST_NEIGHBOR)
			{
				return true;
			}
			else if (interpolation == ImGearInterpolations.BILINEAR
				|| interpolation == ImGearInterpolations.BICUBIC)
			{
				// An indexed image can be smoothed by bilinear or bicubic rotation only when the
				// palette passes this check; a page without a palette needs no such check.
				if (page.DIB.Palette != null 
					&& !ImageScaling.PaletteUtil.IsGrayscale(
						page.DIB.Palette))
					return false;
				return true;
			}

			// Any interpolation other than nearest neighbor, bilinear or bicubic is rejected, even
			// on a page that is otherwise supported.
			return false;
		}

		/// <summary>
		/// Indicates whether an image can be rotated or not.
		/// </summary>
		/// <param name="page">A source <see cref="T:ImGearPage"/>.</param>
		/// <param name="rotationValue">Indicates the angle to rotate an image clockwise.</param>
		/// <returns>
		/// True if an image can be rotated.
		/// False if an image can't be rotated.
		/// </returns>
		///<seealso cref="T:ImGearPage"/>
		public bool CanApplyRotate(ImGearPage page, ImGearRotationValues rotationValue)
		{
			if (!IsPageSupported(page))
			{
				return false;
			}

			ImGearVectorPage vectorPage = 
				page as ImGearVectorPage;
			if (vectorPage != null)
			{
				return (vectorPage.SupportsOperations(App.Imaging2.ImageOperations.Rotate));
			}
			return true;
		}

		/// <summary>
		/// Indicates whether an image can be resized or not.
		/// </summary>
		/// <param name="page">A source <see cref="T:ImGearPage"/>.</param>
		/// <param name="width">A new width.</param>
		/// <param name="height">A new height.</param>
		/// <param name="options">An <see cref="T:ImGearInterpolationOptions"/> specifying the
		/// interpolation options to use while resizing.</param>
		/// <returns>
		/// True if an image can be resized.
		/// False if an image can't be resized.
		/// </returns>
		///<seealso cref="T:ImGearPage"/>
		///<seealso cref="T:ImGearInterpolationOptions"/>
		public bool CanApplyResize(ImGearPage page, int width, int height, ImGearInterpolationOptions options)
		{
			if (!IsPageSupported(page))
			{
				return false;
			}

			ImGearVectorPage vectorPage = 
				page as ImGearVectorPage;
			// A vector page must support resizing, and then its image still has to pass the same
			// size checks as a raster page.
			if (vectorPage != null && !vectorPage.SupportsOperations(App.Imaging2.ImageOperations.Resize))
			{
				return false;
			}

			// Binary images are judged by their own scaling check; every other image goes to the
			// general one, which receives the same size and options.
			if (page.DIB is ImageScaling.BinaryDib)
			{
				return (ImageScaling.BinaryResizeCheck.CanResize(
					((ImageScaling.BinaryDib)(page.DIB)), width, height, options));
			}
			else
				return (BinaryFilters.InterpolationHelper.ShouldInterpolate(
					page.DIB, width, height, options));
		}

		/// <summary>
		/// Indicates whether an image can be resized or not.
		/// </summary>
		/// <param name="page">A source <see cref="T:ImGearPage"/>.</param>
		/// <param name="width">A new width.</param>
		/// <param name="height">A new height.</param>
		/// <returns>
		/// True if an image can be resized.
		/// False if an image can't be resized.
		/// </returns>
		///<seealso cref="T:ImGearPage"/>
		public bool CanApplyResizeCanvas(ImGearPage page, int width, int height)
		{
			// Resizing the canvas applies the same checks as resizing, with no interpolation
			// options.
			return CanApplyResize(page, width, height, null);
		}

		/// <summary>
		/// Indicates whether a thumbnail can be created or not.
		/// </summary>
		/// <param name="page">A source <see cref="T:ImGearPage"/>.</param>
		/// <param name="width">A new width.</param>
		/// <param name="height">A new height.</param>
		/// <param name="options">An <see cref="T:ImGearInterpolationOptions"/> specifying the
		/// interpolation options to use while creating the thumbnail.</param>
		/// <returns>
		/// True if a thumbnail can be created.
		/// False if a thumbnail can't be created.
		/// </returns>
		///<seealso cref="T:ImGearPage"/>
		///<seealso cref="T:ImGearInterpolationOptions"/>
		public bool CanApplyCreateThumbnail(ImGearPage page, int width, int height, ImGearInterpolationOptions options)
		{
			// A thumbnail is allowed whenever a resize is allowed; only when resize fails does a
			// vector page get a second chance through rasterization.
			if (CanApplyResize(page, width, height, options))
			{
				return true;
			}

			ImGearVectorPage vectorPage = 
				page as ImGearVectorPage;
			if (vectorPage != null)
			{
				return (vectorPage.SupportsOperations(App.Imaging2.ImageOperations.Rasterize));
			}
			// A raster page that cannot be resized cannot get a thumbnail either, since it has no
			// rasterize fallback.
			return false;
		}
	}
}
