using System.Collections.Generic;

namespace SeldeVik
{
	/// <summary>
	/// What the UserManager asks of its owner (the BratazoEngine): to be told when the current
	/// user changes, and the game's own user settings, which are sent to the server after sign-in.
	/// </summary>
	public interface UserManagerDelegate
	{
		void currentUserChanged();
		Dictionary<string, object> getUserSettings();
	}
}
