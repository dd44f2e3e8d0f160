using System;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Vector;
using App.Strings;
using Codecs;
using Dwf;
using ToolkitModules;
using PageLoading;

namespace App.Plotting
{
  internal class HpglFormat : FormatPlugins.FormatFilter
  {
    #region Constructors

    /// <summary>
    /// Default class constructor.
    /// </summary>
    /// <remarks>It initializes the parameters and the information fields of the filter.</remarks>
    internal HpglFormat()
    {
      InitializeParameters();
      InitializeInfoFields();
    }

    /// <summary>
    /// Initialize Filter Parameters.
    /// </summary>
    private void InitializeParameters()
    {
      // Two integer parameters, defaulting to 512 and 0. CreateDefaultOptions reads them back by name.
      m_Parameters.Add(new ImGearControlParameter(LineNames.GetString(1539843555), 512));
      m_Parameters.Add(new ImGearControlParameter(LineNames.GetString(1539843553), 0));
    }

    /// <summary>
    /// Initialize Filter's Information fields.
    /// </summary>
    private void InitializeInfoFields()
    {
      m_ID = ImGearFormats.HPGL;
      m_Name = LineNames.GetString(1539843563);
      m_FullName = LineNames.GetString(1539843565);
      m_DefaultExtension = LineNames.GetString(1539843563);
    }

    #endregion
    #region Public Methods

    /// <summary>
    /// Create Filter Options object.
    /// </summary>
    /// <returns>Created object.</returns>
    public override CodecModel.LoadOptions CreateDefaultOptions()
    {
      PlotterOptions options = new PlotterOptions();
      // The values are cast to int, so these parameters must hold integers. The names must match
      // those registered in InitializeParameters.
      options.m_Width = (int)m_Parameters.GetByName(LineNames.GetString(1539843552)).Value;
      options.m_BkColor = (int)m_Parameters.GetByName(LineNames.GetString(1539843566)).Value;
      return options;
    }

    /// <summary>
    /// Counts the pages in the specified stream.
    /// </summary>
    /// <returns>Number of pages.</returns>
    public override int GetPageCount(FileHandle stream, CodecModel.LoadOptions options)
    {
      return LoadPageCount(stream, options);
    }

    /// <summary>
    /// Determines whether a file can be loaded with this filter in a specified stream.
    /// </summary>
    public override bool IsSignatureValid(FileHandle stream)
    {
      return GearPlotter.IsHPGLCode(stream);
    }

    /// <summary>
    /// Load image from specified stream into a vector page.
    /// </summary>
    /// <param name="stream">IO stream.</param>
    /// <param name="pageNumber">Page number.</param>
    /// <param name="loadOptions">Options to load.</param>
    /// <param name="options">Options to loading.</param>
    /// <returns>ImGearPage.</returns>
    public override ImGearPage LoadPage(FileHandle stream, int pageNumber, PageParameters loadOptions, CodecModel.LoadOptions options)
    {
      return LoadVectPage(stream, pageNumber, loadOptions, options);
    }

    /// <summary>
    /// Loading as a raster page is not supported.
    /// </summary>
    public override ImGearRasterPage LoadRasterPage(FileHandle stream, int pageNumber, PageParameters loadOptions, CodecModel.LoadOptions options)
    {
      ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
      return null;
    }

    /// <summary>
    /// Loads a file as a document.
    /// </summary>
    /// <param name="stream">IO stream.</param>
    /// <param name="pageBegin">The initial page.</param>
    /// <param name="pageEnd">The final page, negative for all pages.</param>
    /// <param name="loadOptions">Options to load.</param>
    /// <param name="options">The filter options.</param>
    /// <returns>The loaded file as a document.</returns>
    public override ImGearDocument LoadDocument(FileHandle stream, int pageBegin, int pageEnd, PageParameters loadOptions, CodecModel.LoadOptions options)
    {
      return LoadVectDocument(stream, pageBegin, pageEnd, loadOptions, options);
    }

    public override bool CanSavePage(ImGearPage page, ImGearCompressions compression, ImGearSaveOptions options)
    {
      return false;
    }

