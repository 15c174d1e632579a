using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The layout element is sized in the Start state so the label keeps its full height while text is
/// revealed.
/// </summary>
[RequireComponent(typeof(LayoutElement))]
public class TeleTypeText : MonoBehaviour {

	/// <summary>
	/// Normal flow is NotReady, Start, Waiting, then letter or word output, then Complete; a key
	/// press jumps straight to Complete with the stored text.
	/// </summary>
	private enum TextState {
		NotReady, Start, Waiting, DisplayingWords, DisplayingLetters, OutputLetters, Complete
	}


	private Text			m_text;
	private RectTransform	m_rt;
	private string[]		m_words;
	private string			m_textToShow;
	private char[]			m_letters;

	private int			m_wordCount;					// how many words we have
	private int			m_letterCount;
	private int			m_currentWord;					// current state
	private int			m_currentLetter;

	private string		m_storedText = string.Empty;
	private TextState	m_state = TextState.Start;
	private float		m_timeTilNextWord = 0.1f;		// wait between outputting words
	private float		m_timeTilNextLetter = 0.003f;	// wait between outputting letters
	private float		m_timerTilNext;					// timer for handling delay

	// colour tag control
	private bool		m_usingColourTag = false;
	private bool		m_endColourTag = false;

	// letter display control
	private bool		m_appearLetterByLetter = true;
	private int			m_lettersToDisplay = 0;


	// text align control
	private bool		m_alignText = true;

	private bool m_returnsFound = false;


	// when not ready to display text
	// this is the first pass so we shouldn't assume the target field is empty
	private bool m_firstStartDone = false;

	/// <summary>
	/// Both lookups repeat whenever either one is still null, so this is cheap to call from every
	/// state.
	/// </summary>
	void GetComponents() {
		if(m_text == null || m_rt == null) {
			m_text = GetComponent<Text>();
			m_rt = GetComponent<RectTransform>();
			
		}

	}

	// Use this for initialization
	void Start () {
		m_state = TextState.NotReady;

		// Restores the stored message before hiding, unless a DailyLoginText sits on the same
		// object.
		if ((m_text) && (string.IsNullOrEmpty(m_storedText) == false) && (GetComponent<DailyLoginText>()==null)) {
			m_text.text = m_storedText;
		}

		HideText();
	}

	/// <summary>
	/// Disabling mid-reveal leaves the full message in place, so the label never stays half
	/// written.
	/// </summary>
	void OnDisable() {
		if((string.IsNullOrEmpty(m_storedText) == false) && m_text != null) {			
			m_state = TextState.Complete;
			m_text.text = m_storedText;
		}
	}

	void OnEnable() {
		// Attempt to get component for ABTesting
		ABTestItem theABTestItem = GetComponent<ABTestItem>();
		if (theABTestItem != null)
		{
			theABTestItem.ApplyABTest();
		}

		Prepare();
	}

	public void SetTextAlign(bool shouldAlign) {
		m_alignText = shouldAlign;
	}

	Color m_originalColour;
	/// <summary>
	/// The colour is only remembered while it is visible, so hiding twice never stores a
	/// transparent colour that ShowText could not restore.
	/// </summary>
	public void HideText() {

		if(m_text.color.a != 0) {
			m_originalColour = m_text.color;
		}
		m_text.color = new Color(0,0,0,0);
		m_text.verticalOverflow = VerticalWrapMode.Truncate;
	}
	public void ShowText() {
	
		if(m_originalColour.a != 0) {
			m_text.color = m_originalColour;
		}
		m_text.verticalOverflow = VerticalWrapMode.Overflow;
	}

	/// <summary>
	/// Before the first Start pass the field may already hold the real message, so it is only
	/// captured and cleared once m_firstStartDone is set.
	/// </summary>
	public void Prepare() {
		if(m_state == TextState.Complete) {
			m_state = TextState.NotReady;
		}

		GetComponents();
		HideText();

		if(m_text && m_firstStartDone) {
			if(string.IsNullOrEmpty(m_storedText)) {
				m_storedText = m_text.text;
			}
			if(m_storedText.Equals(m_text.text) == false) {
				m_storedText = m_text.text;
			}
			m_text.text = string.Empty;
		}
	}

	 public bool CheckForComplete() {
        if (m_state == TextState.Complete) {
            return true;
        }
        
        return false;
    }

