namespace ImageGear.Core
{
	/// <summary>
	/// A metadata dictionary record: a tag ID and its name.
	/// </summary>
	public class ImGearCommonMetadataDictRecord : IImGearMetadataDictRecord
	{
		private int tag;
		private string name;

		public ImGearCommonMetadataDictRecord(int tag, string name)
		{
			this.tag = tag;
			this.name = name;
		}

		public int Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
	}
}
