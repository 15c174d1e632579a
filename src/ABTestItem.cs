/*
 * Applies A/B test values from ABTestManager.m_instance to components on the same GameObject, once
 * in Start and again on each call of ApplyABTest. Depending on the inspector flags, it writes a
 * float or string value into a Text, swaps the term of a Localize component or of a
 * ConversationTopPanelInstance, and shows or hides the object from a float value. Every branch
 * looks up m_key, which the localisation branches may first replace with the component's current
 * term.
 */
using UnityEngine;
using UnityEngine.UI;


public class ABTestItem : MonoBehaviour
	{
		[Tooltip("enable this to populate this objects Text component with the (float) test result")]
		public bool m_setTextFromFloat;
		[Tooltip("enable this to populate this objects Text component with the (string) test result")]
		public bool m_setTextFromString;
		[Tooltip("enable this to populate this to disable/enable the gameobject based on the (float) test resultn(0.0 = off, 1.0 = on)")]
		public bool m_setEnabledFromFloat;
	    [Tooltip("AB Test the localised text")]
	    public bool m_localisationTest;
	    /// <summary>
	    /// When set, the localisation branches take the component's current term as the lookup key
	    /// instead of the key typed in the inspector.
	    /// </summary>
	    public bool m_useLocalisationTermAsKey;
		
		public string m_key;

	    private I2.Loc.Localize m_localisationToSet;
        private ConversationTopPanelInstance m_conversationPanelToSet;
		
		private void Start()
		{
			ApplyABTest();
		}
		
		public void ApplyABTest()
		{
	        // The conversation panel is looked up only when no Localize component is found, so at
	        // most one of the two terms is changed.
	        if (m_localisationTest)
	        {
	            m_localisationToSet = gameObject.GetComponent<I2.Loc.Localize>();
                if (m_localisationToSet == null)
                {
                    m_conversationPanelToSet = gameObject.GetComponent<ConversationTopPanelInstance>();
                }
	        }

			if(m_setTextFromFloat || m_setTextFromString)
			{
				Text textItem = gameObject.GetComponent<Text>();
				
				if(textItem)
				{
					// If both text flags are set, the float value wins.
					if(m_setTextFromFloat)
						textItem.text = ABTestManager.m_instance.GetValueForKey<float>(m_key).ToString();
					else
						textItem.text = ABTestManager.m_instance.GetValueForKey<string>(m_key);
				}
			}

	        if (m_localisationToSet)
	        {
	            if (m_useLocalisationTermAsKey)
	            {
	                // m_key is overwritten here, so a later call of ApplyABTest looks up the term
	                // that the earlier call put in place.
	                m_key = m_localisationToSet.Term;
	            }
                if (ABTestManager.m_instance != null)
                {
                    string abValue = ABTestManager.m_instance.GetValueForKey<string>(m_key);
                    m_localisationToSet.SetTerm(abValue);
                }
	        }

            if (m_conversationPanelToSet)
            {
                if (m_useLocalisationTermAsKey)
                {
                    m_key = m_conversationPanelToSet.m_textTerm;
                }
                string abValue = ABTestManager.m_instance.GetValueForKey<string>(m_key);
                if (abValue != null)
                    m_conversationPanelToSet.m_textTerm = abValue;
            }
			
			if(m_setEnabledFromFloat)
			{
				float abValue = ABTestManager.m_instance.GetValueForKey<float>(m_key);
				// Any value above 0.1 activates the object, so 1.0 turns it on and 0.0 turns it
				// off.
				if(abValue > 0.1f)
					gameObject.SetActive(true);
				else
					gameObject.SetActive(false);
			}
		}
}
