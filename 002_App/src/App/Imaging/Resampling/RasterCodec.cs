/*
 * Base class for raster format codecs that turns file pages into raster pages and back. Loading
 * goes through OpenReader (by default CreateReader) to get a decoded page state, which ReadPage,
 * the palette step, FillPage and ApplyCompression then consume in that order. The detected-load
 * path can instead route multi-page files through CreateDictionaryPage, and it runs the
 * OnPageLoaded hook on non-empty results. Saving first turns the page into a raster page, then
 * checks the save license, may swap in a restricted page, and hands the result to WritePage.
 * Documents load and save one page at a time through these same methods.
 */
using System;
using System.Text;
using ImageGear.Core;

namespace App.Imaging.Resampling
{
    internal abstract class RasterCodec : FormatPlugins.FormatFilter
    {
        #region Abstract Methods

        /// <summary>
        /// Produces the decoded state that ReadPage, FillPage, ApplyCompression and the size
        /// queries all take; OpenReader calls it by default.
        /// </summary>
        public abstract CodecModel.CodecPage CreateReader(ToolkitModules.FileHandle file, int pageIndex, bool readMetadata, CodecModel.LoadOptions context);
        /// <summary>
        /// Called by CreatePage after ReadPage has built the page and any palette has been
        /// attached.
        /// </summary>
        public abstract void FillPage(ImageGear.Core.ImGearRasterPage page, ToolkitModules.FileHandle file, CodecModel.CodecPage decoded);
        public abstract ImageGear.Core.ImGearRasterPage ReadPage(CodecModel.CodecPage decoded);
        public abstract void WritePage(ImageGear.Core.ImGearRasterPage page, ToolkitModules.FileHandle file, int pageIndex, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSavingModes savingMode, ImageGear.Formats.ImGearSaveOptions options, CodecModel.LoadOptions context);
        /// <summary>
        /// CanSavePage probes this with forSaving false and BeginSave calls it with true; a null
        /// result means the page cannot be written.
        /// </summary>
        public abstract PageWriting.PageWriter CreateWriter(ImageGear.Core.ImGearRasterPage page, CodecModel.LoadOptions context, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSaveOptions options, bool forSaving);

        #endregion

        protected RasterCodec()
        {
        }

        #region virtual methods

        /// <summary>
        /// The default ignores detectData and loadOptions and opens the page with only the file,
        /// index, metadata flag and context.
        /// </summary>
        public virtual CodecModel.CodecPage OpenReader(ToolkitModules.FileHandle file, int pageIndex, bool readMetadata, CodecModel.LoadOptions context, ImageGear.Formats.IGDetectData detectData, ImageGear.Formats.ImGearLoadOptions loadOptions)
        {
            return CreateReader(file, pageIndex, readMetadata, context);
        }

        /// <summary>
        /// Does nothing when the page has no metadata; otherwise it records the decoded page's
        /// compression as the page's common compression.
        /// </summary>
        public virtual void ApplyCompression(ImageGear.Core.ImGearRasterPage page, CodecModel.CodecPage decoded)
        {
            if (page.Metadata != null)
            {
                page.Metadata.Common.Compression = new ImageGear.Formats.ImGearCompressions?(decoded.GetCompression());
            }
        }

        /// <summary>
        /// Unless overridden, this reports the not-implemented error code through
        /// ImGearException.ThrowError.
        /// </summary>
        public virtual void SaveRegion(ImageGear.Core.ImGearRasterPage page, ToolkitModules.FileHandle file, CodecModel.CodecPage decoded, ImageGear.Core.IImGearPoint origin)
        {
            ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.NOT_IMPLEMENTED_YET, StringDecoding.StringDecoder5.GetString(492986932));
        }

        public virtual bool SupportsMultiplePages(CodecModel.CodecPage decoded)
        {
            return false;
        }
        /// <summary>
        /// These zero defaults make ComputeRegionTiles count zero rows and columns, so such a codec
        /// gets the frame size back unchanged by any region.
        /// </summary>
        public virtual ImageGear.Core.ImGearSize GetFrameSize(CodecModel.CodecPage decoded)
        {
            return new ImageGear.Core.ImGearSize() { Width = 0, Height = 0 };
        }
        public virtual ImageGear.Core.ImGearSize GetPageSize(CodecModel.CodecPage decoded)
        {
            return new ImageGear.Core.ImGearSize() { Width = 0, Height = 0 };
        }

