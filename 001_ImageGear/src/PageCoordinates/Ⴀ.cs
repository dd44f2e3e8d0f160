namespace PageCoordinates
{
	/// <summary>
	/// What a mark renderer draws on and tests against.
	/// </summary>
	internal class Ⴀ
	{
	}
}
