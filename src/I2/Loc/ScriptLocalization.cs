/*
 * Thin static wrappers that translate a term, with overloads defaulting FixForRTL to false and
 * maxLineLengthForRTL to 0 before calling LocalizationManager.
 */
namespace I2.Loc
{
	public static class ScriptLocalization
	{
		public static string Get( string Term )
		{
			return Get (Term, false, 0);
		}
		
		public static string Get( string Term, bool FixForRTL )
		{
			return Get (Term, FixForRTL, 0);
		}
		
		public static string Get( string Term, bool FixForRTL, int maxLineLengthForRTL )
		{
			return LocalizationManager.GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL);
		}
	}
}
