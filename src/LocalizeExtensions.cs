/// <summary>
/// Lets a term be translated in place, as DynamicLocalize.Translate does with no tags.
/// </summary>
public static class LocalizeExtensions
{
	public static string Translate(this string term)
	{
		return DynamicLocalize.Translate(term);
	}
}
