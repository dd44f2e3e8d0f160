/*
 * Keeps a page's annotation marks in named groups and in a flat drawing-order list, gives each
 * mark a page-unique integer ID, and offers lookup, selection, coordinate-type, z-order, removal
 * and clipboard copy, cut and paste by mark object or by ID. AddMark clones the mark into a
 * MarkEntry, picks an ID with NextMarkId and hands the entry to AddEntryToGroup, which puts it
 * both in a group and in markEntries. Searches and removals walk the groups, while DrawMarks walks
 * markEntries. Drawing and burn-in go through the static renderer transformCache, with DrawMark
 * calls bracketed by BeginRender and EndRender and a ViewPageTransform mapping image coordinates
 * to the view. Notifications go out through the On* methods, each of which sets the MarksChanged
 * flag before invoking subscribers.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ImageGear.Core;
using ImageGear.Display;

namespace ImageGear.ART
{
	using Conversion;
	using PageCoordinates;
	using Utilities;

	/// <summary>
	/// Represents a page that can hold annotation marks.
	/// </summary>
	public partial class ImGearARTPage : ImGearAnnotationPage, IImGearARTMarkIDEnumerable, IEnumerable
	{

		#region Internal Members

		/// <summary>
		/// Owns the groups and, through each group's ar list, every MarkEntry; ID and mark lookups,
		/// MarkCount, removal and selection all walk this array group by group.
		/// </summary>
		ImGearARTGroupArray m_arrGroups;

		//
		// Marks changed with respect to stored version
		//
		
		bool m_bMarksChanged;

		/// <summary>
		/// Lowest candidate for the next mark ID; NextMarkId counts up from here past IDs already
		/// in use. ResetState does not clear it, so IDs keep rising after RemoveMarks.
		/// </summary>
		int nLastMarkID;

		/// <summary>
		/// Static, so every page shares one renderer, and each new page's constructor replaces it.
		/// </summary>
		internal static IMarkRenderer transformCache;

		/// <summary>
		/// Null means the page has no explicit bounds; ComputeBoundsRectangle then falls back to
		/// the image or view size.
		/// </summary>
		IGRectangle m_bounds = null;

		ImGearOrientation m_orientation;

        /// <summary>
        /// Holds the same MarkEntry objects the groups hold, in drawing order: DrawMarks walks it,
        /// and the z-order methods reorder only this list.
        /// </summary>
        internal MarkEntryCollection markEntries = new MarkEntryCollection();

		#endregion

		#region Constructor

		/// <summary>
		/// Creates an empty annotations collection that supports markup.
		/// </summary>
		public ImGearARTPage()
		{
			ResetState();
			transformCache = new MarkPainter();
		}

		/// <summary>
		/// Initializes or resets the internal structures and class members.
		/// </summary>
		internal void ResetState()
		{
			// Both containers are replaced together so that they keep holding the same entries;
			// replacing them drops every entry at once.
			m_arrGroups = new ImGearARTGroupArray(this);
			markEntries = new MarkEntryCollection();
			m_orientation = new ImGearOrientation(ImGearOrientationModes.TOP_LEFT);
			m_bounds = null;
			m_bMarksChanged = false;
		}
		#endregion

		#region Overrides

		/// <summary>
		/// See ImGearAnnotationPage.
		/// </summary>
		public void ApplyToImage(ImGearPage image)
		{
			// With no image there is nothing to encrypt, and no mark is touched.
			if (image == null)
				return;

			// Encryption marks already applied in this call; each later one is checked only
			// against these.
			ArrayList arrTmp = new ArrayList();

			// foreach on the page binds to the public GetEnumerator, so this walks marks through
			// ImGearARTPageEnumerator rather than the ID enumerator.
			foreach (ImGearARTMark mark in this)
				if (mark.Type == ImGearARTMarkType.ENCRYPTION)
				{
					ImGearARTEncryption encryption = (ImGearARTEncryption) mark;

					bool bFound = false;

					// An encryption mark whose bounds intersect one already applied is skipped, so
					// overlapping regions are encrypted once, by the first such mark met. Example:
					// A overlaps B and C overlaps neither, so A and C encrypt and B is skipped.
					foreach (ImGearARTEncryption item in arrTmp)
						if (item.Bounds.Intersect(encryption.Bounds))
						{
						    bFound = true;
							break;
						}

					if (!bFound)
					{
						encryption.Encrypt(image);
						arrTmp.Add(encryption);
					}
				}
		}

		#endregion

		#region Functions that add new stuff

		/// <summary>
		/// Puts one entry into the named group, appends it to markEntries and returns its ID. Both
		/// containers must receive the same entry, or drawing and lookups disagree.
		/// </summary>
		internal int AddEntryToGroup(MarkEntry newMarkInfo, string groupName)
		{
			ImGearARTGroup group = m_arrGroups.GetGroup(groupName);
           
			group.m_NewMarkAdd(newMarkInfo);
			markEntries.m_NewMarkAdd(newMarkInfo);

			return newMarkInfo.m_nID;
		}

		/// <summary>
		/// Same as the named overload, but the group is picked by its position in m_arrGroups.
		/// </summary>
		int AddEntryToGroup(MarkEntry newMarkInfo, int groupIndex)
		{
			ImGearARTGroup group = m_arrGroups[groupIndex];
           
			group.m_NewMarkAdd(newMarkInfo);
			markEntries.m_NewMarkAdd(newMarkInfo);

			return newMarkInfo.m_nID;
		}

		#endregion

		#region Functions that add child delegates

		internal void SubscribeMarkEvents(MarkEntry markInfo)
		{
			// Every mark gets PropertyChanged; only the seven point-based types below also get
			// point events, and all of them end in OnMarkChanged.
			markInfo.m_mark.PropertyChanged += new PropertyChangedEventHandler( m_MarkPropertyChanged );

			// Mark types not listed here leave the switch with only the PropertyChanged handler
			// attached.
			switch (markInfo.m_mark.Type)
			{
				case ImGearARTMarkType.CURVE:
					((ImGearARTCurve)markInfo.m_mark).PointAdded += new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTCurve) markInfo.m_mark).PointChanged += new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTCurve) markInfo.m_mark).PointsRemoved += new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.FILLED_POLYGON:
					((ImGearARTFilledPolygon)markInfo.m_mark).PointAdded += new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTFilledPolygon)markInfo.m_mark).PointChanged += new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTFilledPolygon) markInfo.m_mark).PointsRemoved += new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.FREEHAND_LINE:
					((ImGearARTFreeLine) markInfo.m_mark).PointAdded += new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTFreeLine) markInfo.m_mark).PointChanged += new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTFreeLine) markInfo.m_mark).PointsRemoved += new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.HOLLOW_POLYGON:
					((ImGearARTHollowPolygon) markInfo.m_mark).PointAdded += new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTHollowPolygon) markInfo.m_mark).PointChanged += new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTHollowPolygon) markInfo.m_mark).PointsRemoved += new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.POLYGON:
					((ImGearARTPolygon) markInfo.m_mark).PointAdded += new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTPolygon) markInfo.m_mark).PointChanged += new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTPolygon) markInfo.m_mark).PointsRemoved += new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.POLYLINE:
					((ImGearARTPolyline) markInfo.m_mark).PointAdded += new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTPolyline) markInfo.m_mark).PointChanged += new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTPolyline) markInfo.m_mark).PointsRemoved += new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.POLYRULER:
					((ImGearARTPolyRuler) markInfo.m_mark).PointAdded += new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTPolyRuler) markInfo.m_mark).PointChanged += new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTPolyRuler) markInfo.m_mark).PointsRemoved += new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;
			}
		}
        
		internal void UnsubscribeMarkEvents(MarkEntry markInfo)
		{
			// Removing with a fresh delegate works because delegates compare by target and method.
			// This must mirror SubscribeMarkEvents case for case, or handlers stay attached and
			// keep raising MarkChanged.
			markInfo.m_mark.PropertyChanged -= new PropertyChangedEventHandler( m_MarkPropertyChanged );
                
			switch (markInfo.m_mark.Type)
			{
				case ImGearARTMarkType.CURVE:
					((ImGearARTCurve)markInfo.m_mark).PointAdded -= new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTCurve) markInfo.m_mark).PointChanged -= new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTCurve) markInfo.m_mark).PointsRemoved -= new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.FILLED_POLYGON:
					((ImGearARTFilledPolygon)markInfo.m_mark).PointAdded -= new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTFilledPolygon)markInfo.m_mark).PointChanged -= new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTFilledPolygon) markInfo.m_mark).PointsRemoved -= new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.FREEHAND_LINE:
					((ImGearARTFreeLine) markInfo.m_mark).PointAdded -= new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTFreeLine) markInfo.m_mark).PointChanged -= new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTFreeLine) markInfo.m_mark).PointsRemoved -= new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.HOLLOW_POLYGON:
					((ImGearARTHollowPolygon) markInfo.m_mark).PointAdded -= new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTHollowPolygon) markInfo.m_mark).PointChanged -= new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTHollowPolygon) markInfo.m_mark).PointsRemoved -= new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.POLYGON:
					((ImGearARTPolygon) markInfo.m_mark).PointAdded -= new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTPolygon) markInfo.m_mark).PointChanged -= new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTPolygon) markInfo.m_mark).PointsRemoved -= new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.POLYLINE:
					((ImGearARTPolyline) markInfo.m_mark).PointAdded -= new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTPolyline) markInfo.m_mark).PointChanged -= new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTPolyline) markInfo.m_mark).PointsRemoved -= new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

				case ImGearARTMarkType.POLYRULER:
					((ImGearARTPolyRuler) markInfo.m_mark).PointAdded -= new ImGearARTMarkPointEventHandler(m_PointAdded);
					((ImGearARTPolyRuler) markInfo.m_mark).PointChanged -= new ImGearARTMarkPointEventHandler(m_PointChanged);
					((ImGearARTPolyRuler) markInfo.m_mark).PointsRemoved -= new ImGearARTMarkEventHandler(m_PointsRemoved);
					break;

			}
		}

		/// <summary>
		/// A sender that is not an ImGearARTMark is ignored.
		/// </summary>
		void m_MarkPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			ImGearARTMark	markChanged = sender as ImGearARTMark;

			if(markChanged != null)
			{
				ImGearARTMarkEventArgs	changeEventArgs = new ImGearARTMarkEventArgs(markChanged);
				OnMarkChanged( changeEventArgs );
			}
		}

		/// <summary>
		/// Checks that the sender is a mark, but reports e.Mark from the point event arguments.
		/// </summary>
		void m_PointChanged(Object Sender, ImGearARTMarkPointEventArgs e)
		{
			ImGearARTMark markChanged = Sender as ImGearARTMark;

			if (markChanged != null)
			{
				ImGearARTMarkEventArgs changeEventArgs = new ImGearARTMarkEventArgs(e.Mark);
				OnMarkChanged(changeEventArgs);
			}
		}
        
		/// <summary>
		/// Reports the sender itself as the changed mark.
		/// </summary>
		void m_PointAdded(Object Sender, ImGearARTMarkPointEventArgs e)
		{
			ImGearARTMark markChanged = Sender as ImGearARTMark;
			if (markChanged != null)
			{
				ImGearARTMarkEventArgs changeEventArgs = new ImGearARTMarkEventArgs(markChanged);
				OnMarkChanged(changeEventArgs);
			}
		}

		/// <summary>
		/// Forwards the mark's own event arguments unchanged.
		/// </summary>
		void m_PointsRemoved(Object Sender, ImGearARTMarkEventArgs e)
		{
			OnMarkChanged(e);
		}

		#endregion

		#region Functions that search

		/// <summary>
		/// Scans upward from nLastMarkID until no group holds that ID, then stores and returns it
		/// without claiming it; the ID is taken only once the entry is added. Example: with IDs 0,
		/// 1 and 2 in use and nLastMarkID at 0 it returns 3, and a second call before adding also
		/// returns 3. Each probe walks all groups.
		/// </summary>
		internal int NextMarkId()
		{
			while (FindEntryById(nLastMarkID) != null)
				nLastMarkID++;

			return nLastMarkID;
		}

		/// <summary>
		/// Reads or sets where NextMarkId starts, and raises a property change only when the value
		/// differs. A start below used IDs is harmless because NextMarkId skips them.
		/// </summary>
		public int StartIndex
		{
			get
			{
				return nLastMarkID;
			}
			set
			{
				if (nLastMarkID != value)
				{
					nLastMarkID = value;

					base.OnPropertyChanged( TextResolver.DecodeString(305715182) );
				}
			}
		}

		/// <summary>
		/// Like FindEntryById, but also reports the name of the group holding the match; groupName
		/// keeps the caller's value when nothing matches.
		/// </summary>
		internal MarkEntry FindEntryByIdWithGroup(int id, ref string groupName)
		{
			foreach (ImGearARTGroup group in m_arrGroups)
				foreach (MarkEntry markInfo in group.ar)
				{
					if (markInfo.m_nID == id)
					{
						groupName = group.Name;
						return markInfo;
					}
				}

			return null;
		}

		/// <summary>
		/// Returns the first entry with this ID, searching the groups in order, or null when none
		/// has it.
		/// </summary>
		internal MarkEntry FindEntryById(int id)
		{
			foreach (ImGearARTGroup group in m_arrGroups)
				foreach (MarkEntry markInfo in group.ar)
				{
					if (markInfo.m_nID == id)
						return markInfo;
				}

			return null;
		}

		/// <summary>
		/// Matches by reference (==) against the stored mark, and on a hit writes that group's name
		/// to groupName.
		/// </summary>
		internal MarkEntry FindEntryByMarkWithGroup(ImGearARTMark mark, ref string groupName)
		{
			foreach (ImGearARTGroup group in m_arrGroups)
				foreach (MarkEntry markInfo in group.ar)
				{
					if (markInfo.m_mark == mark)
					{
						groupName = group.Name;
						return markInfo;
					}
				}

			return null;
		}

		/// <summary>
		/// Reference match, earliest group first; null when the mark is absent.
		/// </summary>
		internal MarkEntry FindEntryByMark(ImGearARTMark mark)
		{
			foreach (ImGearARTGroup group in m_arrGroups)
				foreach (MarkEntry markInfo in group.ar)
				{
					if (markInfo.m_mark == mark)
					{
						return markInfo;
					}
				}

			return null;
		}

		#endregion

		#region Functions to fill drawing list and draw all pages

		/// <summary>
		/// Renders chosen marks through the shared renderer onto gr and can then delete them.
		/// rgTreeViewMarkIDs holds group indices, not mark IDs, and marks are drawn group by group
		/// in that order.
		/// </summary>
		internal void BurnInMarks(ImGearPage image, Bitmap control, IImGearScrollableView imGearScrollableView, ImGearPageDisplay imGearPageDisplay, IGGraphics gr, ImGearARTBurnInOptions options, int[] rgTreeViewMarkIDs)
		{
			int offsetLeft = 0;
			int offsetTop = 0;

			// A null selection means every group in array order: with three groups it becomes {0,
			// 1, 2}.
			if (rgTreeViewMarkIDs == null)
			{
				rgTreeViewMarkIDs = new int[m_arrGroups.Count];

				for (int i=0; i<Groups.Count; i++)
					rgTreeViewMarkIDs[i] = i;
			}

			// Sized by MarkCount, so it holds every mark even if all are drawn; only the first
			// nMarksTotal slots get filled.
			ImGearARTMark[] rgMarks = new ImGearARTMark[MarkCount];

			int nMarksTotal = 0;

			// Nothing is drawn or deleted without a control bitmap.
			if (control != null)
			{
				// Without a display the marks' image coordinates are the bitmap's.
				CoordinateConverter pageIterator = imGearPageDisplay == null ? null : new ViewPageTransform(imGearScrollableView, imGearPageDisplay, this, gr.GetGraphics(), offsetLeft, offsetTop, 1.0);

				DrawContext stkGroups = new DrawContext(gr.GetGraphics(), false);

				transformCache.BeginRender(stkGroups);

				foreach (int nGroupIndex in rgTreeViewMarkIDs)
				{
					ImGearARTGroup group = this.Groups[nGroupIndex];

					for (int index = 0; index < group.ar.Count; index++)
					{
					    MarkEntry markInfo = (MarkEntry) group.ar[index];

						// options is a bit set: VISIBLE skips hidden marks and SELECTED skips
						// unselected ones; a flag left out turns its filter off.
						if (((int) options & (int) ImGearARTBurnInOptions.VISIBLE) != 0 && !markInfo.m_mark.Visible)
							continue;

						if (((int) options & (int) ImGearARTBurnInOptions.SELECTED) != 0 && !markInfo.m_bSelected)
							continue;

						// Only image-coordinate marks are burned in, and only when an image is
						// given.
						if (markInfo.m_Type != ImGearARTCoordinatesType.IMAGE_COORD || image == null)
							continue;

						// Selection state is passed as false, so selection handles are not drawn
						// into the result.
						transformCache.DrawMark(markInfo.m_mark, stkGroups, pageIterator, 1.0, false);

						// Kept so that DELETE_MARKS removes them after rendering; removing inside
						// the loop would shift group.ar under the running index.
						rgMarks[nMarksTotal++] = markInfo.m_mark;
					}
				}

				// Rendering is closed before any removal starts.
				transformCache.EndRender(stkGroups);

				if (((int) options & (int) ImGearARTBurnInOptions.DELETE_MARKS) != 0)
					for (int i=0; i<nMarksTotal; i++)
						MarkRemove(rgMarks[i]);
			}
		}
        
		/// <summary>
		/// Draws each visible mark in markEntries order through the shared renderer; a target that
		/// is not an IGGraphics draws nothing.
		/// </summary>
		internal override void DrawMarks(IImGearScrollableView imGearScrollableView, ImGearPageDisplay imGearPageDisplay, ႳႳႳ.DrawTarget graphics, int offsetLeft, int offsetTop, bool printing, object dc, int resY)
		{
			if (graphics is IGGraphics)
			{
				IGGraphics gr = graphics as IGGraphics;

				// One converter is built once and reused for every image-coordinate mark.
				CoordinateConverter pageIterator = new ViewPageTransform(imGearScrollableView, imGearPageDisplay, this, gr.GetGraphics(), offsetLeft, offsetTop, 1.0);

				// resY is not read: fonts are sized in points, which the graphics turns into its
				// own device resolution.
				DrawContext stkGroups = new DrawContext(gr.GetGraphics(), printing);

				transformCache.BeginRender(stkGroups);

				foreach (MarkEntry markInfo in markEntries)
				{
					if (!markInfo.m_mark.Visible)
						continue;

					CoordinateConverter stk = null;

					// Image-coordinate marks use the page converter with the display offsets, but
					// only when the display has a page. All other marks are drawn in device
					// coordinates.
					if (markInfo.m_Type == ImGearARTCoordinatesType.IMAGE_COORD && imGearPageDisplay.Page != null)
						stk = pageIterator;

					// Unlike burn-in, each mark's selection state is passed, so selected marks
					// draw as selected.
					transformCache.DrawMark(markInfo.m_mark, stkGroups, stk, 1.0, markInfo.m_bSelected);
				}

				transformCache.EndRender(stkGroups);
			}
		}

		#endregion

		#region Interface Implementation

		#region Group Methods and Properties

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public ImGearARTGroupArray Groups
		{
			get
			{
				return m_arrGroups;
			}
		}
		#endregion

		#region Mark Methods and Properties

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public int MarkCount
		{
			get
			{
				// Sums group.Count over every group on each read.
				int nCount = 0;

				foreach (ImGearARTGroup group in m_arrGroups)
					nCount += group.Count;

				return nCount;
			}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public bool MarksChanged
		{
			get
			{
				return m_bMarksChanged;
			}
			set
			{
				m_bMarksChanged = value;
			}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public int AddMark(ImGearARTMark mark, ImGearARTCoordinatesType type, string groupName)
		{
			ImGearART.m_init();

			// A null group name falls back to the index overload with group 0, which creates a
			// default group when the page has none.
			if (groupName == null)
				return AddMark(mark, type);

			// The ID is chosen before the entry is built. The entry stores what mark.Clone()
			// returns, and mark-object lookups compare against that stored object by reference.
			int markIdentifier = NextMarkId();
            MarkEntry markInfo = new MarkEntry((ImGearARTMark) mark.Clone(), type, markIdentifier);

			return AddEntryToGroup(markInfo, groupName);
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public int AddMark(ImGearARTMark mark, ImGearARTCoordinatesType type, int groupIndex)
		{
            ImGearART.m_init();

			// On an empty page a default group is created so that index 0 exists.
			if (this.m_arrGroups.Count == 0)
				m_arrGroups.Add(new ImGearARTGroup(TextResolver.DecodeString(305715169), null));
            
			int markIdentifier = NextMarkId();

            MarkEntry markInfo = new MarkEntry((ImGearARTMark) mark.Clone(), type, markIdentifier);

			return AddEntryToGroup(markInfo, groupIndex);
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public int AddMark(ImGearARTMark mark, ImGearARTCoordinatesType type)
		{
			ImGearART.m_init();

			// Always targets the first group.
			return AddMark(mark, type, 0);
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public int HitTest(ImGearPoint devicePoint, IImGearScrollableView pageView, ImGearPageDisplay pageDisplay, Graphics graphics, int offsetLeft, int offsetTop)
		{
			// Wraps the Graphics together with the view and defers to the IGGraphics overload.
			IGGraphics gr = new IGGraphics(graphics, pageView);
			return HitTest(devicePoint, pageView, pageDisplay, gr, offsetLeft, offsetTop);
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void ConvertCoordinates(IImGearScrollableView pageView, ImGearPageDisplay pageDisplay, Graphics graphics,
			ImGearCoordConvModes mode, Array points)
		{
			// Offsets are zero and scale is 1.0; modes other than the two below leave points
			// untouched.
			CoordinateConverter page_levels = new ViewPageTransform(pageView, pageDisplay, this, graphics, 0, 0, 1.0);

			switch (mode)
			{
				case ImGearCoordConvModes.DEVICE_TO_IMAGE: 
					page_levels.ToImagePoints(points);
					break;

				case ImGearCoordConvModes.IMAGE_TO_DEVICE: 
					page_levels.ToDisplayPoints(points);
					break;
			}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void ConvertCoordinates(IImGearScrollableView pageView, IImGearPageDisplay pageDisplay,
			ImGearCoordConvModes mode, Array points)
		{
			ImGearPageDisplay tmp = null;

			// Only the concrete ImGearPageDisplay can be used; any other implementation returns
			// with points unconverted. No Graphics is passed to the converter here.
			if (pageDisplay.InternalUseOnly() is ImGearPageDisplay)
				tmp = (ImGearPageDisplay) pageDisplay.InternalUseOnly();
			else
				return;

            CoordinateConverter pageIterator = new ViewPageTransform(pageView, tmp, this, null, 0, 0, 1.0);

			switch (mode)
			{
				case ImGearCoordConvModes.DEVICE_TO_IMAGE: 
					pageIterator.ToImagePoints(points);
					break;

				case ImGearCoordConvModes.IMAGE_TO_DEVICE: 
					pageIterator.ToDisplayPoints(points);
					break;
			}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void MarkSetCoordType(int markId, ImGearARTCoordinatesType type)
		{
            // The while loop runs at most once and acts as an if; an unknown ID does nothing.
            MarkEntry markInfo = FindEntryById(markId);

			while (markInfo != null)
			{
				markInfo.m_Type = type;
                 
				break;
			}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void MarkSetCoordType(ImGearARTMark mark, ImGearARTCoordinatesType type)
		{
            // Unlike the ID overload, this sets every entry holding this mark, not just the first.
            foreach (ImGearARTGroup group in Groups)
                foreach (MarkEntry markInfo in group.ar)
                {
                    if (markInfo.m_mark == mark)
                        markInfo.m_Type = type;
                }
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void SetCoordType(ImGearARTCoordinatesType type)
		{
            // Applies to every entry in every group.
            foreach (ImGearARTGroup group in Groups)
                foreach (MarkEntry markInfo in group.ar)
                	markInfo.m_Type = type;
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void RemoveMarks()
		{
			// Clears the groups, then rebuilds every container, so MarksChanged ends false
			// whatever RemoveAll raised, and nLastMarkID is kept.
			Groups.RemoveAll();
			ResetState();
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void RemoveMarks(ArrayList marks)
		{
			// Each mark is removed by reference; marks not on the page are ignored.
			foreach (ImGearARTMark mark in marks)
				MarkRemove(mark);
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void RemoveMarks(int[] marksIds)
		{
			// IDs not on the page are ignored.
			foreach (int markId in marksIds)
				MarkRemove(markId);
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void SelectMarks(bool state)
		{
			// Raises MarkSelectionChanged only for entries whose state actually changes, so a
			// second call with the same state raises nothing.
			foreach (ImGearARTGroup group in Groups)
				foreach (MarkEntry markInfo in group.ar)
				{
					if (markInfo.m_bSelected != state)
					{
						markInfo.m_bSelected = state;
						OnMarkSelectionChanged(new ImGearARTMarkEventArgs(markInfo.m_mark));
					}
				}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public ImGearARTMark MarkGet(int markId)
		{
			// The loop returns on its first pass; an unknown ID gives null.
			MarkEntry markInfo = FindEntryById(markId);

			while (markInfo != null)
			{
				return markInfo.m_mark;
			}
          
			return null;
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void MarkSelect(int markId, bool state)
		{
			// Same one-pass pattern; the event fires only when the state changes.
			MarkEntry markInfo = FindEntryById(markId);
            
			while (markInfo != null)
			{
				if (markInfo.m_bSelected != state)
				{
					markInfo.m_bSelected = state;
					OnMarkSelectionChanged(new ImGearARTMarkEventArgs(markInfo.m_mark));
				}
                 
				break;
			}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void MarkSelect(ImGearARTMark mark, bool state)
		{
			// Updates and reports every entry holding this mark, not only the first.
			foreach (ImGearARTGroup group in Groups)
				foreach (MarkEntry markInfo in group.ar)
					if (markInfo.m_mark == mark && markInfo.m_bSelected != state)
					{
						markInfo.m_bSelected = state;
						OnMarkSelectionChanged(new ImGearARTMarkEventArgs(markInfo.m_mark));
					}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void MarkRemove(int markId)
		{
			// Removes only the first entry with this ID and stops; the removal itself is left to
			// group.RemoveAt.
			foreach (ImGearARTGroup group in Groups)
				for (int i=0; i<group.Count; i++)
				{
                    MarkEntry markInfo = (MarkEntry) group.ar[i];
					if (markInfo.m_nID == markId)
					{
						group.RemoveAt(i);
						return;
					}
				}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void MarkRemove(ImGearARTMark mark)
		{
			// Same as the ID overload, matching the stored mark by reference.
			foreach (ImGearARTGroup group in Groups)
				for (int i=0; i<group.Count; i++)
				{
                    MarkEntry markInfo = (MarkEntry) group.ar[i];
					if (markInfo.m_mark == mark)
					{
						group.RemoveAt(i);
						return;
					}
				}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public bool MarkIsSelected(ImGearARTMark mark)
		{
			// The first matching entry decides; false when the mark is not found.
			foreach (ImGearARTGroup group in Groups)
				foreach (MarkEntry markInfo in group.ar)
					if (markInfo.m_mark == mark)
						return markInfo.m_bSelected;

			return false;
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public bool MarkIsSelected(int markId)
		{
            MarkEntry markInfo = FindEntryById(markId);

			while (markInfo != null)
				return markInfo.m_bSelected;
      
			return false;
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public bool MarkIsValid(int markId)
		{
            // An ID is valid exactly when some group holds an entry with it.
            MarkEntry markInfo = FindEntryById(markId);

			return markInfo != null;
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public bool MarkIsValid(ImGearARTMark mark)
		{
            MarkEntry markInfo = FindEntryByMark(mark);
            
			return markInfo != null;
		}

		#endregion

		#region IImGearARTMarkIDEnumerable Members

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public ImGearARTPageEnumerator GetEnumerator()
		{
			// Typed enumerator that foreach on the page uses; the two explicit interface versions
			// below return MarkIdEnumerator instead.
			return new ImGearARTPageEnumerator(this);
		}

		/// <summary>
		/// Through a non-generic IEnumerable reference the page enumerates with MarkIdEnumerator,
		/// so what enumeration yields depends on the static type used.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return new MarkIdEnumerator(this);
		}

		IImGearARTMarkIDEnumerator IImGearARTMarkIDEnumerable.GetEnumerator()
		{
			return new MarkIdEnumerator(this);
		}
		#endregion

		#region IImGearARTPage Member z-order

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void MarkBringToFront(ImGearARTMark mark)
		{
            // Only markEntries is reordered, and group membership and order stay the same. The
            // entry is removed and added back with the same m_NewMarkAdd call that new marks go
            // through.
            MarkEntry markInfo = FindEntryByMark(mark);

			while (markInfo !=null)
			{
				markEntries.m_NewMarkRemove(markInfo);
				markEntries.m_NewMarkAdd(markInfo);

				OnMarkZOrderChanged(new ImGearARTMarkEventArgs(markInfo.m_mark));
                
				break;
			}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void MarkBringToFront(int markId)
		{
            MarkEntry markInfo = FindEntryById(markId);

			while (markInfo !=null)
			{
				markEntries.m_NewMarkRemove(markInfo);
				markEntries.m_NewMarkAdd(markInfo);

				OnMarkZOrderChanged(new ImGearARTMarkEventArgs(markInfo.m_mark));

				break;
			}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void MarkSendToBack(ImGearARTMark mark)
		{
            // Re-inserted at index 0 of markEntries, the start of the list DrawMarks walks.
            MarkEntry markInfo = FindEntryByMark(mark);

			while (markInfo != null)
			{
				markEntries.m_NewMarkRemove(markInfo);
				markEntries.m_NewMarkAdd(0, markInfo);
                
				OnMarkZOrderChanged(new ImGearARTMarkEventArgs(markInfo.m_mark));

				break;
			}
		}

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public void MarkSendToBack(int markId)
		{
            MarkEntry markInfo = FindEntryById(markId);

			while (markInfo != null)
			{
				markEntries.m_NewMarkRemove(markInfo);
				markEntries.m_NewMarkAdd(0, markInfo);
                
				OnMarkZOrderChanged(new ImGearARTMarkEventArgs(markInfo.m_mark));

				break;
			}
		}
		#endregion

		#region IImGearARTPage Member Copying

		/// <summary>
		/// Serialises the page as XML into memory, copies the bytes out and places them on the
		/// clipboard, with the mark count stored under a second format. A null page leaves the
		/// clipboard as it was, which happens when a copy matched no mark.
		/// </summary>
		internal static void CopyToClipboard(ImGearARTPage pageOriginal)
		{
			if (pageOriginal == null)
				return;

			MemoryStream m = new MemoryStream();

			ArtPageLoader.WritePageXml(pageOriginal, m);

			ToolkitModules.FileHandle stream = ToolkitModules.FileHandle.Wrap(m);

			// Seeking to the end gives the byte length, and rewinding lets ReadBytes read from the
			// start.
			stream.Seek(0, FormatCapabilities.StreamPosition.END);

			int dataSize = (int) stream.Position;

			stream.Seek(0, FormatCapabilities.StreamPosition.BEGIN);

			byte[] rgbData = stream.ReadBytes(dataSize);

			DataFormats.Format format1 = DataFormats.GetFormat(TextResolver.DecodeString(305715183));
			DataFormats.Format format2 = DataFormats.GetFormat(TextResolver.DecodeString(305715181));
			DataObject dataObject = new DataObject(format1.Name, rgbData);

			int count = pageOriginal.MarkCount;

			dataObject.SetData(format2.Name, count);

			Clipboard.SetDataObject(dataObject);
		}

		/// <summary>
		/// Returns null when the clipboard holds no bytes under the format read here; otherwise
		/// deserialises a new page from them.
		/// </summary>
		internal static ImGearARTPage ReadPageFromClipboard()
		{
			ImGearARTPage artPage = null;

			IDataObject	dataObject = null;
			dataObject = Clipboard.GetDataObject();

			DataFormats.Format format1 = DataFormats.GetFormat(TextResolver.DecodeString(305715180));
			DataFormats.Format format2 = DataFormats.GetFormat(TextResolver.DecodeString(305715183));

			byte[] rgbData = (byte[]) dataObject.GetData(format1.Name);

			if (rgbData != null)
			{
				MemoryStream m = new MemoryStream(rgbData, false);

				artPage = ArtPageLoader.DeserializePage(m, 0);
			}

			return artPage;
		}

		/// <summary>
		/// Copies every mark of auxPage into artPage under the same group names. Each AddMark
		/// clones the mark and picks a fresh ID in artPage, so source IDs are not kept.
		/// </summary>
		internal static void AppendMarks(ImGearARTPage artPage, ImGearARTPage auxPage)
		{
			IEnumerator enumerator = auxPage.Groups.GetEnumerator();

			while (enumerator.MoveNext())
			{
				ImGearARTGroup group = (ImGearARTGroup) enumerator.Current;

				IEnumerator enumeratorMarks = group.ar.GetEnumerator();

				while (enumeratorMarks.MoveNext())
				{
					MarkEntry markInfo = (MarkEntry) enumeratorMarks.Current;
					artPage.AddMark(markInfo.m_mark, markInfo.m_Type, group.Name);
				}
			}
		}

		/// <summary>
		/// Copies a group's marks into a new page under the same group name, and with cut removes
		/// the group from its page. Returns null for an empty group, even after cutting it.
		/// </summary>
		internal static ImGearARTPage ExtractGroup(ImGearARTGroup group, bool cut)
		{
			ImGearARTPage artPage = group.Page;
			ImGearARTPage	sPage = new ImGearARTPage();

			for (int i=0; i<group.Count; i++)
			{
				MarkEntry markInfo = group.m_fGetMarkByIndex(i);

				sPage.AddMark(markInfo.m_mark, markInfo.m_Type, group.Name);
			}

			if (cut)
				artPage.Groups.Remove(group);

			if (sPage.MarkCount > 0)
				return sPage;
			else
				return null;
		}

		/// <summary>
		/// Looks up each mark with its group and copies it into a new page. Marks not found are
		/// skipped, and a mark listed twice is copied twice. All copying finishes before any
		/// deletion; null when nothing matched.
		/// </summary>
		internal static ImGearARTPage CollectMarksIntoPage(ImGearARTPage pageOriginal, ArrayList marks, bool deleteAfterCopy)
		{
			ImGearARTPage	artPage = new ImGearARTPage();

			foreach (ImGearARTMark mark in marks)
			{
				// Used only when the lookup fails, and then the entry is null and nothing is
				// added.
				string groupName = TextResolver.DecodeString(305715182);

				MarkEntry markInfo = pageOriginal.FindEntryByMarkWithGroup(mark, ref groupName);

				if (markInfo != null)
					artPage.AddMark(markInfo.m_mark, markInfo.m_Type, groupName);
			}

			if (deleteAfterCopy)
				foreach (ImGearARTMark mark in marks)
					pageOriginal.MarkRemove(mark);

			if (artPage.MarkCount > 0)
				return artPage;
			else
				return null;
		}

		/// <summary>
		/// ID version of CollectMarksIntoPage: unknown IDs are skipped, deletion runs after
		/// copying, and the result is null when nothing matched.
		/// </summary>
		internal static ImGearARTPage CollectMarkIdsIntoPage(ImGearARTPage pageOriginal, int[] marksIds, bool deleteAfterCopy)
		{
			ImGearARTPage	artPage = new ImGearARTPage();

			foreach (int nMarkId in marksIds)
			{
				string groupName = TextResolver.DecodeString(305715181);

				MarkEntry markInfo = pageOriginal.FindEntryByIdWithGroup(nMarkId, ref groupName);

				if (markInfo != null)
					artPage.AddMark(markInfo.m_mark, markInfo.m_Type, groupName);
			}

			if (deleteAfterCopy)
				foreach (int nMarkId in marksIds)
					pageOriginal.MarkRemove(nMarkId);

			if (artPage.MarkCount > 0)
				return artPage;
			else
				return null;
		}

		/// <summary>
		/// Collects the one mark into a temporary page and puts it on the clipboard, leaving this
		/// page unchanged.
		/// </summary>
		public void MarkCopy(ImGearARTMark mark)
		{
			ArrayList	arrTmp = new ArrayList();
			arrTmp.Add(mark);

			ImGearARTPage copyPage = CollectMarksIntoPage(this, arrTmp, false);

			CopyToClipboard(copyPage);
		}

		public void MarkCopy(int markId)
		{
			int[] rgTmp = new int[]{ markId };

			ImGearARTPage copyPage = CollectMarkIdsIntoPage(this, rgTmp, false);

			CopyToClipboard(copyPage);
		}

		/// <summary>
		/// Same as MarkCopy, but the mark is removed from this page after it has been collected.
		/// </summary>
		public void MarkCut(ImGearARTMark mark)
		{
			ArrayList	arrTmp = new ArrayList();
			arrTmp.Add(mark);

			ImGearARTPage copyPage = CollectMarksIntoPage(this, arrTmp, true);

			CopyToClipboard(copyPage);
		}

		public void MarkCut(int markId)
		{
			int[] rgTmp = new int[]{ markId };

			ImGearARTPage copyPage = CollectMarkIdsIntoPage(this, rgTmp, true);

			CopyToClipboard(copyPage);
		}

		public void CopyMarks(ArrayList marks)
		{
			ImGearARTPage copyPage = CollectMarksIntoPage(this, marks, false);

			CopyToClipboard(copyPage);
		}

		public void CopyMarks(int[] marksIds)
		{
			ImGearARTPage copyPage = CollectMarkIdsIntoPage(this, marksIds, false);

			CopyToClipboard(copyPage);
		}

		public void CutMarks(ArrayList marks)
		{
			ImGearARTPage copyPage = CollectMarksIntoPage(this, marks, true);

			CopyToClipboard(copyPage);
		}

		public void CutMarks(int[] markIds)
		{
			ImGearARTPage copyPage = CollectMarkIdsIntoPage(this, markIds, true);

			CopyToClipboard(copyPage);
		}

		/// <summary>
		/// Marks read from the clipboard join this page's groups by name; nothing happens when the
		/// clipboard holds no page data.
		/// </summary>
		public void PasteMarks()
		{
			ImGearARTPage pastePage = ReadPageFromClipboard();

			if (pastePage != null)
				AppendMarks(this, pastePage);
		}

		/// <summary>
		/// Returns the mark count stored by a copy, or 0 when the clipboard has no int under the
		/// format read.
		/// </summary>
		public int PasteCount
		{
			get
			{
				int nResult = 0;
				object data = null;

				IDataObject dataObject = Clipboard.GetDataObject();

				DataFormats.Format format1 = DataFormats.GetFormat(TextResolver.DecodeString(305715180));

				data = dataObject.GetData(format1.Name);

				if (data is int)
				{
					nResult = (int) data;
				}

				return nResult;
			}
		}

		#endregion

		#endregion

		#region IImGearARTPage Member

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public IImGearRectangle Bounds
		{
			get
			{
				return m_bounds;
			}
			set
			{
				// A changed value is wrapped in a new IGRectangle, and null clears the bounds so
				// ComputeBoundsRectangle falls back.
				if (m_bounds != value)
				{
					m_bounds = value == null ? null : new IGRectangle(value);

					base.OnPropertyChanged( TextResolver.DecodeString(305715169) );
				}
			}
		}

	    /// <summary>
	    /// Uses Bounds first, then the whole image in inclusive pixel coordinates, then the view's
	    /// client rectangle, and otherwise an empty new rectangle. Example: an 800 by 600 image
	    /// gives 0, 0 to 799, 599.
	    /// </summary>
	    internal ImGearRectangle ComputeBoundsRectangle(ImGearPage page, IImGearScrollableView pageView)
        {
            ImGearRectangle result = new ImGearRectangle();

            if (Bounds != null)
            {
                // Bounded
                result.CopyFrom(Bounds);
            }
            else
            {
                //
                // No bounds, use image size if available
                //
                if (page != null)
                {
                    result.Left = 0;
                    result.Top = 0;
                    result.Right = page.DIB.Width - 1;
                    result.Bottom = page.DIB.Height - 1;
                }
                else if (pageView != null)
                {
                    result = pageView.ClientRectangle;
                }
            }

            return result;
        }

		/// <summary>
		/// See IImGearARTPage.
		/// </summary>
		public IImGearOrientation Orientation
		{
			get
			{
				return m_orientation;
			}
			set
			{
				// Compares mode values, so assigning the same mode raises nothing.
				if (m_orientation.Value != value.Value)
				{
					m_orientation = new ImGearOrientation(value.Value);

					base.OnPropertyChanged( TextResolver.DecodeString(305715168) );
				}
			}
		}
		#endregion

		#region Events

		ImGearARTMarkEventHandler	m_OnMarkAdded = null;

		public event ImGearARTMarkEventHandler MarkAdded
		{
			// Lock-free add: reads the current delegate, builds the combined one and stores it
			// only if the field still holds what was read, retrying otherwise. Every event below
			// uses the same loop.
			add
			{
				ImGearARTMarkEventHandler     comp;
				ImGearARTMarkEventHandler     existing;
                
				do
				{
					comp = m_OnMarkAdded;
					existing = (ImGearARTMarkEventHandler)System.Delegate.Combine(comp, value);
				}
				while(Interlocked.CompareExchange(ref m_OnMarkAdded, existing, comp) != comp);
			}
			// Same compare-and-swap loop, with Delegate.Remove in place of Combine.
			remove
			{
				ImGearARTMarkEventHandler     comp;
				ImGearARTMarkEventHandler     existing;
                
				do
				{
					comp = m_OnMarkAdded;
					existing = (ImGearARTMarkEventHandler)System.Delegate.Remove(comp, value);
				}
				while (Interlocked.CompareExchange(ref m_OnMarkAdded, existing, comp) != comp);
			}
		}

		/// <summary>
		/// The page is marked dirty even when no handler is attached.
		/// </summary>
		protected void OnMarkAdded(ImGearARTMarkEventArgs e)
		{
			m_bMarksChanged = true;

			if (m_OnMarkAdded != null)
				m_OnMarkAdded(this, e);
		}

		/// <summary>
		/// Lets other internal code raise MarkAdded for a mark it has added.
		/// </summary>
		internal void RaiseMarkAdded(ImGearARTMark mark)
		{
			OnMarkAdded(new ImGearARTMarkEventArgs(mark));
		}

		ImGearARTMarkEventHandler	m_OnMarkZOrderChanged = null;

		public event ImGearARTMarkEventHandler MarkZOrderChanged
		{
			add
			{
				ImGearARTMarkEventHandler     comp;
				ImGearARTMarkEventHandler     existing;
                
				do
				{
					comp = m_OnMarkZOrderChanged;
					existing = (ImGearARTMarkEventHandler)System.Delegate.Combine(comp, value);
				}
				while(Interlocked.CompareExchange(ref m_OnMarkZOrderChanged, existing, comp) != comp);
			}
			remove
			{
				ImGearARTMarkEventHandler     comp;
				ImGearARTMarkEventHandler     existing;
                
				do
				{
					comp = m_OnMarkZOrderChanged;
					existing = (ImGearARTMarkEventHandler)System.Delegate.Remove(comp, value);
				}
				while (Interlocked.CompareExchange(ref m_OnMarkZOrderChanged, existing, comp) != comp);
			}
		}

		/// <summary>
		/// Raised by the bring-to-front and send-to-back methods after markEntries is reordered.
		/// </summary>
		protected void OnMarkZOrderChanged(ImGearARTMarkEventArgs e)
		{
			m_bMarksChanged = true;

			if (m_OnMarkZOrderChanged != null)
				m_OnMarkZOrderChanged(this, e);
		}

		internal void RaiseMarkZOrderChanged(ImGearARTMark mark)
		{
			OnMarkZOrderChanged(new ImGearARTMarkEventArgs(mark));
		}

		ImGearARTMarkEventHandler	m_OnMarkRemoved = null;

		public event ImGearARTMarkEventHandler MarkRemoved
		{
			add
			{
				ImGearARTMarkEventHandler     comp;
				ImGearARTMarkEventHandler     existing;
                
				do
				{
					comp = m_OnMarkRemoved;
					existing = (ImGearARTMarkEventHandler)System.Delegate.Combine(comp, value);
				}
				while(Interlocked.CompareExchange(ref m_OnMarkRemoved, existing, comp) != comp);
			}
			remove
			{
				ImGearARTMarkEventHandler     comp;
				ImGearARTMarkEventHandler     existing;
                
				do
				{
					comp = m_OnMarkRemoved;
					existing = (ImGearARTMarkEventHandler)System.Delegate.Remove(comp, value);
				}
				while (Interlocked.CompareExchange(ref m_OnMarkRemoved, existing, comp) != comp);
			}
		}

		/// <summary>
		/// Sets the dirty flag before calling any handler.
		/// </summary>
		protected void OnMarkRemoved(ImGearARTMarkEventArgs e)
		{
			m_bMarksChanged = true;

			if (m_OnMarkRemoved != null)
				m_OnMarkRemoved(this, e);
		}

		internal void RaiseMarkRemoved(ImGearARTMark mark)
		{
			OnMarkRemoved(new ImGearARTMarkEventArgs(mark));
		}

		ImGearARTMarkEventHandler	m_OnMarkSelectionChanged = null;

		public event ImGearARTMarkEventHandler MarkSelectionChanged
		{
			add
			{
				ImGearARTMarkEventHandler     comp;
				ImGearARTMarkEventHandler     existing;
                
				do
				{
					comp = m_OnMarkSelectionChanged;
					existing = (ImGearARTMarkEventHandler)System.Delegate.Combine(comp, value);
				}
				while(Interlocked.CompareExchange(ref m_OnMarkSelectionChanged, existing, comp) != comp);
			}
			remove
			{
				ImGearARTMarkEventHandler     comp;
				ImGearARTMarkEventHandler     existing;
                
				do
				{
					comp = m_OnMarkSelectionChanged;
					existing = (ImGearARTMarkEventHandler)System.Delegate.Remove(comp, value);
				}
				while (Interlocked.CompareExchange(ref m_OnMarkSelectionChanged, existing, comp) != comp);
			}
		}

		/// <summary>
		/// Reached from the selection methods only when an entry's state actually changed.
		/// </summary>
		protected void OnMarkSelectionChanged(ImGearARTMarkEventArgs e)
		{
			m_bMarksChanged = true;

			if (m_OnMarkSelectionChanged != null)
				m_OnMarkSelectionChanged(this, e);
		}

		internal void RaiseMarkSelectionChanged(ImGearARTMark mark)
		{
			OnMarkSelectionChanged(new ImGearARTMarkEventArgs(mark));
		}

		ImGearARTMarkEventHandler	m_OnMarkChanged = null;

		public event ImGearARTMarkEventHandler MarkChanged
		{
			add
			{
				ImGearARTMarkEventHandler     comp;
				ImGearARTMarkEventHandler     existing;
                
				do
				{
					comp = m_OnMarkChanged;
					existing = (ImGearARTMarkEventHandler)System.Delegate.Combine(comp, value);
				}
				while(Interlocked.CompareExchange(ref m_OnMarkChanged, existing, comp) != comp);
			}
			remove
			{
				ImGearARTMarkEventHandler     comp;
				ImGearARTMarkEventHandler     existing;
                
				do
				{
					comp = m_OnMarkChanged;
					existing = (ImGearARTMarkEventHandler)System.Delegate.Remove(comp, value);
				}
				while (Interlocked.CompareExchange(ref m_OnMarkChanged, existing, comp) != comp);
			}
		}

		/// <summary>
		/// Target of all the mark and point handlers above, so any property or point change marks
		/// the page dirty.
		/// </summary>
		protected void OnMarkChanged(ImGearARTMarkEventArgs e)
		{
			m_bMarksChanged = true;

			if (m_OnMarkChanged != null)
				m_OnMarkChanged(this, e);
		}
		#endregion
	}
}
