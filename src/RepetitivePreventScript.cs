/*
 * Keeps the last two played music tracks and, when asked for a track, swaps in a different one if
 * the requested track matches one of them by dance and id or lacks the US flag. Track names are
 * parsed as "<music type>_<dance><id>", so "Menu_Waltz3" gives Menu, Waltz and id 3, and
 * MusicClass.GenerateName rebuilds names the same way. Replacement candidates come from three
 * inspector dictionaries, one per music type, each mapping a dance to its track array.
 * AddPlayedTrack fills the history and GetNotRepeatMusic reads it. Both parse names against hashes
 * cached in Awake, so Awake must run first.
 */
using UnityEngine;
using System;
using FullInspector;
using System.Text.RegularExpressions;
using System.Collections.Generic;
public class RepetitivePreventScript : BaseBehavior
{
	/// <summary>
	/// Each value is its own bit, so one track can carry several regions; this class tests only the
	/// US bit.
	/// </summary>
	[Flags]
	public enum MusicSKU
	{
		UK = 1,
		US = 2,
		IN = 4
	}
	public enum MusicType
	{
		Match3Start,
		Menu,
		Sunday
	}
	/// <summary>
	/// Parsed form of one track name; name keeps the text it was parsed from, while GenerateName
	/// rebuilds a name from the other fields.
	/// </summary>
	public class MusicClass
	{
		public DanceScript.DanceType danceType;

		public MusicType musicType;

		public string name;

		public int id;

		public MusicClass() {
		}
		public string GenerateName()
		{
			// Rumba is spelled "Rhumba" in generated names, so Sunday, Rumba and id 2 give
			// "Sunday_Rhumba2"; GetDanceType accepts both spellings when parsing.
			string danceType = this.danceType != DanceScript.DanceType.Rumba ? this.danceType.ToString() : "Rhumba";
			return musicType.ToString() + "_" + danceType + id;
		}
	}
	/// <summary>
	/// One entry of a track list: the SKU flags that are tested against US, and the track name that
	/// replacement picks are parsed from.
	/// </summary>
	public class TrackSKU
	{
		public MusicSKU m_Sku;
		public string m_MusicName;
	}

	/// <summary>
	/// Music type of the last track passed to AddPlayedTrack.
	/// </summary>
	public MusicType currentMusicType;
	/// <summary>
	/// Ring buffer of the two most recent tracks, written by AddPlayedTrack and read by IsRepeat;
	/// slots stay null until first filled.
	/// </summary>
	public MusicClass[] historyList;
	public Dictionary<DanceScript.DanceType, TrackSKU[]> m_musicMatch3List;
	public Dictionary<DanceScript.DanceType, TrackSKU[]> m_musicSundayList;
	public Dictionary<DanceScript.DanceType, TrackSKU[]> m_musicMenuList;
	/// <summary>
	/// String hashes of the music type names, cached in Awake and compared by GetMusicType against
	/// the first part of a track name.
	/// </summary>
	private int m_Match3Hash;
	private int m_SundayHash;
	private int m_MenuHash;

	/// <summary>
	/// Scratch state shared between calls: resultMusic is reused by every GetNotRepeatMusic call,
	/// and tempMusicList is overwritten both by IsCorrectSKU and by the replacement lookup, so
	/// after IsCorrectSKU it holds the input track's list.
	/// </summary>
	MusicClass resultMusic;
	TrackSKU[] tempMusicList;
	DanceScript.DanceType randomDanceType;
	int listCount;

	/// <summary>
	/// Both the cached music type hashes and the parsed name prefixes go through this same hashing.
	/// </summary>
	int DisplayHashCode (string Operand)
	{
		return Operand.GetHashCode ();
	}

