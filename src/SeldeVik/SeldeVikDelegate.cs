using System.Collections.Generic;

namespace SeldeVik
{
	/// <summary>
	/// Implemented by the game (and by AutoTest) to hear from the engine: ready, popup sequence
	/// opened and closed, every handled event, every message about to be shown (return true to show
	/// it yourself instead of the built-in window) and the game's user settings to send to the
	/// server.
	/// </summary>
	public interface SeldeVikDelegate
	{
		void BratazoReady();
		void BratazoPopupOpened();
		void BratazoPopupClosed();
		void EventReceived(BratazoEvent ke);
		bool MessageReceived(BratazoEvent ke);
		Dictionary<string, object> GetUserSettings();
	}
}