        public virtual FormatPlugins.PartialImage CreateAlternateReader(ToolkitModules.FileHandle file, int pageIndex, bool readMetadata, CodecModel.LoadOptions context)
        {
            return null;
        }
        public virtual void PrepareWriter(ImageGear.Core.ImGearRasterPage page, ToolkitModules.FileHandle file, FormatPlugins.PartialImage partial)
        {
        }
        public virtual ImageGear.Core.ImGearRasterPage DecodePage(FormatPlugins.PartialImage partial)
        {
            return null;
        }
        public virtual bool SupportsThumbnails()
        {
            return false;
        }
        public virtual FormatPlugins.ProgressiveDecoder CreateDecoder(ToolkitModules.FileHandle file, bool readMetadata, CodecModel.LoadOptions context)
        {
            return null;
        }
        public virtual bool SupportsTiles()
        {
            return false;
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Region values are tile indices and inclusive. For example, a 1000x700 frame with 256x256
        /// tiles has 3 rows and 4 columns. A region with Left 1, Top 0, Right 1, Bottom 1 then
        /// gives height 2*256 = 512 and width 2*256 - 1*256 = 256.
        /// </summary>
        public ImageGear.Core.ImGearSize ComputeRegionTiles(CodecModel.CodecPage decoded, ImageGear.Core.ImGearRectangle region)
        {
            ImageGear.Core.ImGearSize size;
            int rows, columns;
            ImageGear.Core.ImGearSize tile;

            size = GetFrameSize(decoded);
            tile = GetPageSize(decoded);

            // Rows and columns use ceiling division, so a partial last tile still counts; a zero
            // tile size gives zero instead of dividing by zero.
            if (tile.Height != 0)
                rows = size.Height / tile.Height + (size.Height % tile.Height > 0 ? 1 : 0);
            else
                rows = 0;

            if (tile.Width != 0)
                columns = size.Width / tile.Width + (size.Width % tile.Width > 0 ? 1 : 0);
            else
                columns = 0;

            // An all-zero rectangle leaves the whole frame size untouched.
            if (region.Left != 0 || region.Right != 0 || region.Top != 0 || region.Bottom != 0)
            {
                // When the region reaches the last row or column, the full frame extent is kept
                // rather than a whole number of tiles. This keeps a partial edge tile from being
                // counted as a full one.
                if (region.Bottom + 1 < rows)
                    size.Height = (region.Bottom + 1) * tile.Height;

                size.Height -= region.Top * tile.Height;

                if (region.Right + 1 < columns)
                    size.Width = (region.Right + 1) * tile.Width;

                size.Width -= region.Left * tile.Width;
            }

            return size;
        }


        /// <summary>
        /// Passes blank detect data and load options, always takes the single-page CreatePage path,
        /// and does not call OnPageLoaded.
        /// </summary>
        public override ImageGear.Core.ImGearPage LoadPage(ToolkitModules.FileHandle file, int pageIndex, PageLoading.PageParameters scope, CodecModel.LoadOptions context)
        {
            CodecModel.CodecPage decoded = OpenReader(file, pageIndex, scope.HasFlag(PageLoading.PageParameters.READ_METADATA), context, new ImageGear.Formats.IGDetectData(), new ImageGear.Formats.ImGearLoadOptions());

            return CreatePage(file, decoded, scope);
        }

        public override ImageGear.Core.ImGearPage LoadPageWithOptions(ToolkitModules.FileHandle file, int pageIndex, PageLoading.PageParameters scope, CodecModel.LoadOptions context, ImageGear.Formats.IGDetectData detectData, ImageGear.Formats.ImGearLoadOptions loadOptions)
        {
            // Any non-default load options discard the caller's detect data, so OpenReader gets a
            // fresh IGDetectData in that case.
            if (loadOptions != null && !loadOptions.ValueEquals(new ImageGear.Formats.ImGearLoadOptions()))
            {
                detectData = new ImageGear.Formats.IGDetectData();
            }

            CodecModel.CodecPage decoded;
            decoded = OpenReader(file, pageIndex, scope.HasFlag(PageLoading.PageParameters.READ_METADATA), context, detectData, loadOptions);

            ImageGear.Core.ImGearPage result;
            result = null;

            // Multi-page files need load options. When none were given, they are made with this
            // codec's format and thumbnail loading off.
            if (SupportsMultiplePages(decoded))
            {
                if (loadOptions == null)
                {
                    loadOptions = new ImageGear.Formats.ImGearLoadOptions();
                    loadOptions.Format = base.Format;
                    loadOptions.ThumbnailLoading = false;
                }

                result = CreateDictionaryPage(file, decoded, scope, loadOptions);
            }
            else
            {
                result = CreatePage(file, decoded, scope);
            }

            // The hook only runs for a non-null page whose DIB is not empty; the cast holds
            // because both creation paths return raster pages.
            if (result != null && !result.DIB.IsEmpty())
            {
                OnPageLoaded((ImageGear.Core.ImGearRasterPage)result, decoded);
            }

            return result;
        }

        public virtual void OnPageLoaded(ImageGear.Core.ImGearRasterPage page, CodecModel.CodecPage decoded)
        {
        }

        /// <summary>
        /// The page that the header describes, with the palette read with the header (for an
        /// indexed page), its pixels read from the file and the compression it was stored with.
        /// </summary>
        public ImageGear.Core.ImGearRasterPage CreatePage(ToolkitModules.FileHandle file, CodecModel.CodecPage decoded, PageLoading.PageParameters scope)
        {
            ImageGear.Core.ImGearRasterPage page = ReadPage(decoded);
            // The palette is only attached when the page's color space, masked by ColorMask, is
            // the indexed space I. FillPage then reads pixels into the page, and the compression
            // is recorded last.
            if (decoded.GetPalette() != null && (page.DIB.ColorSpace.Value & ImageGear.Core.ImGearColorSpaceIDs.ColorMask) == ImageGear.Core.ImGearColorSpaceIDs.I)
            {
                page.DIB.Palette = decoded.GetPalette();
            }
            FillPage(page, file, decoded);
            ApplyCompression(page, decoded);
            return page;
        }

        /// <summary>
        /// The page of a header that holds several frames, read whole.
        /// </summary>
        public ImageGear.Core.ImGearRasterPage CreateDictionaryPage(ToolkitModules.FileHandle file, CodecModel.CodecPage decoded, PageLoading.PageParameters scope, ImageGear.Formats.ImGearLoadOptions loadOptions)
        {
            return CreatePage(file, decoded, scope);
        }

        public virtual void EncodePage(ImageGear.Core.ImGearRasterPage page, ToolkitModules.FileHandle file, int pageIndex, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSavingModes savingMode, ImageGear.Formats.ImGearSaveOptions options, CodecModel.LoadOptions context, PageWriting.PageWriter encoder)
        {
        }

        #region Helpers

        /// <summary>
        /// Vector pages are rasterized, raster pages are returned as they are, and any other page
        /// type reports an invalid-parameter error.
        /// </summary>
        public static ImageGear.Core.ImGearRasterPage ToRasterPage(ImageGear.Core.ImGearPage page)
        {
            ImageGear.Core.ImGearRasterPage result;

            if (page is ImageGear.Core.ImGearVectorPage)
            {
                result = ((ImageGear.Core.ImGearVectorPage)page).Rasterize();
            }
            else if (page is ImageGear.Core.ImGearRasterPage)
            {
                result = ((ImageGear.Core.ImGearRasterPage)page);
            }
            else
            {
                ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoding.StringDecoder5.GetString(492986939));
                return null;
            }

            return result;
        }
        #endregion

