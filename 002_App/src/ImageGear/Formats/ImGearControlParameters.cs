using System.Collections.Generic;

namespace ImageGear.Formats
{
	/// <summary>
	/// The control parameters of one format, found by name.
	/// </summary>
	public class ImGearControlParameters
	{
		private List<ImGearControlParameter> items = new List<ImGearControlParameter>();

		/// <summary>
		/// Adds the parameter, or replaces the value of the one with the same name.
		/// </summary>
		public void Add(ImGearControlParameter parameter)
		{
			ImGearControlParameter existing = GetByName(parameter.Name);
			if (existing != null)
			{
				existing.Value = parameter.Value;
			}
			else
			{
				items.Add(parameter);
			}
		}

		/// <summary>
		/// The parameter with the name, or null if there is none.
		/// </summary>
		public ImGearControlParameter GetByName(string name)
		{
			foreach (ImGearControlParameter parameter in items)
			{
				if (string.Equals(parameter.Name, name))
				{
					return parameter;
				}
			}
			return null;
		}
	}
}
