using System;
using System.Collections;

using ImageGear.Core;

namespace ImageGear.Processing.Layers
{
	/// <summary>
	/// Implements a set of image layers.
	/// </summary>
	public class ImGearLayerArray : IList, ICloneable
	{
		internal ArrayList layers = new ArrayList();
		/// <summary>
		/// Initializes a new instance of the <see cref="ImGearLayerArray"/> class.
		/// </summary>
		public ImGearLayerArray()
		{
		}

		internal ImGearLayerArray CreateEmpty()
		{
			return new ImGearLayerArray();
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}
		/// <summary>
		/// Used to make a deep copy of an <see cref="ImGearLayerArray"/>. 
		/// </summary>
		public ImGearLayerArray Clone()
		{
			ImGearLayerArray layers = CreateEmpty();
			CopyElementsTo(layers);

			return layers;
		}

		internal void CopyElementsTo(ImGearLayerArray desc)
		{
			// This replaces the target's list outright, so anything it held before is dropped. The
			// capacity is preset to the source count.
			desc.layers = new ArrayList(layers.Count);

			for (int i = 0; i < layers.Count; i++)
			{
				// Each layer is cloned, and null entries stay null, so indices match in the copy.
				ImGearLayer m = layers[i] as ImGearLayer;
				if (m != null)
					desc.Add(m.Clone());
				else
					desc.Add(null);
			}
		}

		int IList.Add(object value)
		{
			// The IList entry points cast with "as". An object that is not an ImGearLayer becomes
			// null, so Add stores a null entry, and Contains or IndexOf search for null.
			return Add(value as ImGearLayer);
		}

		/// <summary>
		/// Function that adds a <see cref="ImGearLayer"/> to the <see cref="ImGearLayerArray"/>
		/// </summary>
		public virtual int Add(ImGearLayer layer)
		{
			int result = layers.Add(layer);
			return result;
		}

		bool IList.Contains(object value)
		{
			return this.Contains(value as ImGearLayer);
		}

		/// <summary>
		/// Function used to determine the existence of a particular <see cref="ImGearLayer"/> in an <see cref="ImGearLayerArray"/>. 
		/// </summary>
		public bool Contains(ImGearLayer value)
		{
			return layers.Contains(value);
		}

		/// <summary>
		/// Function used to remove all layers from the <see cref="ImGearLayerArray"/>.
		/// </summary>
		public virtual void Clear()
		{
			layers.Clear();
		}

		int IList.IndexOf(object value)
		{
			return this.IndexOf(value as ImGearLayer);
		}
		/// <summary>
		/// Determines the location of a particular <see cref="ImGearLayer"/> within the <see cref="ImGearLayerArray"/>.
		/// </summary>
		public int IndexOf(ImGearLayer value)
		{
			return layers.IndexOf(value);
		}

		void IList.Insert(int index, object value)
		{
			this.Insert(index, value as ImGearLayer);
		}
		/// <summary>
		/// Method that adds a <see cref="ImGearLayer"/> to the <see cref="ImGearLayerArray"/> at the index specified.
		/// </summary>
		public virtual void Insert(int index, ImGearLayer layer)
		{
			layers.Insert(index, layer);
		}

		void IList.Remove(object value)
		{
			this.Remove(value as ImGearLayer);
		}
		/// <summary>
		/// Method that removes a particular <see cref="ImGearLayer"/> from an <see cref="ImGearLayerArray"/>. 
		/// </summary>
		public virtual void Remove(ImGearLayer value)
		{
			// Only the first matching entry is removed. A layer that is not present is ignored
			// without error.
			int value_index = layers.IndexOf(value);
			if (value_index >= 0)
			{
				layers.RemoveAt(value_index);
			}
		}

		/// <summary>
		/// Method that removes a particular index from an <see cref="ImGearLayerArray"/>. 
		/// </summary>
		public virtual void RemoveAt(int index)
		{
			// An index outside the list raises ArrayList's ArgumentOutOfRangeException.
			layers.RemoveAt(index);
		}


		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				this[index] = value as ImGearLayer;
			}
		}
		/// <summary>
		/// Returns or sets a <see cref="ImGearLayer"/> from the <see cref="ImGearLayerArray"/>.
		/// </summary>
		public virtual ImGearLayer this[int index]
		{
			get
			{
				// Null entries come back as null.
				return layers[index] as ImGearLayer;
			}
			set 
			{
				layers[index] = value;
			}
		}
		/// <summary>
		/// Indicates whether the IList is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return layers.IsReadOnly; }
		}

		/// <summary>
		/// Indicates whether the IList has a fixed size.
		/// </summary>
		public bool IsFixedSize
		{
			get { return layers.IsFixedSize; }
		}

		/// <summary>
		/// Copies the elements of the ICollection to an System.Array at a specified index.
		/// </summary>
		public virtual void CopyTo(Array array, int index)
		{
			// Only an ImGearLayer array is accepted. Anything else is rejected with
			// PARAMETER_HAS_INVALID_VALUE.
			if (!(array is ImGearLayer[]))
			{
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
				return;
			}

			ImGearLayer[] target = array as ImGearLayer[];
			// The copy is clamped to the room left in the array. For example, length 5, index 3
			// and 4 layers copy only the first 2 layers, and the rest are left out.
			int count = Math.Min(array.Length - index, layers.Count);

			for (int i = 0; i < count; i++)
			{
				ImGearLayer layer = layers[i] as ImGearLayer;
				// Unlike a plain ICollection.CopyTo, the array receives clones rather than the
				// stored layers.
				target[index + i] = layer != null ? layer.Clone() : null;
			}
		}

		/// <summary>
		/// Returns the number of items in the <see cref="ImGearLayerArray"/>.
		/// </summary>
		public int Count
		{
			get { return layers.Count; }
		}
		/// <summary>
		/// Retrieves an object that can be used to synchronize access to the <see cref="ImGearLayerArray"/>.
		/// </summary>
		public object SyncRoot
		{
			get { return layers.SyncRoot; }
		}
		/// <summary>
		/// Indicates whether access to the ICollection is synchronized (thread-safe).
		/// </summary>
		public bool IsSynchronized
		{
			get { return layers.IsSynchronized; }
		}

		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="ImGearLayerArray"/>.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// Enumeration yields the stored layers themselves, not clones.
			return layers.GetEnumerator();
		}
	}
}