	protected override void Awake()
	{
		base.Awake ();
		listCount = 0;
		historyList = new MusicClass[2];
		resultMusic = new MusicClass ();
		m_Match3Hash = DisplayHashCode ("Match3Start");
		m_SundayHash = DisplayHashCode ("Sunday");
		m_MenuHash = DisplayHashCode ("Menu");
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// listCount wraps at 2 before each write, so the third call overwrites slot 0, and after two
	/// calls the history holds the newest two tracks.
	/// </summary>
	public void AddPlayedTrack(string input_track) {
		if (listCount >= 2) {
			listCount = 0;
		}

		MusicClass newMusic = new MusicClass ();
		newMusic.danceType = GetDanceType (input_track);
		newMusic.musicType = GetMusicType (input_track);
		newMusic.name = input_track;
		newMusic.id = GetID (input_track);
		// The post-increment stores into the current slot and then advances listCount, for example
		// from 1 to 2, which the next call wraps back to 0.
		historyList [listCount++] = newMusic;
		currentMusicType = newMusic.musicType;
	}

	/// <summary>
	/// Returns input_track unchanged when it passes both checks; otherwise returns a name rebuilt
	/// by GenerateName from a US-flagged track of the same music type. With isFixDanceType the
	/// replacement keeps the input's dance; otherwise the dance is drawn at random from
	/// DanceScript.m_dancesForPublic. The returned track is not added to the history, which takes a
	/// separate AddPlayedTrack call.
	/// </summary>
	public string GetNotRepeatMusic(string input_track, bool isFixDanceType) {
		string result = string.Empty;
		MusicClass inputMusic = new MusicClass ();
		inputMusic.danceType = GetDanceType (input_track);
		inputMusic.musicType = GetMusicType (input_track);
		inputMusic.name = input_track;
		inputMusic.id = GetID (input_track);

		// IsCorrectSKU tests the US flag, the same flag both replacement branches filter on, so a
		// rejected track's replacement is drawn from a pool that passes the same check.
		if (IsRepeat (inputMusic) || !IsCorrectSKU(inputMusic)) {
			if (isFixDanceType) {
				resultMusic.musicType = inputMusic.musicType;
				resultMusic.danceType = inputMusic.danceType;
				// The nested switch looks up the input's dance in the dictionary for its music
				// type; a dance with no entry leaves tempMusicList null.
				switch (inputMusic.danceType) {
				case DanceScript.DanceType.ArgentineTango:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.ArgentineTango, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.ArgentineTango, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.ArgentineTango, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.Charleston:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.Charleston, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.Charleston, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.Charleston, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.Foxtrot:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.Foxtrot, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.Foxtrot, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.Foxtrot, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.Jazz:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.Jazz, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.Jazz, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.Jazz, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.Jive:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.Jive, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.Jive, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.Jive, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.Quickstep:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.Quickstep, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.Quickstep, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.Quickstep, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.Salsa:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.Salsa, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.Salsa, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.Salsa, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.Samba:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.Samba, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.Samba, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.Samba, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.Waltz:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.Waltz, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.Waltz, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.Waltz, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.PasoDoble:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.PasoDoble, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.PasoDoble, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.PasoDoble, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.ChaCha:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.ChaCha, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.ChaCha, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.ChaCha, out tempMusicList);
						break;
					}
					break;
				case DanceScript.DanceType.Rumba:
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						m_musicMatch3List.TryGetValue (DanceScript.DanceType.Rumba, out tempMusicList);
						break;
					case MusicType.Menu:
						m_musicMenuList.TryGetValue (DanceScript.DanceType.Rumba, out tempMusicList);
						break;
					case MusicType.Sunday:
						m_musicSundayList.TryGetValue (DanceScript.DanceType.Rumba, out tempMusicList);
						break;
					}
					break;
				}

				int SKUFlag = (int)MusicSKU.US;
				List<TrackSKU> matchedList = new List<TrackSKU>();
				foreach(TrackSKU track in tempMusicList) {
					if((track.m_Sku & (MusicSKU)SKUFlag) != 0) {
						matchedList.Add (track);
					}
				}

				// Draws until the rebuilt name differs from the input name, but with a single
				// candidate one draw is taken even if it is the input track. Random.Range with int
				// bounds excludes the upper bound, so every index from 0 to Count - 1 can be
				// drawn.
				do {
					int rand_result = UnityEngine.Random.Range (0, matchedList.Count);
					string trackName = matchedList [rand_result].m_MusicName;
					// resultMusic is refilled from the chosen track's name, so its dance and music
					// type come from that name rather than from the lookup above.
					resultMusic.danceType = GetDanceType (trackName);
					resultMusic.musicType = GetMusicType (trackName);
					resultMusic.name = trackName;
					resultMusic.id = GetID (trackName);
				} while(resultMusic.GenerateName () == inputMusic.name && matchedList.Count > 1);
			} else {
				resultMusic.musicType = inputMusic.musicType;

				// In this branch the music type stays that of the input, and a dance is drawn from
				// DanceScript.m_dancesForPublic until the dictionary for that music type has an
				// entry for it.
				DanceScript.DanceType[] DanceList = DanceScript.m_dancesForPublic;
				int rand_result;
				int SKUFlag = (int)MusicSKU.US;
				List<TrackSKU> matchList = new List<TrackSKU>();
				// Redraws dance and track while the pick has both the input's dance and its id,
				// unless the drawn dance's US list has one track; a different dance with the same
				// id ends the loop.
				do {
					switch (inputMusic.musicType) {
					case MusicType.Match3Start:
						do {
							randomDanceType = DanceList [UnityEngine.Random.Range (0, DanceList.Length)];
							m_musicMatch3List.TryGetValue(randomDanceType, out tempMusicList);
						} while (tempMusicList == null);
						break;
					case MusicType.Menu:
						do {
							randomDanceType = DanceList [UnityEngine.Random.Range (0, DanceList.Length)];
							m_musicMenuList.TryGetValue(randomDanceType, out tempMusicList);
						} while (tempMusicList == null);
						break;
					case MusicType.Sunday:
						do {
							randomDanceType = DanceList [UnityEngine.Random.Range (0, DanceList.Length)];
							m_musicSundayList.TryGetValue(randomDanceType, out tempMusicList);
						} while (tempMusicList == null);
						break;
					}

					// matchList is reused across retries, so it is cleared before each refill.
					matchList.Clear();
					foreach(TrackSKU track in tempMusicList) {
						if((track.m_Sku & (MusicSKU)SKUFlag) != 0) {
							matchList.Add (track);
						}
					}

					resultMusic.danceType = randomDanceType;
					rand_result = UnityEngine.Random.Range (0, matchList.Count);
					// Only the id is parsed from the chosen name; the dance is the drawn one and
					// the music type is the input's, and GenerateName combines the three.
					resultMusic.id = GetID (matchList [rand_result].m_MusicName);
				} while (resultMusic.danceType == inputMusic.danceType && resultMusic.id == inputMusic.id && matchList.Count > 1);
			}