        public override void SavePage(ImageGear.Core.ImGearPage page, ToolkitModules.FileHandle file, int pageIndex, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSavingModes savingMode, ImageGear.Formats.ImGearSaveOptions options, CodecModel.LoadOptions context)
        {
            ImageGear.Core.ImGearPage rasterPage;
            rasterPage = ToRasterPage(page);

            // When options is null, license validation and save restrictions both stay on.
            bool validateLicense = true;
            bool applyRestrictions = true;

            if (options != null)
            {
                validateLicense = options.ValidateLicense;
                applyRestrictions = options.ApplyRestrictions;
            }

            ImageGear.Core.ImGearLicense.ValidateSaveLicense(validateLicense);

            ImageGear.Core.ImGearPage target;
            if (applyRestrictions)
            {
                // The restricted page returned here, not the rasterized input, is what WritePage
                // receives.
                target = ImageGear.Core.ImGearLicense.ApplySaveRestrictions(rasterPage);
            }
            else
            {
                target = rasterPage;
            }

            WritePage(((ImageGear.Core.ImGearRasterPage)target), file, pageIndex, compression, savingMode, options, context);
        }

        /// <summary>
        /// ResolvePageRange supplies the start and count, and each index in that range is loaded
        /// with LoadPage. For example, start 2 and count 3 load pages 2, 3 and 4; a count of 0
        /// gives an empty document.
        /// </summary>
        public override ImageGear.Core.ImGearDocument LoadDocument(ToolkitModules.FileHandle file, int firstPage, int pageCount, PageLoading.PageParameters scope, CodecModel.LoadOptions context)
        {
            ImageGear.Core.ImGearDocument result;
            result = new ImageGear.Core.ImGearDocument();

            int start, count;
            ResolvePageRange(file, result, scope, context, firstPage, pageCount, out start, out count);

            ImageGear.Core.ImGearPage page;
            page = null;

            for (int index = start; index < (start + count); index++)
            {
                page = LoadPage(file, index, scope, context);
                result.Pages.Add(page);
            }

            return result;
        }

