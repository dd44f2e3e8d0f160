using System;
using System.Collections;

namespace Archive
{
    /// <summary>
    ///   Wrapper around arraylist with Add , Remove operations
    /// </summary>
    /// 
    internal class AnnotationList : IEnumerable
	{
		private ArrayList fj = new ArrayList();

		internal AnnotationList()
		{
		}

		
		/// <summary>
		/// Entries are keyed by Name. An entry with a null name is not added and gives -1.
		/// Replacing an entry keeps its position.
		/// </summary>
		public int AddOrReplace(ArchiveEntry entry)
		{
			int Index = -1;

			if (entry.Name == null)
				return Index;

			Index = IndexOfName(entry.Name);

			if ( Index != -1)
			{ 
				fj[Index] = entry;	//replace object own type
			}
			else
			{
				Index = fj.Add(entry);	//create object own type
			}
			return Index;
		}

		public void RemoveAt(int index)
		{	
			// An out-of-range index is ignored silently, without an exception.
			if(index<0 || index> fj.Count-1)
				return;

			fj.RemoveAt(index);	//remove object own type
		}

		public void Clear()
		{
			if(fj != null)
				fj.Clear();
		}
    
		[System.Runtime.CompilerServices.IndexerName("Item")]
		public ArchiveEntry this[int index]
		{
			get
			{							
				if(index<0 || index> fj.Count-1)
					return null;

				return (ArchiveEntry)fj[index];
			}
			set
			{
				// The setter does not check for duplicate names. With duplicates, IndexOfName
				// finds only the first one.
				if(index<0 || index> fj.Count-1)
					return;

				fj[index] = value;	//set object own type
			}
		}	

		/// <summary>
		/// Linear search with ordinal string equality. Returns the first match, or -1.
		/// </summary>
		public int IndexOfName(string name)
		{
			if(name == null)
				return -1;

			int temp = 0;
			for(temp = 0;temp < fj.Count;temp ++)
			{
				ArchiveEntry ARTOVER = (ArchiveEntry)fj[temp];
				if(ARTOVER.Name == name)
					return temp;
			}
			return -1;	//not found
		}

		[System.Runtime.CompilerServices.SpecialName]
		//When a class or struct defines an indexer, that indexer is exposed to the C# language through a special constructor - it's actually a property called Item.
		//make it SpecialName to hide it from the user.
		public ArchiveEntry GetByName(string name)
		{
			int Index = IndexOfName(name);
			if(Index != -1)
				return this[Index];
            
			return null;
		}
		

		//Return the number of ART_USER_OVERLAYs in this array
		public int Count
		{
			get
			{
				return fj.Count;
			}
		}

		//implementing IEnumerable one method GetEnumerator returns an IEnumerator,'use arraylist' GetEnumerator.
		public IEnumerator GetEnumerator()
		{
			return fj.GetEnumerator();
		}
	}
}