	void FixedUpdate () {
		switch (m_state) {
			case TextState.NotReady:

				GetComponents();	// may not have the rect yet, or resolution changed?

				// A zero-sized rect means layout has not run yet; sizing the layout element from
				// it would collapse the label.
				if(m_rt.rect.size.x > 0 && m_rt.rect.size.y > 0) {
					m_state = TextState.Start;
				}

				break;

			case TextState.Start:
			{
				
				m_firstStartDone = true;

				if(string.IsNullOrEmpty(m_storedText)) {
					m_storedText = m_text.text;
				}
				// An empty field here is the one Prepare cleared, so it must not overwrite the
				// stored message.
				if(m_storedText.Equals(m_text.text) == false && string.IsNullOrEmpty(m_text.text) == false) {
					m_storedText = m_text.text;
				}
				Debug.Log("m_storedText = " +m_storedText);

				// update
				LayoutElement le = gameObject.GetComponent<LayoutElement>();	// important: this needs to come after the rt screen size check above
				if(le == null) {
					le = gameObject.AddComponent<LayoutElement>();

				}		

				le.minHeight = m_rt.rect.size.y;
				le.minWidth = m_rt.rect.size.x;

				// Grows the minimum height to fit the whole message so later lines do not push the
				// layout when they appear.
				if(m_text.preferredHeight > le.minHeight) {
					le.minHeight = m_text.preferredHeight;
				}

				// keeping the above lines of text from jumping to a new line
				if(m_alignText) {
					m_text.alignment = TextAnchor.UpperLeft;
				}

				m_text.text = string.Empty;
				m_textToShow = string.Empty;
				m_state = TextState.Waiting;
							
				GatherWords(); // split up the words
				break;
			}


			case TextState.Waiting:
				ShowText();	
			// wait for all content to be prepped by loading screen
            if (GameManager.Instance == null || GameManager.Instance.m_loadingScreenManager == null || GameManager.Instance.m_loadingScreenManager.IsLoadingCanvasActive()) {
                break;
            }

             if (m_appearLetterByLetter) {
				m_state = TextState.DisplayingLetters;
			} else {
				m_state = TextState.DisplayingWords;
			}
				
			break;


			case TextState.OutputLetters:
				m_timerTilNext -= Time.deltaTime;
				if(m_timerTilNext <= 0) {

					m_timerTilNext = m_timeTilNextLetter;

					// Skips a leading space so the revealed text never starts with blank space.
					if(!(string.IsNullOrEmpty(m_textToShow) && m_letters[m_currentLetter] == ' ')) {
						m_textToShow = m_textToShow + m_letters[m_currentLetter];
					}

				
					m_currentLetter++;
					// m_lettersToDisplay excludes the trailing space in m_letters, so that space
					// is never written out.
					if(m_currentLetter >= m_lettersToDisplay) {
						m_state = TextState.DisplayingLetters;
					}
										
					m_text.text = m_textToShow;
					if(m_usingColourTag) {
						// Closes an open colour tag on every frame so partial markup still renders
						// as colour, not as raw text.
						m_text.text += "</color>";
					}

				}

				if (Input.anyKeyDown == true)
				{
					m_text.text = m_storedText;
					m_state = TextState.Complete;
				}
				
				break;


			case TextState.DisplayingLetters: // here we move to the next word, split up the letters

				if(m_currentWord >= m_wordCount) { // all done
					m_state = TextState.Complete;
					break;
				}
	
				// don't split up 'special words' and any in between more than one word and any that contain < will be considered as a special word that needs to be displayed all at once
				if(m_words[m_currentWord].Contains("<color")) {
					m_textToShow += m_words[m_currentWord];
					m_usingColourTag = true;
					
					m_currentWord++;
					if(m_currentWord >= m_wordCount) {
						m_text.text = m_storedText;
						m_state = TextState.Complete;
						break;
					}

					break;
				}

				if(m_words[m_currentWord].Contains("</color")) {
					m_usingColourTag = false;
					m_textToShow += m_words[m_currentWord];

					m_currentWord++;
					if(m_currentWord >= m_wordCount) {
						m_text.text = m_storedText;
						m_state = TextState.Complete;
						break;
					}

					break;
				}


				// GatherWords splits on tag edges, not spaces, so a "word" here is the text
				// between tags, e.g. "Hi <color=red>you</color>" gives "Hi ", "<color=red>",
				// "you", "</color>", "".
				m_letters = new char[m_words[m_currentWord].Length + 1];	// worst case is + 1 for trailing space
				int index = 0;
				for (int i = 0; i < m_words[m_currentWord].Length; i++) {
					
					m_letters[index] = m_words[m_currentWord][i];

					index++;
				}


				m_lettersToDisplay = index;

				m_letters[index] = ' ';								// add trailing space
				m_currentLetter = 0;
				m_state = TextState.OutputLetters;
				m_currentWord ++;
				if (Input.anyKeyDown == true)
				{
					m_text.text = m_storedText;
					m_state = TextState.Complete;
				}
				break;


			
			case TextState.DisplayingWords:
				m_timerTilNext -= Time.deltaTime;
				if(m_timerTilNext <= 0) {
					m_timerTilNext = m_timeTilNextWord;
					// A space is appended after each piece, so word mode adds spacing the stored
					// text may not have.
					m_text.text += m_words[m_currentWord] + " ";

					// look ahead to prevent '</color>' showing as text, and our second pass through WITHOUT a '</color>'
					if(m_words[m_currentWord].Contains("<color"))
					{
						// Outputs everything up to the closing tag in one go so "</color>" never
						// shows as plain text.
						do {
							m_currentWord ++;
							if (m_currentWord < m_wordCount)
							{
								m_text.text += m_words[m_currentWord] + " ";
							}
						} while(m_currentWord < m_wordCount && m_words[m_currentWord].Contains("</color>") == false); 
					}
					m_currentWord ++;
					if(m_currentWord >= m_wordCount) {
						m_state = TextState.Complete;
					}
				}

				if (Input.anyKeyDown == true)
				{
					m_text.text = m_storedText;
					m_state = TextState.Complete;
				}
				break;
			


			case TextState.Complete:
				break;
		}
	}

	// spilts word up
	void GatherWords() {
		m_currentWord = 0;

		// Marks each side of every tag with '~' so Split cuts around tags; a '~' already in the
		// message also splits there.
		string theStr = m_storedText.Replace("<", "~<");
		theStr = theStr.Replace(">", ">~");

		
		char[] c = new char[]{'~'};
		m_words = theStr.Split(c);
		m_wordCount = m_words.Length;
	}

}
