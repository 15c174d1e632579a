using System.Collections.Generic;

namespace SeldeVik
{
	/// <summary>
	/// What the server schedules for this game and device: named lists of packages. The engine
	/// loads its rules from the first package of "bratazoAssets".
	/// </summary>
	public class Schedule : BratazoObject
	{
		public string scheduleId;
		public Dictionary<string, List<Package>> content;
	}
}