        public override ImageGear.Core.ImGearDocument LoadDocumentDetected(ToolkitModules.FileHandle file, int firstPage, int pageCount, PageLoading.PageParameters scope, CodecModel.LoadOptions context, ImageGear.Formats.IGDetectData detectData)
        {
            ImageGear.Core.ImGearDocument result;
            result = new ImageGear.Core.ImGearDocument();

            int start, count;
            ResolvePageRange(file, result, scope, context, firstPage, pageCount, out start, out count);

            ImageGear.Core.ImGearPage page;
            page = null;

            // Each page gets fresh default load options, so LoadPageWithOptions keeps the caller's
            // detectData rather than replacing it.
            for (int index = start; index < (start + count); index++)
            {
                page = LoadPageWithOptions(file, index, scope, context, detectData, new ImageGear.Formats.ImGearLoadOptions());
                result.Pages.Add(page);
            }

            return result;
        }

        /// <summary>
        /// Page i is saved at pageIndex + i, with the file rewound to its start before each save.
        /// Only the first save can use OVERWRITE. For example, with three pages and OVERWRITE, page
        /// 0 overwrites and pages 1 and 2 append. An empty document writes nothing.
        /// </summary>
        public override void SaveDocument(ImageGear.Core.ImGearDocument document, ToolkitModules.FileHandle file, int pageIndex, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSavingModes savingMode, ImageGear.Formats.ImGearSaveOptions options, CodecModel.LoadOptions context)
        {
            int index;
            index = 0;

            while (index < document.Pages.Count)
            {
                file.Seek(0L, FormatCapabilities.StreamPosition.BEGIN);

                SavePage(document.Pages[index], file, pageIndex + index, compression, savingMode, options, context);

                if (savingMode == ImageGear.Formats.ImGearSavingModes.OVERWRITE)
                {
                    savingMode = ImageGear.Formats.ImGearSavingModes.APPEND;
                }

                index++;
            }
        }

        /// <summary>
        /// Only raster pages can pass, even though SavePage would rasterize a vector page. The
        /// check builds a writer with default options and forSaving false, then disposes it; a
        /// non-null writer means the page can be saved.
        /// </summary>
        public override bool CanSavePage(ImageGear.Core.ImGearPage page, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSaveOptions options)
        {
            bool result = false;

            if (page is ImageGear.Core.ImGearRasterPage)
            {
                CodecModel.LoadOptions context;
                context = CreateDefaultOptions();
                using (PageWriting.PageWriter encoder = CreateWriter((ImageGear.Core.ImGearRasterPage)page, context, compression, options, false))
                {
                    result = (encoder != null);
                }
            }

            return result;
        }

        /// <summary>
        /// Null options are replaced by ImGearSaveOptions.Default. The writer is returned without
        /// being disposed, so the caller must dispose it.
        /// </summary>
        public PageWriting.PageWriter BeginSave(ImageGear.Core.ImGearRasterPage page, CodecModel.LoadOptions context, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSaveOptions options)
        {
            return CreateWriter(page, context, compression, options != null ? options : ImageGear.Formats.ImGearSaveOptions.Default, true);
        }

        /// <summary>
        /// Returns null when thumbnails are disabled. Otherwise it fits the page inside the
        /// thumbnail box, keeping the aspect ratio, and resamples with average interpolation.
        /// </summary>
        public static ImageGear.Core.ImGearRasterPage CreateThumbnail(ImageGear.Core.ImGearPage page, ImageGear.Formats.ImGearSaveThumbnailOptions thumbnailOptions)
        {
            if (!thumbnailOptions.Enabled)
            {
                return null;
            }

            double sourceRatio = (double)page.DIB.Width / (double)page.DIB.Height;
            double thumbnailRatio = (double)thumbnailOptions.Width / (double)thumbnailOptions.Height;

            int width, height;
            // For example, an 800x400 page (ratio 2) in a 100x100 box (ratio 1) is wider, so the
            // thumbnail is 100x50. A 300x600 page gives 50x100. Equal ratios take the height
            // branch, and the int casts truncate.
            if (sourceRatio > thumbnailRatio)
            {   //source is proportionally wider than thumbnail
                width = thumbnailOptions.Width;
                height = (int)((double)width / sourceRatio);
            }
            else
            {   //source is proportionally higher than thumbnail
                height = thumbnailOptions.Height;
                width = (int)((double)height * sourceRatio);
            }


            ImageGear.Core.ImGearRasterPage thumbnail;
            thumbnail = (ImageGear.Core.ImGearRasterPage)ImageGear.Processing.ImGearProcessing.CreateThumbnail(page, width, height, new ImageGear.Processing.ImGearAverageInterpolationOptions());

            return thumbnail;
        }

        #endregion
    }


}
