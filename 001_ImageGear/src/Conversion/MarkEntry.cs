using System.Collections;
using ImageGear.ART;

namespace Conversion
{
	/// <summary>
	/// One mark on a page with its id, coordinate system and selection state. The same entry
	/// sits in its group and in the page's drawing order.
	/// </summary>
	internal class MarkEntry
	{
		public ImGearARTMark m_mark;
		public ImGearARTCoordinatesType m_Type;
		public int m_nID;
		public bool m_bSelected;

		public MarkEntry(ImGearARTMark mark, ImGearARTCoordinatesType type, int id)
		{
			m_mark = mark;
			m_Type = type;
			m_nID = id;
		}
	}

	/// <summary>
	/// The drawing order of a page's entries, from back to front.
	/// </summary>
	internal class MarkEntryCollection : IEnumerable
	{
		readonly ArrayList m_entries = new ArrayList();

		public int Count
		{
			get { return m_entries.Count; }
		}

		/// <summary>
		/// Puts the entry on top.
		/// </summary>
		public void m_NewMarkAdd(MarkEntry entry)
		{
			m_entries.Add(entry);
		}

		/// <summary>
		/// Puts the entry at a place in the order; 0 is the back.
		/// </summary>
		public void m_NewMarkAdd(int index, MarkEntry entry)
		{
			m_entries.Insert(index, entry);
		}

		public void m_NewMarkRemove(MarkEntry entry)
		{
			m_entries.Remove(entry);
		}

		/// <summary>
		/// Orders the entries by the ids listed in the text (decimal numbers separated by
		/// anything else), back to front. Entries whose ids are not listed follow in their
		/// present order.
		/// </summary>
		public void ApplyZOrder(string zOrder)
		{
			ArrayList ordered = new ArrayList();
			int number = 0;
			bool inNumber = false;
			for (int i = 0; i <= zOrder.Length; i++)
			{
				char c = i < zOrder.Length ? zOrder[i] : ' ';
				if (c >= '0' && c <= '9')
				{
					number = number * 10 + (c - '0');
					inNumber = true;
				}
				else if (inNumber)
				{
					foreach (MarkEntry entry in m_entries)
						if (entry.m_nID == number && !ordered.Contains(entry))
						{
							ordered.Add(entry);
							break;
						}
					number = 0;
					inNumber = false;
				}
			}
			foreach (MarkEntry entry in m_entries)
				if (!ordered.Contains(entry))
					ordered.Add(entry);
			m_entries.Clear();
			m_entries.AddRange(ordered);
		}

		public IEnumerator GetEnumerator()
		{
			return m_entries.GetEnumerator();
		}
	}

	/// <summary>
	/// What a reader hands to the marks it builds.
	/// </summary>
	internal class MarkContext
	{
		/// <summary>
		/// The load events of the reader.
		/// </summary>
		public ImGearARTLoadEvents LoadEvents;
	}

	/// <summary>
	/// Start and end of a stretch of XML text as 1-based line and column pairs.
	/// </summary>
	internal class TextSpan
	{
		public int lineStart;
		public int linePosStart;
		public int lineEnd;
		public int linePosEnd;
		public long posEndFile;
	}
}
