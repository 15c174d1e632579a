namespace SeldeVik
{
	/// <summary>
	/// Unit of a Dimension: pixels, percent of the parent, as small as the content, or the space a
	/// container has left over.
	/// </summary>
	public enum Unit
	{
		PX,
		PCT,
		MIN,
		FILL
	}
}
