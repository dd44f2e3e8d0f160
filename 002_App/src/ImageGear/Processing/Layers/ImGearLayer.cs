namespace ImageGear.Processing.Layers
{
	/// <summary>
	/// Represents a layer in a set of image layers. A plain layer holds no pixels; derived classes
	/// add the content.
	/// </summary>
	public class ImGearLayer
	{
		/// <summary>
		/// Name of the layer.
		/// </summary>
		private string m_name;
		/// <summary>
		/// Whether the layer is shown.
		/// </summary>
		private bool m_visible = true;
		/// <summary>
		/// Creates a visible layer without a name.
		/// </summary>
		public ImGearLayer()
		{
		}
		/// <summary>
		/// Returns the type of the layer.
		/// </summary>
		public virtual ImGearLayerType Type { get { return ImGearLayerType.Empty; } }
		/// <summary>
		/// Property that sets and gets the name of the layer.
		/// </summary>
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		/// <summary>
		/// Property that sets and gets whether the layer is shown.
		/// </summary>
		public bool Visible
		{
			get { return m_visible; }
			set { m_visible = value; }
		}

		/// <summary>
		/// Makes a deep copy of the layer, of the same class as this one.
		/// </summary>
		public ImGearLayer Clone()
		{
			ImGearLayer copy = CreateInstance();
			CopyTo(copy);
			return copy;
		}

		/// <summary>
		/// Creates an empty layer of the same class, for Clone to fill.
		/// </summary>
		internal virtual ImGearLayer CreateInstance()
		{
			return new ImGearLayer();
		}

		/// <summary>
		/// Copies this layer's state into <paramref name="desc"/>.
		/// </summary>
		internal virtual void CopyTo(ImGearLayer desc)
		{
			desc.m_name = m_name;
			desc.m_visible = m_visible;
		}
	}
}
