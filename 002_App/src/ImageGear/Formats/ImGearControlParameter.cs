namespace ImageGear.Formats
{
	/// <summary>
	/// A named value that controls how a format loads or saves.
	/// </summary>
	public class ImGearControlParameter
	{
		private string name;
		private object value;

		/// <summary>
		/// A parameter with its name and its value.
		/// </summary>
		public ImGearControlParameter(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		/// <summary>
		/// The name the parameter is found by.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The current value.
		/// </summary>
		public object Value
		{
			get { return value; }
			set { this.value = value; }
		}
	}
}