			// The name is rebuilt from its parts, so Match3Start, Jive and 4 give
			// "Match3Start_Jive4".
			result = resultMusic.GenerateName ();
		} else {
			result = input_track;
		}

		return result;
	}

	/// <summary>
	/// Looks up the input's track array the same way as the fixed-dance branch, then reads the
	/// entry at id - 1, so id 1 is the array's first track. tempMusicList is left holding this
	/// array for the caller.
	/// </summary>
	public bool IsCorrectSKU(MusicClass inputMusic) {
		switch (inputMusic.danceType) {
		case DanceScript.DanceType.ArgentineTango:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.ArgentineTango, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.ArgentineTango, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.ArgentineTango, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.Charleston:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.Charleston, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.Charleston, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.Charleston, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.Foxtrot:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.Foxtrot, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.Foxtrot, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.Foxtrot, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.Jazz:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.Jazz, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.Jazz, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.Jazz, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.Jive:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.Jive, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.Jive, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.Jive, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.Quickstep:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.Quickstep, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.Quickstep, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.Quickstep, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.Salsa:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.Salsa, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.Salsa, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.Salsa, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.Samba:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.Samba, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.Samba, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.Samba, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.Waltz:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.Waltz, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.Waltz, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.Waltz, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.PasoDoble:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.PasoDoble, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.PasoDoble, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.PasoDoble, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.ChaCha:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.ChaCha, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.ChaCha, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.ChaCha, out tempMusicList);
				break;
			}
			break;
		case DanceScript.DanceType.Rumba:
			switch (inputMusic.musicType) {
			case MusicType.Match3Start:
				m_musicMatch3List.TryGetValue(DanceScript.DanceType.Rumba, out tempMusicList);
				break;
			case MusicType.Menu:
				m_musicMenuList.TryGetValue(DanceScript.DanceType.Rumba, out tempMusicList);
				break;
			case MusicType.Sunday:
				m_musicSundayList.TryGetValue(DanceScript.DanceType.Rumba, out tempMusicList);
				break;
			}
			break;
		}

		// A track counts as correct only if its flags include US; e.g. a flag value of 3 (UK|US)
		// passes, 5 (UK|IN) fails.
		int SKUFlag = (int)MusicSKU.US;
		if ((tempMusicList [inputMusic.id - 1].m_Sku & (MusicSKU)SKUFlag) == 0) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// A history entry matches on id and dance only, so "Menu_Waltz3" counts as a repeat of a
	/// played "Sunday_Waltz3". Empty slots and entries without a name are skipped.
	/// </summary>
	public bool IsRepeat(MusicClass input_music) {
		bool result = false;

		for (int i = 0; i < historyList.Length; i++) {
			if (historyList [i] != null && !string.IsNullOrEmpty (historyList [i].name)) {
				if (historyList [i].id == input_music.id && historyList [i].danceType == input_music.danceType) {
					result = true;
					return result;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Reads the part after the first '_' and returns the first dance whose name it contains; a
	/// part matching none gives Quickstep. Names need at least one '_'.
	/// </summary>
	public DanceScript.DanceType GetDanceType(string input_track) {
		string[] splitArray = input_track.Split (new char[]{ '_' });
		
		if (splitArray[1].Contains("ArgentineTango")) {
			return DanceScript.DanceType.ArgentineTango;
		} else if (splitArray[1].Contains("Charleston")) {
			return DanceScript.DanceType.Charleston;
		} else if (splitArray[1].Contains("Foxtrot")) {
			return DanceScript.DanceType.Foxtrot;
		} else if (splitArray[1].Contains("Jazz")) {
			return DanceScript.DanceType.Jazz;
		} else if (splitArray[1].Contains("Jive")) {
			return DanceScript.DanceType.Jive;
		} else if (splitArray[1].Contains("Quickstep")) {
			return DanceScript.DanceType.Quickstep;
		} else if (splitArray[1].Contains("Salsa")) {
			return DanceScript.DanceType.Salsa;
		} else if (splitArray[1].Contains("Samba")) {
			return DanceScript.DanceType.Samba;
		} else if (splitArray[1].Contains("Waltz")) {
			return DanceScript.DanceType.Waltz;
		} else if (splitArray[1].Contains("PasoDoble")) {
			return DanceScript.DanceType.PasoDoble;
		} else if (splitArray[1].Contains("ChaCha")) {
			return DanceScript.DanceType.ChaCha;
		} else if (splitArray[1].Contains("Rumba") || splitArray[1].Contains("Rhumba")) {
			return DanceScript.DanceType.Rumba;
		} else {
			return DanceScript.DanceType.Quickstep;
		}
	}

	/// <summary>
	/// Compares the hash of the part before the first '_' with the cached hashes, so
	/// "Sunday_Waltz3" gives Sunday, and any prefix other than Match3Start or Sunday gives Menu.
	/// </summary>
	public MusicType GetMusicType(string input_track) {
		string[] splitArray = input_track.Split (new char[]{ '_' });
		if (splitArray [0].GetHashCode () == m_Match3Hash) {
			return MusicType.Match3Start;
		} else if (splitArray [0].GetHashCode () == m_SundayHash) {
			return MusicType.Sunday;
		} else {
			return MusicType.Menu;
		}
	}

	/// <summary>
	/// Keeps only the digits of the part after the first '_', so "Match3Start_Waltz12" gives
	/// "Waltz12" and then 12; the 3 in the prefix is not counted.
	/// </summary>
	public int GetID(string input_track) {
		string[] splitArray = input_track.Split (new char[]{ '_' });

		return int.Parse (Regex.Replace (splitArray [1], @"[^0-9]", string.Empty));
	}
}