    /// <summary>
    /// Saving a page is not supported.
    /// </summary>
    public override void SavePage(ImGearPage image, FileHandle stream, int pageNumber, ImGearCompressions pCompression, ImGearSavingModes pageMode, ImGearSaveOptions sOptions, CodecModel.LoadOptions fOptions)
    {
      ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
    }

    /// <summary>
    /// Saving a document is not supported.
    /// </summary>
    public override void SaveDocument(ImGearDocument doc, FileHandle stream, int pageNumber, ImGearCompressions pCompression, ImGearSavingModes pageMode, ImGearSaveOptions sOptions, CodecModel.LoadOptions fOptions)
    {
      ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
    }

    #endregion
    #region Private methods

    /// <summary>
    /// pageEnd is exclusive, and a negative value means up to 65535 pages. The loop stops at the
    /// first page that throws, so any load error ends the document quietly with the pages loaded so
    /// far. Null pages are skipped.
    /// </summary>
    private ImGearDocument LoadVectDocument(FileHandle stream, int pageBegin, int pageEnd, PageParameters loadOptions, CodecModel.LoadOptions options)
    {
      ImGearDocument vDoc = new ImGearDocument();
      if (pageEnd < 0)
        pageEnd = 65535;
      for (int i = pageBegin; i < pageEnd; i++)
      {
        // try to load next page
        try
        {
          ImGearPage vp = LoadVectPage(stream, i, loadOptions, options);
          if (vp != null)
            vDoc.Pages.Add(vp);
        }
        catch (Exception)
        {
          // all pages are loaded
          break;
        }
      }
      return vDoc;
    }

    /// <summary>
    /// Returns null when native data cannot be created. options must be a PlotterOptions as made by
    /// CreateDefaultOptions, or the cast fails. On success the page holds imgData, and it is not released
    /// here.
    /// </summary>
    private ImGearPage LoadVectPage(FileHandle stream, int pageNumber, PageParameters loadOptions, CodecModel.LoadOptions options)
    {
      int i;
      ImGearVectPage vPage = null;
      IntPtr imgData = IntPtr.Zero;
      // loading source data
      NativeVectorMethods.DataCreate(ref imgData);
      if (imgData != IntPtr.Zero)
      {
        PlotterOptions opt = (PlotterOptions)options;
        GearPlotter pf = new GearPlotter(imgData, opt.m_Width);
        try
        {
          pf.ProcessDataStream(stream, pageNumber, opt);
        }
        catch (Exception e)
        {
          // Released before the exception leaves, since no page will hold it. ImageGear exceptions
          // pass through unchanged, and any other exception becomes a converting error.
          NativeVectorMethods.DataDestroy(imgData);
          if (e is ImGearException) throw e;
          ImGearException.ThrowError(ImGearErrorCodes.INTERNAL_FAILURE, LineNames.GetString(1539843552));
        }

        // create page
        int[] bits;
        // 8 bits per channel: three channels for RGB, one for every other colour space.
        if (pf.m_ColorSpaceID == ImGearColorSpaceIDs.RGB)
          bits = new int[3];
        else
          bits = new int[1];
        for (i = 0; i < bits.Length; bits[i++] = 8) ;
        vPage = new ImGearVectPage(pf.m_nWidth, pf.m_nHeight, new ImGearColorSpace(pf.m_ColorSpaceID), bits);
        vPage.VectorData.Handle = imgData;

        // fill palette
        if (pf.m_ColorSpaceID == ImGearColorSpaceIDs.I)
        {
          // Copied so the page does not share the plotter's palette array.
          vPage.DIB.Palette = new ImGearRGBQuad[pf.m_Palette.Length];
          Array.Copy(pf.m_Palette, vPage.DIB.Palette, pf.m_Palette.Length);
        }
      }
      return vPage;
    }

    /// <summary>
    /// IntPtr.Zero means no drawing data is built. Page 65535 is the same upper limit
    /// LoadVectDocument uses. The count is the last page index plus one.
    /// </summary>
    private int LoadPageCount(FileHandle stream, CodecModel.LoadOptions options)
    {
      PlotterOptions opt = (PlotterOptions)options;
      GearPlotter pf = new GearPlotter(System.IntPtr.Zero, opt.m_Width);
      pf.ProcessDataStream(stream, 65535, opt);
      return pf.m_nCurrentPage + 1;
    }
    #endregion
  }
}
