using System;
using System.Collections;

namespace ImageGear.ART
{
	using Conversion;

	/// <summary>
	/// A named set of marks on a page.
	/// </summary>
	public class ImGearARTGroup
	{
		string m_name;
		string m_description;
		ImGearARTPage m_page;
		internal ArrayList ar = new ArrayList();

		public ImGearARTGroup(string name, string description)
		{
			m_name = name;
			m_description = description;
		}

		public string Name
		{
			get { return m_name; }
		}

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		/// <summary>
		/// The page the group belongs to; null until it is added to one.
		/// </summary>
		public ImGearARTPage Page
		{
			get { return m_page; }
			internal set { m_page = value; }
		}

		public int Count
		{
			get { return ar.Count; }
		}

		internal MarkEntry m_fGetMarkByIndex(int index)
		{
			return (MarkEntry)ar[index];
		}

		/// <summary>
		/// Adds the entry to the group, hooks the page to the mark's events and reports the
		/// addition. The caller puts the entry into the drawing order.
		/// </summary>
		internal void m_NewMarkAdd(MarkEntry entry)
		{
			ar.Add(entry);
			if (m_page != null)
			{
				m_page.SubscribeMarkEvents(entry);
				m_page.RaiseMarkAdded(entry.m_mark);
			}
		}

		/// <summary>
		/// Removes the entry at the index from the group and from the page's drawing order.
		/// </summary>
		public void RemoveAt(int index)
		{
			MarkEntry entry = (MarkEntry)ar[index];
			ar.RemoveAt(index);
			if (m_page != null)
			{
				m_page.markEntries.m_NewMarkRemove(entry);
				m_page.UnsubscribeMarkEvents(entry);
				m_page.RaiseMarkRemoved(entry.m_mark);
			}
		}

		internal void RemoveAll()
		{
			while (ar.Count > 0)
				RemoveAt(ar.Count - 1);
		}
	}

	/// <summary>
	/// The groups of a page, in the order they were added.
	/// </summary>
	public class ImGearARTGroupArray : IEnumerable
	{
		readonly ImGearARTPage m_page;
		readonly ArrayList m_groups = new ArrayList();

		internal ImGearARTGroupArray(ImGearARTPage page)
		{
			m_page = page;
		}

		public int Count
		{
			get { return m_groups.Count; }
		}

		public ImGearARTGroup this[int index]
		{
			get { return (ImGearARTGroup)m_groups[index]; }
		}

		/// <summary>
		/// A group already on another page cannot be added. Entries it holds join this page's
		/// drawing order.
		/// </summary>
		public void Add(ImGearARTGroup group)
		{
			if (group == null || (group.Page != null && group.Page != m_page))
				ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "group");
			if (m_groups.Contains(group))
				return;
			group.Page = m_page;
			m_groups.Add(group);
			foreach (MarkEntry entry in group.ar)
			{
				m_page.markEntries.m_NewMarkAdd(entry);
				m_page.SubscribeMarkEvents(entry);
			}
		}

		/// <summary>
		/// Removes the group and its marks from the page.
		/// </summary>
		public void Remove(ImGearARTGroup group)
		{
			if (!m_groups.Contains(group))
				return;
			group.RemoveAll();
			m_groups.Remove(group);
			group.Page = null;
		}

		internal void RemoveAll()
		{
			while (m_groups.Count > 0)
				Remove((ImGearARTGroup)m_groups[m_groups.Count - 1]);
		}

		/// <summary>
		/// The group with this name; a new empty group is added when there is none.
		/// </summary>
		internal ImGearARTGroup GetGroup(string name)
		{
			foreach (ImGearARTGroup group in m_groups)
				if (group.Name == name)
					return group;
			ImGearARTGroup added = new ImGearARTGroup(name, null);
			Add(added);
			return added;
		}

		public IEnumerator GetEnumerator()
		{
			return m_groups.GetEnumerator();
		}
	}

	/// <summary>
	/// Enumerates the marks of a page, group by group.
	/// </summary>
	public class ImGearARTPageEnumerator : IEnumerator
	{
		readonly ArrayList m_marks = new ArrayList();
		int m_index = -1;

		internal ImGearARTPageEnumerator(ImGearARTPage page)
		{
			foreach (ImGearARTGroup group in page.Groups)
				foreach (MarkEntry entry in group.ar)
					m_marks.Add(entry.m_mark);
		}

		public ImGearARTMark Current
		{
			get { return (ImGearARTMark)m_marks[m_index]; }
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public bool MoveNext()
		{
			return ++m_index < m_marks.Count;
		}

		public void Reset()
		{
			m_index = -1;
		}
	}

	/// <summary>
	/// Enumerates mark ids.
	/// </summary>
	public interface IImGearARTMarkIDEnumerator : IEnumerator
	{
		new int Current { get; }
	}

	/// <summary>
	/// Enumerates the ids of a page's marks, group by group.
	/// </summary>
	internal class MarkIdEnumerator : IImGearARTMarkIDEnumerator
	{
		readonly ArrayList m_ids = new ArrayList();
		int m_index = -1;

		internal MarkIdEnumerator(ImGearARTPage page)
		{
			foreach (ImGearARTGroup group in page.Groups)
				foreach (MarkEntry entry in group.ar)
					m_ids.Add(entry.m_nID);
		}

		public int Current
		{
			get { return (int)m_ids[m_index]; }
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public bool MoveNext()
		{
			return ++m_index < m_ids.Count;
		}

		public void Reset()
		{
			m_index = -1;
		}
	}

	/// <summary>
	/// A rectangle kept by reference, so a page's bounds can be absent.
	/// </summary>
	internal class IGRectangle : ImageGear.Core.IImGearRectangle
	{
		ImageGear.Core.ImGearRectangle m_rect;

		public IGRectangle(ImageGear.Core.IImGearRectangle rect)
		{
			m_rect = new ImageGear.Core.ImGearRectangle(rect);
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add { m_rect.PropertyChanged += value; }
			remove { m_rect.PropertyChanged -= value; }
		}

		public int Left { get { return m_rect.Left; } set { m_rect.Left = value; } }
		public int Top { get { return m_rect.Top; } set { m_rect.Top = value; } }
		public int Right { get { return m_rect.Right; } set { m_rect.Right = value; } }
		public int Bottom { get { return m_rect.Bottom; } set { m_rect.Bottom = value; } }
		public int Width { get { return m_rect.Width; } }
		public int Height { get { return m_rect.Height; } }
		public bool IsWellFormed() { return m_rect.IsWellFormed(); }
		public bool IsEmpty() { return m_rect.IsEmpty(); }
		public void Empty() { m_rect.Empty(); }
		public void Offset(int offsetX, int offsetY) { m_rect.Offset(offsetX, offsetY); }
		public bool Intersect(ImageGear.Core.IImGearRectangle rect) { return m_rect.Intersect(rect); }
		public void CopyFrom(ImageGear.Core.IImGearRectangle rect) { m_rect.CopyFrom(rect); }
		public bool Contains(ImageGear.Core.IImGearPoint point) { return m_rect.Contains(point); }
		public void Join(ImageGear.Core.IImGearPoint point) { m_rect.Join(point); }
	}
}
