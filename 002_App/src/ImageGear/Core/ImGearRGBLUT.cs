namespace ImageGear.Core
{
	/// <summary>
	/// A three-channel LUT holding the red, green and blue LUTs.
	/// </summary>
	public class ImGearRGBLUT : ImGearMultichannelLUT
	{
		/// <summary>
		/// Constructs a new ImGearRGBLUT object.
		/// </summary>
		public ImGearRGBLUT()
			: base(3)
		{
		}

		/// <summary>
		/// Constructs new ImGearRGBLUT object with specific depths.
		/// </summary>
		/// <param name="inputDepth">The depth of the input LUT.</param>
		/// <param name="outputDepth">The depth of the output LUT.</param>
		public ImGearRGBLUT(int inputDepth, int outputDepth)
			: base(3, inputDepth, outputDepth)
		{
		}

		#region Property RedLUT


		/// <summary>
		/// The red LUT. Alias for the first ImGearLUT in ChannelLUTs collection.
		/// </summary>
		/// <value>The red LUT.</value>
		/// <seealso cref="ImGearLUT"/> <seealso cref="ImGearMultichannelLUT.ChannelLUTs"/>
		public ImGearLUT RedLUT
		{
			// Both constructors pass 3 channels to the base, so indices 0, 1 and 2 are used; 0 is
			// red, 1 green and 2 blue.
			get { return this[0]; }
			// Setting writes through the base indexer at the same index the getter reads.
			set { this[0] = value; }
		}
		#endregion

		#region Property GreenLUT


		/// <summary>
		/// The green LUT. Alias for the second ImGearLUT in ChannelLUTs collection.
		/// </summary>
		/// <value>The green LUT.</value>
		/// <seealso cref="ImGearLUT"/> <seealso cref="ImGearMultichannelLUT.ChannelLUTs"/>
		public ImGearLUT GreenLUT
		{
			get { return this[1]; }
			set { this[1] = value; }
		}
		#endregion

		#region Property BlueLUT


		/// <summary>
		/// The blue LUT. Alias for the third ImGearLUT in ChannelLUTs collection.
		/// </summary>
		/// <value>The blue LUT.</value>
		/// <seealso cref="ImGearLUT"/> <seealso cref="ImGearMultichannelLUT.ChannelLUTs"/>
		public ImGearLUT BlueLUT
		{
			get { return this[2]; }
			set { this[2] = value; }
		}
		#endregion
	}
}
